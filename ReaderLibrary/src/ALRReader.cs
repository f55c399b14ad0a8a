using System;
using System.Threading;
using System.Collections.Generic;

namespace ReaderLibrary
{
    /// <summary>
    /// Alien reader in notify mode: configured once over telnet, then tag lists arrive as messages
    /// on a local listener.
    /// </summary>
    public class ALRReader : ReaderBase
	{
		nsAlienRFID2.CAlienServer _alienServer = null;

		bool _connected = false;

		// The power that liveCheck sends, worked out from the parameters in Start.
		float _power;

		Thread _liveCheckThread;
		volatile bool _liveThreadStop;

		// object of locking (현황, 명령 동기화를 위해)
		object _lock = new object();

		Dictionary<string, bool> _tagList = new Dictionary<string, bool>();

		EventMan _eventMan;

		public ALRReader()
		{
			_eventMan = new EventMan(this);

			_alienServer = new nsAlienRFID2.CAlienServer();

			_alienServer.ServerConnectionEstablished
						+= new nsAlienRFID2.CAlienServer.ServerConnectionEstablishedEventHandler(_alienServer_ServerConnectionEstablished);

			_alienServer.ServerConnectionEnded
				+= new nsAlienRFID2.CAlienServer.ServerConnectionEndedEventHandler(_alienServer_ServerConnectionEnded);

			_alienServer.ServerMessageReceived
				+= new nsAlienRFID2.CAlienServer.ServerMessageReceivedEventHandler(_alienServer_ServerMessageReceived);
		}

		public override void Start(ReaderParameter param)
		{
			if (_connected) // already set?
				return;

			_eventMan.Start();

			_param = param;

			// Power is scaled by 3 and clamped to 5..30; Power 4 becomes 12. The caller's
			// parameter keeps its value, so a later Start scales it the same way.
			_power = _param.Power * 3;

			if (_power < 5)
				_power = 5;

			if (_power > 30)
				_power = 30;

			if (_param.SpeedFilter == null || _param.SpeedFilter.Length == 0)
				_param.SpeedFilter = "0";

			if (_param.RSSIFilter == null || _param.RSSIFilter.Length == 0)
				_param.RSSIFilter = "0";

			if (_param.AntennaSequence == null || _param.AntennaSequence.Length == 0)
				_param.AntennaSequence = "0, 1";

			if (_liveCheckThread == null)
			{
				_alienServer.StartListening();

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

			if (_connected)
			{
				// A fresh session resets auto mode so the reader stops sending notifications after
				// this driver stops.
				nsAlienRFID2.clsReader r = new nsAlienRFID2.clsReader(_param.IPAddress, 23);
				r.ComTimeOutInterval = 3000;
				r.Connect();
				if (r.IsConnected)
				{
					if (r.Login("alien", "password"))
						r.AutoModeReset();
				}
				r.Disconnect();

				_connected = false;

				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
			}

			// The listener and the event thread that Start began stop even if no reader connected.
			_alienServer.StopListening();
			_eventMan.Stop();
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		public void Clear()
		{
			// thread safe하게 명령 수행

			lock (_lock)
			{
				nsAlienRFID2.clsReader r2 = new nsAlienRFID2.clsReader();

				r2.ComTimeOutInterval = 3000;

				// Up to three connect-and-clear attempts; the first success breaks out.
				for (int i = 0; i < 3; ++i)
				{
					r2.ConnectAndLogin(_param.IPAddress, 23, "alien", "password");

					if (r2.IsConnected)
					{
						try
						{
							r2.ClearTagList();
							break;
						}
						catch
						{	// skip
						}
					}
					r2.Disconnect();
				}
				r2.Disconnect();

				_tagList.Clear();
			}
		}

		private void liveCheck()
		{
			while (!_liveThreadStop)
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
								r.AutoModeReset();

								r.AutoAction = "Acquire";
								r.AcquireMode = "Inventory";
								r.AntennaSequence = _param.AntennaSequence;
								r.SpeedFilter = _param.SpeedFilter;
								r.RSSIFilter = _param.RSSIFilter;
								r.PersistTime = "5";
								r.AutoStopTimer = "0";
								r.NotifyAddress = _alienServer.NotificationHost;
								r.NotifyTrigger = "Change";
								r.NotifyTime = "0";
								r.NotifyMode = "ON";
								// Attenuation is given in tenths of a dB below 30, e.g. power 24
								// gives (30-24)*10 = 60.
								r.RFAttenuation = (int)((30 - _power) * 10);
								r.ClearTagList();
								r.AutoMode = "ON";

								r.Disconnect();
								_tagList.Clear();
								_connected = true;
								// The thread ends after one successful setup; nothing here
								// restarts it if the reader later drops.
								_liveThreadStop = true;

								_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
							}
						}
					}
				}

				if (!_liveThreadStop)
					Thread.Sleep(3000);
			}


		}

		/// <summary>
		/// Synchronized so two notification messages never update the tag list at the same time;
		/// the list is changed under _lock, which Clear and liveCheck also take.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void _alienServer_ServerMessageReceived(string msg)
		{
			lock (_lock)
			{
				// 들어온 key값을 모두 false
				var mkeyList = new List<string>(_tagList.Keys);

				// Every known tag is marked unseen; tags absent from this message stay false and are
				// reported lost below.
				foreach (string k in mkeyList)
				{
					_tagList[k] = false;
				}

				foreach (string tagLine in msg.Split('\n'))
				{
					// Only lines starting with Tag: carry an EPC; the EPC is the first comma field
					// with spaces removed.
					if (tagLine.Length > 4 && tagLine.Substring(0, 4).Equals("Tag:"))
					{
						string epc = tagLine.Split(',')[0].Replace("Tag:", "").Replace(" ", "");

						if (_tagList.ContainsKey(epc))
						{
							_tagList[epc] = true;
						}
						else
						{
							_tagList.Add(epc, true);
							_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, 0));
						}
					}
				}

				// false인 key제거
				var falseList = new List<string>();

				foreach (string k in _tagList.Keys)
				{
					if (_tagList[k] == false)
						falseList.Add(k);
				}

				foreach (string k in falseList)
				{
					_tagList.Remove(k);
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, k, _param.ReaderNumber, 0));
				}
			}
		}

		private void _alienServer_ServerConnectionEstablished(string id)
		{
			
		}

		private void _alienServer_ServerConnectionEnded(string id)
		{
		}
	}
}
