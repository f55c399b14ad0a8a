using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Collector.Properties;
using ReaderLibrary;

namespace Collector
{
    public partial class MainForm : Form
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        private static MANICAClientUtil _clientUtil = new MANICAClientUtil("ClientSetting");
        private object _lock = new object();
        private Socket listener;
        private ManualResetEvent ListenEvent = new ManualResetEvent(false);
        private Thread listenThread;
        private bool listnerAlive = true;
        private List<ClientWorker> _client = new List<ClientWorker>();
        private ActionManager _actionManager;
        public delegate void KeyEmulateHandler(object sender, String emuString);
        private bool _running;
        private bool _applicationStop;


        //キーイベントセット
        private struct POINT
        {
            public int x;
            public int y;
        };

        private const int MAPVK_VK_TO_VSC = 0x00;
        private const int KEYEVENTF_EXTENDEDKEY = 0x1;
        private const int KEYEVENTF_KEYUP = 0x2;
        private const int KEYEVENTF_UNICODE = 0x04;
        private const int KEYEVENTF_SCANCODE = 0x0008;
        #region Nested type: INPUT

        private struct Input
        {
            public int Type;
            public InputUnion ui;
        }

        #endregion
        #region Nested type: INPUTUNION

        /// <summary>
        /// All members share offset 0, as in the Win32 INPUT union, so Input takes the size of its
        /// largest member.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)]
            public MouseInput Mouse;
            [FieldOffset(0)]
            public KeyboardInput Keyboard;
            [FieldOffset(0)]
            public HardwareInput Hardware;
        }

        #endregion
        #region Nested type: KEYBDINPUT

        private struct KeyboardInput
        {
            public short VirtualKey;
            public short ScanCode;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        #endregion
        #region Nested type: MOUSEINPUT

        private struct MouseInput
        {
            public int X;
            public int Y;
            public int Data;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        #endregion
        #region Nested type: HARDWAREINPUT
        private struct HardwareInput
        {
            public int uMsg;
            public short wParamL;
            public short wParamH;
        }
        #endregion

        #region Nested type: NativeMethods
        private static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            public static extern void SendInput(int nInputs, Input[] pInputs, int cbsize);
            [DllImport("user32.dll")]
            public static extern int MapVirtualKey(int wCode, int wMapType); 
        }
        #endregion
        private TestForm _testForm = new TestForm();

        public MainForm()
        {
            InitializeComponent();

            System.Reflection.AssemblyName assembly = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            Version ver = assembly.Version;
            this.Text = "MANICA Collector Ver" + ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();

            // The window starts collapsed with the log hidden, and buttonDetail toggles it.
            ClientSize = new Size(ClientSize.Width, listBoxLog.Location.Y);
            _running = false;
            label1.Text = "";
            _actionManager = new ActionManager(this);
            _actionManager.Start();

            // A value saved in client.config overrides Settings.Default.AutoStart.
            checkBox1.Checked = _clientUtil.GetBoolValue("AutoStart", Settings.Default.AutoStart);

            foreach (CollectorDataSet.SettingRow item in Program.settingDT)
            {
                DispReaders(item.SettingID);
            }

            #region WLAN用
            // The socket is bound once here on TCP port 3801 for WLAN clients and for LAN readers
            // that connect in. Accepts run only while started.
            IPEndPoint ipe = new IPEndPoint(IPAddress.Any, 3801);
            listener = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(ipe);
            listener.Listen(10);
            #endregion

            _testForm.Connected += new ReaderLibrary.TagEventHandler(reader_Connected);
            _testForm.Disconnected += new ReaderLibrary.TagEventHandler(reader_Disconnected);
            _testForm.FindTag += new ReaderLibrary.TagEventHandler(reader_FindTag);
            _testForm.LostTag += new ReaderLibrary.TagEventHandler(reader_LostTag);


            //自動開始
            if (checkBox1.Checked == true)
            {
                // This runs after the event handlers are attached, so auto start behaves like
                // clicking Start.
                開始ToolStripMenuItem.PerformClick();
            }
        }

        /// <summary>
        /// キーボード入力処理
        /// アクティブではない場合、プログラム実行
        /// </summary>
        /// <param name="sender">送信元を示す object</param>
        /// <param name="emuString">入力文字列</param>
        public void KeyEmulate(Object sender, String emuString)
        {
            // Keys are sent only while another window is in the foreground, so emulated input
            // never lands in this form.
            if (Process.GetCurrentProcess().MainWindowHandle != GetForegroundWindow())
            {
                for (int i = 0; i < emuString.Length; i++)
                {
                    if (emuString[i] == '{')
                    {
                        // Without a '}', IndexOf returns -1, which makes j equal i - 1.
                        int j = i + emuString.Substring(i).IndexOf('}');
                        if (j < i)
                        {
                            // 閉じ括弧がなければ残りを読み飛ばす
                            j = emuString.Length - 1;
                        }
                        // A braced name not listed here sends nothing, but the whole token is
                        // still skipped. "{TAB}12" sends Tab, NumPad1, NumPad2.
                        switch (emuString.Substring(i, j - i + 1))
                        {
                            case "{TAB}":
                                SendInputKeyPressAndRelease(Keys.Tab);
                                break;
                            case "{ENTER}":
                                SendInputKeyPressAndRelease(Keys.Enter);
                                break;
                            case "{DOWN}":
                                SendInputKeyPressAndRelease(Keys.Down);
                                break;
                            case "{UP}":
                                SendInputKeyPressAndRelease(Keys.Up);
                                break;
                            case "{RIGHT}":
                                SendInputKeyPressAndRelease(Keys.Right);
                                break;
                            case "{LEFT}":
                                SendInputKeyPressAndRelease(Keys.Left);
                                break;
                            case "{BS}":
                                SendInputKeyPressAndRelease(Keys.Back);
                                break;
                            case "{F6}":
                                SendInputKeyPressAndRelease(Keys.F6);
                                break;
                            case "{F7}":
                                SendInputKeyPressAndRelease(Keys.F7);
                                break;
                        }

                        i = j;

                    }
                    else if (emuString[i] == ',')
                    {
                        SendInputKeyPressAndRelease(Keys.Oemcomma);
                    }
                    else if (emuString[i] == '-')
                    {
                        SendInputKeyPressAndRelease(Keys.OemMinus);
                    }
                    else
                    {
                        if (emuString[i] >= '0' && emuString[i] <= '9')
                        {
                            // Digits go out as numeric keypad keys: '7' is 55 - 48 + 96 = 103,
                            // which is Keys.NumPad7.
                            SendInputKeyPressAndRelease((Keys)(System.Convert.ToInt32(emuString[i]) - '0' + 96));
                        }
                        else
                        {
                            // The character code is used directly as the virtual key, so 'A' (65)
                            // sends Keys.A.
                            SendInputKeyPressAndRelease((Keys)System.Convert.ToInt32(emuString[i]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// キーの押下と解放を SendInput で送る
        /// </summary>
        /// <param name="key">仮想キー</param>
        private void SendInputKeyPressAndRelease(Keys key)
        {
            Input[] inputs = new Input[2];
            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i].Type = 1; // INPUT_KEYBOARD
                inputs[i].ui.Keyboard.VirtualKey = (short)key;
                inputs[i].ui.Keyboard.ScanCode = (short)NativeMethods.MapVirtualKey((int)key, MAPVK_VK_TO_VSC);
                // The first element presses the key and the second releases it, and both go out in
                // one SendInput call.
                inputs[i].ui.Keyboard.Flags = (i == 0) ? 0 : KEYEVENTF_KEYUP;
            }
            // SendInput requires cbSize to equal the size of one INPUT structure.
            NativeMethods.SendInput(inputs.Length, inputs, Marshal.SizeOf(typeof(Input)));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            DeviceSettingForm deviceForm = new DeviceSettingForm(-1);
            deviceForm.ShowDialog();

            if (deviceForm.UpdateSetingID != -1)
            {
                DispReaders(deviceForm.UpdateSetingID);
            }
        }

        private void listViewReaders_DoubleClick(object sender, EventArgs e)
        {
            if (_running)
            {
                return;
            }
            if (listViewReaders.SelectedIndices.Count == 0)
            {
                return;
            }

            DeviceSettingForm deviceForm = new DeviceSettingForm(int.Parse(listViewReaders.Items[listViewReaders.SelectedIndices[0]].Text));
            deviceForm.ShowDialog();

            if (deviceForm.UpdateSetingID != -1)
            {
                DispReaders(deviceForm.UpdateSetingID);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window only minimizes it, and MainForm_Resize then hides it. A real
            // close happens only after the exit menu sets _applicationStop.
            if (_applicationStop == false)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
                return;
            }
            _actionManager.Stop();
            if (_running)
            {
                foreach (ClientWorker item in _client)
                {
                    item.Stop();
                }
                listnerAlive = false;
                // As when stopping from the menu, setting ListenEvent releases Listen so Join can
                // return.
                ListenEvent.Set();
                listenThread.Join();
                listenThread = null;
                RAPI.Stop();
            }
        }

        private void DispReaders(int settingID)
        {
            CollectorDataSet.SettingRow settingRow = Program.settingDT.FindBySettingID(settingID);
            CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID(settingRow.DeviceID);

            ListViewItem item;
            if (listViewReaders.Items.ContainsKey(settingID.ToString()))
            {
                item = listViewReaders.Items[settingID.ToString()];
            }
            else
            {
                // List items are keyed by the setting ID text, and the ContainsKey check above
                // keeps one worker per setting.
                item = listViewReaders.Items.Add(settingID.ToString(), settingID.ToString(), -1);
                ClientWorker worker = null;
                // DeviceID 0 gets a Bluetooth worker and becomes the reader that TestForm uses.
                if (settingRow.DeviceID == 0)
                {
                    worker = new BluetoothClientWorker(settingID, settingID, 34);
                    TestForm.ReaderID = settingID;
                }
                else
                {
                    worker = ClientWorker.GetClientWorker(settingID, settingID);
                }

                worker.Connected += new ReaderLibrary.TagEventHandler(reader_Connected);
                worker.Disconnected += new ReaderLibrary.TagEventHandler(reader_Disconnected);
                worker.FindTag += new ReaderLibrary.TagEventHandler(reader_FindTag);
                worker.LostTag += new ReaderLibrary.TagEventHandler(reader_LostTag);
                _client.Add(worker);
                item.Tag = worker;
                // The three extra subitems make index 2 the device name and index 3 the state.
                item.SubItems.Add("");
                item.SubItems.Add("");
                item.SubItems.Add("");
            }

            // The name, the state and ChangeSetting below run for both new and existing items.
            item.SubItems[2].Text = deviceRow.DeviceName;
            if (settingRow.DeviceEnabled)
            {
                if (((ClientWorker)item.Tag).IsConnected)
                {
                    item.SubItems[3].Text = "接続";
                }
                else
                {
                    item.SubItems[3].Text = "切断";
                }
            }
            else
            {
                item.SubItems[3].Text = "無効";
            }

            ((ClientWorker)item.Tag).ChangeSetting(settingRow);
        }

        private delegate void LogEventHandler(String log);
        public void Log(String log)
        {
            if (_applicationStop == true)
            {
                return;
            }
            // Calls from worker threads are marshalled onto the UI thread and re-enter this method
            // there.
            if (InvokeRequired)
            {
                this.Invoke(new LogEventHandler(Log), new object[] { log });
                return;
            }

            listBoxLog.Items.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + log);
            // At most 100 lines are kept, and the oldest is dropped first.
            if (listBoxLog.Items.Count > 100)
            {
                listBoxLog.Items.RemoveAt(0);
            }
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
        }

        private void reader_Disconnected(object sender, TagEventArgs e)
        {
            if (_applicationStop == true)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new ReaderLibrary.TagEventHandler(reader_Disconnected), new object[] { sender, e });
                return;
            }

            // Indexing by key returns null for an unknown reader number, so such readers are only
            // logged.
            ListViewItem item = listViewReaders.Items[e.ReaderNo.ToString()];

            if (item != null)
            {
                item.SubItems[3].Text = "切断";
            }

            Log(e.ReaderNo.ToString() + " 切断");
        }
        private void reader_Connected(object sender, TagEventArgs e)
        {
            if (_applicationStop == true)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new ReaderLibrary.TagEventHandler(reader_Connected), new object[] { sender, e });
                return;
            }

            ListViewItem item = listViewReaders.Items[e.ReaderNo.ToString()];

            if (item != null)
            {
                item.SubItems[3].Text = "接続";
            }

            Log(e.ReaderNo.ToString() + " 接続");
        }

        private void reader_FindTag(object sender, TagEventArgs e)
        {
            if (_applicationStop == true)
            {
                return;
            }

            _actionManager.AddActionItem(e);

            Log(e.ReaderNo.ToString() + " 受信 " + e.TagID + " " + e.AntennaNo.ToString());
        }
        private void reader_LostTag(object sender, TagEventArgs e)
        {
            if (_applicationStop == true)
            {
                return;
            }

            Log(e.ReaderNo.ToString() + " LOST " + e.TagID + " " + e.AntennaNo.ToString());
        }

        private void 開始ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_running == true)
            {
                foreach (ClientWorker item in _client)
                {
                    item.Stop();
                }
                listnerAlive = false;
                // Setting ListenEvent after clearing listnerAlive releases the wait in Listen, so
                // Join returns.
                ListenEvent.Set();
                listenThread.Join();
                listenThread = null;
                RAPI.Stop();

                button1.Enabled = true;
                button2.Enabled = true;
                button3.Enabled = true;

                notifyIcon1.Text = "停止しています。";
                contextMenuStrip1.Items[0].Text = "開始";
                button5.Text = "開始";
                _running = false;
            }
            else
            {
                foreach (ListViewItem item in listViewReaders.Items)
                {
                    // Only enabled workers with a nonzero DeviceID are started here.
                    if (Program.settingDT.FindBySettingID(int.Parse(item.Text)).DeviceID != 0)
                    {
                        if (Program.settingDT.FindBySettingID(int.Parse(item.Text)).DeviceEnabled)
                        {
                            ((ClientWorker)item.Tag).Start();
                        }
                    }
                }
                listnerAlive = true;
                listenThread = new Thread(Listen);
                listenThread.IsBackground = true;
                listenThread.Start();
                RAPI.Start();

                // Setting edits are disabled while running, and the double-click handler checks
                // _running for the same reason.
                button1.Enabled = false;
                button2.Enabled = false;
                button3.Enabled = false;

                notifyIcon1.Text = "動作しています。";
                contextMenuStrip1.Items[0].Text = "停止";
                button5.Text = "停止";
                _running = true;
            }
        }

        private bool ConnectClient(string name, Socket worker)
        {
            // This shares _lock with ConnectReader, so two accepted sockets are never matched
            // against _client at the same time.
            lock (_lock)
            {
                foreach (ClientWorker client in _client)
                {
                    if (client == null)
                    {
                        continue;
                    }
                    if (client.Type == ClientType.WLAN)
                    {
                        if (client.ClientID.ToString().Equals(name))
                        {
                            // A second connection for a name that is already connected is refused
                            // with NG.
                            if (client.IsConnected == true)
                            {
                                return false;
                            }
                            ((WLANClientWorker)client).SetSocket(worker);
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private bool ConnectReader(Socket worker)
        {
            lock (_lock)
            {
                foreach (ClientWorker client in _client)
                {
                    if (client != null && client.Type == ClientType.LAN && client.IsConnected == false)
                    {
                        HUM1900 reader = ((LANClientWorker)client)._reader as HUM1900;
                        // The socket is offered to each disconnected LAN worker in turn, and the
                        // first HUM1900 whose Connect accepts it keeps it.
                        if (reader != null && reader.Connect(worker))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private void Listen()
        {
            // Only one accept is pending at a time. The loop waits until OnAccept or a stop sets
            // ListenEvent.
            while (listnerAlive)
            {
                ListenEvent.Reset();
                listener.BeginAccept(new AsyncCallback(OnAccept), null);
                ListenEvent.WaitOne();
            }
        }

        private void OnAccept(IAsyncResult ar)
        {
            // Callbacks that arrive after a stop are ignored.
            if (!listnerAlive)
            {
                return;
            }
            try
            {
                // This wakes Listen before the connection is handled, so the next BeginAccept is
                // posted while this callback is still reading from the peer.
                ListenEvent.Set();
                Socket worker = listener.EndAccept(ar);

                // LAN 接続の HUM1900 はリーダー側から接続してくる
                if (ConnectReader(worker))
                {
                    return;
                }

                // Only connections that no LAN reader took are read as a WLAN handshake.
                Boolean bConnect = false;

                if (worker.Connected)
                {
                    Boolean bChk = worker.Poll(10000000, SelectMode.SelectRead);
                    string strCid = "";
                    int iRcvAmari = 0;
                    byte[] rcvbuff = new byte[1025];
                    // Reading stops when the terminator "<manica-data-end>" arrives, when the peer
                    // closes, or after 10 seconds with nothing to read (Poll takes microseconds).
                    while (bChk)
                    {
                        int rcvlen = worker.Receive(rcvbuff, iRcvAmari, 1024, SocketFlags.None);
                        if (rcvlen > 0)
                        {
                            rcvlen += iRcvAmari;
                            // Text arrives as UTF-16, two bytes per character, so an odd trailing
                            // byte is held back. With 7 bytes received, 6 are decoded and the
                            // seventh moves to rcvbuff[0]. The next Receive writes after it at
                            // offset 1, and the 1025-byte buffer leaves room for that byte plus
                            // 1024 new ones.
                            if (rcvlen % 2 == 1)
                            {
                                iRcvAmari = 1;
                                rcvlen--;
                            }
                            else
                            {
                                iRcvAmari = 0;
                            }
                            strCid += System.Text.Encoding.Unicode.GetString(rcvbuff, 0, rcvlen);
                            if (iRcvAmari == 1)
                            {
                                rcvbuff[0] = rcvbuff[rcvlen];
                            }
                            if (strCid.IndexOf("<manica-data-end>") != -1)
                            {
                                bChk = false;
                            }
                            else
                            {
                                bChk = worker.Poll(10000000, SelectMode.SelectRead);
                            }
                        }
                        else
                        {
                            bChk = false;
                        }
                    }
                    if (strCid.IndexOf("<manica-data-end>") != -1)
                    {
                        // The expected message is "MANICACollector <name>". The second
                        // space-separated token is matched against a WLAN worker's ClientID.
                        string[] strResult = strCid.Replace("<manica-data-end>", "").Split(new char[] { ' ' });
                        if (strResult.Length > 1 && strResult[0].Equals("MANICACollector"))
                        {
                            bConnect = ConnectClient(strResult[1], worker);
                        }
                    }
                    // The reply uses the same UTF-16 framing and terminator. On OK the socket
                    // stays open and belongs to the worker. On NG it is closed here.
                    if (bConnect)
                    {
                        byte[] sendbyte = System.Text.Encoding.Unicode.GetBytes("Result:OK<manica-data-end>");
                        worker.Send(sendbyte);
                    }
                    else
                    {
                        byte[] sendbyte = System.Text.Encoding.Unicode.GetBytes("Result:NG<manica-data-end>");
                        worker.Send(sendbyte);
                        worker.Close();
                    }

                }
            }
            catch (Exception)
            {

            }
        }



        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Visible = false;
            }
        }

        private void 設定ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Visible = true;
            ShowInTaskbar = true;

            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
                this.Activate();
            }
        }

        private void 終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This is set first so the reader and log handlers drop events that arrive during
            // shutdown instead of invoking onto a closing form.
            _applicationStop = true;
            TestForm.Running = false;
         
            _testForm.Close();
            // トレイアイコンを消してから閉じる (残ったアイコンは終了を妨げる)
            notifyIcon1.Visible = false;
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (listViewReaders.SelectedItems.Count == 0)
            {
                return;
            }

            if (MessageBox.Show(listViewReaders.SelectedItems[0].SubItems[2].Text + "を削除します。よろしいですか？", "削除", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Program.settingDT.FindBySettingID(int.Parse(listViewReaders.SelectedItems[0].Text)).Delete();
                // AcceptChanges commits the deletion before SaveSettings writes the table.
                Program.settingDT.AcceptChanges();
                Program.SaveSettings();
                listViewReaders.SelectedItems[0].Remove();
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            DeviceCodeForm deviceCodeForm = new DeviceCodeForm();
            deviceCodeForm.ShowDialog();

            if (deviceCodeForm.SelectDevice != -1)
            {
                CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID(deviceCodeForm.SelectDevice);
                deviceRow.Valid = true;
                string code = Program.GetDeviceCode(deviceRow.DeviceName);

                CollectorDataSet.DeviceCodeRow deviceCodeRow = null;
                foreach (CollectorDataSet.DeviceCodeRow item in Program.deviceCodeDT)
                {
                    if (item.Code.Equals(code))
                    {
                        deviceCodeRow = item;
                    }
                }

                // An earlier row for the same device code is removed before the new one is added,
                // so each code keeps one row.
                if (deviceCodeRow != null)
                {
                    Program.deviceCodeDT.RemoveDeviceCodeRow(deviceCodeRow);
                }

                MessageBox.Show("新しいデバイス " + deviceRow.DeviceName + " が追加されました。", "デバイス追加", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The license code stays empty unless the form is in license mode.
                CollectorDataSet.DeviceCodeRow row = Program.deviceCodeDT.AddDeviceCodeRow(
                        Program.GetDeviceCode(deviceRow.DeviceName),
                        Program.GetValidationCode(deviceRow.DeviceName, 0),
                        Program.GetActivationCode(deviceRow.DeviceID, deviceRow.DeviceName),
                        "");

                if (deviceCodeForm.LicenseMode == true)
                {
                    row.LicenseCode = Program.GetLicenseCode(deviceRow.DeviceID, deviceRow.DeviceName);
                }
                Program.SaveDeviceCode();

                // The entry is updated or added, so adding a device again does not throw on a
                // duplicate key.
                if (Program.licenseList.ContainsKey(deviceRow.DeviceID))
                {
                    Program.licenseList[deviceRow.DeviceID] = Program.LicenseValue(deviceRow.DeviceID, deviceRow.DeviceName, row.ValidationCode, row.LicenseCode);
                }
                else
                {
                    Program.licenseList.Add(deviceRow.DeviceID, Program.LicenseValue(deviceRow.DeviceID, deviceRow.DeviceName, row.ValidationCode, row.LicenseCode));
                }
            }

            deviceCodeForm.Close();
        }

        private void buttonDetail_Click(object sender, EventArgs e)
        {
            // Collapsed means the client area ends at the top of the log list.
            if (ClientSize.Height == listBoxLog.Location.Y)
            {
                this.Size = new Size(this.Size.Width, 490);
                buttonDetail.Text = "ログ表示 <<";
            }
            else
            {
                ClientSize = new Size(ClientSize.Width, listBoxLog.Location.Y);
                buttonDetail.Text = "ログ表示 >>";
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            _clientUtil.SetConfigBoolValue("AutoStart", checkBox1.Checked);
            // Each change is written to client.config at once.
            _clientUtil.SaveSetting();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // The test form opens only when the test reader has a list item and its state is not
            // disabled.
            if (listViewReaders.Items.ContainsKey(TestForm.ReaderID.ToString()) &&
                listViewReaders.Items[TestForm.ReaderID.ToString()].SubItems[3].Text != "無効")
            {
                _testForm.StartPosition = FormStartPosition.Manual;
                // The test form is placed against the right edge of the main window.
                _testForm.Location = new Point(this.Location.X + this.Width, this.Location.Y);
                TestForm.Start = true;
                _testForm.Show();
            }
            else
            {
                MessageBox.Show("テストリーダが追加されていないか、無効です。", "読み取りテストリーダを追加してください。");
            }
        }

        private void listBoxLog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (listBoxLog.SelectedIndex < 0)
            {
                return;
            }
            // Ctrl+C copies the selected log line.
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.C)
            {
                Clipboard.SetText(listBoxLog.SelectedItem.ToString());
            }
        }

        private void button5_Click(object sender, EventArgs e)
        {
            開始ToolStripMenuItem.PerformClick();
        }

    }
}
