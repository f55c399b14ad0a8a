/*
 * Drives a serial reader on the COM port given by the parameter and counts it as connected while
 * the port is open and CTS is held. A background thread started by Start checks every 3 s,
 * creating and opening the port as needed and dropping it when the port closes or CTS is lost.
 * Incoming data is read line by line on DataReceived, and each line, with leading noise removed,
 * goes to OnFindTag. The send methods write only while connected and share _lock with the watch
 * thread and the line reader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace ReaderLibrary
{
	public class DHT126S : ReaderBase
	{
		Thread _liveCheckThread;
		volatile bool _liveThreadStop;
		object _lock = new object();
		public DHT126S()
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
		/// Writes the number as decimal text with no terminator; when not connected, nothing is
		/// sent and no error is raised.
		/// </summary>
		public void SendIndex(int index)
		{
			lock (_lock)
			{
				if (_com != null && _com.IsOpen && _com.CtsHolding)
				{
					_com.Write(index.ToString());
				}
			}
		}

		public void SendData(string data)
		{
			lock (_lock)
			{
				if (_com != null && _com.IsOpen && _com.CtsHolding)
				{
					byte[] byteData = Encoding.GetEncoding(932).GetBytes((data + "\r"));
					_com.Write(byteData,0,byteData.Length);
				}
			}
		}

		/// <summary>
		/// Sends 0x11, the Shift-JIS bytes as uppercase hex text, then 0x12: A becomes 11 34 31 12,
		/// and an empty string sends the text 00.
		/// </summary>
		public void SendDataEx(string data)
		{
			lock (_lock)
			{
				if (_com != null && _com.IsOpen && _com.CtsHolding)
				{
					byte[] byteCode;
					String code;
					List<byte> byteData = new List<byte>();
					if (data.Length == 0)
					{
						code = "00";
					}
					else
					{
						byteCode = Encoding.GetEncoding(932).GetBytes(data);
						code = System.BitConverter.ToString(byteCode).Replace("-", "");
					}
					byteData.Add(0x11);
					byteCode = Encoding.GetEncoding(932).GetBytes(code);
					byteData.AddRange(byteCode);
					byteData.Add(0x12);
					_com.Write(byteData.ToArray(), 0, byteData.Count);
				}
			}
		}

		/// <summary>
		/// Unlike a drop by the watch thread, this always raises OnDisconnected, and it clears the
		/// thread so a later Start can create a new one.
		/// </summary>
		public override void Stop()
		{
			_liveThreadStop = true;
			if (_liveCheckThread != null)
			{
				_liveCheckThread.Join(5000);
				_liveCheckThread = null;
			}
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
					if (_com == null)
					{
						_com = new SerialPort("COM" + _param.COMPort.ToString());
						_com.NewLine = "\r";
						_com.ReadTimeout = 500;
						_com.WriteTimeout = 500;
						_com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
						_com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
					}
					if (_com != null)
					{
						if (_com.IsOpen == false)
						{
							try
							{
								_com.Open();
								Thread.Sleep(200);
							}
							catch
							{
							}
							// Connection is announced only if CTS is held after the 200 ms settle;
							// otherwise the check below drops the port so it is retried 3 s later.
							if (_com != null && _com.IsOpen && _com.CtsHolding)
							{
								OnConnected();
							}
						}
					}
					if (_com != null)
					{
						if (_com.IsOpen == false || _com.CtsHolding == false)
						{
							_com.Close();
							_com.Dispose();
							_com = null;
							OnDisconnected();
						}
					}
				}
				if (!_liveThreadStop)
				{
					Thread.Sleep(3000);
				}
			}
		}

		void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
		{
			if (_com == null)
			{
				return;
			}
			if (e.EventType == SerialPinChange.DsrChanged)
			{
				// On a DSR change, the carrier detect line decides which event is raised.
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

		void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				if (_com == null || _com.IsOpen == false)
				{
					return;
				}
				// More than three bytes must be waiting before a line is read, and ReadLine then
				// waits up to the 500 ms timeout for the CR.
				while (_com.IsOpen && _com.BytesToRead > 3)
				{
					try
					{
						string str;
						lock(_lock)
						{
							str = _com.ReadLine();
						}
						var strArray = str.ToCharArray();
						var i = 0;
						for (; i < strArray.Length; ++i )
			            {
							// Leading characters outside ! to ~, and any @ or ?, are skipped, so
							// ?@ABC is reported as ABC.
							if ('!' <= strArray[i] && strArray[i] <= '~' && strArray[i] != '@' && strArray[i] != '?')
							{
								break;
							}
			            }
						str = str.Substring(i).Replace("\r", "");
						if (str.Length > 0)
						{
							OnFindTag(str);
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
				// The watch thread or Stop closed and nulled the port while it was being read.
			}
		}
	}
}
