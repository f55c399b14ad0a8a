/*
 * Drives a reader that speaks a binary frame protocol, either over a 921600-baud serial port or
 * over a TCP socket, chosen in Start by whether the IP address parameter parses. A frame is 0xA5,
 * a length byte, that many bytes and a CRC-16 over the length and body; SendData builds frames
 * from _sendData, and both receive paths cut frames and pass them to receiveDataHandle. That
 * handler runs a parameter handshake that ends in CONNECTED and turns tag reports into FINDTAG
 * events keyed by tag and antenna. A watch thread raises LOSTTAG for keys unseen within
 * PersistTime and, on serial, reopens the port.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO.Ports;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace ReaderLibrary
{
	public class HUM1900 : ReaderBase
	{
		Thread _liveCheckThread;
		volatile bool _liveThreadStop;
		EventMan _eventMan;
		/// <summary>
		/// RSSI threshold from the parameter; 0, also used when the value does not parse, turns
		/// filtering off.
		/// </summary>
		int rssi_filter;

		bool _connected;
		object _lock = new object();
		static ushort[] table = new ushort[256];
		bool _usb;
		IPEndPoint _ipEndPoint;
		Socket _socket;
		/// <summary>
		/// Command bytes for the next SendData: callers clear it, add the command and its
		/// arguments, and SendData then frames it in place.
		/// </summary>
		List<byte> _sendData = new List<byte>();
		/// <summary>
		/// Frame bytes being cut: one frame at a time on the serial path, and on the socket path a
		/// rolling buffer that can keep a partial tail.
		/// </summary>
		List<byte> _receiveData = new List<byte>();
		/// <summary>
		/// Maps TAGHEX,antenna to the Environment.TickCount of the last read; guarded by _lock.
		/// </summary>
		Hashtable _tagList = new Hashtable();
		List<byte> _antennaList = new List<byte>();

		/// <summary>
		/// Per-antenna power byte indexed by the Power parameter, so Power must lie in 0 to 10;
		/// Power 2 sends 12.
		/// </summary>
		byte[] _powList = new byte[] { 14, 14, 12, 10, 8, 6, 4, 3, 2, 1, 0};

		class AsyncStateObject
		{
			public Socket Socket;
			public byte[] ReceiveBuffer;
			public MemoryStream ReceivedData;

			public AsyncStateObject(Socket soc)
			{
				this.Socket = soc;
				this.ReceiveBuffer = new byte[1024];
				this.ReceivedData = new MemoryStream();
			}
		}

		// コンストラクタ
		public HUM1900() : base()
		{
			_eventMan = new EventMan(this);
			Crc16init();
		}

		public override void Start(ReaderParameter param)
		{
			_param = param;

			if (!int.TryParse(_param.RSSIFilter, out rssi_filter))
			{
				rssi_filter = 0;
			}

			IPAddress ipAddress;
			// Any value that is not an IP address selects the serial path.
			_usb = !IPAddress.TryParse(_param.IPAddress, out ipAddress);

			if (_liveCheckThread == null)
			{
				_eventMan.Start();
				if (_usb)
				{ 
					_liveCheckThread = new Thread(new ThreadStart(liveCheck));
					_liveCheckThread.IsBackground = true;
					_liveThreadStop = false;
					_liveCheckThread.Start();
                }
                else
                {
					_liveCheckThread = new Thread(new ThreadStart(liveCheckLAN));
					_liveCheckThread.IsBackground = true;
					_liveThreadStop = false;
					_liveCheckThread.Start();
				}
			}
		}

		/// <summary>
		/// The watch thread is joined first, so on serial its closing STOP goes out before the port
		/// is closed here; on the socket path STOP is sent here before closing.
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

			//シリアル接続
			if (_usb)
			{
				if (_com != null && _com.IsOpen)
				{
					_com.Close();
				}
				if (_com != null)
				{
					_com.Dispose();
				}
				_com = null;
			}
			//ソケット接続
			else
			{
				//ソケット切断
				if (_socket != null)
				{
					if (_socket.Connected)
					{
						_sendData.Clear();
						_sendData.Add(0x0c);
						_sendData.Add(0x00);
						_sendData.Add(0x00);
						SendData();
					}
					_socket.Close();
				}
			}

			if (_connected)
			{
				// DISCONNECTED is raised only if the handshake had reached CONNECTED.
				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
				_connected = false;
			}
			_eventMan.Stop();
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		/// <summary>
		/// シリアル接続確認
		/// </summary>
		private void liveCheck()
		{
			while (_liveThreadStop == false)
			{
				if (_com == null)
				{
					_com = new SerialPort("COM" + _param.COMPort.ToString());
					_com.BaudRate = 921600;
					_com.RtsEnable = true;
					_com.DtrEnable = true;
					_com.ReadTimeout = 500;
					_com.WriteTimeout = 500;
					_com.DataReceived += new SerialDataReceivedEventHandler(_com_DataReceived);
					_com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
				}
				// Each fresh open clears the antenna list and restarts the handshake with
				// GETPARAMS (0x2c); a failed open is swallowed and retried a second later.
				if (_com.IsOpen == false)
				{
					try
					{
						_com.Open();
						_antennaList.Clear();
						_sendData.Clear();
						_sendData.Add(0x2c);
						_sendData.Add(0x00);
						SendData();
					}
					catch (Exception)
					{
					}
				}
				// A failed opening write has already dropped the port (SendData).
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

				lock (_lock)
				{
					if (_tagList.Count > 0)
					{
						List<string> lostTags = new List<string>();
						foreach (string key in _tagList.Keys)
						{
							// A tag last read 3000 ms ago is lost when PersistTime is 2000.
							if ((Environment.TickCount - (int)_tagList[key]) > _param.PersistTime)
							{
								lostTags.Add(key);
							}
						}
						foreach (string key in lostTags)
						{
							// The key is split back into tag and antenna for the event and then
							// removed, so a later read reports the tag as found again.
							_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, key.Split(',')[0], _param.ReaderNumber, int.Parse(key.Split(',')[1])));
							_tagList.Remove(key);
						}
					}
				}
				if (!_liveThreadStop)
				{
					Thread.Sleep(1000);
				}
			}
			if (_com != null && _com.IsOpen)
			{
				_sendData.Clear();
				_sendData.Add(0x0c);
				_sendData.Add(0x00);
				_sendData.Add(0x00);
				SendData();
			}
		}

		/// <summary>
		/// ソケット接続
		/// </summary>
		/// <param name="remote"></param>
		/// <returns></returns>
		public bool Connect(Socket remote)
		{
			// Adopts an already-connected socket only if its remote address text equals the
			// IPAddress parameter, then starts receiving and sends GETPARAMS; any other socket is
			// left alone and false is returned.
			if (((IPEndPoint)remote.RemoteEndPoint).Address.ToString() == _param.IPAddress)
			{
				_socket = remote;

				// Setup the receive buffer object
				AsyncStateObject obj = new AsyncStateObject(_socket);

				// Register callback method
				_socket.BeginReceive(obj.ReceiveBuffer, 0, obj.ReceiveBuffer.Length,
									 SocketFlags.None,
									 new AsyncCallback(ReceiveDataCallback),
									 obj);

				_antennaList.Clear();
				_sendData.Clear();
				_sendData.Add(0x2c);
				_sendData.Add(0x00);
				SendData();
				return true;
			}

			return false;
		}

		/// <summary>
		/// ソケット用読み取り外れタグ削除
		/// </summary>
		private void liveCheckLAN()
		{
			while (_liveThreadStop == false)
			{
				lock (_lock)
				{
					if (_tagList.Count > 0)
					{
						List<string> lostTags = new List<string>();
						foreach (string key in _tagList.Keys)
						{
							if ((Environment.TickCount - (int)_tagList[key]) > _param.PersistTime)
							{
								lostTags.Add(key);
							}
						}
						foreach (string key in lostTags)
						{
							_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, key.Split(',')[0], _param.ReaderNumber, int.Parse(key.Split(',')[1])));
							_tagList.Remove(key);
						}
					}
				}
				if (!_liveThreadStop)
				{
					Thread.Sleep(1000);
				}
			}
		}

		void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
		{
		}

		void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (_com == null || _com.IsOpen == false)
			{
				return;
			}
			// Each outer pass cuts one frame: bytes are read one at a time, anything not led by
			// 0xA5 is discarded, and the frame ends at length byte plus four bytes.
			while (_com != null && _com.IsOpen && _com.BytesToRead > 0)
			{
				_receiveData.Clear();

				byte[] byteRead = new byte[1];
				int count = 0;
				while (_com.BytesToRead > 0)
				{
					try
					{
						count = _com.Read(byteRead, 0, 1);
					}
					catch
					{
						count = 0;
					}
					if (count == 1)
					{
						_receiveData.Add(byteRead[0]);
					}
					if (_receiveData.Count > 0 && _receiveData[0] != 0xa5)
					{
						_receiveData.Clear();
					}
					else if (_receiveData.Count > 2)
					{
						// A length byte of 5 means 9 bytes in all: 0xA5, the length, five body
						// bytes and two CRC bytes.
						if (_receiveData.Count == _receiveData[1] + 2 + 2)
						{
							break;
						}
					}
					if (_com.BytesToRead == 0)
					{
						// Waits 100 ms for more bytes; if none come, the loop ends with a short
						// frame, which receiveDataHandle ignores and the next pass clears.
						Thread.Sleep(100);
					}
				}
				receiveDataHandle();
			}
		}

		private void receiveDataHandle()
		{
			if (_receiveData.Count > 2)
			{
				if (_receiveData.Count >= _receiveData[1] + 2 + 2)
				{
					////エラー クリアパラメータ発行
					if (_receiveData[3] == 0x80 || _receiveData[3] == 0x83)
					{
						// An error reply restarts the handshake from GETPARAMS.
						_antennaList.Clear();
						_sendData.Clear();
						_sendData.Add(0x2c);
						_sendData.Add(0x00);
						SendData();
					}
					////STOP応答
					else if (_receiveData[3] == 0xc0)
					{
                    }
					////SETCONFIG応答
					else if (_receiveData[3] == 0xc1)
					{
						// If byte 6 of the GETPARAMS reply is 0, 0x23 is sent, and its reply marks
						// CONNECTED and sends 0x0c with 0x01; a nonzero byte 6 sends STOP, whose
						// reply re-sends GETPARAMS while not connected, repeating until byte 6
						// reads 0.
						switch (_receiveData[2])
						{
							case 0x00:	////RESETPARAMS
							{
								_sendData.Clear();
								_sendData.Add(0x0c);
								_sendData.Add(0x00);
								_sendData.Add(0x01);
								SendData();
								break;
							}
							case 0x0c:////STOP応答
							{
								if (!_connected)
								{
									_sendData.Clear();
									_sendData.Add(0x2c);
									_sendData.Add(0x00);
									SendData();
								}
								break;
							}
							case 0x20:	////ANTENNSPARAM
							{
								// A reply of 21 bytes or fewer cannot hold the 16 antenna slots at
								// bytes 6 to 21, so the parameters are requested again.
								if (_receiveData.Count <= 21)
								{
									_sendData.Clear();
									_sendData.Add(0x2c);
									_sendData.Add(0x00);
									SendData();
								}
								else
								{
									_antennaList.Clear();
									for (int i = 0; i < 16; ++i )
									{
										if (_receiveData[6 + i] != 0xff)
										{
											_antennaList.Add(_receiveData[6 + i]);
										}
									}

									if (_antennaList.Count > 0)
									{
										// Antennas 1 and 2 at Power 0 produce 00 01 01, then 08 01
										// 0E 0B 01 13 and 08 02 0E 0B 02 13, then 1B 00 C8.
										_sendData.Clear();
										_sendData.Add(0x00);
										_sendData.Add(0x01);
										_sendData.Add(0x01);
										for (int i = 0; i < _antennaList.Count; ++i )
										{
											_sendData.Add(0x08);
											_sendData.Add(_antennaList[i]);
											_sendData.Add(_powList[(int)_param.Power]);
											_sendData.Add(0x0b);
											_sendData.Add(_antennaList[i]);
											_sendData.Add(0x13);
										}
										_sendData.Add(0x1b);
										_sendData.Add(0x00);
										_sendData.Add(0xc8);
										SendData();
									}
								}
								break;
							}
							case 0x23:	////INVENTORYPARAM
							{
								_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
								_connected = true;
								_sendData.Clear();
								_sendData.Add(0x0c);
								_sendData.Add(0x00);
								_sendData.Add(0x01);
								SendData();
								break;
							}
							case 0x2c:	////GETPARAMS
							{
								if (_receiveData.Count <= 6)
								{
									break;
								}
								if (_receiveData[6] != 0)
								{
									_sendData.Clear();
									_sendData.Add(0x0c);
									_sendData.Add(0x00);
									_sendData.Add(0x00);
									SendData();
								}
								else
								{
									_sendData.Clear();
									_sendData.Add(0x23);
									_sendData.Add(0x00);
									SendData();
								}
								break;
							}
						}
					}
					////TAGRESPONSE
					else if (_receiveData[3] == 0x40)
					{
						int tagNumber = 0;
						int tagCount = 0;
						int tagStart = 4;
						int tagorders = 0;
						int rssi = 0;
						// Walks type-tagged items from byte 4 up to the CRC at length plus 2; each
						// case moves tagStart past its item, and an unknown type jumps straight to
						// the end.
						while (tagStart < _receiveData[1] + 2)
						{
							switch (_receiveData[tagStart])
							{
								////ANTENNAID
								case 0x00:
								{
									tagStart += 10;
									break;
								}
								////ANTENNAREPORT
								case 0x02:
								{
									tagNumber = _receiveData[tagStart + 1];
									tagStart += 2;
									break;
								}
								////OUTSTATUS
								case 0x03:
								{
									tagStart += 2;
									break;
								}
								////RSSI
								case 0x04:
								{
									// The low seven bits give the strength as a negative number,
									// so 0x3A gives -58.
									rssi = -(_receiveData[tagStart + 1] & 0x7f);
									tagStart += 2;
									break;
								}
								////TAGSTART
								case 0x05:
								{
									tagStart += 2;
									break;
								}
								////TAGDATA
								case 0x06:
								{
									// Tag bytes follow the 0x06 directly, and their count comes
									// from the earlier 0x07 item: 07 04 06 AA BB CC DD yields
									// AABBCCDD.
									tagorders = tagStart + 1;
									tagStart += tagCount + 1;
									break;
								}
								////TAGDATALEN
								case 0x07:
								{
									tagCount = _receiveData[tagStart + 1];
									tagStart += 2;
									break;
								}
								////TAGTIME
								case 0x08:
								{
									tagStart += 3;
									break;
								}
								////TAGROSPEC
								case 0x09:
								{
									tagStart += 13;
									break;
								}
								default:
								{
									tagStart = _receiveData[1] + 2;
									break;
								}
							}
							// A tag is reported when the next item is a new 0x07 or the items run
							// out; the fields then reset, so antenna and RSSI count for a tag only
							// when they follow its 0x07.
							if ((tagStart < _receiveData.Count && _receiveData[tagStart] == 0x07) || tagStart == (_receiveData[1] + 2))
							{
								if (tagorders > 0 && tagCount > 0 && tagorders + tagCount <= _receiveData.Count)
								{
									// With a filter of -60, a read at -58 passes and one at -70 is
									// dropped.
									if (rssi_filter == 0 || rssi_filter <= rssi)
									{
										string strTag = System.BitConverter.ToString(_receiveData.ToArray(), tagorders, tagCount).Replace("-", "").ToUpper();
										string key = strTag + "," + tagNumber.ToString();
										lock (_lock)
										{
											// A repeat read only refreshes the time, so FINDTAG
											// fires once per tag and antenna until the watch
											// thread reports that tag lost.
											if (_tagList.ContainsKey(key))
											{
												_tagList[key] = Environment.TickCount;
											}
											else
											{
												_tagList.Add(key, Environment.TickCount);
												_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, strTag, _param.ReaderNumber, tagNumber));
											}
										}
									}
								}
								tagCount = 0;
								tagorders = 0;
								rssi = 0;
								tagNumber = 0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Doubles the command byte, puts the count of those bytes in front, appends their CRC high
		/// byte first, and leads with 0xA5, so STOP 0c 00 00 goes out as A5 04 0C 0C 00 00 and two
		/// CRC bytes; nothing is sent while the link is down.
		/// </summary>
		private void SendData()
		{
			if (_usb)
			{
				if (_com == null || !_com.IsOpen)
				{
					return;
				}
			}
			else
			{
				if (_socket == null || !_socket.Connected)
				{
					return;
				}
			}
			_sendData.Insert(0, _sendData[0]);
			_sendData.Insert(0, (byte)_sendData.Count);
			byte[] sendback = _sendData.ToArray();
			ushort crcchek = Crc16Ccitt(sendback, 0, sendback.Length);
			_sendData.Insert(0, 0xa5);
			_sendData.Add((byte)(crcchek >> 8));
			_sendData.Add((byte)(crcchek & 0xff));
			sendback = _sendData.ToArray();
			try
			{
				if (_usb)
				{
					_com.Write(sendback, 0, sendback.Length);
				}
				else
				{
					_socket.Send(sendback);
				}
			}
			catch (Exception)
			{
				// A failed serial write drops the port so the watch thread reopens it; a failed
				// socket send is ignored.
				if (_usb)
				{
					try
					{
						_com.Close();
						_com.Dispose();
					}
					catch
					{
					}
					_com = null;
					if (_connected)
					{
						_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
						_connected = false;
					}
				}
			}
		}

		/// <summary>
		/// Builds the MSB-first table for polynomial 0x1021 by shifting each byte value through
		/// eight steps.
		/// </summary>
		private void Crc16init()
		{
			ushort crc;
			for (int i = 0; i < table.Length; ++i)
			{
				crc = 0;
				ushort c = (ushort)(i << 8);
				for (int j = 0; j < 8; ++j)
				{
					if (((crc ^ c) & 0x8000) != 0)
						crc = (ushort)(crc << 1 ^ 0x1021);
					else
						crc = (ushort)(crc << 1);
					c <<= 1;
				}
				table[i] = crc;
			}
		}

		/// <summary>
		/// Table-driven CRC with a zero start and no final XOR, the form known as CRC-16/XMODEM;
		/// over the ASCII digits 123456789 it gives 0x31C3.
		/// </summary>
		ushort Crc16Ccitt(byte[] bytes, int start, int len)
		{
			ushort crc = 0;
			for (int i = start; i < start + len; ++i)
			{
				crc = (ushort)((UInt32)(crc << 8) ^ table[((UInt32)crc >> 8) ^ (0xff & bytes[i])]);
			}
			return crc;
		}

		bool Open(IPAddress ipAddress, int portNum)
		{
			this._ipEndPoint = new IPEndPoint(ipAddress, portNum);
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			if (_socket != null && _ipEndPoint != null)
			{
				// Connect to the specified host.
				try
				{
					_socket.Connect(this._ipEndPoint);
				}
				catch (Exception)
				{
					return false;
				}
			}

			// Setup the receive buffer object
			AsyncStateObject obj = new AsyncStateObject(_socket);

			// Register callback method
			_socket.BeginReceive(obj.ReceiveBuffer, 0, obj.ReceiveBuffer.Length,
								 SocketFlags.None,
								 new AsyncCallback(ReceiveDataCallback),
								 obj);
			return true;
		}

		// Server packet reception
		void ReceiveDataCallback(IAsyncResult iAsync_result)
		{
			try
			{
				AsyncStateObject recvobj = (AsyncStateObject)iAsync_result.AsyncState;
				int receivedDataLength = 0;
				try
				{
					receivedDataLength = recvobj.Socket.EndReceive(iAsync_result);
				}
				catch (ObjectDisposedException)
				{
					_connected = false;
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
					return;
				}
				catch (SocketException)
				{
					_connected = false;
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
					return;
				}
				if (receivedDataLength > 0)
				{
					// append the received data into the 'ReceivedData' memory stream object
					recvobj.ReceivedData.Write(recvobj.ReceiveBuffer, 0, receivedDataLength);

					if (recvobj.Socket.Available == 0)
					{
						_receiveData.AddRange(recvobj.ReceivedData.ToArray());

						// Skips to the next 0xA5, handles and removes each whole frame, and keeps
						// a partial frame in _receiveData for the next callback.
						while (_receiveData.Count > 0)
						{
							while (_receiveData.Count > 0 && _receiveData[0] != 0xa5)
							{
								_receiveData.RemoveAt(0);
							}

							if (_receiveData.Count > 1)
							{
								if (_receiveData.Count >= _receiveData[1] + 2 + 2)
								{
									receiveDataHandle();
									int delCount = _receiveData[1] + 2 + 2;
									for (int i = 0; i < delCount; ++i)
									{
										_receiveData.RemoveAt(0);
									}
								}
								else
								{
									break;
								}
							}
							else
							{
								break;
							}
						}

						recvobj.ReceivedData.Close();
						recvobj.ReceivedData = new MemoryStream();
					}

					// READ MORE BYTES FROM THE SERVER IF AVAILABLE
					recvobj.Socket.BeginReceive(recvobj.ReceiveBuffer, 0, recvobj.ReceiveBuffer.Length,
												SocketFlags.None,
												new AsyncCallback(ReceiveDataCallback),
												recvobj);
				}
				else
				{
					// DISCONNECT FROM THE SERVER SINCE NO MORE BYTES ARE RECEIVED
					recvobj.Socket.Close();
					_connected = false;
					_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
				}
			}
			catch(Exception ex)
			{
				// Any other failure is reported as a FINDTAG carrying the message and stack trace,
				// then as DISCONNECTED, and no further receive is posted.
				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, ex.Message + "," + ex.StackTrace, _param.ReaderNumber, 0));
				_connected = false;
				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
			}
		}
	}

}
