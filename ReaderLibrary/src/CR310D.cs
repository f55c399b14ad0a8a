/*
 * Reads a serial reader at 115200 baud and turns each complete frame into a comma-separated record
 * passed to OnFindTag. Start stores the port number and launches a background thread that, every
 * 500 ms, creates and opens the port until it is open, raising OnConnected on each successful
 * open; Stop ends that thread and closes the port. The port's DataReceived handler pulls bytes one
 * at a time into _receiveData, starting at an STX and ending at an ETX, and parses the finished
 * frame before clearing it. _sendData and _receiveData are static, so every instance of this class
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace ReaderLibrary
{
    public class CR310D : ReaderBase
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;

        private static List<byte> _sendData = new List<byte>();
        private static List<byte> _receiveData = new List<byte>();
        private int _port;

        private System.Threading.Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop;

        private object _lock = new object();

        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();

        public CR310D() {}

        public override void Start(ReaderParameter param)
        {
            _param = param;
            _port = param.COMPort;
            
            // A second Start while the thread runs only replaces the parameter and port number;
            // the running loop uses the new port the next time it builds a port.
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
            // Waits at most 5 seconds for the loop, which sleeps 500 ms between passes; the port
            // is closed afterwards whether or not the thread has ended.
            _liveCheckThread.Join(5000);

            _liveCheckThread = null;
            if ((_com != null) && (_com.IsOpen)) _com.Close();
            if (_com != null) _com.Dispose();
            _com = null;
            OnDisconnected();
        }

        public override bool IsConnected()
        {
            // CTS must also be asserted, so an open port with CTS low counts as not connected.
            return (_com != null && _com.IsOpen && _com.CtsHolding);
        }
        
        private void liveCheck()
        {
            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    // The port object is created only when absent; after any failed open it is
                    // dropped below and rebuilt on a later pass.
                    if (_com == null)
                    {
                        _com = new System.IO.Ports.SerialPort("COM" + _port.ToString());
                        _com.BaudRate = 115200;
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                    }
                    
                    if (_com.IsOpen == false)
                    {
                        // Open failures are swallowed; the check below then discards the port, so
                        // the next pass, 500 ms later, retries with a fresh one.
                        try
                        {
                            _com.Open();
                            OnConnected();
                        }
                        catch { }
                    }

                    if (_com.IsOpen == false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                        OnDisconnected();
                    }
                }

                if (_liveThreadStop == false) System.Threading.Thread.Sleep(500);
            }
        }

        void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Only DSR changes are handled, and the reported state follows the CD line at that
            // moment.
            if (e.EventType == SerialPinChange.DsrChanged)
            {
                if (_com.CDHolding) OnConnected();
                else OnDisconnected();
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads one byte per call until Read times out after 500 ms or fails, so the handler
            // returns only once the line has been quiet that long.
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

                // Bytes before an STX are discarded, which resynchronises the stream after noise
                // or a partial frame.
                if (_receiveData.Count == 0)
                {
                    if (buffer[0] != STX) continue;
                }
                _receiveData.Add(buffer[0]);

                // No frame is judged until it holds at least six bytes, so an ETX arriving as one
                // of the first five bytes is kept as data.
                if (_receiveData.Count > 5)
                {
                    if (_receiveData[_receiveData.Count - 1] == ETX)  // 마지막 글자 수신
                    {
                        // Byte 2 is a length; a frame of length+2 bytes is a heartbeat, length+4
                        // bytes is a data frame. Frames too short for the fields read below are dropped.
                        if (_receiveData.Count == _receiveData[2] + 2 && _receiveData.Count > 8 || _receiveData.Count == _receiveData[2] + 4 && _receiveData.Count > 12)  // 전문 수신
                        {
                            string stringData;

                            // Worked example: with byte 2 equal to 10, a 12-byte frame is a
                            // heartbeat reported with code 0001, and a 14-byte frame is data whose
                            // code is bytes 11 and 12 in hex, so 0x1A, 0x05 gives 1A05.
                            if (_receiveData.Count == _receiveData[2] + 2)  // Heartbeat
                            {
                                stringData = "0001";
                            }
                            else
                            {
                                stringData = _receiveData[11].ToString("X2") + _receiveData[12].ToString("X2");
                            }
                            // Each timestamp field comes from its own read of DateTime.Now, and
                            // the last one is tenths of a second (Millisecond / 100, so 0 to 9).
                            stringData += "," + DateTime.Now.Year.ToString();
                            stringData += "," + DateTime.Now.Month.ToString();
                            stringData += "," + DateTime.Now.Day.ToString();
                            stringData += "," + DateTime.Now.Hour.ToString();
                            stringData += "," + DateTime.Now.Minute.ToString();
                            stringData += "," + DateTime.Now.Second.ToString();
                            stringData += "," + (DateTime.Now.Millisecond/100).ToString();
                            stringData += "," + "0"; // sun
                            stringData += "," + "0"; // azimuth
                            // Two-byte fields are big-endian: bytes 5 and 6 of 0x01, 0x2C give
                            // 300.
                            stringData += "," + (_receiveData[5] * 256 + _receiveData[6]).ToString(); // speed
                            stringData += "," + (_receiveData[3] * 256 + _receiveData[4]).ToString(); // human body
                            stringData += "," + "0"; // electric
                            stringData += "," + "0"; // empty
                            stringData += "," + (_receiveData[7] * 256 + _receiveData[8]).ToString(); // gps speed

                            OnFindTag(stringData);
                        }

                        // Every ETX-terminated frame is cleared, whether it matched or not, so the
                        // next byte kept must again be an STX.
                        _receiveData.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Sends _sendData unchanged; write errors, including the 500 ms write timeout, are
        /// ignored.
        /// </summary>
        private void SendData()
        {
            byte[] sendbuf = _sendData.ToArray();
            try
            {
                _com.Write(sendbuf, 0, sendbuf.Length);
            }
            catch { }
        }
    }
}
