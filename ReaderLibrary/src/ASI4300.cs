/*
 * Runs a polling protocol over a 38400-baud serial port and reports tags as they appear and
 * disappear. Every 500 ms a background liveCheck thread keeps the port open while CTS is held. It
 * resends a setup command until the device acknowledges it, sends one poll whenever _readOK shows
 * the previous reply has arrived, and reports tags unseen beyond the persist time as lost. The
 * DataReceived handler rebuilds framed replies byte by byte, sets _connected and _readOK from
 * them, and adds or refreshes entries in _tagList. _lock guards the port and _tagList between the
 * threads; _receiveLock guards the frame buffer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO.Ports;
using System.Threading;

namespace ReaderLibrary
{
    public class ASI4300 : ReaderBase
    {
        const byte STX = 2;
        const byte ETX = 3;

        int _port;
        int _persist;

        /// <summary>
        /// Becomes true on the setup acknowledgement and false when the port is rebuilt or a write
        /// fails; while it is false, each liveCheck pass resends the setup command.
        /// </summary>
        bool _connected;
        /// <summary>
        /// Allows one poll: liveCheck sends the poll and clears the flag, and the next qualifying
        /// reply sets it again, so at most one poll is outstanding.
        /// </summary>
        bool _readOK;
        Thread _liveCheckThread;
        volatile bool _liveThreadStop;

        object _lock = new object();
        object _receiveLock = new object();
        Hashtable _tagList = new Hashtable();
        /// <summary>
        /// _sendData is rebuilt for each command and framed in place by SendData; _receiveData
        /// holds the frame being assembled across DataReceived events.
        /// </summary>
        List<byte> _sendData = new List<byte>();
        List<byte> _receiveData = new List<byte>();

        public ASI4300()
        {
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;
            _port = param.COMPort;
            _persist = param.PersistTime;
            if (_persist == 0)
            {
                _persist = 3000;
            }

            if (_liveCheckThread != null)
            {
                return;
            }
            _liveCheckThread = new Thread(liveCheck);
            _liveCheckThread.IsBackground = true;
            _liveThreadStop = false;
            _liveCheckThread.Start();
        }
        public override void Stop()
        {
            if (_liveCheckThread == null)
            {
                return;
            }
            _liveThreadStop = true;
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;
            if (_com != null && _com.IsOpen)
            {
                _com.Close();
            }
            if (_com != null)
            {
                _com.Dispose();
            }
            _com = null;
            OnDisconnected();
        }
        public override bool IsConnected()
        {
            return (_com != null && _com.IsOpen && _com.CtsHolding);
        }
        private void liveCheck()
        {
            List<string> lostTag;
            while (!_liveThreadStop)
            {

                lock (_lock)
                {
                    if (_com == null)
                    {
                        // A new port starts unconnected, with no poll outstanding, until the device
                        // answers the setup command.
                        _readOK = false;
                        _connected = false;
                        _com = new SerialPort("COM"+_port.ToString());
                        _com.BaudRate = 38400;
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                    }
                    if (_com.IsOpen == false)
                    {
                        try
                        {
                            _com.Open();
                        }
                        catch
                        {

                        }
                    }
                    // A port that failed to open or lost CTS is disposed and set to null, so the
                    // next pass builds a new one and resets both flags.
                    if (_com.IsOpen == false || _com.CtsHolding==false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                    }
                    else if (_connected == false)
                    {
                        _sendData.Clear();
                        _sendData.Add(0x4e);
                        _sendData.Add(7);
                        _sendData.Add(0);
                        _sendData.Add(0);
                        _sendData.Add(0);
                        _sendData.Add(0x80);
                        _sendData.Add(0);
                        _sendData.Add(0);
                        _sendData.Add(0);
                        SendData();
                    }
                    if (_readOK)
                    {
                        _sendData.Clear();
                        _sendData.Add(0x78);
                        _sendData.Add(0x01);
                        _sendData.Add(0xf0);
                        SendData();
                        _readOK = false;
                    }
                    if (_tagList.Count > 0)
                    {
                        lostTag = new List<string>();
                        foreach (string epc in _tagList.Keys)
                        {
                            if (Environment.TickCount - (int)_tagList[epc] > _persist)
                            {
                                OnLostTag(epc);
                                lostTag.Add(epc);
                            }
                        }
                        foreach (string epc in lostTag)
                        {
                            _tagList.Remove(epc);
                        }
                    }
                    
                }

                if (_liveThreadStop == false)
                {
                    Thread.Sleep(500);
                }

            }
        }

        private void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                if (_com.CtsHolding)
                {
                    OnConnected();
                }
                else
                {
                    OnDisconnected();
                }
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_receiveLock)
            {
                if (_com == null || _com.IsOpen == false||_com.BytesToRead==0)
                {
                    return;
                }
                byte[] rcData = new byte[1];
                int i = 0;
                for (; ; )
                {
                    try
                    {
                        // Bytes are read one at a time. When the buffer runs dry, Read blocks for
                        // the 500 ms ReadTimeout and throws, which ends the loop; a partial frame
                        // stays in _receiveData for the next event.
                        i = _com.Read(rcData, 0, 1);
                    }
                    catch
                    {
                        i = 0;
                    }
                    if (i != 1)
                    {
                        break;
                    }
                    // Bytes before an STX are discarded, so framing picks up again at the next STX
                    // after noise.
                    if (_receiveData.Count == 0 && rcData[0] != STX)
                    {
                        continue;
                    }
                    _receiveData.Add(rcData[0]);
                    // A frame ends with ETX, a checksum byte and CR (13). A 13 inside the data
                    // fails the length or ETX-position check, and collection goes on. Example: 02
                    // 00 30 00 03 35 0D reaches CR at 7 bytes with ETX at index 4 (count minus 3),
                    // so it is handled.
                    if (rcData[0] != 13)
                    {
                        continue;
                    }
                    if (_receiveData.Count <= 4)
                    {
                        continue;
                    }
                    if (_receiveData[_receiveData.Count - 3] != ETX)
                    {
                        continue;
                    }

                    // The checks below are separate ifs, so one frame can match more than one. A
                    // 7-byte frame with 0x30 then 0 marks the setup as acknowledged, enables
                    // polling and raises OnConnected.
                    if (_receiveData[2] == 0x30 && _receiveData[3] == 0 && _receiveData.Count == 7)
                    {
                        _readOK = true;
                        _connected = true;
                        OnConnected();
                    }
                    if (_receiveData[2] == 0x31)
                    {
                        _readOK = true;
                    }
                    // For a 9-byte reply carrying 0xf0, a zero in byte 5 re-enables polling. Any
                    // other value is echoed back in a follow-up command, and polling stays paused
                    // until a later reply sets _readOK.
                    if (_receiveData[2] == 0x30 && _receiveData[3] == 0x02 && _receiveData[4] == 0xf0 && _receiveData.Count == 9)
                    {
                        if (_receiveData[5] == 0)
                        {
                            _readOK = true;
                        }
                        else
                        {
                            _sendData.Clear();
                            _sendData.Add(0x4f);
                            _sendData.Add(3);
                            _sendData.Add(0x54);
                            _sendData.Add(0);
                            _sendData.Add(_receiveData[5]);
                            SendData();
                        }
                    }
                    // _lock is needed here because liveCheck enumerates and prunes _tagList under
                    // it.
                    if (_receiveData[2] == 0x30 && _receiveData.Count > 15)
                    {

                        lock (_lock)
                        {

                            byte[] epcHex = new byte[8];
                            // Each 8-byte group is copied in reverse order. Example: a 16-byte
                            // frame gives (16-8)/8 = 1 tag, taken from bytes 12 down to 5. A
                            // 24-byte frame gives 2, the second from bytes 20 down to 13. Each tag
                            // becomes 16 uppercase hex digits with no separators.
                            for (int j = 0; j < (_receiveData.Count - 8) / 8; j++)
                            {
                                for (int k = 0; k < 8; k++)
                                {
                                    epcHex[k] = _receiveData[12 + j * 8 - k];
                                }
                                string epc = BitConverter.ToString(epcHex).ToUpper().Replace("-", "");
                                // OnFindTag fires only for a tag not already listed; a repeat just
                                // refreshes its time.
                                if (_tagList.ContainsKey(epc))
                                {
                                    _tagList[epc] = Environment.TickCount;
                                }
                                else
                                {
                                    _tagList.Add(epc, Environment.TickCount);
                                    OnFindTag(epc);
                                }
                            }

                            _readOK = true;
                        }

                    }
                    // Cleared after every complete frame, recognized or not, so the next frame
                    // must again begin with STX.
                    _receiveData.Clear();


                }
            }

        }

        /// <summary>
        /// Frames the command in place: STX and a 0 prefix go in front; ETX, the checksum and CR go
        /// at the end. Example: the poll 78 01 F0 becomes 02 00 78 01 F0 03 6E 0D, since
        /// 2+0+0x78+1+0xF0+3 = 366 and 366 mod 256 = 0x6E.
        /// </summary>
        void SendData()
        {
            _sendData.Insert(0, 0);
            _sendData.Insert(0, STX);
            _sendData.Add(ETX);
            MakeSum();
            _sendData.Add(13);
            byte[] s = _sendData.ToArray();

            try
            {
                _com.Write(s, 0, s.Length);
            }
            catch
            {
                // A failed write drops the port and the link; liveCheck opens it again and resends
                // the setup, whose reply restarts polling.
                _com.Close();
                _connected = false;
            }
        }

        /// <summary>
        /// Sums every byte already in _sendData, from STX through ETX, in a byte that wraps modulo
        /// 256, then appends the result.
        /// </summary>
        void MakeSum()
        {
            byte sum = 0x00;
            foreach (byte data in _sendData)
            {
                sum += data;
            }
            _sendData.Add(sum);
        }
    }
}
