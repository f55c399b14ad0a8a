/*
 * Keeps a serial tag reader connected and turns its lines into tag events. Start launches one
 * background thread. Every 3 s that thread creates the port if it is missing and opens it, raising
 * CONNECTED, or disposes it and raises DISCONNECTED when it stays closed. Incoming lines are read
 * on the port's DataReceived callback, which shares _lock with that thread so the port is not
 * replaced during a ReadLine. Stop ends the thread, releases the port and raises a final
 * DISCONNECTED before stopping the event manager.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace ReaderLibrary
{
    public class MR11A7 : ReaderBase
    {
        /// <summary>
        /// Non-null from Start until Stop. While it is set, a second Start only updates _param, and
        /// a Stop without a Start returns at once.
        /// </summary>
        private Thread _liveCheckThread = null;

        /// <summary>
        /// The live thread reads this at the top of each pass and before its sleep. It is volatile
        /// so Stop's write is seen without a lock.
        /// </summary>
        private volatile bool _liveThreadStop = false;

        private EventMan _eventMan = null;

        private object _lock = new object();

        public MR11A7()
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;

            if (_liveCheckThread == null)
            {
                _eventMan.Start();
                _liveCheckThread = new Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public void SendIndex(int index)
        {
        }

        public void SendData(string data)
        {
        }


        public void SendDataEx(string data)
        {
        }

        public override void Stop()
        {
            if (_liveCheckThread == null)
            {
                return;
            }

            _liveThreadStop = true;
            if (_liveCheckThread != null)
            {
                // Waits at most 5 s. The thread sleeps 3 s between passes, so it normally sees the
                // flag and exits within that time.
                _liveCheckThread.Join(5000);
            }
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

            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }

        public override bool IsConnected()
        {
            return _com != null && _com.IsOpen;
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (_com == null)
                    {
                        // The port name is built from the number, e.g. COMPort 3 gives "COM3".
                        // Lines end with CR LF, and reads or writes give up after 500 ms.
                        _com = new SerialPort("COM" + _param.COMPort);
                        _com.NewLine = "\r\n";
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
                    }

                    if (_com != null && !_com.IsOpen)
                    {
                        try
                        {
                            _com.Open();
                            Thread.Sleep(200);
                        }
                        catch { }

                        if (_com != null && _com.IsOpen)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        }
                    }

                    // Serial line is closed or connection is lost
                    if (_com != null && !_com.IsOpen)
                    {
                        // Reached when Open threw. While the port cannot be opened, DISCONNECTED
                        // is raised on every 3 s pass and a new port object is built on the next
                        // pass.
                        _com.Close();
                        _com.Dispose();
                        _com = null;

                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    }
                }

                if (!_liveThreadStop)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (_com == null || !_com.IsOpen)
                {
                    return;
                }

                while (_com.IsOpen && _com.BytesToRead > 0)
                {
                    try
                    {
                        string line;
                        lock (_lock)
                        {
                            // Holds the live thread's lock so the port is not disposed mid-read. A
                            // 500 ms timeout throws into the inner catch, and the loop tests
                            // BytesToRead again.
                            line = _com.ReadLine();
                        }

                        // The last comma-separated field is the tag: "01,A5" gives "A5", and a
                        // line with no comma is reported whole.
                        string[] data = line.Split(new char[] { ',' });
                        if (data.Length == 0)
                        {
                            continue;
                        }

                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, data[data.Length - 1], _param.ReaderNumber, 0));
                    }
                    catch (Exception ) 
                    {

                    }
                }
            }
            catch (Exception)
            {
                // Stop closed the port while it was being read.
            }
        }
    }
}
