/*
 * Uses the same serial pattern as JT7720Handy, but reads device presence from carrier detect (CD)
 * instead of CTS. liveCheck opens the port from _param.COMPort every 3 s, waits 200 ms, and raises
 * OnConnected if CD is held. A port that is closed or has CD low is discarded without raising
 * OnDisconnected, which comes only from a CD change in _com_PinChanged or from Stop.
 * _com_DataReceived raises OnFindTag for each non-empty line it reads.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace ReaderLibrary
{
	public class PanasonicHandy : ReaderBase
	{
		private Thread _liveCheckThread;
		private volatile bool _liveThreadStop;
		private Object _lock = new Object();

		public PanasonicHandy()
		{
		}
		public override void Start(ReaderParameter param)
		{
			_param = param;
			if (_liveCheckThread == null)
			{
				_liveCheckThread = new Thread(new ThreadStart(liveCheck));
				_liveCheckThread.IsBackground = true;
				_liveThreadStop = false;
				_liveCheckThread.Start();
			}
		}

		/// <summary>
		/// Writes only while CD is held; otherwise the index is dropped.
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

		public override void Stop()
		{
			// Does nothing, not even OnDisconnected, unless Start has a thread running.
			if (_liveCheckThread != null)
			{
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

				OnDisconnected();

			}
		}

		public override bool IsConnected()
		{
			return _com != null && _com.IsOpen && _com.CDHolding;
		}

		private void liveCheck()
		{
			while (_liveThreadStop == false)
			{
				lock (_lock)
				{


					if (_com == null)
					{
						_com = new SerialPort("COM" + _param.COMPort.ToString());
						_com.ReadTimeout = 500;
						_com.WriteTimeout = 500;
						_com.DataReceived += _com_DataReceived;
						_com.PinChanged += _com_PinChanged;

					}

					if (_com.IsOpen == false)
					{
						try
						{
							_com.Open();
                            // Runs inside _lock, so reads and SendIndex also wait these 200 ms.
                            Thread.Sleep(200);

                        }
						catch
						{

						}
						if (_com.IsOpen && _com.CDHolding)
						{
							OnConnected();
						}

					}


					// Also reached after a failed open; the next pass creates a new port.
					if (_com.IsOpen == false || _com.CDHolding == false)
					{
						_com.Close();
						_com.Dispose();
						_com = null;
					}



				}

				// ストップが来たら抜ける
				if (_liveThreadStop == false)
				{
					// 何も接続されていなかった場合は長くスリープして
					// ゾンビポートを作らないようにする
					Thread.Sleep(3000);
				}

			}
		}

		private void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
		{

			if (_com == null)
			{
				return;
			}

			// A carrier detect change tells whether the device is there.
			if (e.EventType == SerialPinChange.CDChanged)
			{

				
				if (_com.CDHolding)
				{
					OnConnected();

				}
				else
				{
					OnDisconnected();


				}

			}

		}


		private void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				if (_com == null || _com.IsOpen == false)
				{
					return;
				}

				while (_com.BytesToRead > 0)
				{
					String f;
					lock (_lock)
					{
						// ReadLine is affected by ReadTimeout, which is 500 ms. An incomplete line
						// throws a TimeoutException here, which ends this handler.
						f = _com.ReadLine();
					}

					// ReadLine drops the newline, but any '\r' before it stays in the ID.
					if (f.Length > 0)
					{
						OnFindTag(f);

					}
				};
			}
			catch (Exception)
			{
				// A line not ended within ReadTimeout, or the port closed by liveCheck or Stop
				// while it was read.
			}

		}
	}

}
