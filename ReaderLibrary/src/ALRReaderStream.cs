/*
 * Configures a networked reader once over its command port, then receives its tag stream through a
 * CAlienServer listener. Start fills in the stream port and starts liveCheck, which retries every
 * 3 s until it can log in. It then writes acquisition settings chosen by ReadType, points the tag
 * stream at the listener's host, starts listening and ends its own loop. Each streamed line is
 * parsed into EPC, antenna, velocity and signal for OnFindTag. Listener connects and disconnects
 * go to OnConnected and OnDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using nsAlienRFID2; 

namespace ReaderLibrary
{
    public class ALRReaderStream : ReaderBase
	{
		CAlienServer _alienServer = null;
		bool _connected = false;
		Thread _liveCheckThread;
		volatile bool _liveThreadStop;

		ReadType _type = ReadType.GATE_A;

		// object of locking (현황, 명령 동기화를 위해)
		object _lock = new object();

		Dictionary<string, bool> _tagList = new Dictionary<string, bool>();

		/// <summary>
		/// GATE_A and GATE_B get identical settings: Global Scroll, attenuation 80, Q 0, count 10
		/// and antennas 0 to 2. BOX uses Inventory, attenuation 0, Q 5, count 1 and antennas 0 and
		/// 1.
		/// </summary>
		public enum ReadType { GATE_A, GATE_B, BOX };

		public ALRReaderStream(ReadType type)
		{
			_type = type;
			_alienServer = new CAlienServer();

			_alienServer.ServerConnectionEstablished
						+= new CAlienServer.ServerConnectionEstablishedEventHandler(_alienServer_ServerConnectionEstablished);

			_alienServer.ServerConnectionEnded
				+= new CAlienServer.ServerConnectionEndedEventHandler(_alienServer_ServerConnectionEnded);

			_alienServer.ServerMessageReceived
				+= new CAlienServer.ServerMessageReceivedEventHandler(_alienServer_ServerMessageReceived);
		}

		public override void Start(ReaderParameter param)
		{
			
			if (_connected) // already set?
				return;

			_param = param;

			// A zero port is replaced on the caller's parameter object before it is given to the
			// listener.
			if (_param.StreamPort == 0)
				_param.StreamPort = 7798;

			_alienServer.Port = _param.StreamPort;

			if (_liveCheckThread == null)
			{
				_liveCheckThread = new Thread(liveCheck);
				_liveCheckThread.IsBackground = true;
				_liveThreadStop = false;
				_liveCheckThread.Start();
			}
		}

		public override void Stop()
		{
			if (_liveCheckThread != null && _liveCheckThread.IsAlive)
			{
				_liveThreadStop = true;
				_liveCheckThread.Join();
			}
			_liveCheckThread = null;

			// Without a completed setup there is nothing on the reader to reset, and the listener
			// was never started.
			if (!_connected)
				return;

			nsAlienRFID2.clsReader r = new nsAlienRFID2.clsReader(_param.IPAddress, 23);
			r.Connect();
			if (r.IsConnected)
			{
				if (r.Login("alien", "password"))
					r.AutoModeReset();
			}
			r.Disconnect();

			_alienServer.StopListening();

			_connected = false;
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		private void liveCheck()
		{
			while(!_liveThreadStop)
			{
				// thread safe하게 명령 수행
				lock (_lock)
				{
					if (!_connected)
					{
						nsAlienRFID2.clsReader r = new nsAlienRFID2.clsReader(_param.IPAddress, 23);
						r.Connect();
						if (r.IsConnected)
						{
							if (r.Login("alien", "password"))
							{
								// Auto mode stays off while the settings change; it is switched on
								// last, after the tag list is cleared.
								r.AutoMode = "OFF";

								switch (_type)
								{
									case ReadType.GATE_A:
										r.AcquireMode = "Global Scroll";
										r.SpeedFilter = "0";
										r.RSSIFilter = "500 0";
										break;
									case ReadType.GATE_B:
										r.AcquireMode = "Global Scroll";
										r.SpeedFilter = "0";
										r.RSSIFilter = "500 0";
										break;
									case ReadType.BOX:
										r.AcquireMode = "Inventory";
										r.SpeedFilter = "0";
										r.RSSIFilter = "2800 0";
										break;
								}

								r.TagType = 16;

								r.AutoAction = "Acquire";
								r.AutoStartTrigger = "0 0";
								r.AcqG2Mask = "0";

								switch (_type)
								{
									case ReadType.GATE_A:
										r.RFAttenuation = 80;
										r.AcqG2Q = "0";
										r.AcqG2Select = "1";
										r.AcqG2Session = "2";
										r.AcqG2Cycles = "1";
										r.AcqG2Count = "10";
										break;

									case ReadType.GATE_B:
										r.RFAttenuation = 80;
										r.AcqG2Q = "0";
										r.AcqG2Select = "1";
										r.AcqG2Session = "2";
										r.AcqG2Cycles = "1";
										r.AcqG2Count = "10";
										break;

									case ReadType.BOX:
										r.RFAttenuation = 0;
										r.AcqG2Q = "5";
										r.AcqG2Select = "1";
										r.AcqG2Session = "2";
										r.AcqG2Cycles = "1";
										r.AcqG2Count = "1";
										break;
								}

								r.NotifyMode = "OFF";
								r.TagListMillis = "ON";
								r.TagStreamAddress = _alienServer.NotificationHost;
								r.TagStreamFormat = "Custom";
								// Each streamed line then holds five space-separated fields, which
								// is the shape the message handler checks for.
								r.TagStreamCustomFormat = "Tag id:%k a:%a vel:${SPEED} sig:${RSSI}";
								r.TagStreamMode = "ON";
								r.ClearTagList();
								switch (_type)
								{
									case ReadType.GATE_A:
										r.AntennaSequence = "0, 1, 2";
										break;

									case ReadType.GATE_B:
										r.AntennaSequence = "0, 1, 2";
										break;

									case ReadType.BOX:
										r.AntennaSequence = "0, 1";
										break;
								}
								r.AutoMode = "ON";

								r.Disconnect();

								// Listening starts only after the reader is configured, and Stop
								// relies on _connected to know it must stop it.
								_alienServer.StartListening();

								_tagList.Clear();

								_connected = true;

								// The thread ends itself after one successful setup and does not
								// watch the link afterwards.
								_liveThreadStop = true;
							}
						}
					}
				}

				if (!_liveThreadStop)
					Thread.Sleep(3000);
			}
		}

		private void _alienServer_ServerMessageReceived(string msg)
		{
			// Only the text before the first carriage return is used. For example, 'Tag id:3000AB
			// a:1 vel:0.25 sig:1200.5' gives EPC 3000AB, antenna 1, velocity 0.25 and signal
			// 1200.5, taking the text after 'a:', 'vel:' and 'sig:'.
			string[] strings = msg.Split('\r')[0].Split(' ');
			if (strings.Length == 5)
			{
				if (strings[1].Substring(0, 3).Equals("id:"))
				{
					// A field that fails to parse drops that read without any event.
					try
					{
						string epc = strings[1].Substring(3);
						int antennaNo = Int32.Parse(strings[2].Substring(2));
						float velocity = Single.Parse(strings[3].Substring(4));
						float signalLevel = Single.Parse(strings[4].Substring(4));

						OnFindTag(epc, antennaNo, velocity, signalLevel);
					}
					catch
					{
					}
				}
			}
		}

		private void _alienServer_ServerConnectionEstablished(string id)
		{
			OnConnected();
		}

		private void _alienServer_ServerConnectionEnded(string id)
		{
			OnDisconnected();
		}
	}
}
