/*
 * Drives an RFID reader over a serial port at 115200 baud with framed commands (STX, byte 1,
 * command, length, payload, ETX, additive checksum, CR) and turns its replies into tag events. A
 * background thread started by Start opens or reopens the port each second, sends a version
 * request and expires tags not seen within PersistTime. The DataReceived handler assembles reply
 * frames, and receiveDataHandle advances a setup handshake (version, module information, power,
 * antenna mask) and reports found tags, TID data and sensor values. The polling methods fill the
 * shared _sendData buffer and call SendData, which waits for the previous reply before writing.
 * _pollingType records the active mode so replies are decoded to match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ReaderLibrary
{
    /// <summary>
    /// Uses the inherited _com port and _param settings, which the live-check thread, the serial
    /// receive handler and caller threads all read and replace.
    /// </summary>
    public class TAKAYA : ReaderBase, Sensor.ISensorInterface
    {
        /// <summary>
        /// Guards _tagList, which the receive handler fills, liveCheck expires and the polling
        /// methods clear.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Scratch payload for the next outgoing frame: each sender clears it, appends the payload
        /// bytes and calls SendData with a length that must match its count, since SendData copies
        /// exactly that many bytes.
        /// </summary>
        private List<byte> _sendData = new List<byte>();
        /// <summary>
        /// Bytes of the reply frame being assembled by _com_DataReceived; receiveDataHandle reads
        /// it at fixed offsets, with byte 3 giving the payload length.
        /// </summary>
        private List<byte> _receiveData = new List<byte>();
        /// <summary>
        /// Six bytes copied from frame offsets 9 to 14 of a module information reply; every
        /// power-setting frame appends them after the two power bytes to fill its 11-byte payload.
        /// </summary>
        private List<byte> _powerSettingData = new List<byte>();
        /// <summary>
        /// Set only when Start gets a TAKAYAReaderParameter; while null, power comes from
        /// _param.Power and SetTxPower does nothing.
        /// </summary>
        private TAKAYAReaderParameter _takayaParam;
        /// <summary>
        /// Background loop that opens the port and expires tags; Stop sets the volatile flag below
        /// so the loop sees it without a lock.
        /// </summary>
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        /// <summary>
        /// Maps an EPC hex string to the Environment.TickCount of its latest sighting; entries are
        /// added only when PersistTime is positive.
        /// </summary>
        private Hashtable _tagList = new Hashtable();

        private EventMan _eventMan;
        /// <summary>
        /// Minimum RSSI in dBm for a tag to be reported; 0 turns the filter off.
        /// </summary>
        private int rssi_filter;
        /// <summary>
        /// Set by the handshake; checked so DISCONNECTED is raised only once per connection.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// False while a sent frame still awaits its reply; SendData waits on it and
        /// _com_DataReceived sets it back to true.
        /// </summary>
        private bool _sendOK = true;

        /// <summary>
        /// Becomes true once the module reset step has been sent, so the next version reply
        /// completes the connection instead of restarting setup.
        /// </summary>
        private bool _setting;
        /// <summary>
        /// True when byte 9 of the version reply is not 0x55; such readers skip the setup steps.
        /// </summary>
        private bool _isHandy;
        /// <summary>
        /// Mode read by the reply decoder: 0 EPC inventory, 1 TID, 2 Farsens or C2EW, 3 to 5 the
        /// LAPIS cycle, 6 a request to end that cycle, 7 ASYGN, 8 LED blink, 9 LAPIS settings.
        /// </summary>
        private int _pollingType;
        /// <summary>
        /// Tag and sensor name whose replies are decoded; sensor events carry this tag's EPC, and
        /// its GetSensorValues turns read data into values.
        /// </summary>
        private Sensor.SensorTag _pollingSensorTag;
        private string _pollingSensorName;

        public class TAKAYAReaderParameter : ReaderParameter
        {
            /// <summary>
            /// Transmit power in dBm; Start clamps it to 13..24 and it is sent in tenths of a dBm.
            /// </summary>
            public float ExPowerDbm = 24.0f;
        }

        public TAKAYA()
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;
            // Exact type check, so a subclass of TAKAYAReaderParameter is not treated as one.
            if (param.GetType() == typeof(TAKAYAReaderParameter))
            {
                _takayaParam = (TAKAYAReaderParameter)param;
                // Clamping keeps the tenths value within 130..240, so the high power byte is
                // always 0; e.g. 30 becomes 24 and is sent as 240 (0xF0).
                if (_takayaParam.ExPowerDbm > 24) { _takayaParam.ExPowerDbm = 24; }
                if (_takayaParam.ExPowerDbm < 13) { _takayaParam.ExPowerDbm = 13; }
            }

            // With no sequence, antenna 0 alone is used, giving mask 0x01 in the module control
            // step.
            if (_param.AntennaSequence == null || _param.AntennaSequence.Length == 0)
            {
                _param.AntennaSequence = "0";
            }

            // An empty or non-numeric RSSIFilter turns the filter off rather than failing.
            if (!int.TryParse(_param.RSSIFilter, out rssi_filter))
            {
                rssi_filter = 0;
            }

            // Only the first Start after construction or Stop launches the thread; a repeat call
            // just replaces the parameters.
            if (_liveCheckThread == null)
            {
                // The event manager is started before the thread, whose handshake raises CONNECTED
                // through it.
                _eventMan.Start();
                _setting = false;
                _liveCheckThread = new Thread(liveCheck);
                // As a background thread it won't keep the process alive if Stop is never called.
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public override void PollingStart()
        {
            // Nothing is sent while the port is closed, so calls before the connection do nothing.
            if (_com != null && _com.IsOpen)
            {
                // Mode 0 makes 0x09 tag-found replies report plain EPCs and 0x0A replies be
                // ignored.
                _pollingType = 0;
                _sendData.Clear();
                // Inventory command 0x4E; this payload differs from the stop payload in
                // PollingStop only in its second byte (0x65 here, 0x00 there).
                _sendData.Add(0x00);	//Filter Data Length LSB
                _sendData.Add(0x65);	//Filter Data Length MSB
                _sendData.Add(0x00);	//Control Flags
                _sendData.Add(0x10);	//Mask length
                _sendData.Add(0x00);	//Filter offset
                _sendData.Add(0x00);	//Filter offset
                _sendData.Add(0x00);	//Filter offset
                SendData(0x4E, 7);
                // Clearing the list makes every tag in range raise a fresh FINDTAG.
                lock (_lock)
                    _tagList.Clear();
            }
        }

        public override void PollingStop()
        {
            if (_com != null && _com.IsOpen)
            {
                // A running LAPIS cycle (modes 3 to 5) is asked to end with mode 6; its task sets
                // the mode to 0, and this thread sleeps in 100 ms steps until then, so the cycle's
                // own frames are done before the stop frame goes out.
                if(_pollingType == 3 || _pollingType == 4 || _pollingType == 5)
                {
                    _pollingType = 6;
                    while (_pollingType > 0)
                    {
                        Thread.Sleep(100);
                    }
                }
                // The same stop payload is sent by liveCheck when its loop ends.
                _sendData.Clear();
                _sendData.Add(0x00);    //Filter Data Length LSB
                _sendData.Add(0x00);    //Filter Data Length MSB
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x10);    //Mask length
                _sendData.Add(0x00);    //Filter offset
                _sendData.Add(0x00);    //Filter offset
                _sendData.Add(0x00);    //Filter offset
                SendData(0x4E, 7);
                lock (_lock)
                    _tagList.Clear();
            }
        }

        public void TIDPollingStart()
        {
            if (_com != null && _com.IsOpen)
            {
                // Mode 1 makes 0x0A replies skip one length-prefixed field before the data and
                // report "EPC,data".
                _pollingType = 1;
                _sendData.Clear();
                // First frame: the 0x30 select setting with a zero-length mask, so no tag is
                // filtered out.
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Device default
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add(0x00);    //Filter Mask
                SendData(0x55, 9);

                _sendData.Clear();
                // Second frame, 0x31, sets up the data read with each found tag; the sensor
                // variants send the same layout with other values.
                _sendData.Add(0x31);    //Offset
                _sendData.Add(0x02);    //Device default
                _sendData.Add(0x1F);    //Control flags
                _sendData.Add(0xD0);    //Control flags
                _sendData.Add(0x81);    //Response type
                _sendData.Add(0x05);    //Length calueの数
                _sendData.Add(0x00);    //Length valueMSB
                _sendData.Add(0x00);    //Length value
                _sendData.Add(0x00);    //Length value
                _sendData.Add(0x00);    //Length LSB
                _sendData.Add(0x01);    //Bank value
                SendData(0x55, 11);

                lock (_lock)
                    _tagList.Clear();

                _sendData.Clear();
                // Inventory start with 0x66 in its second byte, shared by the TID and sensor
                // modes; PollingStart uses 0x65.
                _sendData.Add(0x00);    //Filter Data Length
                _sendData.Add(0x66);    //Filter Data Length
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x00);    //Mask Length
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                SendData(0x4E, 7);
            }
        }

        public void SensorPollingStart(Sensor.SensorTag sensorTag, string sensorName)
        {
            // Stored before dispatch for the reply decoder; a tag of any other type is stored but
            // starts no polling.
            _pollingSensorTag = sensorTag;
            _pollingSensorName = sensorName;
            if (sensorTag is Sensor.Farsens)
            {
                FarsensPollingStart();
            }
            else if (sensorTag is Sensor.ASYGN)
            {
                ASYGNPollingStart();
            }
            else if (sensorTag is Sensor.LAPIS)
            {
                LAPISPollingStart();
            }
            else if (sensorTag is Sensor.C2EW)
            {
                C2EWPollingStart();
            }
        }

        public void SensorBlinkLED(Sensor.SensorTag sensorTag)
        {
            // Only Farsens tags get the LED command; other types are ignored.
            if (sensorTag is Sensor.Farsens)
            {
                FarsensBlinkLED(sensorTag.EPC);
            }
        }

        public void GetSensorSetting(Sensor.SensorTag sensorTag)
        {
            // Stored first so the 0x15 reply is reported under this tag's EPC.
            _pollingSensorTag = sensorTag;
            if (sensorTag is Sensor.LAPIS)
            {
                LAPISReadSetting(sensorTag.EPC);
            }
        }

        public void SetSensorSetting(Sensor.SensorTag sensorTag, string data)
        {
            _pollingSensorTag = sensorTag;
            if (sensorTag is Sensor.LAPIS)
            {
                LAPISWriteSetting(sensorTag.EPC, data);
            }
        }

        private void C2EWPollingStart()
        {
            if (_com != null && _com.IsOpen)
            {
                // Shares mode 2 with Farsens, so replies are decoded the same way through
                // _pollingSensorTag.
                _pollingType = 2;

                // The EPC hex string becomes the select mask: a 12-byte EPC gives a 96-bit mask
                // (0x60) and a payload length of 9 + 12 = 21. An EPC over 31 bytes would wrap the
                // byte-sized mask length.
                byte[] epc = StringToBytes(_pollingSensorTag.EPC);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x01);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                _sendData.Add(0x31);    //Offset
                _sendData.Add(0x02);    //Device default
                _sendData.Add(0x1F);    //Control flags
                // Same layout as the ASYGN and Farsens frames; only the last three bytes differ
                // (0x00, 0x7F, 0x01 here).
                _sendData.Add(0xDC);    //Control flags
                _sendData.Add(0x81);    //Response type
                _sendData.Add(0x07);    //Length Field Count
                _sendData.Add(0x00);    // Read Length
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x7F);    // Option settings
                _sendData.Add(0x01);    // Device default
                SendData(0x55, 11);

                lock (_lock)
                    _tagList.Clear();

                _sendData.Clear();
                _sendData.Add(0x00);    //Filter Data Length
                _sendData.Add(0x66);    //Filter Data Length
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x00);    //Mask Length
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                SendData(0x4E, 7);
            }
        }

        private void LAPISPollingStart()
        {
            if (_com != null && _com.IsOpen)
            {
                // Mode 3 starts the cycle run by the task below; the decoder moves it to 4 when
                // the tag answers, and the task uses 5 while a read is pending.
                _pollingType = 3;

                byte[] epc = StringToBytes(_pollingSensorTag.EPC);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                // Unlike the other sensor selects, the LAPIS select uses bank byte 0x00.
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                _sendData.Add(0x31);    //Offset
                _sendData.Add(0x00);    //Device default
                _sendData.Add(0x07);    //Control flags
                _sendData.Add(0xD0);    //Control flags
                _sendData.Add(0x00);    //Response type
                _sendData.Add(0x05);    //Length Field Count
                _sendData.Add(0x00);    // Read Length
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x00);    // Option settings
                _sendData.Add(0x01);    // Device default
                SendData(0x55, 11);

                // The cycle runs on the thread pool so this call returns at once; it ends only
                // when PollingStop sets mode 6, and then sets mode 0, which PollingStop waits for.
                Task.Run(async () => { 
                    
                        while(_pollingType == 3 || _pollingType == 4 || _pollingType == 5)
                        {
                            // Each pass starts again from mode 3, waiting for the tag to answer.
                            _pollingType = 3;

                            _sendData.Clear();
                            // 0x4E with 0x9E 0x01 starts an inventory; the 0x9E 0x00 frame at the
                            // end of the pass stops it.
                            _sendData.Add(0x9E);
                            _sendData.Add(0x01);
                            SendData(0x4E, 2);

                            // Resends the single-byte 0x10 request every 4 s until a tag-found
                            // reply sets mode 4, or PollingStop sets 6.
                            while (_pollingType == 3)
                            {

                                _sendData.Clear();
                                _sendData.Add(0x10);
                                SendData(0x55, 1);

                                DateTime startDateTime = DateTime.Now;

                                // Checks in 100 ms steps so a mode change ends the wait early.
                                while (_pollingType == 3 && (DateTime.Now - startDateTime).TotalMilliseconds < 4000)
                                {
                                    await Task.Delay(100);
                                }
                            }

                            // The 10-byte request is built once per pass and resent each time a
                            // reply returns the mode to 4.
                            _sendData.Clear();
                            _sendData.Add(0xFF);
                            _sendData.Add(0x81);
                            _sendData.Add(0x03);//Mask length
                            _sendData.Add(0x71);//Mask(32bit)
                            _sendData.Add(0x00);//Mask
                            _sendData.Add(0x1A);//Mask
                            _sendData.Add(0xC2);//Mask
                            _sendData.Add(0xD1);//Mask
                            _sendData.Add(0xCD);//Mask
                            _sendData.Add(0x40);
                            DateTime startTime = DateTime.Now;
                            // For 4 s from here: in mode 4 the request is sent and mode becomes 5;
                            // a 0xFF reply on command 0x30 or 0x31 returns it to 4, so requests
                            // follow each other as fast as replies come back. Mode 6 ends the
                            // window at once.
                            while (_pollingType < 6 && (DateTime.Now - startTime).TotalMilliseconds < 4000)
                            {
                                if (_pollingType == 4)
                                {
                                    _pollingType = 5;
                                    SendData(0x55, 10);
                                }

                                // Waits for the reply that moves mode back to 4, or for
                                // PollingStop's 6.
                                while (_pollingType == 5)
                                {
                                    await Task.Delay(100);
                                }
                            }

                            // Stops the inventory before the outer loop rechecks the mode.
                            _sendData.Clear();
                            _sendData.Add(0x9E);
                            _sendData.Add(0x00);
                            SendData(0x4E, 2);
                        }
                        // Releases PollingStop, which sleeps until the mode is 0 or less.
                        _pollingType = 0;
                });
            }
        }

        private void ASYGNPollingStart()
        {
            if (_com != null && _com.IsOpen)
            {
                // Mode 7 is positive and not 1, so 0x0A replies are decoded as sensor data, while
                // 0x09 replies are still reported as plain tags.
                _pollingType = 7;

                byte[] epc = StringToBytes(_pollingSensorTag.EPC);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x01);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                _sendData.Add(0x31);    //Offset
                _sendData.Add(0x02);    //Device default
                _sendData.Add(0x1F);    //Control flags
                _sendData.Add(0xDC);    //Control flags
                _sendData.Add(0x81);    //Response type
                _sendData.Add(0x07);    //Length Field Count
                _sendData.Add(0x00);    // Read Length
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x00);    // Option settings
                _sendData.Add(0x07);    // See below for device default
                SendData(0x55, 11);

                lock (_lock)
                    _tagList.Clear();

                _sendData.Clear();
                _sendData.Add(0x00);    //Filter Data Length
                _sendData.Add(0x66);    //Filter Data Length
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x00);    //Mask Length
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                SendData(0x4E, 7);
            }
        }


        private void FarsensPollingStart()
        {
            if (_com != null && _com.IsOpen)
            {
                // Mode 2, shared with C2EW.
                _pollingType = 2;

                byte[] epc = StringToBytes(_pollingSensorTag.EPC);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x01);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                _sendData.Add(0x31);    //Offset
                _sendData.Add(0x02);    //Device default
                _sendData.Add(0x1F);    //Control flags
                _sendData.Add(0xDC);    //Control flags
                _sendData.Add(0x81);    //Response type
                _sendData.Add(0x07);    //Length Field Count
                _sendData.Add(0x00);    // Read Length
                _sendData.Add(0x00);    // Block Offset
                // These last three bytes (0x01, 0x00, 0x06) are what set this frame apart from the
                // C2EW and ASYGN ones.
                _sendData.Add(0x01);    // Acccess password
                _sendData.Add(0x00);    // Option settings
                _sendData.Add(0x06);    // See below for device default
                SendData(0x55, 11);

                lock (_lock)
                    _tagList.Clear();

                _sendData.Clear();
                _sendData.Add(0x00);    //Filter Data Length
                _sendData.Add(0x66);    //Filter Data Length
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x00);    //Mask Length
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                _sendData.Add(0x00);    //Filter Offset
                SendData(0x4E, 7);
            }
        }

        private void FarsensBlinkLED(string targetEPC)
        {
            if (_com != null && _com.IsOpen)
            {
                // The three frames go out back to back; each SendData waits up to 1 s for the
                // previous reply.
                _pollingType = 8;

                byte[] epc = StringToBytes(targetEPC);

                // Selects the target tag so the following 0x16 command reaches only it.
                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                // Command 0x16, as in LAPISWriteSetting; its reply raises an event only in mode 9,
                // so nothing is reported here.
                _sendData.Add(0x16);    //OP CODE
                _sendData.Add(0x03);    //Read Length
                _sendData.Add(0x00);    // Control Flags
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x91);    // FARSENS OP CODE
                _sendData.Add(0x01);    // LED COLOR
                _sendData.Add(0x00);    // LED BLINK MODE
                SendData(0x55, 8);

                // Resets the select to an empty mask so later inventories see every tag again.
                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add(0x00);    //Filter Mask
                SendData(0x55, 9);
            }
        }

        private void LAPISReadSetting(string targetEPC)
        {
            if (_com != null && _com.IsOpen)
            {
                // Mode 9 lets 0x16 replies raise SENSORSETTING; for this read the 0x15 reply is
                // reported in any mode.
                _pollingType = 9;

                byte[] epc = StringToBytes(targetEPC);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                // Command 0x15: a 0x30 reply raises SENSORSETTING with frame bytes 6 to 9 as eight
                // hex digits; a 0x31 reply raises "GET SETTING ERROR".
                _sendData.Add(0x15);    //OP CODE
                _sendData.Add(0x03);    //Read Length
                _sendData.Add(0x00);    // Control Flags
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x09);    // Block Offset
                _sendData.Add(0x02);    // Level
                SendData(0x55, 7);

                // Resets the select to an empty mask so later inventories see every tag again.
                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add(0x00);    //Filter Mask
                SendData(0x55, 9);
            }
        }

        private void LAPISWriteSetting(string targetEPC, string data)
        {
            if (_com != null && _com.IsOpen)
            {
                _pollingType = 9;

                byte[] epc = StringToBytes(targetEPC);

                // data needs at least two bytes (four hex digits), e.g. "0102" gives 0x01 and
                // 0x02; a shorter string throws when setData[1] is read.
                byte[] setData = StringToBytes(data);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add((byte)(epc.Length * 8));  //Filter Mask
                _sendData.AddRange(epc);
                SendData(0x55, (byte)(9 + epc.Length));

                _sendData.Clear();
                // Command 0x16; while mode is 9 the decoder reports its outcome as "OK" or "SET
                // SETTING ERROR".
                _sendData.Add(0x16);    //OP CODE
                _sendData.Add(0x03);    //Read Length
                _sendData.Add(0x00);    // Control Flags
                _sendData.Add(0x00);    // Block Offset
                _sendData.Add(0x00);    // Acccess password
                _sendData.Add(0x09);    // Block Offset
                _sendData.Add(setData[0]);    // Level
                _sendData.Add(setData[1]);    // Level
                SendData(0x55, 8);

                _sendData.Clear();
                _sendData.Add(0x30);    //Offset
                _sendData.Add(0x00);    //Bank
                _sendData.Add(0x81);    //Control Flags
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x00);    //Filter pointer
                _sendData.Add(0x20);    //Filter Mask Length
                _sendData.Add(0x00);    //Filter Mask
                SendData(0x55, 9);
            }
        }

        public override void Stop()
        {
            if (_liveCheckThread != null)
            {
                // liveCheck sees the flag within its 1 s sleep, sends the inventory stop frame and
                // exits; Join waits at most 5 s.
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
                _liveCheckThread = null;
                // The port is closed only after the thread has had its chance to send the stop
                // frame.
                if (_com != null && _com.IsOpen)
                {
                    _com.Close();
                }
                if(_com != null)
                {
                    _com.Dispose();
                }
                _com = null;
                if (_connected)
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    _connected = false;
                }
                _eventMan.Stop();
                // Reset so the first SendData after a restart doesn't wait 1 s for a reply that
                // will never come.
                _sendOK = true;
            }
        }

        public void SetTxPower(float value)
        {
            // Works only for a reader started with TAKAYAReaderParameter.
            if (_takayaParam == null) return;
            // The value is stored and sent as given, without Start's 13..24 clamp; e.g. 20.5 dBm
            // becomes 205 (0xCD low, 0x00 high).
            _takayaParam.ExPowerDbm = value;
            _sendData.Clear();
            _sendData.Add(0x33);	//Module Control
            _sendData.Add(0x01);
            _sendData.Add(0x02);	//0x02 : HOST -> TAKAYA
            _sendData.Add((byte)((int)(_takayaParam.ExPowerDbm * 10) & 0xFF));	//Low Byte : Forward Power Level
            _sendData.Add((byte)((int)(_takayaParam.ExPowerDbm * 10) >> 8));	//High Byte : Reverse Power Level
            // Relies on _powerSettingData holding the six bytes from the module information reply,
            // filling the payload to 3 + 2 + 6 = 11 bytes.
            _sendData.AddRange(_powerSettingData.ToArray()); // Add Dwell Time/No. Hope Count/Ref.Clock Div Ratio
            SendData(0x55, 11);
        }

        public override bool IsConnected()
        {
            return _connected;
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                // A null port means the first pass or a dropped port; a new one is built for "COM"
                // plus the configured number, e.g. COM3.
                if (_com == null)
                {
                    _com = new SerialPort("COM" + _param.COMPort.ToString());
                    _com.BaudRate = 115200;
                    _com.RtsEnable = true;
                    _com.DtrEnable = true;
                    _com.ReadTimeout = 500;
                    _com.WriteTimeout = 500;
                    _com.DataReceived += _com_DataReceived;
                    _com.PinChanged += _com_PinChanged;
                }
                if(_com != null)
                {
                    if (_com.IsOpen == false)
                    {
                        try
                        {
                            // The version request (0x4F, 0x90) starts the handshake that
                            // receiveDataHandle continues.
                            _com.Open();

                            _sendData.Clear();
                            _sendData.Add(0x90);	//Version
                            SendData(0x4F, 1);
                        }
                        catch (Exception ex)	//接続失敗
                        {
                            // An open failure is swallowed; the port stays closed, is discarded
                            // below and is retried on the next pass.
                            string a = ex.Message;
                        }
                    }
                    // A failed version request has already dropped the port (SendData).
                    if (_com != null && _com.IsOpen == false)
                    {
                        _com.Close();
                        _com.Dispose();
                        _com = null;
                        if (_connected)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                            _connected = false;
                        }
                    }

                    // Runs under _lock because the receive handler adds entries concurrently. A
                    // tag is lost when more than PersistTime ms pass since its last sighting: with
                    // PersistTime 3000, a tag last seen at tick 10000 is dropped on the first pass
                    // after tick 13000, up to a second later.
                    lock (_lock)
                    {
                        if (_tagList.Count > 0)
                        {
                            // Keys are gathered first because the Hashtable can't be changed while
                            // it is enumerated.
                            List<string> removeEPCList = new List<string>();
                            foreach (string key in _tagList.Keys)
                            {
                                if (Environment.TickCount - (int)_tagList[key] > _param.PersistTime)
                                {
                                    removeEPCList.Add(key);
                                }
                            }
                            foreach (string epc in removeEPCList)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, epc, _param.ReaderNumber, 0));
                                _tagList.Remove(epc);
                            }
                        }
                    }
                }
                // The sleep is skipped once Stop has asked to end, so the loop exits at once.
                if (!_liveThreadStop)
                {
                    Thread.Sleep(1000);
                }
            }
            // On exit, stops the inventory with the same frame PollingStop sends.
            if (_com != null && _com.IsOpen)
            {
                _sendData.Clear();
                _sendData.Add(0x00);    //Filter Data Length LSB
                _sendData.Add(0x00);    //Filter Data Length MSB
                _sendData.Add(0x00);    //Control Flags
                _sendData.Add(0x10);    //Mask length
                _sendData.Add(0x00);    //Filter offset
                _sendData.Add(0x00);    //Filter offset
                _sendData.Add(0x00);    //Filter offset
                SendData(0x4E, 7);
            }
        }

        private void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Handles every frame that has arrived; each pass starts with an empty buffer, so
            // partial bytes left from a previous pass are dropped.
            while (_com != null && _com.IsOpen && _com.BytesToRead > 0)
            {
                _receiveData.Clear();
                byte[] data = new byte[1];
                int size = 0;

                while (_com != null && _com.IsOpen && _com.BytesToRead > 0)
                {
                    try
                    {
                        // Reads one byte at a time so the frame end can be checked after each; a
                        // failed read counts as no byte.
                        size = _com.Read(data, 0, 1);
                    }
                    catch
                    {
                        size = 0;
                    }

                    if (size == 1)
                    {
                        _receiveData.Add(data[0]);
                    }

                    // Bytes are dropped until an STX (0x02) starts the buffer, so noise between
                    // frames is skipped. A failed first Read leaves the list empty.
                    if (_receiveData.Count > 0 && _receiveData[0] != 0x02)
                    {
                        _receiveData.Clear();
                    }

                    // A frame is complete at byte 3 plus 7 bytes (STX, byte 1, command, length,
                    // payload, ETX, checksum, CR); e.g. length 11 means an 18-byte frame.
                    if (_receiveData.Count > 3 && _receiveData.Count == _receiveData[3] + 7)
                    {
                        break;
                    }
                    // When the port has nothing buffered, waits 100 ms for the rest; if still
                    // nothing, the inner loop ends with an incomplete frame, which
                    // receiveDataHandle ignores.
                    if (_com != null && _com.IsOpen && _com.BytesToRead == 0)
                    {
                        Thread.Sleep(100);
                    }
                }

                // Releases SendData's wait after any frame, complete or not.
                _sendOK = true;

                // Replies sent from the handler run on this thread; since _sendOK is now true,
                // their SendData does not wait.
                receiveDataHandle();
            }
        }

        private void receiveDataHandle()
        {
            // Only complete frames are decoded; byte 2 is the reply command and byte 4 the status
            // or reply type.
            if (_receiveData.Count > 3 && _receiveData.Count == _receiveData[3] + 7)
            {
                if (_receiveData[2] == 0x30)
                {
                    byte status = _receiveData[4];
                    switch (status)
					{
						// Setup step 2: reply to the 0x4F 0x00 request sent after a non-handy
						// version reply; next asks for module information.
						case 0x00:	//Version Response pass
							_sendData.Clear();
							_sendData.Add(0x43);	//Module Information
							_sendData.Add(0x01);
							_sendData.Add(0x02);	//0x02 : HOST -> TAKAYA
							SendData(0x55, 3);
							break;
						// Setup step 3: keeps the six settings bytes and sends power with them in
						// one 11-byte module control frame.
						case 0x43:	//Module Information Response
							_powerSettingData.Clear();
							_powerSettingData.Add(_receiveData[9]);		//Dwell Time
							_powerSettingData.Add(_receiveData[10]);	//No. Hope Count
							_powerSettingData.Add(_receiveData[11]);	//Ref.Clock Div Ratio
							_powerSettingData.Add(_receiveData[12]);	//Link Data LSB
							_powerSettingData.Add(_receiveData[13]);	//Link Data MSB
							_powerSettingData.Add(_receiveData[14]);	//LBT Period
							_sendData.Clear();
							_sendData.Add(0x33);	//Module Control
							_sendData.Add(0x01);
							_sendData.Add(0x02);	//0x02 : HOST -> TAKAYA | 0x01 : TAKAYA -> HOST
                            if (_takayaParam == null)
                            {
                                // Without TAKAYAReaderParameter the tenths value is 140 + Power ×
                                // 10, with Power cast to int first: Power 5 gives 190 (0xBE,
                                // 0x00).
                                _sendData.Add((byte)((140 + (int)_param.Power * 10) & 0xFF));	//Low Byte : Forward Power Level
                                _sendData.Add((byte)((140 + (int)_param.Power * 10) >> 8));	    //High Byte : Reverse Power Level
                            }
                            else
                            {
                                _sendData.Add((byte)((int)(_takayaParam.ExPowerDbm * 10) & 0xFF));  //Low Byte : Forward Power Level
                                _sendData.Add((byte)((int)(_takayaParam.ExPowerDbm * 10) >> 8));    //High Byte : Reverse Power Level
                            }
							_sendData.AddRange(_powerSettingData.ToArray());    //Add Dwell Time/No. Hope Count/Ref.Clock Div Ratio
							SendData(0x55, 11);
						break;
                        // Version reply, the first step of the handshake.
                        case 0x90:
                            // Byte 9 decides the path: 0x55 needs the setup steps, anything else
                            // connects at once.
                            _isHandy = (_receiveData[9] != 0x55);

                            // After the reset step (_setting true) or for a handy reader, the
                            // connection is complete.
                            if (_setting ||_isHandy)
                            {
                                _connected = true;
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                            }
                            else
                            {
                                // Otherwise setup step 1: 0x4F with 0x00, whose reply is status
                                // 0x00 above.
                                _sendData.Clear();
                                _sendData.Add(0x00);
                                SendData(0x4F, 1);
                            }
                        break;
						case 0x33:	//Module Control Response
							if (!_setting)
							{
								// Byte 5 of the module control reply picks the next step; these
								// replies are ignored once _setting is true.
								byte mode = _receiveData[5];
								switch (mode)
								{
									// Resets the module without waiting for a reply, since the
									// port is closed right after, marks setup done and drops the
									// port; liveCheck reopens it within about a second, and the
									// next version reply then raises CONNECTED.
									case 0:	//PWR Check
										_sendData.Clear();
										_sendData.Add(0x9D);	//Module Reset Selection
										SendData(0x4E, 1, false);
										_setting = true;
										_com.Close();
                                        _com = null;
										break;
									// Enables the antennas named in AntennaSequence as a bit mask
									// with both power bytes zero: "02" gives 0x01 + 0x04 = 0x05,
									// and a digit appearing twice counts once.
									case 1:	//PWR On
										_sendData.Clear();
										_sendData.Add(0x33);	//Module Control
										_sendData.Add(0x00);
										_sendData.Add(0x02);	//0x02 : HOST -> TAKAYA
										_sendData.Add(0x81);	//[3:0] : RF Power Control Enable
										byte a = 0;
										if (_param.AntennaSequence.IndexOf("0") >= 0) { a = (byte)(a + 0x01); }	//1:Use ANT1
										if (_param.AntennaSequence.IndexOf("1") >= 0) { a = (byte)(a + 0x02); }	//2:Use ANT2
										if (_param.AntennaSequence.IndexOf("2") >= 0) { a = (byte)(a + 0x04); }	//4:Use ANT3
										if (_param.AntennaSequence.IndexOf("3") >= 0) { a = (byte)(a + 0x08); }	//8:Use ANT4
										_sendData.Add(a);	//[3:0] : RF Power Control Enable
										_sendData.Add(0x00);	//Low Byte : Forward Power Level
										_sendData.Add(0x00);	//High Byte : Reverse Power Level
										_sendData.Add(0x00);	//[0] : Dwell Time/No. Hope Count/Ref.Clock Div Ratio Not Change
										SendData(0x55, 8);
										break;
								}
							}
						break;
                        // Reply to the LAPISReadSetting read: frame bytes 6 to 9 as hex, e.g. 00
                        // 02 1A FF gives "00021AFF".
                        case 0x15:	//Tag Data Read
                            _eventMan.Raise(
                                new TagEventArgs(TagEventArgs.EventType.SENSORSETTING,
                                _pollingSensorTag.EPC,
                                _receiveData[6].ToString("X2") + _receiveData[7].ToString("X2") + _receiveData[8].ToString("X2") + _receiveData[9].ToString("X2")));
                            break;
                        // Reply to a 0x16 command; reported only for LAPISWriteSetting (mode 9),
                        // not for the Farsens LED command.
                        case 0x16:
                            if (_pollingType == 9)
                            {
                                _eventMan.Raise(
                                    new TagEventArgs(TagEventArgs.EventType.SENSORSETTING,
                                    _pollingSensorTag.EPC,
                                    "OK"));
                            }
                            break;
                        // In the LAPIS cycle this reply also returns mode 5 to 4, letting the
                        // cycle send its next request.
                        case 0xFF:  //Inventory Start Response
                            if(_pollingType == 5)
                            {
                                _pollingType = 4;
                            }
                            // Frames over 119 bytes carry a reading: 11 bytes from offset 108
                            // become 88 bits, and six bytes are taken from bit 1 on, i.e. shifted
                            // left one bit. E.g. leading bytes 0x81 0x40 give bits 10000001
                            // 01000000, so the first value is 00000010, 0x02.
                            if (_receiveData.Count > 119)
                            {
                                string hex = "";
                                for (int i = 0; i < 11; i++)
                                {
                                    hex += _receiveData[108 + i].ToString("X2");
                                }
                                string bits = "";
                                for (int i = 0; i < hex.Length / 2; i++)
                                {
                                    bits += Convert.ToString(Convert.ToInt32(hex.Substring(i * 2, 2), 16), 2).PadLeft(8, '0');
                                }
                                List<byte> values = new List<byte>();
                                for (int i = 0; i < 6; i++)
                                {
                                    values.Add(Convert.ToByte(bits.Substring(1 + i * 8, 8), 2));
                                }
                                hex = "";
                                foreach (byte value in values)
                                {
                                    hex += value.ToString("X2");
                                }
                                // Only the first value from GetSensorValues is reported.
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORDATA, _pollingSensorTag.EPC, _pollingSensorTag.GetSensorValues(_pollingSensorName, hex)[0].ToString()));
                            }
						break;
						case 0x9E:	//Inventory Stop Response
						break;
					}
				}
				else if (_receiveData[2] == 0x31)
				{
					// Frames with command 0x31 raise the error strings for the 0x15 and 0x16
					// requests.
					byte status = _receiveData[4];
					switch (status)
					{
                        case 0x15:	//Tag Data Read
                            _eventMan.Raise(
                                new TagEventArgs(TagEventArgs.EventType.SENSORSETTING,
                                _pollingSensorTag.EPC,
                                "GET SETTING ERROR"));
                            break;
                        case 0x16:
                            if(_pollingType == 9)
                            {
                                _eventMan.Raise(
                                    new TagEventArgs(TagEventArgs.EventType.SENSORSETTING,
                                    _pollingSensorTag.EPC,
                                    "SET SETTING ERROR"));
                            }
						break;
						// Also ends a pending LAPIS request (5 to 4), so the cycle keeps going
						// after this reply.
						case 0xFF:	//Block End
                            if(_pollingType == 5)
                            {
                                _pollingType = 4;
                            }
						break;
					}
				}
				else if (_receiveData[2] == 0x6C)
				{
					// Command 0x6C carries tag-found reports.
					switch (_receiveData[4])
					{
						case 0x09:	//Tag Found EPC ONLY
                            // In the LAPIS cycle this only signals that the tag answered; no tag
                            // event is raised.
                            if(_pollingType == 3)
                            {
                                _pollingType = 4;
                            }
                            else
                            {
                                // RSSI is a signed big-endian tenths-of-dBm value in bytes 5 and
                                // 6; the bytes are swapped for BitConverter on little-endian
                                // machines. E.g. 0xFD 0x44 gives -700, i.e. -70.0 dBm; with a
                                // filter of -60 it is dropped.
                                float dbm = (float)BitConverter.ToInt16(new byte[] { _receiveData[6], _receiveData[5] }, 0) / 10;
                                if (rssi_filter == 0 || rssi_filter <= dbm)
                                {
                                    string epc = "";
                                    // Byte 8 minus 2 is the EPC length in bytes, read from offset
                                    // 11: byte 8 = 14 gives 12 bytes, 24 hex digits.
                                    for (int i = 0; i < _receiveData[8] - 2; i++)
                                    {
                                        epc += _receiveData[11 + i].ToString("X2");
                                    }
                                    lock (_lock)
                                    {
                                        // With PersistTime > 0, FINDTAG fires once per tag until
                                        // liveCheck reports it lost; otherwise every read fires
                                        // it. Frame byte 1 is passed along with the RSSI.
                                        if (_param.PersistTime > 0)
                                        {
                                            if (_tagList.ContainsKey(epc))
                                            {
                                                _tagList[epc] = Environment.TickCount;
                                            }
                                            else
                                            {
                                                _tagList.Add(epc, Environment.TickCount);
                                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, _receiveData[1], 0, dbm));
                                            }
                                        }
                                        else
                                        {
                                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, _receiveData[1], 0, dbm));
                                        }
                                    }
                                }
                            }
						break;
						case 0x0A:	//Tag Found EPC&Block Data
							{
                                float dbm = (float)BitConverter.ToInt16(new byte[] { _receiveData[6], _receiveData[5] }, 0) / 10;
                                if (rssi_filter == 0 || rssi_filter <= dbm)
								{
                                    string epc = "";
									for (int i = 0; i < _receiveData[8] - 2; i++)
									{
                                        epc += _receiveData[11 + i].ToString("X2");
									}
									string data = "";
									// Data follows the EPC at offset byte 8 + 9, where its first
									// byte is the data length; e.g. byte 8 = 14 gives 23, just
									// past the 12 EPC bytes at 11..22.
									int start = _receiveData[8] + 9;
                                    if(_pollingType == 1)
                                    {
                                        // TID mode skips one length-prefixed field first: with
                                        // byte 23 = 2, start moves to 26, whose byte is the TID
                                        // length. TID reads bypass _tagList and fire FINDTAG on
                                        // every read.
                                        start += 1 + _receiveData[start];
                                        for (int i = 0; i < _receiveData[start]; i++)
                                        {
                                            data += _receiveData[start + 1 + i].ToString("X2");
                                        }
                                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc + "," + data, _param.ReaderNumber, _receiveData[1], 0, dbm));
                                    }
                                    else if(_pollingType > 0)
                                    {
                                        // Any other positive mode decodes the block through the
                                        // polling sensor tag; mode 0 ignores 0x0A replies.
                                        for (int i = 0; i < _receiveData[start]; i++)
                                        {
                                            data += _receiveData[start + 1 + i].ToString("X2");
                                        }
                                        List<double> sensorData = _pollingSensorTag.GetSensorValues(_pollingSensorName, data);
                                        string val = "";
                                        foreach(double val1 in sensorData)
                                        {
                                            val += val1.ToString() + ",";
                                        }
                                        // Values are joined with commas; nothing is raised when no
                                        // values come back.
                                        if(val.Length > 0)
                                        {
                                            val = val.Substring(0, val.Length - 1);
                                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORDATA, _pollingSensorTag.EPC, val));
                                        }
                                    }
                                }
							}
							break;
					}
				}
			}
        }

        private void SendData(byte cmd, byte len, bool needRx = true)
        {
            DateTime now = DateTime.Now;
            // Waits up to 1 s for the reply to the previous frame, then sends anyway.
            while (_sendOK == false && (DateTime.Now - now).TotalMilliseconds < 1000)
            {
                System.Threading.Thread.Sleep(10);
            }
            // len + 7 bytes of this buffer are written.
            byte[] data = new byte[256];
            byte check = 0x00;

            data[0] = 0x02;	// STX
            data[1] = 0x00;    //Device default
            data[2] = cmd;	// CMD
            data[3] = len;	// LEN
            // Copies exactly len bytes of _sendData, so the caller's len must match what it
            // appended.
            Array.Copy(_sendData.ToArray(), 0, data, 4, len);
            data[len + 4] = 0x03;	// ETX

            // The checksum is the byte sum from STX through ETX, modulo 256; e.g. the version
            // request 02 00 4F 01 90 03 sums to 0xE5.
            for (int i = 0; i < (len + 5); i++)
            {
                check = (byte)(check + data[i]);
            }
            data[len + 5] = check;	// LRC
            data[len + 6] = 0x0D;	// CR

            try
            {
                _com.Write(data, 0, len + 7);
                // When a reply is expected, the next send waits until _com_DataReceived sees one.
                _sendOK = (!needRx);
            }
            catch (Exception)
            {
                // A write failure is not passed to the caller: the port is dropped so liveCheck
                // rebuilds it, and DISCONNECTED is raised if connected.
                try
                {
                    _com.Close();
                    _com.Dispose();
                }
                catch { }
                _com = null;
                if (_connected)
                {
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    _connected = false;
                }
            }
        }

        private byte[] StringToBytes(string str)
        {
            List<byte> bytes = new List<byte>();
            // Reads hex digit pairs: "3000AB" gives 0x30, 0x00, 0xAB; an odd trailing digit is
            // ignored and a non-hex pair throws FormatException.
            for(int i = 0; i < str.Length / 2; i++)
            {
                bytes.Add(Convert.ToByte(str.Substring(i * 2, 2), 16));
            }
            return bytes.ToArray();
        }
    }
}
