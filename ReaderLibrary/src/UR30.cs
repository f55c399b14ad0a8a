/*
 * Drives a serial reader that talks in CR-terminated text lines, reporting connection changes and
 * newly seen tags through an EventMan. The constructor builds the port once. A background loop
 * then runs every 3 seconds: it opens the port when it is closed, sends ID while CTS is high,
 * closes the port when CTS drops, and forgets tags not seen for 3 seconds. Setup is a reply-driven
 * chain in the DataReceived handler: the ID reply triggers a mode command, whose reply triggers
 * the power command, then an RF command, then a start command, after which tag lines are filtered
 * by RSSI and new ones are raised as FINDTAG. Stop sends a stop command and closes the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace ReaderLibrary
{
    public class UR30 : ReaderBase
    {
        private System.Threading.Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop;

        private object _lock = new object();

        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
        private EventMan _eventMan;

        private bool _blaster;
        /// <summary>
        /// Set from the parameter's RSSIFilter text; 0, which is also used when the text does not
        /// parse, turns filtering off.
        /// </summary>
        private int rssi_filter;

        public UR30()
        {
            _eventMan = new EventMan(this);
            
            _com = new System.IO.Ports.SerialPort();
            // ReadLine in the receive handler splits replies at this CR.
            _com.NewLine = "\r";
            _com.BaudRate = 115200;
            _com.RtsEnable = true;
            _com.DtrEnable = true;
            _com.ReadTimeout = 500;
            _com.WriteTimeout = 500;
            _com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_com_DataReceived);
            _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;

            if (int.TryParse(_param.RSSIFilter, out rssi_filter) == false) rssi_filter = 0;

            if (_liveCheckThread == null)
            {
                // EventMan is started only together with a new thread, and Stop stops it again.
                _eventMan.Start();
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
            _liveCheckThread.Join(5000);

            _liveCheckThread = null;
            // The stop command and DISCONNECTED are sent only if the reader is still present;
            // otherwise the port is left as it is.
            if (_com.IsOpen && _com.CtsHolding)
            {
                _com.Write("RFUS\r");
                _com.Close();
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            }
            _eventMan.Stop();
        }

        public override bool IsConnected()
        {
            return (_com != null && _com.IsOpen && _com.CtsHolding);
        }
        
        private void liveCheck()
        {
            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    if (_com.IsOpen == false)
                    {
                        try
                        {
                            // The port name is set on every attempt, so a COMPort changed by a
                            // later Start takes effect at the next reopen.
                            _com.PortName = "COM" + _param.COMPort.ToString();
                            // Waits a random 0 to 990 ms before opening: Next(100) gives 0 to 99,
                            // which is then multiplied by 10.
                            System.Threading.Thread.Sleep(new System.Random(Environment.TickCount).Next(100) * 10);
                            _com.Open();
                            // After a 200 ms pause, ID is sent only when CTS shows the reader is
                            // present; otherwise the port is closed and the next pass, 3 seconds
                            // later, tries again.
                            System.Threading.Thread.Sleep(200);
                        }
                        catch { }

                        if (_com.IsOpen && _com.CtsHolding)
                        {
                            _com.Write("ID\r");
                        }
                        else
                        {
                            _com.Close();
                        }
                    }

                    // A reader that drops CTS while the port is open is closed and reported; the
                    // next pass reopens the port.
                    if (_com.IsOpen && _com.CtsHolding == false)
                    {
                        _com.Close();
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    }

                    if (_tagList.Count > 0)
                    {
                        List<string> lostTags = new System.Collections.Generic.List<string>();
                        foreach (System.Collections.DictionaryEntry de in _tagList)
                        {
                            string tagID = (string)de.Key;
                            int lastTime = (int)de.Value;
                            // Stale tags are only removed, with no LOSTTAG event, so the same tag
                            // raises FINDTAG again when it is next read; with the 3-second sleep,
                            // removal comes roughly 3 to 6 seconds after the last sighting.
                            if (Environment.TickCount - lastTime > 3000)
                            {
                                lostTags.Add(tagID);
                            }
                        }

                        foreach (string tagID in lostTags)
                        {
                            _tagList.Remove(tagID);
                        }
                    }
                }

                if (_liveThreadStop == false) System.Threading.Thread.Sleep(3000);
            }
        }

        void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Lines are read while input remains; each handshake reply breaks out after it is
            // answered, leaving any further bytes for the next DataReceived call.
            while (_com.IsOpen && _com.BytesToRead > 0)
            {
                try
                {
                    string message = "";
                    // Reads take _lock, so a line read waits while the loop holds the lock,
                    // including during its open delays.
                    lock (_lock)
                    {
                        message = _com.ReadLine();
                    }

                    if (message.StartsWith("ID."))
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        // The trigger setting picks between the two mode commands; the reply to
                        // either starts with RFUU and leads to the power command.
                        if (_param.EnableTrigger)
                        {
                            _com.Write("RFUU2\r");
                        }
                        else
                        {
                            _com.Write("RFUU4\r");
                        }
                        break;
                    }
                    else if (message.StartsWith("RFUU"))
                    {
                        // Worked example: Power 10 gives (14 + 10) * 10 = 240, which is written as
                        // the hex digits F0 in the command.
                        int powerX10 = (14 + (int)_param.Power) * 10;
                        _com.Write("RFUPS,01#00" + powerX10.ToString("X02") + ",23#00\r");
                        break;
                    }
                    else if (message.StartsWith("RFUPS,"))
                    {
                        _com.Write("RFURF,00,01\r");
                        break;
                    }
                    else if (message.StartsWith("RFURF,"))
                    {
                        _com.Write("RFUI\r");
                        break;
                    }
                    else
                    {
                        string tag = "";
                        int rssi = 0;

                        // Tag lines start with RFUGI; the ID is the second comma field and the
                        // RSSI the third, parsed as hex, so 02A8 gives 680, and an unparsable RSSI
                        // leaves 0. Lines of any other form leave tag empty and are ignored.
                        if (message.StartsWith("RFUGI"))
                        {
                            tag = message.Split(',')[1];
                            try
                            {
                                rssi = Int16.Parse(message.Split(',')[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                            }
                            catch { }
                        }

                        if (tag.Length > 0)
                        {
                            // With a filter of 60, an RSSI of 680 passes because 600 <= 680, while
                            // 550 would be dropped.
                            if (rssi_filter == 0 || rssi_filter * 10 <= rssi)
                            {
                                lock (_lock)
                                {
                                    if (_tagList.ContainsKey(tag))
                                    {
                                        _tagList[tag] = Environment.TickCount;
                                    }
                                    else
                                    {
                                        _tagList.Add(tag, Environment.TickCount);
                                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, _param.ReaderNumber, 0));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A failure while reading or handling a line, such as a 500 ms ReadLine
                    // timeout, closes the port and raises DISCONNECTED; the closed port also ends
                    // the while loop, and the background loop reopens it later.
                    _com.Close();
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                }
            }
        }
    }
}
