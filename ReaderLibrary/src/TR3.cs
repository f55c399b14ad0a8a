/*
 * Drives a serial RFID reader at 19200 baud and reports tags that appear and disappear. A
 * background loop started by Start runs every 500 ms: it builds and opens the port, drops it while
 * CTS is low, resends a control command until the reader's power reply arrives, sends the
 * read-start command once after that reply, and reports tags not seen within the persist time as
 * lost. The DataReceived handler assembles frames from STX to CR; a power reply sets the flags the
 * loop acts on, and a tag frame adds or refreshes an entry in _tagList. Outgoing commands are
 * placed in _sendData, and SendData frames them with STX, an operation byte, ETX, a checksum and
 * CR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace ReaderLibrary
{
    public class TR3 : ReaderBase
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        /// <summary>
        /// Each instance has its own send and receive buffers.
        /// </summary>
        private List<byte> _sendData = new List<byte>();
        private List<byte> _receiveData = new List<byte>();
        private int _port;
        private int _persist;
        /// <summary>
        /// Set by the power reply and cleared only when a new port is built; while it is false the
        /// loop resends the control command on every pass.
        /// </summary>
        private bool _connected;
        private bool _readOK;

        private System.Threading.Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop;

        private object _lock = new object();
        private object _receiveLock = new object();

        /// <summary>
        /// Maps each tag ID string to the Environment.TickCount of its last sighting; both the loop
        /// and the receive handler use it under _lock.
        /// </summary>
        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();

        public TR3() {}

        public override void Start(ReaderParameter param)
        {
            _param = param;
            _port = param.COMPort;
            _persist = param.PersistTime;
            if (_persist == 0) _persist = 3000;  // default 3 sec

            // Repeated Start calls update the parameters but never start a second thread.
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public override void Stop()
        {
            if (_liveCheckThread == null) return;

            _liveThreadStop = true;
            // The loop sleeps 500 ms between passes, so the 5-second join normally sees it exit;
            // the port is closed either way.
            _liveCheckThread.Join(5000);

            _liveCheckThread = null;
            if ((_com != null) && (_com.IsOpen)) _com.Close();
            if (_com != null) _com.Dispose();
            _com = null;
            OnDisconnected();
        }

        public override bool IsConnected()
        {
            // Matches the loop, which discards any port whose CTS line is low.
            return (_com != null && _com.IsOpen && _com.CtsHolding);
        }
        
        private void liveCheck()
        {
            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    if (_com == null)
                    {
                        // A new port starts unconnected, so the start command is sent again.
                        _readOK = false;
                        _connected = false;
                        _com = new System.IO.Ports.SerialPort("COM" + _port.ToString());
                        _com.BaudRate = 19200;
                        // RTS and DTR are raised once the port opens; the loop then treats CTS as
                        // the sign that the reader is present.
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                    }
                    
                    if (_com.IsOpen == false)
                    {
                        try
                        {
                            _com.Open();
                        }
                        catch { }
                    }

                    // A port that failed to open or has CTS low is discarded, so the next pass
                    // rebuilds it and resets both flags.
                    if (_com.IsOpen == false || _com.CtsHolding == false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                    }
                    else
                    {
                        if (_connected == false)  // 동작 제어 명령
                        {
                            // The command is rebuilt from scratch each time because SendData
                            // inserts its framing into this same list.
                            _sendData.Clear();
                            _sendData.Add(0x4E);
                            _sendData.Add(0x04);
                            _sendData.Add(0x00);
                            _sendData.Add(0x50);
                            _sendData.Add(0x00);
                            _sendData.Add(0x0C);
                            SendData();
                        }
                    }

                    // _readOK is cleared on each new port and set by the power reply, so the read
                    // start is sent once after it.
                    if (_readOK == true)   // read start
                    {
                        _sendData.Clear();
                        _sendData.Add(0x78);
                        _sendData.Add(0x01);
                        _sendData.Add(0xF0);
                        SendData();
                        _readOK = false;
                    }

                    // Tags are checked on every pass, so with the default 3000 ms a tag is
                    // reported lost roughly 3.0 to 3.5 seconds after its last sighting.
                    if (_tagList.Count > 0)
                    {
                        List<string> lostTags = new System.Collections.Generic.List<string>();
                        foreach (System.Collections.DictionaryEntry de in _tagList)
                        {
                            string tagID = (string)de.Key;
                            int lastTime = (int)de.Value;
                            // In the default unchecked context the tick subtraction still gives
                            // the right elapsed time when Environment.TickCount wraps.
                            if (Environment.TickCount - lastTime > _persist)
                            {
                                OnLostTag(tagID);
                                lostTags.Add(tagID);
                            }
                        }

                        // Removal waits until enumeration has finished, because a Hashtable cannot
                        // be changed while it is being enumerated.
                        foreach (string tagID in lostTags)  _tagList.Remove(tagID);
                    }
                }

                if (_liveThreadStop == false) System.Threading.Thread.Sleep(500);
            }
        }

        void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // The null check matters because the loop can set _com to null while a pin event is
            // still pending.
            if (e.EventType == SerialPinChange.DsrChanged && _com != null)
            {
                if (_com.DsrHolding) OnConnected();
                else OnDisconnected();
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // _receiveLock keeps two DataReceived calls from interleaving their bytes in
            // _receiveData.
            lock (_receiveLock)
            {
                if (_com == null || _com.IsOpen == false || _com.BytesToRead == 0) return;

                byte[] buffer = new byte[1];
                int length = 0;
                while (true)
                {
                    try
                    {
                        length = _com.Read(buffer, 0, 1);
                    }
                    catch { length = 0; }
                    if (length != 1) break;

                    // Bytes are dropped until an STX arrives, so leading garbage is skipped.
                    if (_receiveData.Count == 0)
                    {
                        if (buffer[0] != STX) continue;
                    }
                    _receiveData.Add(buffer[0]);
                    // A frame ends at a CR that has an ETX two bytes earlier, leaving the checksum
                    // byte between them; a CR anywhere else is kept as data and accumulation goes
                    // on.
                    if (buffer[0] == 0x0D)   // CR 수신
                    {
                        if (_receiveData.Count > 4)
                        {
                            if (_receiveData[_receiveData.Count - 3] == ETX)  // 전문 수신
                            {
                                // Frames are matched by the command byte at index 2, the length
                                // byte at index 3 and the exact total size; any other complete
                                // frame is just cleared.
                                if (_receiveData[2] == '0' && _receiveData[3] == 0x00 && _receiveData.Count == 7)  // power ok
                                {
                                    _connected = true;
                                    _readOK = true;
                                    OnConnected();  // 한번만 보내야됨
                                }
                                if (_receiveData[2] == 'd' && _receiveData[3] == 0x08 && _receiveData.Count == 15)  // RFID tag data
                                {
                                    byte[] tagID = new byte[8];
                                    // Bytes 4 to 11 hold the ID least significant first, so i = 0
                                    // takes byte 11 and i = 7 takes byte 4, which puts the most
                                    // significant byte first in the string.
                                    for (int i = 0; i < 8; i++) tagID[i] = _receiveData[11 - i];

                                    // The eight bytes become 16 uppercase hex digits once the
                                    // separators are removed.
                                    string sTagId = BitConverter.ToString(tagID).ToUpper().Replace("-", "");

                                    // Takes the live-check lock, under which liveCheck enumerates
                                    // _tagList.
                                    lock (_lock)
                                    {
                                        if (_tagList.ContainsKey(sTagId))
                                        {
                                            _tagList[sTagId] = Environment.TickCount;
                                        }
                                        else
                                        {
                                            // OnFindTag fires only for a new ID; a repeat sighting
                                            // only refreshes the timestamp that the loop's lost
                                            // check reads.
                                            _tagList.Add(sTagId, Environment.TickCount);
                                            OnFindTag(sTagId);
                                        }
                                    }
                                }

                                _receiveData.Clear();
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Worked example for the read-start command 78 01 F0: the framed bytes are 02 00 78 01 F0
        /// 03, their sum 366 modulo 256 gives the checksum 0x6E, and the frame sent is 02 00 78 01
        /// F0 03 6E 0D.
        /// </summary>
        private void SendData()
        {
            _sendData.Insert(0, 0x00);  // Operation Code, Fixed
            _sendData.Insert(0, STX); 
            _sendData.Add(ETX);

            MakeSum();  // Sum, 8bit Checksum.

            _sendData.Add(0x0D);        // CR
            byte[] sendbuf = _sendData.ToArray();
            try
            {
                _com.Write(sendbuf, 0, sendbuf.Length);
            }
            catch { }
        }

        /// <summary>
        /// The sum covers every byte already in _sendData, STX and ETX included, and wraps at 256
        /// because the byte addition is truncated in the default unchecked context.
        /// </summary>
        private void MakeSum()
        {
            byte checksum = 0;
            foreach (byte b in _sendData) checksum += b;
            
            _sendData.Add(checksum);
        }
    }
}
