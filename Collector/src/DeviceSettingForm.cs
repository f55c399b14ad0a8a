/*
 * Edits one setting row. A setting ID of -1 starts a new detached row filled with defaults; any
 * other ID edits the matching row of Program.settingDT in place. The constructor copies the row
 * into the controls and collapses the advanced area. On OK the inputs are checked, written back
 * into the row, the row is added if new, and the table is accepted and saved; the ID is then left
 * in UpdateSetingID for the caller. The device list shows only valid devices and is owner-drawn
 * from Program.licenseList, which also decides whether the license button shows. Double-clicking
 * an embedded item inserts it into whichever of the SQL, process or webhook boxes was left last.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace Collector
{
    public partial class DeviceSettingForm : Form
    {
        /// <summary>
        /// -1 marks a new setting; buttonOK_Click reads it to decide whether the row must be added
        /// to the table.
        /// </summary>
        private int _settingID;
        /// <summary>
        /// For an existing setting this is the live row in Program.settingDT, so every assignment
        /// to it changes the table directly.
        /// </summary>
        private CollectorDataSet.SettingRow _settingRow;

        // 埋め込み項目のクリックでダブルクリックされたときに反映するTextBox
        private TextBox _currentTextBox;

        /// <summary>
        /// InitializeComponent must run first because the rest of the constructor fills controls it
        /// creates. Any ID other than -1 must exist in Program.settingDT, since the row returned by
        /// FindBySettingID is used without a null check.
        /// </summary>
        public DeviceSettingForm(int settingID)
        {
            this.InitializeComponent();

            this._settingID = settingID;

            // 項目の読み込み

            // デフォルト
            if (this._settingID == -1)
            {
                // NewSettingRow only creates the row and does not add it to the table, so
                // cancelling a new setting leaves the table unchanged.
                this._settingRow = Program.settingDT.NewSettingRow();
                this._settingRow.DeviceEnabled = false;
                this._settingRow.DeviceID = 1;
                this._settingRow.COMPort = 0;
                this._settingRow.IPAddress = "";
                // Power is 1-based while comboBoxPower is 0-based, so 10 becomes index 9, which is
                // the entry "10".
                this._settingRow.Power = 10;
                this._settingRow.Polling = 500;
                this._settingRow.EnabledSound = false;
                this._settingRow.EnabledKeyEmulate = false;
                this._settingRow.KeyEmulateAddCode = 0;
                this._settingRow.EnabledOutputFile = false;
                this._settingRow.OutputDirectory = "";
                this._settingRow.OutputFileName = "";
                this._settingRow.OutputEachDay = true;
                this._settingRow.EnabledSQL = false;
                this._settingRow.ConnectString = "";
                this._settingRow.SQL = "";
                this._settingRow.EnabledProcess = false;
                this._settingRow.Domain = "";
                this._settingRow.UserID = "";
                this._settingRow.Password = "";
                this._settingRow.ProcessString = "";
            }
            // 設定行の読み込み
            else
            {
                // Because this is the stored row itself, the null defaults filled in below land in
                // the table as soon as the form opens, whichever button then closes it.
                this._settingRow = Program.settingDT.FindBySettingID(this._settingID);
            }

            // 後方互換性のためにNullの場合はここで初期化
            if (this._settingRow.IsEnabledWebhookNull())
            {
                // Filling these columns here lets the rest of the form read them without IsNull
                // checks.
                this._settingRow.EnabledWebhook = false;
            }
            if (this._settingRow.IsWebProtocolNull())
            {
                this._settingRow.WebProtocol = 0;
            }
            if (this._settingRow.IsWebStringNull())
            {
                this._settingRow.WebString = "";
            }
            if (this._settingRow.IsRSSINull())
            {
                this._settingRow.RSSI = 0;
            }
            if (this._settingRow.IsEnabledTriggerNull())
            {
                // Unlike the other late-added columns, the trigger defaults to on.
                this._settingRow.EnabledTrigger = true;
            }

            // 高度な設定のクローズ
            this.ClientSize = new Size(this.ClientSize.Width, this.checkBoxSQL.Location.Y);

            // 各項目への代入

            // デバイスを有効にするか
            this.checkBoxEnabled.Checked = this._settingRow.DeviceEnabled;

            // デバイスリスト（Validがオンのもの）
            this.listBoxDevice.DisplayMember = "DeviceName";
            // DataSource is a DataRow array from Select, so each item is a DeviceRow
            // (listBoxDevice_DrawItem casts it), and SelectedValue yields the int DeviceID.
            this.listBoxDevice.ValueMember = "DeviceID";
            this.listBoxDevice.DataSource = Program.deviceDT.Select("Valid = True");

            // 選択しているデバイスをセット
            if (!this._settingRow.IsDeviceIDNull())
            {
                // When this changes the selection, listBoxDevice_SelectedIndexChanged runs and
                // sets the per-device enabled states.
                this.listBoxDevice.SelectedValue = this._settingRow.DeviceID;
            }

            // COMポートの選択リストを作成
            foreach (string portName in SerialPort.GetPortNames())
            {
                // Names that are not "COM" plus digits lose their last character once. For
                // example, "COM12x" becomes "COM12"; "COM3" is left alone because "3" parses.
                string sPortName = portName;
                int comport;
                if (sPortName.Length > 1 && !int.TryParse(sPortName.Replace("COM", ""), out comport))
                {
                    sPortName = sPortName.Substring(0, sPortName.Length - 1);
                }

                // Names that still do not parse are skipped, so every combo item is "COM" plus a
                // number. That is why buttonOK_Click can use int.Parse on the selected item.
                if (!int.TryParse(sPortName.Replace("COM", ""), out comport))
                {
                    continue;
                }

                this.comboBoxComPort.Items.Add(sPortName);

                // 選択しているCOMポートも自動入力
                if (!this._settingRow.IsCOMPortNull() && comport == this._settingRow.COMPort)
                {
                    // Selects the item just added when its number equals the stored COMPort; the
                    // default 0 selects nothing unless a port number parses to 0.
                    this.comboBoxComPort.SelectedIndex = this.comboBoxComPort.Items.Count - 1;
                }
            }

            // 選択しているIPをセット
            this.textBoxIPAddress.Text = this._settingRow.IPAddress;

            // 出力
            this.comboBoxPower.SelectedIndex = this._settingRow.Power - 1;

            // ポーリング間隔
            this.textBoxPolling.Text = this._settingRow.Polling.ToString();

            // RSSIの閾値
            this.textBoxRSSI.Text = this._settingRow.RSSI.ToString();

            // トリガ
            this.checkBoxTrigger.Checked = this._settingRow.EnabledTrigger;

            // サウンド
            this.checkBoxSound.Checked = this._settingRow.EnabledSound;

            // キーエミュレート
            this.checkBoxKeyEmulate.Checked = this._settingRow.EnabledKeyEmulate;
            // The add code is stored as the combo index, 0 to 6, and written back the same way.
            this.comboBoxKeyEmulateAddCode.SelectedIndex = this._settingRow.KeyEmulateAddCode;

            // ファイル出力
            this.checkBoxOutputFile.Checked = this._settingRow.EnabledOutputFile;
            this.textBoxDir.Text = this._settingRow.OutputDirectory;
            this.textBoxFileName.Text = this._settingRow.OutputFileName;
            this.checkBoxEachDay.Checked = this._settingRow.OutputEachDay;

            // SQLの発行
            this.checkBoxSQL.Checked = this._settingRow.EnabledSQL;
            this.textBoxConnectString.Text = this._settingRow.ConnectString;
            this.textBoxSQL.Text = this._settingRow.SQL;

            // プロセスの起動
            this.checkBoxProcess.Checked = this._settingRow.EnabledProcess;
            this.textBoxDomain.Text = this._settingRow.Domain;
            this.textBoxUser.Text = this._settingRow.UserID;
            this.textBoxPassword.Text = this._settingRow.Password;
            this.textBoxProcess.Text = this._settingRow.ProcessString;

            // Webフック
            this.checkBoxWebhook.Checked = this._settingRow.EnabledWebhook;
            // WebProtocol is the combo index: 0 for the first entry, 1 for the second.
            this.comboBoxHttp.SelectedIndex = this._settingRow.WebProtocol;
            this.textBoxWebhook.Text = this._settingRow.WebString;
        }

        /// <summary>
        /// 更新時に必要な設定ID（保存後に代入される）
        /// </summary>
        public int UpdateSetingID = -1;

        /// <summary>
        /// The license button is hidden first, so it stays hidden when the handler returns early
        /// because nothing is selected.
        /// </summary>
        private void listBoxDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.buttonLicense.Visible = false;

            if (this.listBoxDevice.SelectedIndex < 0)
            {
                return;
            }

            CollectorDataSet.DeviceRow deviceRow = Program.deviceDT.FindByDeviceID((int)this.listBoxDevice.SelectedValue);

            // 接続方法
            this.labelConnectMethod.Text = deviceRow.ConnectMethod;

            // COMポートの有効・無効
            this.comboBoxComPort.Enabled = deviceRow.EnabledComPort;

            // IPアドレスの有効・無効
            this.textBoxIPAddress.Enabled = deviceRow.EnabledIPAddress;

            // 出力の有効・無効
            this.comboBoxPower.Enabled = deviceRow.EnabledPower;

            // ポーリング間隔の有効・無効
            this.textBoxPolling.Enabled = deviceRow.EnabledPolling;

            // RSSIの有効・無効
            this.textBoxRSSI.Enabled = deviceRow.EnableRSSI;

            // トリガの有効・無効
            this.checkBoxTrigger.Enabled = deviceRow.EnableTrigger;

            // 機能制限
            int days = -1;
            // Program.licenseList maps a DeviceID to a day count. A device without an entry counts
            // as -1 (unrestricted); any entry, including 99, shows the license button.
            if (Program.licenseList.ContainsKey(deviceRow.DeviceID))
            {
                days = Program.licenseList[deviceRow.DeviceID];
            }

            // 機能制限中であればライセンスを再認証させる
            this.buttonLicense.Visible = !(days == -1);
        }

        private void buttonConnectString_Click(object sender, EventArgs e)
        {
            // PromptNew opens the data link dialog and gives null when no connection is built; in
            // that case the connection string box keeps its text.
            ADODB.Connection connection = (ADODB.Connection)new MSDASC.DataLinksClass().PromptNew();

            if (connection != null)
            {
                this.textBoxConnectString.Text = connection.ConnectionString;
            }
        }

        /// <summary>
        /// The form counts as collapsed when its client height equals checkBoxSQL's top, the height
        /// the constructor sets. Expanding sets the outer height to 650, so the heights differ and
        /// the next click collapses the form again.
        /// </summary>
        private void buttonDetail_Click(object sender, EventArgs e)
        {
            if (this.ClientSize.Height == this.checkBoxSQL.Location.Y)
            {
                this.Size = new Size(this.Size.Width, 650);
                this.buttonDetail.Text = "高度な設定 <<";
            }
            else
            {
                this.ClientSize = new Size(this.ClientSize.Width, this.checkBoxSQL.Location.Y);
                this.buttonDetail.Text = "高度な設定 >>";
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The dialog result hides the form, not closes it, so the caller can still read
            // UpdateSetingID. That field is only set by OK. (Mono re-enables the caller only
            // when a dialog ends this way, not through Hide.)
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The checks run in order (device selected, polling numeric, RSSI numeric), and the first
        /// failure shows a message and returns before the row is touched. Passing TryParse means
        /// the int.Parse calls below cannot throw.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // デバイスを選択していない場合
            if (this.listBoxDevice.SelectedIndex == -1)
            {
                MessageBox.Show("デバイスが選択されていません。", "デバイス選択");
                return;
            }

            // ポーリング間隔が数値でない場合
            int value;
            if (!int.TryParse(this.textBoxPolling.Text, out value))
            {
                MessageBox.Show("ポーリング間隔は数値を入力してください。", "ポーリング間隔");
                return;
            }

            // RSSIの閾値が数値でない場合
            if (!int.TryParse(this.textBoxRSSI.Text, out value))
            {
                MessageBox.Show("RSSIの閾値は数値を入力してください。", "RSSIの閾値");
                return;
            }

            // 値セット

            // デバイスを有効にするか
            this._settingRow.DeviceEnabled = this.checkBoxEnabled.Checked;

            // 選択しているデバイス
            this._settingRow.DeviceID = (int)this.listBoxDevice.SelectedValue;

            // 選択しているCOMポート
            this._settingRow.COMPort = 0;
            if (this.comboBoxComPort.SelectedIndex != -1)
            {
                // COMPort stays 0 when no port is selected; otherwise "COM7" is stored as 7.
                this._settingRow.COMPort = int.Parse(this.comboBoxComPort.Text.Replace("COM", ""));
            }

            // 選択しているIP
            this._settingRow.IPAddress = this.textBoxIPAddress.Text.Replace(" ", "");

            // 出力
            this._settingRow.Power = this.comboBoxPower.SelectedIndex + 1;

            // ポーリング間隔
            this._settingRow.Polling = int.Parse(this.textBoxPolling.Text);

            // RSSIの閾値
            this._settingRow.RSSI = int.Parse(this.textBoxRSSI.Text);

            // トリガ
            this._settingRow.EnabledTrigger = this.checkBoxTrigger.Checked;

            // サウンド
            this._settingRow.EnabledSound = this.checkBoxSound.Checked;

            // キーエミュレート
            this._settingRow.EnabledKeyEmulate = this.checkBoxKeyEmulate.Checked;
            // -1 is stored when no entry is selected.
            this._settingRow.KeyEmulateAddCode = this.comboBoxKeyEmulateAddCode.SelectedIndex;

            // ファイル出力
            this._settingRow.EnabledOutputFile = this.checkBoxOutputFile.Checked;
            this._settingRow.OutputDirectory = this.textBoxDir.Text;
            this._settingRow.OutputFileName = this.textBoxFileName.Text;
            this._settingRow.OutputEachDay = this.checkBoxEachDay.Checked;

            // SQLの発行
            this._settingRow.EnabledSQL = this.checkBoxSQL.Checked;
            this._settingRow.ConnectString = this.textBoxConnectString.Text;
            this._settingRow.SQL = this.textBoxSQL.Text;

            // プロセスの起動
            this._settingRow.EnabledProcess = this.checkBoxProcess.Checked;
            this._settingRow.Domain = this.textBoxDomain.Text;
            this._settingRow.UserID = this.textBoxUser.Text;
            this._settingRow.Password = this.textBoxPassword.Text;
            this._settingRow.ProcessString = this.textBoxProcess.Text;

            // Webフック
            this._settingRow.EnabledWebhook = this.checkBoxWebhook.Checked;
            this._settingRow.WebProtocol = this.comboBoxHttp.SelectedIndex;
            this._settingRow.WebString = this.textBoxWebhook.Text;

            // 新規設定なら行追加
            if (this._settingID == -1)
            {
                // Only a new row needs adding; an existing row is already in the table and was
                // changed in place above.
                Program.settingDT.AddSettingRow(this._settingRow);
            }

            // 設定保存
            Program.settingDT.AcceptChanges();
            // AcceptChanges runs first so the table is in its accepted state when
            // Program.SaveSettings is called.
            Program.SaveSettings();

            // 画面更新のための設定ID取得
            this.UpdateSetingID = this._settingRow.SettingID;

            // Setting DialogResult ends the modal dialog, and the caller can then read
            // UpdateSetingID, which only this path sets.
            this.DialogResult = DialogResult.OK;
        }

        private void buttonOutputDir_Click(object sender, EventArgs e)
        {
            // The dialog starts at the desktop root with "C:" preselected; textBoxDir changes only
            // when the user confirms with OK.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "フォルダを指定してください。";
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
            folderBrowserDialog.SelectedPath = "C:";
            folderBrowserDialog.ShowNewFolderButton = true;

            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                // テキストボックスに表示する
                this.textBoxDir.Text = folderBrowserDialog.SelectedPath;
            }
        }


        /// <summary>
        /// Leaving a box records it as the insertion target. Double-clicking listBox2 takes focus
        /// away from that box, so the target is the box the user was last typing in.
        /// </summary>
        private void textBoxSQL_Leave(object sender, EventArgs e)
        {
            this._currentTextBox = this.textBoxSQL;
        }

        private void textBoxProcess_Leave(object sender, EventArgs e)
        {
            this._currentTextBox = this.textBoxProcess;
        }

        private void listBox2_DoubleClick(object sender, EventArgs e)
        {
            if (this._currentTextBox != null && listBox2.SelectedItem != null)
            {
                // The item is inserted at the caret position the box kept after losing focus,
                // without replacing selected text. For example, text "AB" with SelectionStart 1
                // and item "[HHMM]" gives "A[HHMM]B".
                this._currentTextBox.Text = this._currentTextBox.Text.Substring(0, this._currentTextBox.SelectionStart)
                    + listBox2.SelectedItem.ToString()
                    + this._currentTextBox.Text.Substring(this._currentTextBox.SelectionStart);
            }
        }

        private void textBoxWebhook_Leave(object sender, EventArgs e)
        {
            this._currentTextBox = this.textBoxWebhook;
        }

        /// <summary>
        /// Owner drawing is needed to tint each device by license state. An index below zero
        /// arrives when there is no item to draw.
        /// </summary>
        private void listBoxDevice_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            CollectorDataSet.DeviceRow deviceRow = (CollectorDataSet.DeviceRow)this.listBoxDevice.Items[e.Index];

            Color backcolour = e.BackColor;

            // 機能制限
            int days = -1;
            if (Program.licenseList.ContainsKey(deviceRow.DeviceID))
            {
                days = Program.licenseList[deviceRow.DeviceID];
            }
            // 99 draws a red row labelled as disabled, any other count draws a light blue row with
            // the days left, and -1 keeps the system back color.
            if (days != -1)
            {
                if (days == 99)
                {
                    backcolour = Color.Red;
                }
                else
                {
                    backcolour = Color.LightBlue;
                }
            }

            //文字列は濃い灰色で表示する
            SolidBrush brs = new SolidBrush(Color.FromArgb(32, 32, 32));

            //背景色を変更した、新しいDrawItemEventArgsオブジェクトを作成する
            e = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State, e.ForeColor, backcolour);

            //作成したDrawItemEventArgsクラスのDrawBackgroundメソッドは、
            //BackColorプロパティで指定した色の背景が描画されるようになっている
            e.DrawBackground();

            if (days != -1)
            {
                if (days == 99)
                {
                    e.Graphics.DrawString(deviceRow.DeviceName + " (無効)", e.Font, brs, e.Bounds, StringFormat.GenericDefault);
                }
                else
                {
                    // The day count is read from Program.licenseList again, giving the same value
                    // as days.
                    e.Graphics.DrawString(deviceRow.DeviceName + " (残り" + Program.licenseList[deviceRow.DeviceID].ToString() + "日)", e.Font, brs, e.Bounds, StringFormat.GenericDefault);
                }
            }
            else
            {
                e.Graphics.DrawString(deviceRow.DeviceName, e.Font, brs, e.Bounds, StringFormat.GenericDefault);
            }


            e.DrawFocusRectangle();
        }

        /// <summary>
        /// The button only shows while a device is selected, so the SelectedValue cast has a
        /// DeviceID to work with.
        /// </summary>
        private void buttonLicense_Click(object sender, EventArgs e)
        {
            // ライセンス認証画面
            LicenseForm licenseForm = new LicenseForm((int)this.listBoxDevice.SelectedValue);

            licenseForm.ShowDialog();

            // Repainting the list makes listBoxDevice_DrawItem pick up any license change made in
            // the modal form.
            this.listBoxDevice.Refresh();
        }

    }
}
