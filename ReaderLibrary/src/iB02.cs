/*
 * Drives a serial tag reader whose link counts as up only while the port is open and CTS is held.
 * Every 3 s a background thread creates and opens the port if needed, announces the connection and
 * sends two 5-byte start commands. It drops and disposes the port whenever the port is closed or
 * CTS is low, so the next pass builds a new one. Received CR-terminated lines are trimmed at the
 * front and reported as tags. _lock keeps SendIndex from writing while the poll thread replaces or
 * writes the port, and progress and errors are appended to a log file.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Threading;

namespace ReaderLibrary
{
    public class iB02 : ReaderBase
    {
        private Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop = false;
        private object _lock = new object();

        public iB02() 
        {
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;

            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public void SendIndex(int index)
        {
            lock (_lock)
            {
                // Uses the same test as IsConnected. The index is sent as decimal text with no
                // terminator, e.g. 12 becomes "12".
                if (_com != null && _com.IsOpen && _com.CtsHolding)
                {
                    _com.Write(index.ToString());
                }
            }
        }

        public override void Stop()
        {
            _liveThreadStop = true;
            if (_liveCheckThread != null)
            {
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;

            if (_com != null && _com.IsOpen)
            {
                try
                {
                    _com.Close();
                    _com.Dispose();
                    _com = null;
                }
                catch { }
            }

            OnDisconnected();
        }

        public override bool IsConnected()
        {
            return _com != null && _com.IsOpen && _com.CtsHolding ;
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                WriteLog("livecheck");
                lock (_lock)
                {
                    if (_com == null)
                    {
                        _com = new SerialPort("COM" + _param.COMPort);
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        // Lines end with CR, which ReadLine strips, and a read waits at most 500
                        // ms.
                        _com.NewLine = "\r";
                        _com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                    }

                    if (!_com.IsOpen)
                    {
                        try {
                            _com.Open();
                        }
                        catch(Exception ex)
                        {
                            WriteLog(ex.Message + ex.StackTrace);
                        }

                        // An open port with CTS low is not a connection; the check below then
                        // disposes the port.
                        if (_com.IsOpen && _com.CtsHolding)
                        {
                            byte[] commandLineBuffer = new byte[5];
                            OnConnected();

                            try
                            {
                                // Each command frame is 0x01, three ASCII characters and 0x0D, 5
                                // bytes in total.
                                commandLineBuffer[0] = 0x01;
                                Array.Copy(Encoding.ASCII.GetBytes("A01"), 0, commandLineBuffer, 1, 3);
                                commandLineBuffer[4] = 0x0D;
                                _com.Write(commandLineBuffer, 0, 5);

                                commandLineBuffer[0] = 0x01;
                                Array.Copy(Encoding.ASCII.GetBytes("B97"), 0, commandLineBuffer, 1, 3);
                                commandLineBuffer[4] = 0x0D;
                                _com.Write(commandLineBuffer, 0, 5);
                            }
                            catch (Exception ex)
                            {
                                // A write that fails drops the port; the check below disposes it
                                // and the next pass retries.
                                WriteLog(ex.Message + ex.StackTrace);
                                _com.Close();
                            }
                        }
                    }

                    // Serial line is closed or connection is lost
                    if (!_com.IsOpen || !_com.CtsHolding)
                    {
                        // This also runs when Open threw, so OnDisconnected is called on every
                        // pass until the port opens with CTS held.
                        _com.Close();
                        _com.Dispose();
                        _com = null;

                        OnDisconnected();
                    }
                }

                if (!_liveThreadStop)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        private void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.DsrChanged)
            {
                // A DSR change is reported using the carrier-detect line's state.
                if (_com.CDHolding)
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
            try
            {
                // Four or more bytes must be waiting. A shorter tail stays in the port until a
                // later DataReceived event brings more.
                while (_com.BytesToRead > 3)
                {
                    try
                    {
                        // A line not finished within 500 ms throws into the inner catch, and the
                        // loop tries again while enough bytes remain.
                        string line = _com.ReadLine();
                        char[] buffer = line.ToCharArray();
                        int cur = 0;
                        // Skips leading characters until one in '!'..'~' other than '@' and '?',
                        // so control bytes, spaces and those two marks are dropped: "@?0123"
                        // becomes "0123".
                        for (; cur < buffer.Length; cur++)
                        {
                            if ('!' <= buffer[cur] && buffer[cur] <= '~' && buffer[cur] != '@' && buffer[cur] != '?')
                            {
                                break;
                            }
                        }

                        line = line.Substring(cur).Replace("\r", "");
                        // Empty results and the exact lines "A01" and "B" are not reported as
                        // tags.
                        if (line.Length > 0 && !line.Equals("A01") && !line.Equals("B"))
                        {
                            OnFindTag(line);
                        }
                    }
                    catch (Exception ) { }
                }
            }
            catch (Exception)
            {
                // The poll thread closed and nulled the port while it was being read.
            }
        }

        private void WriteLog(string log)
        {
            try
            {
                // Opens the file in append mode for each message and closes it afterwards. Any
                // failure, such as missing write access, is ignored.
                StreamWriter wrt = new StreamWriter(@"c:\ib02.log", true);
                wrt.WriteLine(DateTime.Now.ToString() + ":" + log);
                wrt.Close();
            }
            catch {}
        }
    }
}
