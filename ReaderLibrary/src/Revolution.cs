/*
 * Drives an Impinj reader through the Octane SDK and turns its reports into TagEventArgs, which
 * EventMan delivers to the ReaderBase callbacks. Start only clamps and stores the parameters, then
 * launches liveCheck. liveCheck is a loop that runs every three seconds: it connects or
 * reconnects, applies settings, resumes requested polling and raises LOSTTAG for tags unseen for
 * longer than PersistTime. _pollingType picks the mode that every handler follows: 0 is plain EPC
 * polling, 1 is EPC plus TID, 2 to 4 are repeated sensor reads through a tag operation sequence,
 * and 5 is a one-shot settings read or write. TagsReported serves modes 0 and 1, while
 * TagOpComplete serves the sequences and re-adds them to keep reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ReaderLibrary.Sensor;
using System.Threading;
using Impinj.OctaneSdk;

namespace ReaderLibrary
{
    public class Revolution : ReaderBase, ISensorInterface, IDisposable
    {
        private ImpinjReaderParameter _impinjParam;
        private bool _connected;
        private EventMan _eventMan;
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private ImpinjReader _reader;
        /// <summary>
        /// When set, liveCheck configures exit-only direction reporting instead of per-antenna read
        /// settings.
        /// </summary>
        private bool _xspan;
        /// <summary>
        /// Settings applied at the last connect; SetAnt1AndTx changes and re-applies them.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Records a polling request made while disconnected, so liveCheck starts the reader once
        /// it connects.
        /// </summary>
        private bool _pollingStart;

        private int _pollingType;
        /// <summary>
        /// Sensor tag and sensor name that TagOpComplete uses to turn read data into values.
        /// </summary>
        private SensorTag _pollingSensorTag;
        private string _pollingSensorName;
        /// <summary>
        /// Sequence built by the last read start; TagOpComplete adds it again after every completed
        /// pass.
        /// </summary>
        TagOpSequence _tagOpSequence = null;

        /// <summary>
        /// Shared by liveCheck and TagsReported so that connection state and _tagList are not
        /// changed by both at once.
        /// </summary>
        object _lock = new object();
        /// <summary>
        /// Maps EPC hex to the Environment.TickCount of its last sighting. It is filled only when
        /// PersistTime is above 0.
        /// </summary>
        Hashtable _tagList = new Hashtable();

        public Revolution(bool xspan = false)
        {
            // Created here but started only in Start.
            _eventMan = new EventMan(this);
            _reader = new ImpinjReader();

            _xspan = xspan;

            _reader.TagsReported += _reader_TagsReported;
            _reader.DirectionReported += _reader_DirectionReported;
            _reader.GpiChanged += _reader_GpiChanged;
            _reader.TagOpComplete += _reader_TagOpComplete;
        }

        /// <summary>
        /// The SDK raises this after each pass of a sequence. Stopping here and starting again at
        /// the end makes each completed pass trigger the next one.
        /// </summary>
        private void _reader_TagOpComplete(ImpinjReader reader, TagOpReport results)
        {
            // Stop the reader since singulation is no longer required.
            
            _reader.Stop();

            // In modes 0 and 1 a completed operation, such as the one-shot write from
            // FarsensBlinkLED, leaves the reader stopped and adds no sequence back.
            if (_pollingType <= 1) return;

            // Loop through each the tag results.
            foreach (TagOpResult tagResult in results)
            {
                // Check the type of tag operation result.
                if (tagResult is TagReadOpResult)
                {
                    // Typecast it to its actual type.  This is necessary to get at the result.
                    TagReadOpResult readResult = tagResult as TagReadOpResult;

                    // Show the EPC for thos results.
                    Console.WriteLine("Read complete.");
                    Console.WriteLine("EPC : {0}", readResult.Tag.Epc);
                    Console.WriteLine("Status : {0}", readResult.Result);
                    Console.WriteLine("User memory data : {0}", readResult.Data);

                    string data = readResult.Data.ToHexString();
                    // A settings read reports the raw hex, or error text, as SENSORSETTING and
                    // returns before the restart, so each request reads once.
                    if (_pollingType == 5)
                    {
                        if (readResult.Result == ReadResultStatus.Success)
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORSETTING, 
                                readResult.Tag.Epc.ToHexString(), data));
                        else
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORSETTING, 
                                readResult.Tag.Epc.ToHexString(), "GET SETTING ERROR"));
                        return;
                    }
                    else if (readResult.Result == ReadResultStatus.Success)
                    {
                        // A failed read carries no data and is tried again with the sequence.
                        // LAPIS reads 53 words, but only the last 12 hex characters (6 bytes) go
                        // to the converter. For example, a 212-character string is cut to its
                        // final 12 characters.
                        if (_pollingType == 4) data = data.Substring(data.Length - 12);
                        // Modes 2 and 3 pass the whole hex string. For example, ASYGN's 7-word
                        // read arrives as 28 hex characters and goes in unchanged.
                        List<double> sensorValue = _pollingSensorTag.GetSensorValues(_pollingSensorName, data);
                        string sensorData = "";
                        foreach (double value in sensorValue)
                        {
                            // Values are joined with commas and the trailing comma is cut below,
                            // so 21.5 and 3 become "21.5,3".
                            sensorData += value.ToString() + ",";
                        }

                        // An empty value list raises no event.
                        if (sensorData.Length > 0)
                        {
                            sensorData = sensorData.Substring(0, sensorData.Length - 1);
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORDATA,
                                readResult.Tag.Epc.ToHexString(), sensorData));
                        }
                    }
                }
                else if (tagResult is TagWriteOpResult)
                {
                    // Write results outside mode 5 raise nothing.
                    TagWriteOpResult writeResult = tagResult as TagWriteOpResult;
                    if (_pollingType == 5)
                    {
                        if (writeResult.Result == WriteResultStatus.Success)
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORSETTING, 
                                writeResult.Tag.Epc.ToHexString(), "OK"));
                        else
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.SENSORSETTING, 
                                writeResult.Tag.Epc.ToHexString(), "SET SETTING ERROR"));
                        // A settings write, like a settings read, runs once: no sequence is
                        // re-added.
                        return;
                    }
                }
            }

            // Restart the tag operation sequence.
            _reader.AddOpSequence(_tagOpSequence);
            _reader.Start();
        }

        public override bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// リーダと通信を開始する
        /// </summary>
        /// <param name="param">リーダに関する設定パラメーターの詳細</param>
        public override void Start(ReaderParameter param)
        {
            // A second Start while connected is ignored.
            if (_connected) return;
            _eventMan.Start();
            _param = param;
            // This is an exact type check, so a subclass of ImpinjReaderParameter does not get the
            // per-port handling.
            if (param.GetType() == typeof(ImpinjReaderParameter))
            {
                _impinjParam = (ImpinjReaderParameter)param;
                // Each port's power is clamped into the range 12 to 30 dBm while 0 is kept,
                // because liveCheck disables ports set to 0. For example, 35 becomes 30, 5 becomes
                // 12 and 0 stays 0. The caller's array is changed in place.
                for (int i = 0; i < _impinjParam.ExPowerDbm.Length; i++)
                {
                    if (_impinjParam.ExPowerDbm[i] > 30) _impinjParam.ExPowerDbm[i] = 30;
                    if (_impinjParam.ExPowerDbm[i] < 12 && _impinjParam.ExPowerDbm[i] != 0) _impinjParam.ExPowerDbm[i] = 12;
                }
            }
            // Power is clamped to the range 4 to 10. In xspan mode liveCheck multiplies it by 3,
            // giving 12 to 30 dBm.
            if (_param.Power > 10) _param.Power = 10;
            if (_param.Power < 4) _param.Power = 4;
            // Only one liveCheck runs at a time. Stop sets the field to null so that a later Start
            // creates a new one.
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        /// <summary>
        /// 一般ポーリングを開始する
        /// </summary>
        public override void PollingStart()
        {
            _pollingType = 0;
            // While disconnected, the request is only recorded, and liveCheck starts reading after
            // it connects.
            if (_connected == false) { _pollingStart = true; return; }
            // A fresh list makes every tag raise FINDTAG again in the new session.
            _tagList.Clear();
            _reader.Start();
        }
        /// <summary>
        /// ポーリングを停止する
        /// </summary>
        public override void PollingStop()
        {
            _pollingType = 0;
            // Clearing the flag keeps liveCheck from restarting reads after a reconnect.
            _pollingStart = false;
            if (_connected == false) return;

            _reader.Stop();
            _tagList.Clear();
        }

        /// <summary>
        /// TID取得ポーリングを開始する
        /// </summary>
        public void TIDPollingStart()
        {
            _pollingType = 1;
            // Before the connection the request is remembered; liveCheck then connects with the
            // TID included and starts reading.
            if (_connected == false) { _pollingStart = true; return; }
            // FastId makes reports carry the TID, which TagsReported appends to the id in mode 1.
            Settings settings = _reader.QuerySettings();
            settings.Report.IncludeFastId = true;
            _reader.ApplySettings(settings);
            _tagList.Clear();
            _reader.Start();
        }

        /// <summary>
        /// Dispatch goes by runtime type, and other types start nothing. Unlike PollingStart, these
        /// calls go to the reader immediately instead of waiting for a connection.
        /// </summary>
        public void SensorPollingStart(SensorTag sensorTag, string sensorName)
        {
            _pollingSensorTag = sensorTag;
            _pollingSensorName = sensorName;
            // Farsens社のセンサーの場合
            if (sensorTag is Farsens)
            {
                FarsensPollingStart();
            }
            // ASYGN社の（静電容量式の）センサーの場合
            else if (sensorTag is ASYGN)
            {
                ASYGNPollingStart();
            }
            // LAPIS社のセンサーの場合
            else if (sensorTag is LAPIS)
            {
                LAPISPollingStart();
            }
            else if (sensorTag is C2EW)
            {
                C2EWPollingStart();
            }
        }

        public void SensorBlinkLED(SensorTag sensorTag)
        {
            if (sensorTag is Farsens) //Farsens社のセンサーの場合
            {
                FarsensBlinkLED(sensorTag.EPC);
            }
        }

        public void GetSensorSetting(SensorTag sensorTag)
        {
            if (sensorTag is LAPIS) //LAPIS社のセンサーの場合
            {
                LAPISReadSetting(sensorTag.EPC);
            }
        }

        public void SetSensorSetting(SensorTag sensorTag, string data)
        {
            if (sensorTag is LAPIS) //LAPIS社のセンサーの場合
            {
                LAPISWriteSetting(sensorTag.EPC, data);
            }
        }
        /// <summary>
        /// Reads one TID word (4 hex characters) per pass in mode 2, the same mode Farsens uses, so
        /// the hex goes to the converter whole.
        /// </summary>
        private void C2EWPollingStart()
        {
            // Earlier sequences are removed so that only this tag's read runs.
            _reader.DeleteAllOpSequences();

            //タグOPシーケンス定義
            _tagOpSequence = new TagOpSequence();
            var readOp = new TagReadOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordCount = 1,
                WordPointer = 127
            };
            _tagOpSequence.Ops.Add(readOp);
            // The filter compares EPC memory from bit 32 onward, past the 16-bit CRC and 16-bit PC
            // words, with the sensor tag's EPC, so only that one tag is operated on.
            _tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _tagOpSequence.TargetTag.BitPointer = 32;
            _tagOpSequence.TargetTag.Data = _pollingSensorTag.EPC;

            _reader.AddOpSequence(_tagOpSequence);

            _pollingType = 2;
            _tagList.Clear();
            _reader.Start();
        }

        private void LAPISPollingStart()
        {
            _reader.DeleteAllOpSequences();

            //タグOPシーケンス定義
            _tagOpSequence = new TagOpSequence();
            var readOp = new TagReadOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordCount = 53,
                WordPointer = 71
            };
            _tagOpSequence.Ops.Add(readOp);
            _tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _tagOpSequence.TargetTag.BitPointer = 32;
            _tagOpSequence.TargetTag.Data = _pollingSensorTag.EPC;

            _reader.AddOpSequence(_tagOpSequence);

            // Mode 4 makes TagOpComplete keep only the tail of this 53-word read.
            _pollingType = 4;
            _tagList.Clear();
            _reader.Start();
        }
        /// <summary>
        /// Reads 7 TID words (28 hex characters) per pass in mode 3. The full string goes to the
        /// converter.
        /// </summary>
        private void ASYGNPollingStart()
        {
            _reader.DeleteAllOpSequences();

            //タグOPシーケンス定義
            _tagOpSequence = new TagOpSequence();
            var readOp = new TagReadOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordCount = 7,
                WordPointer = 0
            };
            _tagOpSequence.Ops.Add(readOp);
            _tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _tagOpSequence.TargetTag.BitPointer = 32;
            _tagOpSequence.TargetTag.Data = _pollingSensorTag.EPC;

            _reader.AddOpSequence(_tagOpSequence);

            _pollingType = 3;
            _tagList.Clear();
            _reader.Start();
        }
        /// <summary>
        /// Reads 6 TID words (24 hex characters) per pass in mode 2.
        /// </summary>
        private void FarsensPollingStart()
        {
            _reader.DeleteAllOpSequences();

            //タグOPシーケンス定義
            _tagOpSequence = new TagOpSequence();
            var readOp = new TagReadOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordCount = 6,
                WordPointer = 256
            };
            _tagOpSequence.Ops.Add(readOp);
            _tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _tagOpSequence.TargetTag.BitPointer = 32;
            _tagOpSequence.TargetTag.Data = _pollingSensorTag.EPC;

            _reader.AddOpSequence(_tagOpSequence);

            _pollingType = 2;
            _tagList.Clear();
            _reader.Start();
        }
        /// <summary>
        /// Adds a one-shot write of a single word next to any sequence already present.
        /// </summary>
        private void FarsensBlinkLED(string targetEPC)
        {
            // With mode 0, the TagOpComplete that follows stops the reader and adds nothing back,
            // so an earlier sensor polling loop ends as well.
            _pollingType = 0;
            TagOpSequence _writeOpSequence = new TagOpSequence();

            _writeOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _writeOpSequence.TargetTag.BitPointer = 32;
            _writeOpSequence.TargetTag.Data = targetEPC;

            var op = new TagWriteOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordPointer = 0x0091,
                Data = TagData.FromHexString("01")
            };
            _writeOpSequence.Ops.Add(op);

            _reader.AddOpSequence(_writeOpSequence);
            _reader.Start();
        }

        /// <summary>
        /// Reads 2 TID words (8 hex characters) once and reports them unconverted through
        /// SENSORSETTING.
        /// </summary>
        private void LAPISReadSetting(string targetEPC)
        {
            _reader.DeleteAllOpSequences();

            //タグOPシーケンス定義
            _tagOpSequence = new TagOpSequence();
            var readOp = new TagReadOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordCount = 2,
                WordPointer = 9
            };
            _tagOpSequence.Ops.Add(readOp);
            _tagOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _tagOpSequence.TargetTag.BitPointer = 32;
            _tagOpSequence.TargetTag.Data = targetEPC;

            _reader.AddOpSequence(_tagOpSequence);

            _pollingType = 5;
            _tagList.Clear();
            _reader.Start();
        }
        /// <summary>
        /// Writes the caller's hex data at word 9, the same word the settings read starts at, so
        /// GetSensorSetting reads back what was written. Mode 5 makes TagOpComplete report "OK" or
        /// an error and not repeat.
        /// </summary>
        private void LAPISWriteSetting(string targetEPC, string data)
        {
            _pollingType = 5;
            TagOpSequence _writeOpSequence = new TagOpSequence();

            _writeOpSequence.TargetTag.MemoryBank = MemoryBank.Epc;
            _writeOpSequence.TargetTag.BitPointer = 32;
            _writeOpSequence.TargetTag.Data = targetEPC;

            var op = new TagWriteOp()
            {
                MemoryBank = MemoryBank.Tid,
                WordPointer = 0x0009,
                Data = TagData.FromHexString(data)
            };
            _writeOpSequence.Ops.Add(op);

            _reader.AddOpSequence(_writeOpSequence);
            _reader.Start();
        }

        /// <summary>
        /// リーダとの通信を終了する
        /// </summary>
        public override void Stop()
        {
            // Join waits at most 5 seconds. The loop checks the flag before its 3-second sleep and
            // at the top of each pass.
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;
            if (_connected == false) return;
            _connected = false;
            _reader.Stop();

            _reader.Disconnect();

            // DISCONNECTED is queued before EventMan.Stop, so the draining worker still delivers
            // it.
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
            _tagList.Clear();
        }

        public void SetAnt1AndTx(double tx)
        {
            // _settings exists only after a successful connect.
            if (_settings == null || _reader == null || _reader.IsConnected == false) return;
            // Only antenna 1 is left on, at the given power. The next reconnect rebuilds _settings
            // from defaults and undoes this.
            _settings.Antennas.DisableAll();
            _settings.Antennas.GetAntenna(1).IsEnabled = true;
            _settings.Antennas.GetAntenna(1).MaxRxSensitivity = true;
            _settings.Antennas.GetAntenna(1).TxPowerInDbm = tx;
            _reader.ApplySettings(_settings);
        }

        /// <summary>
        /// リーダとの通信を確認する
        /// 切断されていたら再接続する
        /// </summary>
        private void liveCheck()
        {
            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    // A reader whose link dropped is reported and connected again below.
                    if (_connected && _reader.IsConnected == false)
                    {
                        _connected = false;
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    }
                    if (_connected == false)
                    {
                        try
                        {

                            _reader.Connect(_param.IPAddress);
                            // Each connect starts from default settings, so earlier changes from
                            // SetAnt1AndTx are lost.
                            _settings = _reader.QueryDefaultSettings();
                            // TID polling requested before the connection gets FastId here.
                            if (_pollingType == 1)
                                _settings.Report.IncludeFastId = true;
                            if (_xspan == false)
                            {
                                _settings.Report.IncludeAntennaPortNumber = true;
                                _settings.Report.IncludePeakRssi = true;

                                // Without Impinj parameters, fixed dense-reader settings are used
                                // and every antenna runs at 30 dBm.
                                if (_impinjParam == null)
                                {
                                    _settings.ReaderMode = ReaderMode.AutoSetDenseReader;
                                    _settings.SearchMode = SearchMode.DualTarget;
                                    _settings.Session = 2;
                                    _settings.TagPopulationEstimate = 12;
                            _settings.Antennas.EnableAll();
                                    foreach (var antenna in _settings.Antennas)
                                    {
                                        antenna.MaxRxSensitivity = true;
                                        antenna.TxPowerInDbm = 30;
                                    }
                                }
                                else
                                {
                                    // These are plain casts, so the numbers in ImpinjReaderMode
                                    // and ImpinjSearchMode must equal the SDK's enum values.
                                    _settings.ReaderMode = (ReaderMode)_impinjParam.ExReaderMode;
                                    _settings.SearchMode = (SearchMode)_impinjParam.ExSearchMode;
                                    _settings.Session = _impinjParam.ExSession;
                                    _settings.TagPopulationEstimate = _impinjParam.ExTagPopulation;

                                    // Only the selected channels are used. For example, setting
                                    // just ExFreq918_0 and ExFreq920_4 gives the list {918.0,
                                    // 920.4}.
                                    List<double> exFrequencies = new List<double>();
                                    if(_impinjParam.ExFreq916_8)
                                        exFrequencies.Add(916.8);
                                    if (_impinjParam.ExFreq918_0)
                                        exFrequencies.Add(918.0);
                                    if (_impinjParam.ExFreq919_2)
                                        exFrequencies.Add(919.2);
                                    if (_impinjParam.ExFreq920_4)
                                        exFrequencies.Add(920.4);
                                    _settings.TxFrequenciesInMhz = exFrequencies;

                            _settings.Antennas.EnableAll();
                                    foreach (var antenna in _settings.Antennas)
                                    {
                                        // Ports are numbered from 1, so port n uses
                                        // ExPowerDbm[n-1]. With the default four-element array,
                                        // ports 5 and up are disabled, as is any port whose power
                                        // is 0.
                                        if (antenna.PortNumber <= _impinjParam.ExPowerDbm.Length)
                                        {
                                            if (_impinjParam.ExPowerDbm[antenna.PortNumber - 1] == 0)
                                                antenna.IsEnabled = false;
                                            else
                                            {
                                                antenna.MaxRxSensitivity = true;
                                                antenna.TxPowerInDbm = _impinjParam.ExPowerDbm[antenna.PortNumber - 1];
                                            }
                                        }
                                        else
                                        {
                                            antenna.IsEnabled = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Direction mode reports only exits from sectors 2 and 3, which
                                // are the only reports DirectionReported handles. Power comes from
                                // Power×3, so a Power of 10 gives 30 dBm.
                                _settings.SpatialConfig.Mode = SpatialMode.LocationFiltering;
                                DirectionConfig configDirection = _settings.SpatialConfig.Direction;
                                configDirection.Mode = DirectionMode.Spatial2;
                                List<ushort> enabledSectorIDs = new List<ushort>() { 2, 3 };
                                configDirection.EnabledSectorIDs = enabledSectorIDs;
                                configDirection.EntryReportEnabled = false;
                                configDirection.UpdateReportEnabled = false;
                                configDirection.ExitReportEnabled = true;
                                configDirection.MaxTxPower = false;
                                configDirection.TxPowerInDbm = (_param.Power * 3);
                                configDirection.FieldOfView = DirectionFieldOfView.Fov60Degrees;
                                configDirection.UpdateIntervalSeconds = 2;
                                configDirection.TagAgeIntervalSeconds = 4;
                                configDirection.TagPopulationLimit = 20;
                            }

                            _reader.ApplySettings(_settings);
                            // The link counts as connected only after the settings apply. Any
                            // exception raises an ERROR event, and the connect is tried again on
                            // the next pass three seconds later.
                            _connected = true;
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));

                            // Resumes plain or TID polling that was requested earlier.
                            if (_pollingStart)
                            {
                                _tagList.Clear();
                                _reader.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            _eventMan.Raise(new TagEventArgs(_param.ReaderNumber, ex.Message));
                        }
                    }
                    //古い読み取りデータの消去
                    if (_tagList.Count > 0)
                    {
                        // Keys are collected first and removed after the loop, because removing
                        // entries while enumerating the Hashtable's keys throws.
                        List<string> clearKeys = new List<string>();
                        foreach (string key in _tagList.Keys)
                        {
                            // The age is in milliseconds, so PersistTime is too. Last seen at
                            // 10000 with the time now 15500 gives 5500; with PersistTime 5000 the
                            // tag is reported lost. Unchecked int subtraction stays correct across
                            // the TickCount wraparound. LOSTTAG carries only the EPC, even in mode
                            // 1.
                            if ((Environment.TickCount - (int)_tagList[key]) > _param.PersistTime)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, key, _param.ReaderNumber, 0));
                                clearKeys.Add(key);
                            }
                        }
                        foreach (string key in clearKeys)
                        {
                            _tagList.Remove(key);
                        }
                    }
                }
                // The sleep is skipped once stopping, so Stop's Join returns sooner.
                if (_liveThreadStop == false)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// 通常リーダータグポーリングコールバック
        /// </summary>
        private void _reader_TagsReported(ImpinjReader reader, TagReport report)
        {
            // Sensor and settings modes ignore ordinary reports, since their data comes through
            // TagOpComplete.
            if (_pollingType >= 2) return;
            lock (_lock)
            {
                // This event handler is called asynchronously 
                // when tag reports are available.
                // Loop through each tag in the report 
                // and print the data.
                foreach (Tag tag in report)
                {
                    string id = tag.Epc.ToHexString();
                    if (_pollingType == 1)
                    {
                        id += "," + tag.Tid.ToHexString();
                    }

                    // With PersistTime above 0, FINDTAG fires only on a tag's first sighting, and
                    // later reports just refresh its time until liveCheck raises LOSTTAG. At 0 or
                    // below, every report raises FINDTAG and LOSTTAG never fires.
                    if (_param.PersistTime > 0)
                    {
                        if (_tagList.ContainsKey(tag.Epc.ToHexString()))
                        {
                            _tagList[tag.Epc.ToHexString()] = Environment.TickCount;
                        }
                        else
                        {
                            _tagList.Add(tag.Epc.ToHexString(), Environment.TickCount);
                            // Speed is passed as 0 and the peak RSSI is cast to float.
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, id, _param.ReaderNumber, tag.AntennaPortNumber, 0, (float)tag.PeakRssiInDbm));
                        }
                    }
                    else
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, id, _param.ReaderNumber, tag.AntennaPortNumber, 0, (float)tag.PeakRssiInDbm));
                    }
                }
            }
        }
        /// <summary>
        /// GPIポーリングコールバック
        /// </summary>
        private void _reader_GpiChanged(ImpinjReader reader, GpiEvent e)
        {
            // A GPI change is reported as FINDTAG whose id is the port number, a space and the
            // state, with antenna 0.
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, string.Format("{0} {1}", e.PortNumber, e.State), _param.ReaderNumber, 0));
        }

        /// <summary>
        /// Xspan ポーリングコールバック
        /// </summary>
        private void _reader_DirectionReported(ImpinjReader reader, DirectionReport report)
        {
            // Only exit reports raise FINDTAG, with the last read sector passed in the antenna
            // position. Other report types are ignored.
            switch (report.ReportType)
            {
                case DirectionReportType.Exit: _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, report.Epc.ToHexString(), _param.ReaderNumber, report.LastReadSector)); break;
            }
        }

        /// <summary>
        /// Holds nothing to release; closing the connection happens in Stop.
        /// </summary>
        public void Dispose()
        {
        }

        #region Impinjリーダー
        /// <summary>
        /// ExPowerDbm index 0 belongs to antenna port 1, and a value of 0 disables that port. Start
        /// clamps the other values to the range 12 to 30 dBm.
        /// </summary>
        public class ImpinjReaderParameter : ReaderParameter
        {
            public ImpinjReaderMode ExReaderMode;
            public float[] ExPowerDbm = { 30f, 30f, 30f, 30f };
            public ImpinjSearchMode ExSearchMode = ImpinjSearchMode.DualTarget;
            public ushort ExSession = 2;
            public ushort ExTagPopulation = 8;
            public bool ExFreq916_8 = true;
            public bool ExFreq918_0 = true;
            public bool ExFreq919_2 = true;
            public bool ExFreq920_4 = true;
        }

        /// <summary>
        /// liveCheck casts these values straight to the SDK's ReaderMode, so each number must match
        /// the SDK's own.
        /// </summary>
        [Serializable]
        public enum ImpinjReaderMode
        {
            MaxThroughput = 0,
            Hybrid = 1,
            DenseReaderM4 = 2,
            DenseReaderM8 = 3,
            MaxMiller = 4,
            DenseReaderM4Two = 5,
            AutoSetDenseReader = 1000, // Default, Frees you from the manual tweaking trial-and-error method
            AutoSetDenseReaderDeepScan = 1002, // Use this as an alternative to increase spectral efficiency in very dense reading environments
            AutoSetStaticFast = 1003, // Static environments, read rates >= 750 tags/sec
            AutoSetStaticDRM = 1004,  // Static environments, more advanced algorithm for high end performance
            AutoSetCustom = 1005, // Item Tolerance mode
        }

        /// <summary>
        /// Cast directly to the SDK's SearchMode in liveCheck, so the numbers must stay aligned
        /// with it.
        /// </summary>
        [Serializable]
        public enum ImpinjSearchMode
        {
            ReaderSelected = 0,
            SingleTarget = 1,
            DualTarget = 2,
            TagFocus = 3,
            SingleTargetReset = 5,
            DualTargetBtoASelect = 6
        }
        #endregion
    }
}
