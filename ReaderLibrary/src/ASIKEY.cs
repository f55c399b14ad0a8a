/*
 * Drives a device on a 38400-baud serial port that handles both tag inventory and key commands,
 * through a step sequence kept in _status. A background liveCheck thread reopens the port every
 * 500 ms while CTS is held. On each successful open it raises CONNECTED and starts the sequence
 * with an inventory stop. Each short acknowledgement then moves _status from 0 to 3, sending the
 * communicate-mode, command-mode and inventory-start commands in turn. The first tag seen in state
 * 3 stops inventory and is raised as FINDTAG. Callers answer through Certify, and key frames raise
 * KeyOn or KeyOff or send LockKey. _lock covers sending and the timer; _receiveLock covers the
 * frame buffer.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.Threading;

namespace ReaderLibrary
{
    public class ASIKEY : ReaderBase
    {
        const byte STX = 2;
        const byte ETX = 3;

        int _port;
        int _persist;

        /// <summary>
        /// 0 after connect, 1 after the communicate-mode command, 2 after the command-mode command
        /// or when set by Certify(false), openTimer or a case-4 key frame, and 3 once inventory has
        /// started; a 0x31 reply resets it to 0.
        /// </summary>
        int _status;
        /// <summary>
        /// Set from byte 4 of a tag frame minus 1 and sent with the next communicate-mode command;
        /// starts at 0. Example: byte 4 of 3 gives 2, and byte 4 of 0 gives -1, which the cast
        /// sends as 255.
        /// </summary>
        int _currentCommunicateKind;

        /// <summary>
        /// One-shot timer armed by Certify(true); openTimer clears it when it fires, and a
        /// door-open frame clears it before then.
        /// </summary>
        Timer _openTimer;
        /// <summary>
        /// Cleared by inventryStart. The first tag frame sets it, so later tag frames in the same
        /// inventory raise nothing.
        /// </summary>
        bool _readedTag;

        Thread _liveCheckThread;
        volatile bool _liveThreadStop;

        EventMan _eventMan;

        object _lock = new object();
        List<byte> _sendData = new List<byte>();
        List<byte> _receiveData = new List<byte>();

        object _logLock = new object();

        object _receiveLock = new object();

        /// <summary>
        /// Raised directly on the serial-port event thread while _receiveLock is held, not queued
        /// through EventMan.
        /// </summary>
        public event EventHandler KeyOn, KeyOff;

        public ASIKEY()
        {
            _eventMan = new EventMan(this);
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

            // A repeated Start only updates the parameters; EventMan is started only together with
            // the thread.
            if (_liveCheckThread != null)
            {
                return;
            }

            _eventMan.Start();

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

            _eventMan.Stop();
            OnDisconnected();
        }
        public override bool IsConnected()
        {
            return (_com != null && _com.IsOpen && _com.CtsHolding);
        }
        /// <summary>
        /// Passing true unlocks a key and arms a 5-second timer that relocks it unless a door-open
        /// event cancels the timer first. Passing false sets status 2 before sending. Commands are
        /// built and sent under _lock, which the timer, the receive handler and callers share.
        /// </summary>
        public void Certify(bool ok)
        {
            lock (_lock)
            {
                _sendData.Clear();
                if (ok)
                {

                    _sendData.Add(240);
                    _sendData.Add(10);
                    _sendData.Add(3);
                    _sendData.Add(1);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);

                    WriteLog("_openTimer set");
                    // A timer still pending from an earlier Certify is replaced, not left to fire.
                    if (_openTimer != null)
                    {
                        _openTimer.Dispose();
                    }
                    _openTimer = new Timer(openTimer, null, 5000, Timeout.Infinite);

                }
                else
                {
                    // With status 2, the next short 0x30 acknowledgement moves to 3 and restarts
                    // inventory with _readedTag cleared, so another tag can be reported.
                    _status = 2;
                    _sendData.Add(240);
                    _sendData.Add(10);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0xe8);
                    _sendData.Add(3);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                    _sendData.Add(0);
                }
                SendDataKey();
            }
        }

        public void KeyCheck()
        {
            lock (_lock)
            {
                _sendData.Clear();
                _sendData.Add(241);
                _sendData.Add(0);
                SendDataKey();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread 5 s after Certify(true). If a door-open frame already
        /// cleared _openTimer, it returns. Otherwise it disposes the timer and sets _status 2 so
        /// the next acknowledgement restarts inventory, then sends LockKey.
        /// </summary>
        public void openTimer(object o)
        {
            WriteLog("openTimer in");
            lock (_lock)
            {
                if (_openTimer == null)
                {
                    return;
                }
                _openTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _openTimer.Dispose();
                _openTimer = null;
                _status = 2;
                LockKey();
            }
        }
        private void liveCheck()
        {
            while (!_liveThreadStop)
            {

                lock (_lock)
                {
                    if (_com == null)
                    {
                        _com = new SerialPort("COM" + _port.ToString());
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
                            // CONNECTED and the restart from _status 0 happen only on an open that
                            // succeeds with CTS held; a port that stays open is not reset again.
                            if (_com.IsOpen && _com.CtsHolding)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber,0));
                                _status = 0;
                                inventryStop();
                            }
                        }
                        catch
                        {

                        }
                    }
                    // Dropping the port here means the next successful open repeats the whole
                    // sequence from _status 0.
                    if (_com.IsOpen == false || _com.CtsHolding == false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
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
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_receiveLock)
            {
                if (_com == null || _com.IsOpen == false || _com.BytesToRead == 0)
                {
                    return;
                }
                WriteLog("_com_DataReceived in");
                byte[] rcData = new byte[1];
                int i = 0;
                // Same byte-wise reassembly as the reader frames: bytes before STX are dropped,
                // and a CR ends a frame only with more than 4 bytes and ETX two places before it.
                // A Read timeout after 500 ms ends the event and keeps any partial frame.
                for (; ; )
                {
                    try
                    {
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
                    if (_receiveData.Count == 0 && rcData[0] != STX)
                    {
                        continue;
                    }
                    _receiveData.Add(rcData[0]);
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

                    WriteLog(BitConverter.ToString(_receiveData.ToArray()).ToUpper());

                    // Short 0x30 acknowledgements drive the sequence. No case handles state 3, so
                    // after a tag the acknowledgement of inventryStop leaves _status at 3 until
                    // Certify(false), openTimer or a case-4 frame sets it to 2.
                    if (_receiveData[2] == 0x30 && _receiveData.Count <= 8)
                    {
                        switch (_status)
                        {
                            case 0:
                                _status = 1;
                                SetCommunicateMode();
                                break;
                            case 1:
                                _status = 2;
                                SetCommandMode();
                                break;
                            case 2:
                                _status = 3;
                                inventryStart();
                                break;
                        }

                    }
                    // A 0x31 reply restarts the sequence from state 0 by stopping inventory again.
                    if (_receiveData[2] == 0x31)
                    {
                        _status = 0;
                        inventryStop();
                    }
                    // Counts only when byte 1 is 0, not the 0x80 the key checks below test, and
                    // only in state 3. Groups follow the same layout as the tag reader:
                    // (Count-8)/8 tags, the first taken from bytes 12 down to 5. Only the first
                    // tag since inventryStart is raised.
                    if (_receiveData[1] == 0 && _receiveData[2] == 0x30 && _receiveData.Count > 15 && _status == 3)
                    {
                        byte[] epcHex = new byte[8];
                        for (int j = 0; j < (_receiveData.Count - 8) / 8; j++)
                        {
                            for (int k = 0; k < 8; k++)
                            {
                                epcHex[k] = _receiveData[12 + j * 8 - k];
                            }
                            string epc = BitConverter.ToString(epcHex).ToUpper().Replace("-", "");
                            if (_readedTag == false)
                            {
                                _readedTag = true;
                                // Takes effect at the next communicate-mode command, which is sent
                                // only after connect or after a 0x31 reply resets _status to 0.
                                _currentCommunicateKind = _receiveData[4] - 1;
                                inventryStop();
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber,0));
                            }
                        }
                    }

                    // Key frames branch on byte 4. Cases 2 and 3 raise KeyOn and KeyOff. Case 4
                    // waits 500 ms, pausing all parsing because _receiveLock is held, then sets
                    // _status 2 and sends LockKey. Case 5 cancels a pending _openTimer so no
                    // LockKey follows Certify(true).
                    if (_receiveData[1] == 0x80 && _receiveData[2] == 0xf1)
                    {
                        switch (_receiveData[4])
                        {
                            case 2:
                                if (KeyOn != null)
                                {
                                    KeyOn(this, new EventArgs());
                                }
                                break;
                            case 3:
                                if (KeyOff != null)
                                {
                                    KeyOff(this, new EventArgs());
                                }
                                break;
                            case 4:
                                Thread.Sleep(500);
                                _status = 2;
                                LockKey();
                                break;
                            case 5:
                                WriteLog("door open");
                                lock (_lock)
                                {
                                    if (_openTimer != null)
                                    {
                                        _openTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                        _openTimer.Dispose();
                                        _openTimer = null;
                                    }
                                }
                                break;
                        }
                    }
                    // An 8-byte frame with 0x80 and 0x30 also passes the short-acknowledgement
                    // check above, so it both advances _status and raises a key event. Bit 0x10 of
                    // byte 5 decides: 0x00 or 0x01 raises KeyOn, 0x10 raises KeyOff.
                    if (_receiveData[1] == 0x80 && _receiveData[2] == 0x30 && _receiveData.Count > 7)
                    {
                        if ((_receiveData[5] & 0x10) == 0)
                        {
                            if (KeyOn != null)
                            {
                                KeyOn(this, new EventArgs());
                            }
                        }
                        else
                        {
                            if (KeyOff != null)
                            {
                                KeyOff(this, new EventArgs());
                            }
                        }
                    }
                    WriteLog("_receiveData clear");
                    _receiveData.Clear();
                }
                WriteLog("_com_DataReceived out");
            }

        }

        /// <summary>
        /// Called both with and without _lock held; Monitor locks are re-entrant, so the nested
        /// lock in SendData cannot deadlock the same thread.
        /// </summary>
        void inventryStop()
        {
            lock (_lock)
            {
                _sendData.Clear();
                _sendData.Add(0x71);
                _sendData.Add(8);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                SendData();
            }
        }

        void SetCommunicateMode()
        {
            lock (_lock)
            {
                _sendData.Clear();
                _sendData.Add(0x70);
                _sendData.Add(1);
                _sendData.Add((byte)_currentCommunicateKind);
                SendData();
            }
        }

        void inventryStart()
        {
            lock (_lock)
            {
                _sendData.Clear();
                _sendData.Add(0x71);
                _sendData.Add(8);
                _sendData.Add(0);
                _sendData.Add(0xc8);
                _sendData.Add(0x06);
                _sendData.Add(0);
                _sendData.Add(0xff);
                _sendData.Add(0xff);
                _sendData.Add(1);
                _sendData.Add(0);
                SendData();
                // Cleared after the send, so the next tag frame in state 3 is reported.
                _readedTag = false;
            }
        }

        void SetCommandMode()
        {
            lock (_lock)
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
        }

        void LockKey()
        {
            lock (_lock)
            {
                _sendData.Clear();
                _sendData.Add(240);
                _sendData.Add(10);
                _sendData.Add(1);
                _sendData.Add(0x80);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                _sendData.Add(0);
                SendDataKey();
            }
        }

        /// <summary>
        /// Frames with a 0 after STX, then ETX, the MakeSum checksum and CR. Write errors are
        /// swallowed and the port is kept. Example: 71 08 followed by eight zeros becomes 02 00 71
        /// 08, eight zeros, 03 7E 0D, since 2+0x71+8+3 = 126 = 0x7E.
        /// </summary>
        void SendData()
        {
            _sendData.Insert(0, 0);
            _sendData.Insert(0, STX);
            _sendData.Add(ETX);
            MakeSum();
            _sendData.Add(13);

            lock (_lock)
            {

                byte[] s = _sendData.ToArray();
                WriteLog(BitConverter.ToString(s).ToUpper());
                try
                {
                    _com.Write(s, 0, s.Length);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same framing as SendData, with 0x80 in place of 0 after STX.
        /// </summary>
        void SendDataKey()
        {
            _sendData.Insert(0, 0x80);
            _sendData.Insert(0, STX);
            _sendData.Add(ETX);
            MakeSum();
            _sendData.Add(13);

            lock (_lock)
            {

                byte[] s = _sendData.ToArray();
                WriteLog(BitConverter.ToString(s).ToUpper());
                try
                {
                    _com.Write(s, 0, s.Length);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Byte addition wraps, so the checksum is the sum modulo 256 of everything from STX
        /// through ETX.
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

        /// <summary>
        /// Appends a timestamped line to a fixed log file, opening and closing it on every call;
        /// _logLock keeps lines from concurrent threads from interleaving. It runs for every frame
        /// sent and received.
        /// </summary>
        void WriteLog(string log)
        {
            lock (_logLock)
            {
                StreamWriter sw = new StreamWriter("C:\\keybox.log", true);
                sw.WriteLine(DateTime.Now.ToString("HH:mm:ss.ffff") + " " + log);
                sw.Close();
            }
        }
    }
}
