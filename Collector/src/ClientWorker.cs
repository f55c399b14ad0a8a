/*
 * Wraps the different ways a reader can connect behind one ClientWorker type, which raises
 * Connected, Disconnected, FindTag and LostTag with TagEventArgs. GetClientWorker reads the
 * setting and device rows and picks a subclass from the device's ConnectMethod text. The serial
 * and LAN workers drive a ReaderBase with a ReaderParameter built from the setting and forward its
 * events. The WLAN worker parses text commands arriving on a socket passed to SetSocket, and the
 * ActiveSync worker follows RAPI connection events. Callers subscribe to the events and then call
 * Start and Stop, which do nothing unless overridden.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using ReaderLibrary;

namespace Collector
{
    /// <summary>
    /// リーダーの接続方法
    /// </summary>
    public enum ClientType
    {
        NONE,
        Bluetooth,
        LAN,
        WLAN
    }

    /// <summary>
    /// Base worker with no connection of its own: IsConnected is false, and Start, Stop and
    /// ChangeSetting do nothing unless overridden. Subclasses raise events through the On methods,
    /// which do nothing when there are no subscribers and pass this worker as the sender.
    /// </summary>
    public class ClientWorker
    {
        public event TagEventHandler Connected;
        public event TagEventHandler Disconnected;
        public event TagEventHandler FindTag;
        public event TagEventHandler LostTag;

        protected int _clientID;
        protected ClientType _clientType;

        /// <summary>
        /// Maps command names to command objects; only the WLAN worker fills it.
        /// </summary>
        protected System.Collections.Hashtable _commandList = new System.Collections.Hashtable();

        public ClientWorker(int clientID)
        {
            _clientID = clientID;
            _clientType = ClientType.NONE;
            _commandList.Clear();
        }

        protected void OnConnect(TagEventArgs e)
        {
            if (Connected != null)
            {
                Connected(this, e);
            }
        }
        protected void OnDisconnect(TagEventArgs e)
        {
            if (Disconnected != null)
            {
                Disconnected(this, e);
            }
        }
        protected void OnFindTag(TagEventArgs e)
        {
            if (FindTag != null)
            {
                FindTag(this, e);
            }
        }
        protected void OnLostTag(TagEventArgs e)
        {
            if (LostTag != null)
            {
                LostTag(this, e);
            }
        }

        public int ClientID { get { return _clientID; } }
        public ClientType Type { get { return _clientType; } }

        public virtual bool IsConnected { get { return false; } }

        public virtual void Start() { }
        public virtual void Stop() { }

        public virtual void ChangeSetting(CollectorDataSet.SettingRow set) {}

        /// <summary>
        /// settingID selects the setting row, and its DeviceID selects the device row. The device's
        /// ConnectMethod text decides the subclass: COM接続 gives BluetoothClientWorker, and unknown
        /// text returns null.
        /// </summary>
        public static ClientWorker GetClientWorker(int clientID, int settingID)
        {
            CollectorDataSet.SettingRow set = Program.settingDT.FindBySettingID(settingID);
            CollectorDataSet.DeviceRow dev = Program.deviceDT.FindByDeviceID(set.DeviceID);
            switch (dev.ConnectMethod)
            {
                case "COM接続":
                    return new BluetoothClientWorker(clientID, settingID, set.DeviceID);
                case "LAN接続":
                    return new LANClientWorker(clientID, settingID, set.DeviceID);
                case "WLAN接続":
                    return new WLANClientWorker(clientID, settingID, set.DeviceID);
                case "ActiveSync":
                    return new ActiveSyncClientWorker(clientID, settingID, set.DeviceID);
                default:
                    return null;
            }
        }
    }

    public partial class BluetoothClientWorker : ClientWorker
    {
        /// <summary>
        /// Created by ReaderBase.GetReaderDefaultSetting with deviceID cast to READER_PRODUCT. The
        /// worker re-raises its four events as its own.
        /// </summary>
        public ReaderBase _reader;
        ReaderParameter _param = new ReaderParameter();
        int _deviceID;


        public BluetoothClientWorker(int clientID, int settingID, int deviceID)
            : base(clientID)
        {
            _clientType = ClientType.Bluetooth;

            _deviceID = deviceID;
            CollectorDataSet.SettingRow set = Program.settingDT.FindBySettingID(settingID);

            _reader = ReaderBase.GetReaderDefaultSetting((READER_PRODUCT)deviceID);

            _reader.Connected += new TagEventHandler(_reader_Connected);
            _reader.Disconnected += new TagEventHandler(_reader_Disconnected);
            _reader.FindTag += new TagEventHandler(_reader_FindTag);
            _reader.LostTag += new TagEventHandler(_reader_LostTag);

            _param.COMPort = set.COMPort;
            _param.IPAddress = set.IPAddress;
            // PersistTime is fixed at 3000 whatever the setting says, and ReaderNumber comes from
            // clientID rather than from the setting.
            _param.PersistTime = 3000;
            _param.PollingTime = set.Polling;
            _param.Power = set.Power;
            _param.ReaderNumber = clientID;
            // A null RSSI column gives an empty filter, and a null EnabledTrigger gives false. The
            // typed properties are read only after the null checks.
            _param.RSSIFilter = set.IsRSSINull() ? "" : set.RSSI.ToString();
            _param.EnableTrigger = set.IsEnabledTriggerNull() ? false : set.EnabledTrigger;
        }

        /// <summary>
        /// Rewrites the same fields as the constructor except ReaderNumber; the next Start passes
        /// the updated parameters to the reader.
        /// </summary>
        public override void ChangeSetting(CollectorDataSet.SettingRow set)
        {
            _param.COMPort = set.COMPort;
            _param.IPAddress = set.IPAddress;
            _param.PersistTime = 3000;
            _param.PollingTime = set.Polling;
            _param.Power = set.Power;
            _param.RSSIFilter = set.IsRSSINull() ? "" : set.RSSI.ToString();
            _param.EnableTrigger = set.IsEnabledTriggerNull() ? false : set.EnabledTrigger;
        }

        void _reader_Connected(object sender, TagEventArgs e)
        {
            // The worker's own Connected subscribers run before polling starts.
            OnConnect(e);
            // 接続したら読み取りを開始する (PollingStart を持たないリーダーでは何もしない)
            _reader.PollingStart();
        }

        void _reader_LostTag(object sender, TagEventArgs e)
        {
            OnLostTag(e);
        }

        void _reader_FindTag(object sender, TagEventArgs e)
        {
            OnFindTag(e);
        }
        void _reader_Disconnected(object sender, TagEventArgs e)
        {
            OnDisconnect(e);
        }

        public override bool IsConnected { get { return _reader.IsConnected(); } }

        public override void Start()
        {
            _reader.Start(_param);
        }
        public override void Stop()
        {
            _reader.Stop();
        }
    }

    public partial class LANClientWorker : ClientWorker
    {
        /// <summary>
        /// Wraps the reader the same way as BluetoothClientWorker and differs only in the
        /// ClientType it reports.
        /// </summary>
        public ReaderBase _reader;
        ReaderParameter _param = new ReaderParameter();
        int _deviceID;

        public LANClientWorker(int clientID, int settingID, int deviceID)
            : base(clientID)
        {
            _clientType = ClientType.LAN;
            _deviceID = deviceID;
            CollectorDataSet.SettingRow set = Program.settingDT.FindBySettingID(settingID);

            _reader = ReaderBase.GetReaderDefaultSetting((READER_PRODUCT)deviceID);

            _reader.Connected += new TagEventHandler(_reader_Connected);
            _reader.Disconnected += new TagEventHandler(_reader_Disconnected);
            _reader.FindTag += new TagEventHandler(_reader_FindTag);
            _reader.LostTag += new TagEventHandler(_reader_LostTag);

            _param.COMPort = set.COMPort;
            _param.IPAddress = set.IPAddress;
            _param.PersistTime = 3000;
            _param.PollingTime = set.Polling;
            _param.Power = set.Power;
            _param.ReaderNumber = clientID;
            _param.RSSIFilter = set.IsRSSINull() ? "" : set.RSSI.ToString();
            _param.EnableTrigger = set.IsEnabledTriggerNull() ? false : set.EnabledTrigger;
        }

        /// <summary>
        /// Leaves ReaderNumber as set in the constructor; the next Start hands the new values to
        /// the reader.
        /// </summary>
        public override void ChangeSetting(CollectorDataSet.SettingRow set)
        {
            _param.COMPort = set.COMPort;
            _param.IPAddress = set.IPAddress;
            _param.PersistTime = 3000;
            _param.PollingTime = set.Polling;
            _param.Power = set.Power;
            _param.RSSIFilter = set.IsRSSINull() ? "" : set.RSSI.ToString();
            _param.EnableTrigger = set.IsEnabledTriggerNull() ? false : set.EnabledTrigger;
        }

        void _reader_Connected(object sender, TagEventArgs e)
        {
            OnConnect(e);
            // 接続したら読み取りを開始する (PollingStart を持たないリーダーでは何もしない)
            _reader.PollingStart();
        }

        void _reader_LostTag(object sender, TagEventArgs e)
        {
            OnLostTag(e);
        }

        void _reader_FindTag(object sender, TagEventArgs e)
        {
            OnFindTag(e);
        }
        void _reader_Disconnected(object sender, TagEventArgs e)
        {
            OnDisconnect(e);
        }

        public override bool IsConnected { get { return _reader.IsConnected(); } }

        public override void Start()
        {
            _reader.Start(_param);
        }
        public override void Stop()
        {
            _reader.Stop();
        }
    }

    //Wi-Fi
    public class WLANClientWorker : ClientWorker
    {
        /// <summary>
        /// Socket connection that raises Receive for each incoming message and ConnectionClosed
        /// when the link ends.
        /// </summary>
        ZENNOLIO.Net.MANICANet _net;

        public WLANClientWorker(int clientID, int settingID, int deviceID)
            : base(clientID)
        {
            _clientType = ClientType.WLAN;
            // GET_TAGINFO is the only command registered, stored under its CommandName, and its
            // Operation event is handled below.
            ZENNOLIO.Net.GET_TAGINFO cmdGet = new ZENNOLIO.Net.GET_TAGINFO();
            cmdGet.Operation += GET_TAGINFO_Operation;
            _commandList.Add(cmdGet.CommandName, cmdGet);

            _net = new ZENNOLIO.Net.MANICANet(false);
            _net.Receive += new ZENNOLIO.Net.MANICANetEventHandler(_net_Receive);
            _net.ConnectionClosed += new EventHandler(_net_ConnectionClosed);
        }

        /// <summary>
        /// Fills the command from the raw message, reports its TagID as a found tag for this
        /// client, and replies through SendResult only after the FindTag subscribers have returned.
        /// </summary>
        void GET_TAGINFO_Operation(object sender, ZENNOLIO.Net.NetCommandEventArgs e)
        {
            ZENNOLIO.Net.GET_TAGINFO cmd = (ZENNOLIO.Net.GET_TAGINFO)sender;
            cmd.Deserialize(e.Message);

            OnFindTag(new TagEventArgs(cmd.INParam.TagID, _clientID));

            _net.SendResult(cmd);
        }

        void _net_ConnectionClosed(object sender, EventArgs e)
        {
            // A disconnect is reported with an empty tag ID.
            OnDisconnect(new TagEventArgs("", _clientID));
        }

        void _net_Receive(object sender, ZENNOLIO.Net.MANICANetEventArgs e)
        {
            Receive(e.Message);
        }

        /// <summary>
        /// The first space-separated word, upper-cased, is the command name. Unknown commands are
        /// ignored, and any exception is written to the connection's log instead of leaving the
        /// Receive handler.
        /// </summary>
        protected virtual void Receive(string message)
        {
            try
            {
                string command = message.Split(' ')[0].ToUpper();
                if (_commandList.ContainsKey(command))
                {
                    ZENNOLIO.Net.NetCommandEventArgs eventArgs = new ZENNOLIO.Net.NetCommandEventArgs(message);
                    (_commandList[command] as ZENNOLIO.Net.NetCommand).RaiseEvent(eventArgs);
                }
            }
            catch (Exception e)
            {
                _net.WriteLog("[" + e.Message + "]" + e.StackTrace);
            }
        }

        public override bool IsConnected { get { return _net.Alive; } }

        /// <summary>
        /// Start is not overridden; a connection exists only once SetSocket has been called.
        /// </summary>
        public override void Stop()
        {
            if (_net.Alive)
            {
                _net.Disconnect();
            }
        }

        /// <summary>
        /// Attaches a socket that is already connected and raises Connected with an empty tag ID.
        /// </summary>
        public void SetSocket(Socket worker)
        {
            _net.SetSocket(worker);
            OnConnect(new TagEventArgs("", _clientID));
        }
    }

    public class ActiveSyncClientWorker : ClientWorker
    {
        /// <summary>
        /// Tracks the RAPI state so that Disconnected is raised only after a matching Connected.
        /// </summary>
        bool _connected;
        public ActiveSyncClientWorker(int clientID, int settingID, int deviceID)
            : base(clientID)
        {
            // The handlers are added to RAPI through its type name, so every ActiveSync worker
            // created receives the same connection events.
            RAPI.Connected += new EventHandler(RAPI_Connected);
            RAPI.Disconnected += new EventHandler(RAPI_Disconnected);
            _connected = false;
        }

        void RAPI_Disconnected(object sender, EventArgs e)
        {
            if (_connected)
            {
                _connected = false;
                OnDisconnect(new TagEventArgs("", _clientID));
            }
        }

        void RAPI_Connected(object sender, EventArgs e)
        {
            _connected = true;
            OnConnect(new TagEventArgs("", _clientID));
            // On each connection, files matching MC*.csv in the device folder are passed to
            // RAPI.MoveFiles, with the ActiveSyncData folder under the common application data
            // path as the destination.
            string activeSyncFolder = System.IO.Path.Combine(Program.GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), @"ActiveSyncData");
            RAPI.MoveFiles(@"\My Documents\MANICA COLLECTOR", @"MC*.csv", activeSyncFolder);
        }

        public override bool IsConnected { get { return _connected; } }
    }
}
