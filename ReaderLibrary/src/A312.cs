/*
 * Drives a networked RFID reader through an A312Device and turns its reads into FINDTAG and
 * LOSTTAG events. Start stores the parameters and launches a background liveCheck thread. About
 * once a second that thread connects when the link is down, writes the antenna settings once per
 * connection, starts inventory if PollingStart asked for it, and expires tags unseen for 3 s. The
 * InventoryTag callback records each EPC with its last-seen tick count. ChangeConnectState keeps
 * _connected and raises CONNECTED or DISCONNECTED.
 */
using System;
using System.Threading;
using Apulsetech.Rfid.Types;
using Apulsetech.Connectors.Type;
using Apulsetech.Connectors.Type.Events;
using Apulsetech.Rfid.Types.Events;
using Apulsetech.Devices;
using Apulsetech.Devices.Remote.A312;


namespace ReaderLibrary
{
	public class A312 : ReaderBase, IDisposable
	{
		/// <summary>
		/// Set only when Start receives exactly an A312ReaderParameter, since a subclass fails the
		/// GetType test; while null, liveCheck gives all four antennas the value derived from _pow.
		/// </summary>
		A312ReaderParameter _a312Param;

		Apulsetech.Devices.Remote.A312.A312Device _a312;
		Thread _liveCheckThread;
		volatile bool _liveThreadStop;
		/// <summary>
		/// Set true only by the ChangeConnectState callback; liveCheck's successful connect call
		/// does not set it, so the settings are written on a later pass.
		/// </summary>
		bool _connected = false;
		/// <summary>
		/// True once the antenna settings have been written on the current connection; liveCheck
		/// resets it after each new connect so they are written again.
		/// </summary>
		bool _settingDone = false;
		bool _inventoryRunning = false;
		bool _pollingStart = false;

		int _pow;

		// 태그 읽기 성공 현황
		System.Collections.Hashtable _tagList = new System.Collections.Hashtable(); //lost tag환경을 구현을 위해 추가
		// 이벤트 매니저
		EventMan _eventMan;
		// object of locking (현황, 명령 동기화를 위해)
		object _lock = new object();

		public class A312ReaderParameter : ReaderParameter
		{
			/// <summary>
			/// Power for antennas 1 to 4. Start clamps each value to 12..30, and 0 marks that
			/// antenna unused.
			/// </summary>
			public float[] ExPowerDbm = new float[4] { 30, 30, 30, 30 };
		}

		public A312()
		{
			_eventMan = new EventMan(this);

			//callback 
			_a312 = new A312Device();
			_a312.ChangeConnectState += _a312_ChangeConnectState;
			_a312.InventoryTag += _a312_InventoryTag;
		}

		private void _a312_InventoryTag(object sender, InventoryEventArgs e)
		{
			lock (_tagList)
			{
				if (_tagList.ContainsKey(e.EPC))
				{
					// A known EPC only refreshes its last-seen time, so FINDTAG fires once per
					// appearance until liveCheck expires the tag.
					_tagList[e.EPC] = Environment.TickCount;
				}
				else
				{
					_tagList.Add(e.EPC, Environment.TickCount);
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, e.EPC, _param.ReaderNumber, e.Antenna, 0, e.RSSI));
				}
			}
		}

		private void _a312_ChangeConnectState(object sender, ConnectStateEventArgs e)
		{
			if (e.State == ConnectState.Connected)
			{
				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
				_connected = true;
			}
			if (e.State == ConnectState.Disconnected)
			{
				if (_connected)
				{
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
				}
				_connected = false;
			}
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		public override void Start(ReaderParameter param)
		{
			_param = param;

			if (param.GetType() == typeof(A312ReaderParameter))
			{
				_a312Param = (A312ReaderParameter)param;

				// Clamps in place on the caller's object: 35 becomes 30, 8 becomes 12, and 0 stays
				// 0.
				for (int i = 0; i < _a312Param.ExPowerDbm.Length; i++)
				{
					if (_a312Param.ExPowerDbm[i] > 30) _a312Param.ExPowerDbm[i] = 30;
					if (_a312Param.ExPowerDbm[i] < 12 && _a312Param.ExPowerDbm[i] != 0) _a312Param.ExPowerDbm[i] = 12;
				}
			}

			// A second Start still swaps in the new parameters above, but it keeps the running
			// thread and the old _pow.
			if (_liveCheckThread != null) // already started
				return;

			_eventMan.Start();

			_pow = (int)_param.Power * 2 + 10;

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

			// The link to the reader is closed here; Start connects again. The connect-state
			// callback stays quiet, as DISCONNECTED is raised just below.
			_connected = false;
			_a312.Disconnect();

			_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
			_eventMan.Stop();

			lock (_tagList)
				_tagList.Clear();
		}

		public override void PollingStart()
		{
			// Until liveCheck has connected and written the antenna settings, the start request is
			// remembered, and liveCheck starts the inventory once the settings are written.
			_pollingStart = true;
			if (!_connected || !_settingDone)
				return;

			_inventoryRunning = _a312.Inventory();
		}

		public override void PollingStop()
		{
			_pollingStart = false;
			if (!_connected || !_settingDone)
				return;

			_a312.StopAction();
		}

		private void liveCheck()
		{
			while (!_liveThreadStop)
			{
				lock (_lock)
				{
					if (!_connected && _a312.ConnectState == ConnectState.Disconnected)
					{
						// On success the old tag table and inventory flag are dropped, and
						// _settingDone is reset so the antenna settings are written again.
						if (_a312.ConnectWIthNetwork(_param.IPAddress, 20058))
						{
							lock (_tagList)
								_tagList.Clear();
							_inventoryRunning = false;
							_settingDone = false;
						}
					}
					else if (_connected && !_settingDone)
					{
						// A null result leaves _settingDone false, so the read is retried on the
						// next pass.
						AntParamInfo antParamInfo = _a312.GetAntParam();

						if (antParamInfo != null)
						{
							if (_a312Param != null)
							{
								if (_a312Param.ExPowerDbm[0] == 0)
								{
									antParamInfo.AntParam1.Used = false;
								}
								else
								{
									antParamInfo.AntParam1.Used = true;
									// The device value is 30 minus the dBm: 30 gives 0, 24 gives
									// 6, 12 gives 18.
									antParamInfo.AntParam1.Power = 30 - (int)_a312Param.ExPowerDbm[0];
								}

								if (_a312Param.ExPowerDbm[1] == 0)
								{
									antParamInfo.AntParam2.Used = false;
								}
								else
								{
									antParamInfo.AntParam2.Used = true;
									antParamInfo.AntParam2.Power = 30 - (int)_a312Param.ExPowerDbm[1];
								}

								if (_a312Param.ExPowerDbm[2] == 0)
								{
									antParamInfo.AntParam3.Used = false;
								}
								else
								{
									antParamInfo.AntParam3.Used = true;
									antParamInfo.AntParam3.Power = 30 - (int)_a312Param.ExPowerDbm[2];
								}

								if (_a312Param.ExPowerDbm[3] == 0)
								{
									antParamInfo.AntParam4.Used = false;
								}
								else
								{
									antParamInfo.AntParam4.Used = true;
									antParamInfo.AntParam4.Power = 30 - (int)_a312Param.ExPowerDbm[3];
								}

							}
							else
							{
								// Without per-antenna values, all four antennas get 30 - _pow; for
								// example, Power 5 gives _pow 20 and a value of 10. The Used flags
								// keep what the device reported.
								antParamInfo.AntParam1.Power = 30 - _pow;
								antParamInfo.AntParam2.Power = 30 - _pow;
								antParamInfo.AntParam3.Power = 30 - _pow;
								antParamInfo.AntParam4.Power = 30 - _pow;
							}

							_a312.SetAntParam(antParamInfo);
							_settingDone = true;
							if (_pollingStart)
								_inventoryRunning = _a312.Inventory();
						}
					}

					lock (_tagList)
					{
						if (_tagList.Count > 0)
						{
							var deleteList = new System.Collections.Generic.List<String>();

							foreach (string epc in _tagList.Keys)
							{
								// Tags unseen for more than 3000 ms raise LOSTTAG. Because passes
								// run about 1 s apart, a tag is dropped between 3 and roughly 4 s
								// after its last read.
								if (Environment.TickCount - (int)_tagList[epc] > 3000)
								{
									_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, epc, _param.ReaderNumber, 0));

									deleteList.Add(epc);
								}
							}

							foreach (string epc in deleteList)
							{
								_tagList.Remove(epc);
							}
						}
					}
				}

				if (!_liveThreadStop)
					Thread.Sleep(1000);
			}


		}

		#region IDisposable 멤버



		public void Dispose()
		{
		}

		#endregion

	}
}
