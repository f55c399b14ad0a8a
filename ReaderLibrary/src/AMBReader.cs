/*
 * Keeps a 9600-baud serial link to a reader open and turns its line-based output into tag events
 * sent through EventMan. Start launches a background liveCheck thread. Every 500 ms it builds or
 * reopens the port, drops the port when carrier detect is not held, and reports tags not seen for
 * too long as lost. The DataReceived handler parses each line and records when each tag ID was
 * last seen. Both threads share the port and _tagList under _lock. Stop ends the thread before it
 * closes the port and raises DISCONNECTED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace ReaderLibrary
{
    public class AMBReader : ReaderBase
    {
        const byte STX = 2;
        const byte ETX = 3;
        int _port;
        /// <summary>
        /// Milliseconds a tag may go unseen before LOSTTAG is raised; a PersistTime of 0 becomes
        /// 3000.
        /// </summary>
        int _persist;
        EventMan _eventMan;
        Thread _liveCheckThread;
        volatile bool _liveThreadStop;
        object _lock = new object();
        /// <summary>
        /// Maps each tag ID string to the Environment.TickCount of its latest sighting; read and
        /// written only under _lock.
        /// </summary>
        Hashtable _tagList = new Hashtable();

        public AMBReader()
        {
            _eventMan = new EventMan(this);
        }
        public override void Start(ReaderParameter param)
        {
            _param = param;
            _port = param.COMPort;
            _persist = param.PersistTime;
            if (_persist== 0)
            {
                _persist = 3000;
            }
            _eventMan.Start();

            // A second Start while the thread runs only refreshes the parameters and EventMan; no
            // second thread is created.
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
            // Waits at most 5 seconds. The flag is checked once per pass and a pass sleeps 500 ms,
            // so the thread normally exits well within that. As a background thread it cannot keep
            // the process alive if the join times out.
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;
            lock (_lock)
            {
                if (_com != null && _com.IsOpen)
                {
                    _com.Close();
                }
                if (_com != null)
                {
                    _com.Dispose();
                }
                _com = null;
            }
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber,0));
            _eventMan.Stop();
        }

        public override bool IsConnected()
        {
            return (_com != null && _com.IsOpen && _com.CDHolding);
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
                        // The port is rebuilt from scratch after every drop, so each SerialPort
                        // instance gets its handlers attached exactly once.
                        _com = new SerialPort("COM" + _port.ToString());
                        _com.BaudRate = 9600;
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.NewLine = "\r\n";
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                    }
                    if (_com.IsOpen == false)
                    {
                        // Open failures, such as a missing or busy port, are swallowed; the check
                        // below then discards the port and the next pass tries again.
                        try
                        {
                            _com.Open();
                            // CONNECTED is raised only when the carrier is held; otherwise the port
                            // is torn down just below and tried again on the next pass.
                            if (_com.CDHolding)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber,0));
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (_com.IsOpen == false || _com.CDHolding == false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                    }
                    if (_tagList.Count > 0)
                    {
                        lostTag = new List<string>();
                        // Expired IDs are collected first and removed afterwards, because removing
                        // from a Hashtable while enumerating its keys throws. The int subtraction
                        // wraps, so ages stay right across a TickCount rollover. Example: with
                        // _persist 3000, a tag last seen at tick 10000 is reported on the first
                        // pass after tick 13000, about 3.0 to 3.5 s later.
                        foreach (string epc in _tagList.Keys)
                        {
                            if (Environment.TickCount - (int)_tagList[epc] > _persist)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, epc, _param.ReaderNumber,0));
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
            if (e.EventType == SerialPinChange.DsrChanged)
            {
                if (_com.CDHolding)
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber,0));
                }
                else
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber,0));
                }
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Held while the port is read, so the live-check thread cannot close it in between.
            lock (_lock)
            {
                if (_com == null || _com.IsOpen==false)
                {
                    return;
                }
                while (_com.BytesToRead > 0)
                {
                    try
                    {
                        // ReadLine waits up to the 500 ms ReadTimeout for a CR LF ending. A
                        // timeout or other read error is swallowed, and the loop checks
                        // BytesToRead again.
                        string read = _com.ReadLine();
                        // Only lines exactly 25 characters long count as tag reports. The ID is
                        // characters 5 to 10; its time is kept until liveCheck reports it lost.
                        if (read.Length == 25)
                        {
                            string id = read.Substring(5, 6);
                            // FINDTAG is raised for every report line, including repeats of a tag
                            // already listed; for a repeat only its timestamp is refreshed.
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, id, _param.ReaderNumber,0));
                            _tagList[id] = Environment.TickCount;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        static List<byte> _sendData = new List<byte>();
        static List<byte> _receiveData = new List<byte>();

    }
}
