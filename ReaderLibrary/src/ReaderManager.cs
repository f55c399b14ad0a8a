/*
 * Drives four kinds of serial RFID readers behind ReaderBase and turns their replies into
 * TagEventArgs raised through a per-reader EventMan. Each Start saves the parameters, starts the
 * EventMan and launches a background live-check thread that opens or reopens the reader every few
 * seconds; Stop ends that thread and releases the port or module. Atid2 and BALTECH advance a
 * reply-driven command chain from the serial DataReceived handler, ATM2000 runs a second inventory
 * thread through a module API, and AT870Handy forwards each received line. Atid2, ATM2000 and
 * BALTECH record each tag id with the tick it was last seen and raise FINDTAG only when an id is
 * new to that table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using ReaderLibrary.Sensor;

namespace ReaderLibrary
{
    /// <summary>
    /// Talks to the reader in a line-based text protocol at 115200 baud with CRLF line ends. After
    /// the port opens, liveCheck sends ~rv, and each matching reply in _com_DataReceived sends the
    /// next command, so configuration, power setting and polling advance one reply at a time.
    /// _pollingType decides how ~eA lines are parsed and whether the chain ends in a polling
    /// command.
    /// </summary>
    public class Atid2 : ReaderBase, ISensorInterface
    {
        public class Atid2ReaderParameter : ReaderParameter
        {
            /// <summary>
            /// Transmit power in dBm. Start clamps it to 13 through 30, the ~Ra reply clamps it
            /// again to the reader's own range, and it is sent in tenths, so 24 goes out as ~wp240.
            /// </summary>
            public float ExPowerDbm = 24;
        }
        /// <summary>
        /// Held by liveCheck for a whole pass and by the data handler around each ReadLine and
        /// tag-table update, so the port is not replaced while a line is read and the table is not
        /// swept while it is written.
        /// </summary>
        private object _lock = new object();

        private Atid2ReaderParameter _atid2Param;
        private System.Threading.Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private EventMan _eventMan;

        /// <summary>
        /// Maps tag id to the Environment.TickCount of its last sighting; only the ~eT, ~eC and
        /// &gt;T path writes it, and liveCheck removes entries older than 3000 ms.
        /// </summary>
        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
        /// <summary>
        /// Set from the ~Rv0000 reply; a value of 2 shifts the ~eA field indexes by one.
        /// </summary>
        private int _readerType;
        private bool _useButton;
        /// <summary>
        /// The range comes from the ~Ra reply in tenths of dBm; until that reply arrives the
        /// minimum is 0 and the maximum 240.
        /// </summary>
        private int _minPower;
        private int _maxPower = 240;

        /// <summary>
        /// 0 when not polling, 1 after TIDPollingStart, 2 after a Farsens sensor polling start;
        /// PollingStop resets it to 0.
        /// </summary>
        private int _pollingType;
        /// <summary>
        /// Used only when _pollingType is 2, to select the tag and to decode its ~eA data.
        /// </summary>
        private SensorTag _pollingSensorTag;
        private String _pollingSensorName;
        /// <summary>
        /// useButton picks whether ~Wp is followed by ~wk1 or ~wb0, and which power formula applies
        /// when no Atid2ReaderParameter is given.
        /// </summary>
        public Atid2(bool useButton)
        {
            _useButton = useButton;
            _eventMan = new EventMan(this);
        }
        public override void Start(ReaderParameter param)
        {
            _param = param;
            // Exact type check, so a subclass of Atid2ReaderParameter leaves _atid2Param unset and
            // the ReaderParameter.Power formulas are used instead.
            if (param.GetType() == typeof(Atid2ReaderParameter))
            {
                _atid2Param = ((Atid2ReaderParameter)param);
                // Clamps to 13..30 dBm; 35 becomes 30 and 10 becomes 13. The caller's parameter
                // object is changed, since it is the same reference.
                if (_atid2Param.ExPowerDbm > 30)
                {
                    _atid2Param.ExPowerDbm = 30;
                }
                if (_atid2Param.ExPowerDbm < 13)
                {
                    _atid2Param.ExPowerDbm = 13;
                }
            }
            // A second Start while running only replaces _param and _atid2Param; the thread and
            // EventMan are started once.
            if (_liveCheckThread == null)
            {
                _eventMan.Start();

                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }
        public override void Stop()
        {
            if (_liveCheckThread == null)
            {
                return;
            }

            // The flag ends the loop at its next check. Join waits up to 5 seconds, longer than
            // the 3-second sleep between passes, and the port is closed whether or not the thread
            // has ended.
            _liveThreadStop = true;
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;
            if (_com != null && _com.IsOpen)
            {
                // DISCONNECTED is raised here only if the port is still open at Stop.
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                _com.Close();
            }
            if (_com != null)
            {
                _com.Dispose();
            }
            // With _com null, a later Start makes liveCheck build a fresh port with new handlers.
            _com = null;
            _eventMan.Stop();
        }
        /// <summary>
        /// Reports only whether the port is open; the reader may not yet have answered ~rv.
        /// </summary>
        public override bool IsConnected()
        {
            if (_com != null && _com.IsOpen)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs every 3 seconds. Each pass builds the port if there is none, opens it and sends ~rv
        /// to begin the command chain, drops a port that will not open, and expires old tags. The
        /// whole pass holds _lock, so the data handler's ReadLine waits while the port is rebuilt.
        /// </summary>
        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (_com == null)
                    {
                        // The port name comes from the configured number, so COMPort 3 gives COM3.
                        // Handlers are attached once per new port object; a dropped port is
                        // disposed and replaced, never reused.
                        _com = new System.IO.Ports.SerialPort("COM" + _param.COMPort);
                        _com.NewLine = "\r\n";
                        _com.BaudRate = 115200;
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;

                        _com.DataReceived += _com_DataReceived;
                        _com.PinChanged += _com_PinChanged;
                    }
                    if (_com != null && !_com.IsOpen)
                    {
                        try
                        {
                            // Waits a random 0 to 990 ms in 10 ms steps before opening, since
                            // Next(100) gives 0..99, then waits 200 ms after opening. The seed is
                            // the current tick count.
                            System.Random rnd = new System.Random(System.Environment.TickCount);
                            System.Threading.Thread.Sleep(rnd.Next(100) * 10);
                            _com.Open();
                            System.Threading.Thread.Sleep(200);
                        }
                        catch
                        {
                            // On any open failure the port object is discarded so the next pass
                            // builds a fresh one. No DISCONNECTED is raised on this path because
                            // _com is null by the check below.
                            _com.Close();
                            _com.Dispose();
                            _com = null;
                        }
                        if (_com != null && _com.IsOpen)
                        {
                            // The ~Rv0000 reply to ~rv raises CONNECTED, so CONNECTED waits for
                            // the reader to answer, not just for the port to open.
                            write("~rv\r\n");
                        }
                    }
                    if (_com != null && !_com.IsOpen)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    }
                    // Keys are collected first and removed afterwards, because a Hashtable cannot
                    // be changed while its keys are enumerated. A tag unseen for over 3000 ms gets
                    // one LOSTTAG. With the 3-second sleep, a tag can go up to about 6 seconds
                    // unseen before it is reported lost.
                    if (_tagList.Count > 0)
                    {
                        System.Collections.Generic.List<string> keyList = new System.Collections.Generic.List<string>();
                        foreach (string key in _tagList.Keys)
                        {
                            if (System.Environment.TickCount - (int)_tagList[key] > 3000)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, key, _param.ReaderNumber, 0));
                                keyList.Add(key);
                            }
                        }
                        foreach (string key in keyList)
                        {
                            _tagList.Remove(key);
                        }
                    }
                }
                if (!_liveThreadStop)
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        /// <summary>
        /// Reacts only to CTS changes while a port exists; CtsHolding chooses between the base
        /// OnConnected and OnDisconnected.
        /// </summary>
        private void _com_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
            if (_com == null)
            {
                return;
            }
            if (e.EventType == System.IO.Ports.SerialPinChange.CtsChanged)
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
        /// <summary>
        /// Writes without _lock. Callers check that the port is open first, or run inside the data
        /// handler's try block.
        /// </summary>
        private void write(string data)
        {
            _com.Write(data);
        }

        /// <summary>
        /// Runs on the serial event thread. Each pass reads one CRLF line under _lock and
        /// dispatches on its prefix. Every configuration reply writes the next command and returns
        /// from the whole handler, so lines still buffered wait for the next DataReceived event.
        /// Tag lines reach the parsing at the end, and the loop goes on. An exception, such as a
        /// 500 ms ReadLine timeout or a malformed field, is caught, and the loop re-checks the
        /// buffer.
        /// </summary>
        private void _com_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (_com == null || !_com.IsOpen)
            {
                return;
            }
            // More than 3 bytes must be buffered; shorter fragments wait for a later event.
            while (_com.IsOpen && _com.BytesToRead > 3)
            {
                try
                {
                    string s;
                    lock (_lock)
                    {
                        s = _com.ReadLine();
                    }
                    // Answer to ~rv. It raises CONNECTED, records the reader type, and sends ~ra,
                    // whose ~Ra reply carries the minimum and maximum power.
                    if (s.StartsWith("~Rv0000"))
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        // The character at index 8 chooses the type: 'M' gives 2, 'l' gives 1, and
                        // any other character keeps the previous type.
                        switch (s[8])
                        {
                            case 'M': _readerType = 2; break;
                            case 'l': _readerType = 1; break;
                        }
                        write("~ra\r\n");
                        return;
                    }
                    if (s.StartsWith("~Ra"))
                    {
                        // The text after the first 7 characters is read as min,max in tenths of
                        // dBm; a tail of 50,300 gives 5.0 to 30.0 dBm. Any other field count keeps
                        // the previous range.
                        string[] powerValue = s.Substring(7).Split(',');
                        if (powerValue.Length == 2)
                        {
                            _minPower = int.Parse(powerValue[0]);
                            _maxPower = int.Parse(powerValue[1]);
                        }
                        if (_atid2Param != null)
                        {
                            // Clamps the requested power into the reader's range, comparing in
                            // tenths. With a maximum of 200, a 24 dBm request becomes 20.0 and
                            // ~wp200 is sent.
                            if (_maxPower < (int)(_atid2Param.ExPowerDbm * 10))
                            {
                                _atid2Param.ExPowerDbm = ((float)_maxPower / 10);
                            }
                            if (_minPower > (int)(_atid2Param.ExPowerDbm * 10))
                            {
                                _atid2Param.ExPowerDbm = ((float)_minPower / 10);
                            }
                            write("~wp" + ((int)(_atid2Param.ExPowerDbm * 10)).ToString() + "\r\n");
                        }
                        else if (_useButton)
                        {
                            // Power is scaled by 30, so Power 8 sends ~wp240.
                            write("~wp" + ((int)(_param.Power * 30)).ToString() + "\r\n");
                        }
                        else
                        {
                            // Power + 8 is converted to int before the multiply by 10, so Power 2
                            // sends ~wp100.
                            write("~wp" + ((int)(_param.Power + 8) * 10).ToString() + "\r\n");
                        }
                        return;
                    }
                    if (s.StartsWith("~Wp"))
                    {
                        // The button choice picks the branch: ~wk1 goes on through the ~Wk chain
                        // below, while ~wb0 leads through ~Wb to ~af.
                        if (_useButton)
                        {
                            write("~wk1\r\n");
                        }
                        else
                        {
                            write("~wb0\r\n");
                        }
                        return;
                    }
                    if (s.StartsWith("~Wk"))
                    {
                        // Each fixed step answers one reply with the next command. ~Wk, ~W8, ~WI,
                        // ~Wm, ~Wc and ~Wi lead in turn to ~wU0, whose ~WU reply ends the
                        // configuration chain.
                        write("~w81\r\n");
                        return;
                    }
                    if (s.StartsWith("~W8"))
                    {
                        write("~wI0\r\n");
                        return;
                    }
                    if (s.StartsWith("~WI"))
                    {
                        write("~wm0\r\n");
                        return;
                    }
                    if (s.StartsWith("~Wm"))
                    {
                        write("~wc1\r\n");
                        return;
                    }
                    if (s.StartsWith("~Wc"))
                    {
                        write("~wi0\r\n");
                        return;
                    }
                    if (s.StartsWith("~Wi"))
                    {
                        write("~wU0\r\n");
                        return;
                    }
                    //Polling
                    if (s.StartsWith("~WU"))
                    {
                        // ~WU also ends the sensor select chain. Only in sensor polling does it
                        // start reading with ~ar3,256,6; otherwise nothing more is sent.
                        if (_pollingType == 2)
                        {
                            write("~ar3,256,6\r\n");
                        }
                        return;
                    }
                    if (s.StartsWith("~Wb"))
                    {
                        // Reached only on the no-button branch, where ~af follows instead of the
                        // ~Wk chain.
                        write("~af\r\n");
                        return;
                    }
                    //Select
                    //~WM5039,000000000000000000000279A\r\n
                    if (s.StartsWith("~WM"))
                    {
                        // Answer to the select sent by FarsensPollingStart. The sensor path then
                        // goes ~WE to ~wT0,4, ~WT to ~wA0,0, ~WA to ~wB0,1, ~WB to ~wO0,32 and ~WO
                        // to ~wU1, and the final ~WU starts polling.
                        write("~wE0,1\r\n");
                    }
                    //SelectResult
                    //~WE5039,00\r\n
                    if (s.StartsWith("~WE"))
                    {
                        // ~WE also answers the ~wE0,0 sent after ~As. Outside sensor polling it
                        // sends ~wU0, and the chain stops at ~WU.
                        if (_pollingType == 2)
                        {
                            write("~wT0,4\r\n");//Get only 4 words from userbank
                        }
                        else
                        {
                            write("~wU0\r\n");
                        }
                        return;
                    }
                    if (s.StartsWith("~WT"))
                    {
                        write("~wA0,0\r\n");
                        return;
                    }
                    if (s.StartsWith("~WA"))
                    {
                        write("~wB0,1\r\n");
                        return;
                    }
                    if (s.StartsWith("~WB"))
                    {
                        write("~wO0,32\r\n");
                        return;
                    }
                    if (s.StartsWith("~WO"))
                    {
                        write("~wU1\r\n");
                        return;
                    }
                    if (s.StartsWith("~As"))
                    {
                        // ~As follows the ~as sent by PollingStop. Because _pollingType is already
                        // 0, the ~WE that follows leads only to ~wU0.
                        write("~wE0,0\r\n");
                        return;
                    }
                    if (s.StartsWith("~eA"))
                    {
                        // ~eA lines are parsed only during TID or sensor polling. With
                        // _pollingType 0 they fall through to the EPC parsing below, which ignores
                        // them because they match none of its prefixes.
                        if (_pollingType == 1)
                        {
                            //TID Polling: ~eA8025,2000,0439,0110002279A,9E,E.2.0002\r
                            //TID: ~eA0002,0059,0536,0130002279A,9E,SY2N2xxx
                            string[] valueA = s.Substring(3).Split(',');
                            // Fields are split after the 3-character prefix. RSSI is field 3 read
                            // as hex, with its byte order reversed before BitConverter.ToInt16 and
                            // the result divided by 10; on a little-endian host FF9C gives -100,
                            // so -10.0. Type-2 readers carry one extra field, so the six data
                            // fields start at index 6 instead of 5.
                            if (valueA.Length > 10)
                            {
                                float rssi = (float)(BitConverter.ToInt16(StringToBytes(valueA[3]).Reverse().ToArray(), 0) / 10.0);
                                int index = 0;
                                if (_readerType == 2)
                                {
                                    index = 1;
                                }
                                // The id is field 2 without its first 4 characters, then a comma
                                // and the six data fields joined without separators. This FINDTAG
                                // bypasses _tagList, so every such line raises it.
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, valueA[2].Substring(4) + "," + valueA[index + 5] + valueA[index + 6] + valueA[index + 7] + valueA[index + 8] + valueA[index + 9] + valueA[index + 10], _param.ReaderNumber, 0, 0, rssi));
                            }
                            return;
                        }
                        else if (_pollingType == 2)
                        {
                            //Farsens polling
                            string[] valueA = s.Substring(3).Split(',');
                            if (valueA.Length > 10)
                            {
                                float rssi = (float)(BitConverter.ToInt16(StringToBytes(valueA[3]).Reverse().ToArray(), 0) / 10.0);
                                int index = 0;
                                if (_readerType == 2)
                                {
                                    index = 1;
                                }
                                // The same six fields are decoded by the sensor tag for the chosen
                                // sensor name. The values are joined with commas and the trailing
                                // comma dropped, so 21.5 and 40 give 21.5,40. SENSORDATA is raised
                                // only when at least one value came back.
                                System.Collections.Generic.List<double> values = _pollingSensorTag.GetSensorValues(_pollingSensorName, valueA[index + 5] + valueA[index + 6] + valueA[index + 7] + valueA[index + 8] + valueA[index + 9] + valueA[index + 10]);
                                string data = "";
                                foreach(double value in values)
                                {
                                    data += value.ToString() + ",";
                                }
                                if (data.Length > 0)
                                {
                                    data = data.Substring(0, data.Length-1);
                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORDATA, valueA[2].Substring(4), data));
                                }
                            }
                            return;
                        }
                    }
                    //eC: EPC Polling
                    //>T: TID Polling
                    //eT: Select
                    //~eC0000,0040,0509,0130002279A,9E\r\n
                    //~eC0879,2000,0000,0130002279A,9E,E2.0.0002\r\n
                    //^[\b\0]?~eC1336,2000,0019,01,E1F90000\r\n
                    //~>T1565,2000,0216,E28011A000006510ED1A4CF6,69E9,2015,02,02,17 19 03 12 54 15\r\n
                    string epc = "";
                    // Each tag-line form skips a prefix of a different width before its
                    // comma-separated fields. The first field is the tag id, and the second, when
                    // present, is hex RSSI decoded as for ~eA. A line too short for its prefix
                    // leaves epc empty and is ignored.
                    if (s.StartsWith("~eT") && s.Length > 7) { epc = s.Substring(7); }
                    if (s.StartsWith("~eC") && s.Length > 5) { epc = s.Substring(5); }
                    if (s.StartsWith(">T") && s.Length > 6) { epc = s.Substring(6); }
                    if (epc.Length > 0)
                    {
                        string[] value = epc.Split(',');
                        float rssi = 0;
                        if (value.Length > 1)
                        {
                            rssi = (float)(BitConverter.ToInt16(StringToBytes(value[1]).Reverse().ToArray(), 0) / 10.0);
                        }
                        // Under _lock so liveCheck's sweep cannot run mid-update. A known id only
                        // refreshes its tick; a new id is added and raises FINDTAG, so repeated
                        // reads give one event until the tag expires.
                        lock (_lock)
                        {
                            if (_tagList.ContainsKey(value[0]))
                            {
                                _tagList[value[0]] = System.Environment.TickCount;
                            }
                            else
                            {
                                _tagList.Add(value[0], System.Environment.TickCount);
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, value[0], _param.ReaderNumber, 0, 0, rssi));
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        #region Polling
        public override void PollingStart()
        {
        }
        public override void PollingStop()
        {
            // The polling mode is cleared first, so the replies to the ~as stop command take the
            // non-polling branches. ~as is then sent only if the port is open.
            _pollingType = 0;
            if (_com != null && _com.IsOpen)
            {
                write("~as\r\n");
            }
        }
        #endregion

        #region Optional Function
        public void TIDPollingStart()
        {
            // TID mode is set even when the port is closed; in that case ~ar2,0,6 is not sent and
            // nothing starts polling.
            _pollingType = 1;
            if (_com != null && _com.IsOpen)
            {
                write("~ar2,0,6\r\n");
            }
        }

        #region Sensor
        public void SensorPollingStart(SensorTag sensorTag, string sensorName)
        {
            // Stores the tag and name for later ~eA decoding. Only a Farsens tag starts polling;
            // any other SensorTag is stored and nothing is sent.
            this._pollingSensorTag = sensorTag;
            this._pollingSensorName = sensorName;
            if (sensorTag is Farsens)
            {
                FarsensPollingStart();
            }
        }
        private void FarsensPollingStart()
        {
            // Selects the tag by EPC with a bit length of four per character, so a 24-character
            // EPC sends the EPC followed by 96. The ~WM reply then starts the sensor chain in the
            // data handler.
            _pollingType = 2;
            if (_com != null && _com.IsOpen)
            {
                //Select
                write("~wM0," + _pollingSensorTag.EPC + "," + (_pollingSensorTag.EPC.Length * 4).ToString() + "\r\n");
            }
        }

        public void SensorBlinkLED(SensorTag sensorTag)
        { 
            //Farsens not support blink
        }

        public void GetSensorSetting(SensorTag sensorTag)
        {
            // Atid2 reader not support sensor setting change.
        }

        public void SetSensorSetting(SensorTag sensorTag, string data)
        {
            // Atid2 reader not support sensor setting change.
        }
        #endregion

        #endregion

        /// <summary>
        /// Converts hex two characters per byte, so 0A1F gives 0x0A, 0x1F. An odd trailing
        /// character is ignored, and a non-hex pair throws FormatException.
        /// </summary>
        private byte[] StringToBytes(string str)
        {
            List<byte> newData = new List<byte>();
            for (int ii = 0; ii < str.Length / 2; ii++)
            {
                newData.Add(Convert.ToByte(str.Substring(ii * 2, 2), 16));
            }
            return newData.ToArray();
        }
    }
    /// <summary>
    /// Treats every non-empty newline-terminated line from the port as a tag id and uses the
    /// carrier-detect line as its connection signal. The port keeps the SerialPort default baud
    /// rate.
    /// </summary>
    public class AT870Handy : ReaderBase
    {
        private System.Threading.Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private EventMan _eventMan;
        private object _lock = new object();
        public AT870Handy()
        {
            _eventMan = new EventMan(this);
        }
        public override void Start(ReaderParameter param)
        {
            _param = param;
            if (_liveCheckThread == null)
            {
                _eventMan.Start();

                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }
        /// <summary>
        /// Writes the number's decimal text with no line end, so 12 sends the characters 12. It
        /// writes only while the port is open with carrier detected, and holding _lock keeps
        /// liveCheck from dropping the port mid-write.
        /// </summary>
        public void SendIndex(int index)
        {
            lock (_lock)
            {
                if (_com != null && _com.IsOpen && _com.CDHolding)
                {
                    _com.Write(index.ToString());
                }
            }
        }
        /// <summary>
        /// DISCONNECTED is raised on every Stop of a running reader, whether or not the port was
        /// open.
        /// </summary>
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
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }
        /// <summary>
        /// Connected means open with carrier detect high, so an open port without carrier counts as
        /// disconnected.
        /// </summary>
        public override bool IsConnected()
        {
            if (_com != null && _com.IsOpen)
            {
                if (_com.CDHolding)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every 3 seconds under _lock, it builds the port if needed, tries to open it, and raises
        /// CONNECTED when it opens with carrier. It then discards the port whenever it is closed or
        /// carrier is low, so the next pass starts from a new object.
        /// </summary>
        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (_com == null)
                    {
                        _com = new System.IO.Ports.SerialPort("COM" + _param.COMPort);
                        _com.RtsEnable = true;
                        _com.DtrEnable = true;
                        _com.NewLine = "\n";
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += _com_DataReceived;
                        _com.PinChanged += _com_PinChanged;
                    }
                    if (!_com.IsOpen)
                    {
                        try
                        {
                            _com.Open();
                            System.Threading.Thread.Sleep(200);
                        }
                        catch
                        {
                        }
                        // CONNECTED is raised only on the pass that opens the port; an
                        // already-open port with carrier raises nothing more here.
                        if (_com.IsOpen && _com.CDHolding)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        }
                    }
                    // No DISCONNECTED is raised when the port is dropped here; that event comes
                    // from the pin handler or from Stop.
                    if ((!_com.IsOpen) || (!_com.CDHolding))
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                    }
                }

                if (!_liveThreadStop)
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        private void _com_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
            if (_com == null)
            {
                return;
            }
            // Watches DSR changes but reports state from CDHolding, raising CONNECTED or
            // DISCONNECTED each time DSR toggles.
            if (e.EventType == System.IO.Ports.SerialPinChange.DsrChanged)
            {
                if (_com.CDHolding)
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                }
                else
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                }
            }
        }
        /// <summary>
        /// Reads whole lines while any byte is buffered; a line whose newline has not arrived ends
        /// in a caught timeout after 500 ms. There is no tag table, so each line raises its own
        /// FINDTAG.
        /// </summary>
        private void _com_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (_com == null || !_com.IsOpen)
            {
                return;
            }
            while (_com.BytesToRead > 0)
            {
                try
                {
                    string s;
                    lock (_lock)
                    {
                        s = _com.ReadLine();
                    }
                    if (s.Length > 0)
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, s, _param.ReaderNumber, 0));
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
    /// <summary>
    /// Uses the ATM2000LibNet module API instead of a raw SerialPort. liveCheck opens the module
    /// and then starts an inventory thread whose callback fills _tagList, while liveCheck expires
    /// entries older than PersistTime ms.
    /// </summary>
    public class ATM2000 : ReaderBase, IDisposable
    {
        private EventMan _eventMan;
        private ATM2000LibNet.ModuleApi _reader;
        private System.Threading.Thread _liveCheckThread;
        private volatile bool _liveThreadStop;

        private System.Threading.Thread _inventoryThread;
        private volatile bool _inventoryThreadStop;

        private object _lock = new object();
        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
        public ATM2000()
        {
            _reader = new ATM2000LibNet.ModuleApi();
            _eventMan = new EventMan(this);
        }
        public override bool IsConnected()
        {
            // Delegates to the module's open state.
            return (_reader.IsOpened);
        }
        public override void Start(ReaderParameter param)
        {
            if (_reader.IsOpened)
            {
                //Multiple readers not supported
                return;
            }
            _eventMan.Start();
            _param = param;
            // A PersistTime of 0 is replaced by 3000 ms, the lost-tag age used in liveCheck. This
            // changes the caller's parameter object.
            if (_param.PersistTime == 0)
            {
                _param.PersistTime = 3000;
            }

            //Liveness thread means that persist time(tag findtime) option is no longer valid.
            //ATM2000 need liveness thread, because Open (Close) takes time : about 300ms
            //that means 300ms can be delayed by tag persist time(tag findtime)
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }
        /// <summary>
        /// Waits for liveCheck with no time limit, then only flags the inventory thread, stops and
        /// closes the module, and raises DISCONNECTED. It empties the tag table so a restart
        /// reports every tag afresh.
        /// </summary>
        public override void Stop()
        {

            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join();
            }
            _liveCheckThread = null;

            if (_inventoryThread != null && _inventoryThread.IsAlive)
            {
                _inventoryThreadStop = true;
            }
            _reader.StopOperation();
            _reader.Close();
            _inventoryThread = null;

            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
            _tagList.Clear();
        }
        /// <summary>
        /// Every 3 seconds, if the module is closed, it opens it at 115200 baud on the configured
        /// port, raises CONNECTED, sets antennas 0 and 1, and restarts the inventory thread. It
        /// then raises LOSTTAG for tags older than PersistTime.
        /// </summary>
        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                if (!_reader.IsOpened)
                {
                    try
                    {
                        ATM2000LibNet.Types.Result ret = _reader.Open(_param.COMPort, 115200);
                        if (ret.ErrorType == ATM2000LibNet.Types.Result.Type.SUCCESS)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));

                            ATM2000LibNet.Types.AntennaState state = new ATM2000LibNet.Types.AntennaState();
                            state.Enable = true;
                            // One state object is applied to both antennas, with power scaled by
                            // 30, so Power 1 gives 30.
                            state.RfPower = (int)(_param.Power * 30);//Original 30, Increase 30dBm
                            state.DwellTime = 1000;
                            _reader.SetAntennaState(0, state);
                            _reader.SetAntennaState(1, state);

                            // The thread of an earlier open ends before the new one starts.
                            if (_inventoryThread != null)
                            {
                                _inventoryThreadStop = true;
                                _inventoryThread.Join();
                            }
                            // The stop flag is cleared only after the old thread has joined, so
                            // the new loop does not see the old stop request.
                            _inventoryThread = new System.Threading.Thread(inventory);
                            _inventoryThread.IsBackground = true;
                            _inventoryThreadStop = false;
                            _inventoryThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = ex.Message;
                    }
                }
                lock (_lock)
                {
                    if (_tagList.Count > 0)
                    {
                        System.Collections.Generic.List<string> keyList = new System.Collections.Generic.List<string>();
                        foreach (string key in _tagList.Keys)
                        {
                            // Age is compared with PersistTime. With the 3-second sleep, a lost
                            // tag is reported between PersistTime and about PersistTime plus 3
                            // seconds after its last read.
                            if (System.Environment.TickCount - (int)_tagList[key] > _param.PersistTime)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, key, _param.ReaderNumber, 0));
                                keyList.Add(key);
                            }
                        }
                        foreach (string key in keyList)
                        {
                            _tagList.Remove(key);
                        }
                    }

                }
                if (!_liveThreadStop)
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        /// <summary>
        /// Makes one inventory call per second until flagged. Each read tag is passed to
        /// InventoryCallback, and exceptions are caught so the loop continues.
        /// </summary>
        private void inventory()
        {
            while (!_inventoryThreadStop)
            {
                //Antenna port 0 : No blocking - minimum 2.5ms
                //So reader needs sleeping time for other operation, i think.
                try
                {
                    _reader.Inventory(true, new ATM2000LibNet.ModuleApi.InventoryCallback(InventoryCallback));
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Hex-encodes the bytes without dashes and drops the first 4 hex characters, which are the
        /// first 2 bytes; 3000E2801160 gives E2801160, and 4 characters or fewer are kept whole. A
        /// known id only refreshes its tick, while a new one raises FINDTAG.
        /// </summary>
        private void InventoryCallback(System.Collections.Generic.List<byte> bytes, ATM2000LibNet.Types.ExtInformation extInfo)
        {
            string epc = BitConverter.ToString(bytes.ToArray()).Replace("-", "");
            if(epc.Length > 4) epc = epc.Substring(4);
            lock (_lock)
            {
                if (_tagList.ContainsKey(epc))
                {
                    _tagList[epc] = System.Environment.TickCount;
                    return;
                }
                else
                {
                    _tagList.Add(epc, System.Environment.TickCount);
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, 0));
                }
            }
        }

        public void Dispose()
        {

        }
    }
    /// <summary>
    /// Drives the reader with binary frames through a status machine shared by liveCheck and the
    /// data handler. _status runs 0 init, 1 power on, 2 version, 3 connected, 4 polling, 5 tag
    /// found, and _sendOK tells liveCheck it may send the frame for status 0 or 4. Each reply
    /// advances _status, and the handler sends the next frame itself.
    /// </summary>
    public class BALTECH : ReaderBase
    {
        /// <summary>
        /// Each instance has its own send and receive buffers.
        /// </summary>
        private List<byte> _sendData = new List<byte>();
        /// <summary>
        /// Cleared at the start of each DataReceived event, so each event's bytes are taken as one
        /// reply.
        /// </summary>
        private List<byte> _receiveData = new List<byte>();
        /// <summary>
        /// Start sets this to 0xF8 | 0x04 | 0x01, which is 0xFD, and it goes out as one byte of
        /// each poll frame.
        /// </summary>
        private byte _type;
        private System.Threading.Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private EventMan _eventMan;
        /// <summary>
        /// True when liveCheck may send the frame for the current status. It is cleared once a
        /// frame is sent, and set again by certain replies or after several idle passes in status
        /// 0.
        /// </summary>
        private bool _sendOK;
        private int _status;
        private object _lock = new object();
        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
        public BALTECH()
        {
            _eventMan = new EventMan(this);
        }
        public override void Start(ReaderParameter param)
        {
            _param = param;
            // Recomputed on every Start, so the value is set before the first poll frame.
            _type = 0xF8;
            _type |= 0x04;
            _type |= 0x01;
            if (_liveCheckThread == null)
            {
                _eventMan.Start();

                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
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
            if(_com != null)
            {
                _com.Dispose();
            }
            _com = null;
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }
        public override bool IsConnected()
        {
            if (_com != null && _com.IsOpen)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Works on the port without _lock. If the port will not open, it is disposed and
        /// DISCONNECTED raised, and the next pass one second later tries again.
        /// </summary>
        private void liveCheck()
        {
            int openCount = 0;
            while (!_liveThreadStop)
            {
                if (_com == null)
                {
                    // A new port restarts the handshake from status 0 with sending allowed.
                    _status = 0;
                    _sendOK = true;
                    _com = new System.IO.Ports.SerialPort("COM" + _param.COMPort);
                    _com.BaudRate = 115200;
                    _com.RtsEnable = true;
                    _com.DtrEnable = true;
                    _com.ReadTimeout = 500;
                    _com.WriteTimeout = 500;
                    _com.DataReceived += _com_DataReceived;
                }
                if (!_com.IsOpen)
                {
                    try
                    {
                        _com.Open();
                    }
                    catch (Exception ex)
                    {
                        string msg = ex.Message;
                    }
                }
                if (!_com.IsOpen)
                {
                    _com.Close();
                    _com.Dispose();
                    _com = null;
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                }
                else if (_sendOK)
                {
                    _sendData.Clear();
                    switch (_status)
                    {
                        case 0:
                            // Sending the init frame resets the retry counter used below in status
                            // 0.
                            openCount = 0;
                            _sendData.Add(0x0C);
                            _sendData.Add(0x00);
                            _sendData.Add(0x00);
                            _sendData.Add(0x00);
                            _sendData.Add(0x00);
                            break;

                        case 4:
                            _sendData.Add(0x0C);
                            _sendData.Add(0x01);
                            _sendData.Add(0x00);
                            _sendData.Add(0x04);
                            _sendData.Add(0x00);
                            _sendData.Add(0xFF);
                            _sendData.Add(_type);
                            _sendData.Add(0x01);
                            _sendData.Add(0x00);
                            break;

                    }
                    _sendOK = false;
                    // _sendOK is cleared before sending, and the reply handler decides when
                    // sending resumes.
                    SendData();
                }
                else if (_status == 0)
                {
                    //Com open send, not try open
                    openCount++;
                    // openCount passes 3 on the fourth pass without a reply, so the init frame is
                    // resent on the pass after, about 5 seconds after the previous one.
                    if (openCount > 3)
                    {
                        _sendOK = true;
                    }
                }

                // Expired ids are removed without a LOSTTAG event, so a tag that returns after
                // more than 3000 ms unseen raises FINDTAG again.
                lock (_lock)
                {
                    if (_tagList.Count > 0)
                    {
                        System.Collections.Generic.List<string> keyList = new System.Collections.Generic.List<string>();
                        foreach (string key in _tagList.Keys)
                        {
                            if (System.Environment.TickCount - (int)_tagList[key] > 3000)
                            {
                                keyList.Add(key);
                            }
                        }
                        foreach (string key in keyList)
                        {
                            _tagList.Remove(key);
                        }
                    }
                }

                if (!_liveThreadStop)
                {
                    // Status 4 polls every 250 ms, while other statuses wait a second between
                    // passes.
                    if (_status == 4)
                    {
                        //time out 2sec, do not afford live thread
                        System.Threading.Thread.Sleep(250);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the buffered bytes one at a time into _receiveData. While fewer than 6 have
        /// arrived and the buffer is empty, it sleeps 100 ms so the rest of a short reply can join;
        /// once the buffer stays empty, the loop ends. The reply is then handled by the current
        /// _status.
        /// </summary>
        private void _com_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (_com == null || !_com.IsOpen)
            {
                return;
            }
            _receiveData.Clear();
            byte[] data = new byte[1];
            int readCount = 0;
            while (_com.BytesToRead > 0)
            {
                try
                {
                    readCount = _com.Read(data, 0, 1);
                }
                catch
                {
                    readCount = 0;
                }
                if (readCount == 1)
                {
                    _receiveData.Add(data[0]);
                }
                if (_receiveData.Count < 6)
                {
                    if (_com.BytesToRead == 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            switch (_status)
            {
                default:
                    break;
                //Init
                case 0:
                    _status = 1;
                    _sendData.Clear();
                    _sendData.Add(0x0C);
                    _sendData.Add(0x00);
                    _sendData.Add(0x08);
                    _sendData.Add(0x03);
                    _sendData.Add(0x00);
                    _sendData.Add(0x03);//Power
                    _sendData.Add(0xF0);//Timeout
                    _sendData.Add(0x00);
                    SendData();
                    break;
                //PowerOn
                case 1:
                    // The reply is accepted only if its sixth byte is 0x03; otherwise the machine
                    // returns to status 0 and liveCheck resends init.
                    if (_receiveData.Count > 5 && _receiveData[5] == 0x03)
                    {
                        _status = 2;
                        _sendData.Clear();
                        _sendData.Add(0x0C);
                        _sendData.Add(0x00);
                        _sendData.Add(0x04);
                        _sendData.Add(0x00);
                        _sendData.Add(0x00);
                        SendData();
                    }
                    else
                    {
                        _status = 0;
                        _sendOK = true;
                    }
                    break;
                //Version
                case 2:
                    _status = 3;
                    _sendData.Clear();
                    _sendData.Add(0x0C);
                    _sendData.Add(0x00);
                    _sendData.Add(0x05);
                    _sendData.Add(0x00);
                    _sendData.Add(0x00);
                    SendData();
                    break;
                //Connected
                case 3:
                    // The version reply's content is not checked; any reply in status 3 counts as
                    // connected and hands polling to liveCheck.
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                    _status = 4;
                    _sendOK = true;
                    break;
                //Polling and find
                case 4:
                    // A reply of at least 6 bytes starting with 0x0C moves to status 5 and
                    // requests the tag data. Any other reply lets liveCheck poll again within
                    // about 250 ms.
                    if (_receiveData.Count > 5)
                    {
                        if (_receiveData[0] == 0x0C)
                        {
                            _status = 5;
                            _sendData.Clear();
                            _sendData.Add(0x0C);
                            _sendData.Add(0x01);
                            _sendData.Add(0x01);
                            _sendData.Add(0x00);
                            _sendData.Add(0x00);
                            SendData();
                        }
                        else
                        {
                            _sendOK = true;
                        }
                    }
                    else
                    {
                        _sendOK = true;
                    }
                    break;
                //TAG Found
                case 5:
                    // Byte 3 is the ID length, limited here to 12. The ID bytes start at index 5
                    // and are reversed. For example, a length of 4 reads bytes 8, 7, 6, 5. A reply
                    // shorter than its stated length is skipped.
                    if ((_receiveData.Count > 11) && (_receiveData[3] < 13) && (_receiveData.Count >= 5 + _receiveData[3]))
                    {
                        // At least 12 bytes must arrive, whatever the stated length.
                        byte[] tidBytes = new byte[(int)_receiveData[3]];
                        for (int i = 0; i < _receiveData[3]; i++)
                        {
                            tidBytes[i] = _receiveData[5 + _receiveData[3] - i - 1];
                        }
                        // The id is upper-case hex without dashes, so bytes 0xE2, 0x80 give E280.
                        string epc = BitConverter.ToString(tidBytes).ToUpper().Replace("-", "");

                        lock (_lock)
                        {
                            if (_tagList.ContainsKey(epc))
                            {
                                _tagList[epc] = System.Environment.TickCount;
                            }
                            else
                            {
                                _tagList.Add(epc, System.Environment.TickCount);
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, 0));
                            }
                        }
                    }
                    // Whether or not an id was read, the machine returns to status 4 and sends the
                    // next poll frame itself, so polling continues without waiting for liveCheck.
                    _status = 4;
                    _sendData.Clear();
                    _sendData.Add(0x0C);
                    _sendData.Add(0x01);
                    _sendData.Add(0x00);
                    _sendData.Add(0x04);
                    //Timeout
                    _sendData.Add(0x00);
                    //Option
                    _sendData.Add(0xFF);
                    //Type
                    _sendData.Add(_type);
                    //EpcLen
                    _sendData.Add(0x01);
                    //EpcOffset
                    _sendData.Add(0x00);
                    SendData();
                    break;
            }
        }
        /// <summary>
        /// Writes the whole _sendData frame. On a write failure it discards the port and raises
        /// DISCONNECTED, and liveCheck's next pass builds a new port and restarts at status 0.
        /// </summary>
        private void SendData()
        {
            if (_com == null || !_com.IsOpen)
            {
                return;
            }
            byte[] data = _sendData.ToArray();
            try
            {
                _com.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                try
                {
                    _com.Close();
                    _com.Dispose();
                }
                catch
                { }
                _com = null;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            }
        }
    }
}
