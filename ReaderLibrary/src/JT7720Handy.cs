/*
 * Keeps a serial reader connected and turns its text lines into tag events. Start launches
 * liveCheck on a background thread, which every 3 seconds builds the port from _param.COMPort,
 * opens it, and discards it when it is closed or CTS is low. The serial DataReceived and
 * PinChanged handlers run on their own threads. _lock is shared by liveCheck, SendIndex and the
 * read in _com_DataReceived, so the port is not replaced or written while a line is read. Stop
 * ends the thread, then closes and disposes the port.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace ReaderLibrary
{
	/// <summary>
	/// JT7720用Readerクラス
	/// </summary>
	public class JT7720Handy : ReaderBase
	{
		/// <summary>
		/// Null until Start and again after Stop, so a second Start while the thread runs does
		/// nothing.
		/// </summary>
		private Thread _liveCheckThread;
		private volatile bool _liveThreadStop;
		private Object _lock = new Object();

		public JT7720Handy()
		{
		}

		/// <summary>
		/// リーダー開始
		/// </summary>
		/// <param name="param">設定情報</param>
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
		/// カラーコードの送信
		/// </summary>
		/// <param name="index">カラーコード</param>
		public void SendIndex(int index)
		{
			lock (_lock)
			{
				// Writes only while the device holds CTS; otherwise the index is dropped without
				// error.
				if (_com != null && _com.IsOpen && _com.CtsHolding)
				{
					_com.Write(index.ToString());
				}
			}
		}

		/// <summary>
		/// リーダー終了
		/// </summary>
		public override void Stop()
		{
			_liveThreadStop = true;
			if (_liveCheckThread != null)
			{
				// Waits at most 5 s; the loop may be in its 3 s sleep between passes.
				_liveCheckThread.Join(5000);
			}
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


		/// <summary>
		/// 接続状態
		/// </summary>
		/// <returns></returns>
		public override bool IsConnected()
		{
			return _com != null && _com.IsOpen && _com.CtsHolding;
		}

		/// <summary>
		/// リーダー常時接続監視処理
		/// </summary>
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
						}
						catch
						{

						}
						if (_com.IsOpen && _com.CtsHolding)
						{
							OnConnected();
						}

					}


					// Also reached right after a failed open; each pass with no device raises
					// OnDisconnected again.
					if (_com.IsOpen == false || _com.CtsHolding == false)
					{
						_com.Close();
						_com.Dispose();
						_com = null;
						OnDisconnected();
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

			if (e.EventType == SerialPinChange.DsrChanged)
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

				// With fewer than four bytes waiting, the rest is left for a later event.
				while (_com.BytesToRead>3)
				{
					try
					{
						String s;
						lock (_lock)
						{
							s = _com.ReadLine();
						}
						char[] array = s.ToCharArray();

						int i;
						for (i = 0; i < array.Length; i++)
						{
							// !～~（@を除く、?を除く）記号英数字の中にあれば抜ける
							if ('!' <= array[i] && array[i] <= '~' && array[i] != '@' && array[i] != '?')
							{
								break;
							}
						}

						// If every character was skipped, i equals the length, the result is empty
						// and no tag is raised.
						s = s.Substring(i).Replace("\r", "");

						if (s.Length > 0)
						{
							OnFindTag(s);
						}
					}
					catch(Exception)
					{ 

					}
					

				
				};
			}
			catch (Exception)
			{
				// liveCheck or Stop closed the port while it was being read.
			}
		}
	}


}
