/*
 * Runs a serial-port reader. A background thread creates and opens the port named "COM" plus the
 * configured number, and checks it every three seconds. It discards the port when it is closed or
 * CTS is low, so the next pass rebuilds it. Received newline-terminated lines are raised as
 * FINDTAG events through EventMan, and link changes are raised as CONNECTED or DISCONNECTED
 * events. One lock covers creating and discarding the port, writes and ReadLine across the check
 * thread, the serial event handlers and SendIndex.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ReaderLibrary
{
    // RS-232C 시리얼 통신 디바이스
    public class BHT1281 : ReaderBase
    {
        /// <summary>
        /// Also acts as the started flag: Start does nothing while it is set, and Stop clears it.
        /// </summary>
        private Thread _liveCheckThread;
        /// <summary>
        /// Volatile, so liveCheck sees Stop's write without taking the lock.
        /// </summary>
        private volatile bool _liveThreadStop;

        private EventMan _eventMan;
        object _lock = new object();

        public BHT1281()
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;
            // A repeated Start only replaces _param; the running thread uses it when it next
            // creates a port.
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
            lock (_lock)
            {
                if (_com != null && _com.IsOpen && _com.CDHolding)
                {
                    // Sends the decimal text with no terminator, e.g. 12 is written as "12".
                    _com.Write(index.ToString());
                }
            }
        }

        public override void Stop()
        {
            if (_liveCheckThread == null)
                return;

            _liveThreadStop = true;
            // Waits at most five seconds, which covers one 3-second sleep plus a pass of the loop.
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;

            if (_com != null && _com.IsOpen)
                _com.Close();
            if (_com != null)
                _com.Dispose();

            _com = null;

            // Raised on every Stop after a Start, even if the port never opened.
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }

        public override bool IsConnected()
        {
            // 연결이 되어서 packet을 주고 받을 수 있는 경우에만 true
            return _com != null && _com.IsOpen && _com.CDHolding;
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (_com == null)
                    {
                        _com = new SerialPort("COM" + _param.COMPort);
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.NewLine = "\n";
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += _com_DataReceived;
                        _com.PinChanged += _com_PinChanged;
                    }

                    // Open failures are swallowed; the pass continues and the block below discards
                    // the port.
                    if (_com != null && _com.IsOpen == false)
                    {
                        try
                        {
                            _com.Open();
                            // Pauses before CTS is sampled just below.
                            Thread.Sleep(200);
                        }
                        catch
                        { }
                        // CONNECTED only when CTS is high after opening; otherwise the port is
                        // discarded and reopened on a later pass.
                        if (_com != null && _com.IsOpen && _com.CtsHolding)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        }
                    }

                    // 주기적으로 연결 상태 체크하여 끊어진 경우 처리
                    if (_com != null && (_com.IsOpen == false || _com.CtsHolding == false))
                    {
                        // Nulling makes the next pass build a fresh SerialPort with both handlers
                        // attached again.
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                    }
                }

                if (_liveThreadStop == false)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Runs on the serial event thread without the lock and only reports; reconnecting is left
        /// to liveCheck.
        /// </summary>
        private void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (_com == null)
                return;
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                if (_com.IsOpen == false || _com.CtsHolding == false)
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                }
            }
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (_com == null || _com.IsOpen == false)
                    return;
                string line = null;
                // Drains every buffered line; a partial line with no "\n" makes ReadLine wait up
                // to the 500 ms ReadTimeout, and the exception is caught below.
                while (_com.BytesToRead > 0)
                {
                    try
                    {
                        lock (_lock)
                        {
                            line = _com.ReadLine();
                        }
                        // A bare "\n" yields an empty line and raises no event.
                        if (line.Length > 0)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, line, _param.ReaderNumber, 0));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // liveCheck closed and nulled the port while it was being read.
            }
        }
    }
}
