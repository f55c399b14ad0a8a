/*
 * Talks to a reader over TCP on port 1024, framing each ASCII command between 0x02 and 0x03. Start
 * launches a background thread that connects, resets the counters, reports CR and sends CR, then
 * wakes every 1500 ms and reconnects whenever _connected has dropped; a failed connect ends the
 * thread. Replies arrive through a chain of asynchronous receives ending in ReceiveDataCallback,
 * which decodes each frame, answers data frames with OK, passes tags and ERR: status text to
 * OnFindTag, and posts the next receive. The session ends once every announced tag has arrived, or
 * on NG, BUSY, a socket error or Stop.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO;

namespace ReaderLibrary
{
	public class CIDSReader : ReaderBase
	{
		bool _connected;
		object _lock = new object();
		Thread _liveCheckThread;
		volatile bool _liveThreadStop;
		/// <summary>
		/// Tag total announced by a DAN frame; while it is zero, the completion check and the
		/// mid-transfer error reports stay off.
		/// </summary>
		int _tagCount;
		int _tagReceiveCount;

		IPEndPoint _ipEndPoint;
		Socket _socket;

		/// <summary>
		/// State passed through BeginReceive: a 1024-byte chunk buffer and the bytes gathered so
		/// far for the current frame.
		/// </summary>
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
		public CIDSReader() : base()
		{
		}

		/// <summary>
		/// Returns early while connected or while an earlier watch thread is alive, so two threads
		/// never run; the parameter is replaced only when a new thread starts.
		/// </summary>
		public override void Start(ReaderParameter param)
		{
			if (_connected)
			{
				return;
			}
			if (_liveCheckThread != null)
			{
				if (_liveCheckThread.IsAlive)
				{
				   return;
				}
			}
			_param = param;

			_liveCheckThread = new Thread(new ThreadStart(liveCheck));
			_liveCheckThread.IsBackground = true;
			_liveThreadStop = false;
			_liveCheckThread.Start();
		}

		/// <summary>
		/// Only signals the thread and waits up to 5 s, because the thread closes the socket itself
		/// on its way out; ReceiveDataCallback also calls this, on its own thread.
		/// </summary>
		public override void Stop()
		{
			if (_liveCheckThread != null)
			{
				if(_liveCheckThread.IsAlive)
				{
					_liveThreadStop = true;
					_liveCheckThread.Join(5000);
				}
			}
		}

		/// <summary>
		/// Holds _lock while connecting, so a receive callback's SendData waits until CR has gone
		/// out; the lock is reentrant, so the SendData call made inside it does not block.
		/// </summary>
		void liveCheck()
		{
			while (!_liveThreadStop)
			{
				lock (_lock)
				{
					if (!_connected)
					{
						try
						{
							if (Open(IPAddress.Parse(_param.IPAddress), 1024) == true)
							{
								_connected = true;
								OnConnected();
								// Counters are reset on every connect so counts from an earlier
								// session cannot end or flag this one.
								_tagCount = 0;
								_tagReceiveCount = 0;
								OnFindTag("ERR:CR");
								SendData("CR");
							}
							else
							{
								OnFindTag("ERR:OPEN FAILED");
								// A failed open is final: the loop exits and OnDisconnected is
								// raised below, with no retry.
								_liveThreadStop = true;
							}
						}
						catch
						{
							OnFindTag("ERR:OPEN FAILED");
							_liveThreadStop = true;
							continue;
						}

					}
				}
				if (!_liveThreadStop)
				{
					Thread.Sleep(1500);
				}
			}

			// Reached on every loop exit, including a failed open; the socket is shut down only if
			// the session still counts as connected.
			if (_connected)
			{
				if (_socket != null)
				{
					_socket.Shutdown(SocketShutdown.Both);
					_socket.Close();
					_socket = null;
				}
				_connected = false;
			}
			OnDisconnected();
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		/// <summary>
		/// Frames the text as 0x02, its ASCII bytes, 0x03, so OK goes out as 02 4F 4B 03; _lock
		/// keeps frames from the watch thread and the callback from interleaving.
		/// </summary>
		void SendData(string data)
		{
			lock(_lock)
			{
				byte[] buf = Encoding.ASCII.GetBytes(data);
				byte[] bufSend = new byte[buf.Length + 2];
				bufSend[0] = 0x02;
				Array.Copy(buf, 0, bufSend, 1, buf.Length);
				bufSend[bufSend.Length - 1] = 0x03;

				_socket.Send(bufSend);
			}
		}
		/// <summary>
		/// Connects synchronously and then posts the first receive; a refused connect returns
		/// false.
		/// </summary>
		bool Open(IPAddress ipAddress, int portNum)
		{
			this._ipEndPoint = new IPEndPoint(ipAddress, portNum);
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			if (_socket != null && _ipEndPoint != null)
			{
				// ESTABLISH CONNECTION WITH THE SERVER
				try
				{
					_socket.Connect(this._ipEndPoint);
				}
				catch (Exception)
				{
					return false;
				}
			}

			// SETUP THE ASYNCHRONOUS BYTE RECEPTION TOOLS
			AsyncStateObject obj = new AsyncStateObject(_socket);

			// CALLBACK FOR CHECKING ASYNCHRONOUS BYTE ARRAY RECEIVED
			_socket.BeginReceive(obj.ReceiveBuffer, 0, obj.ReceiveBuffer.Length,
								 SocketFlags.None,
								 new AsyncCallback(ReceiveDataCallback),
								 obj);
			return true;
		}

		// CALLBACK FUNCTION : CHECK WHETHER DATA IS RECEIVED BY SERVER ASYNCHRONOUSLY

		void ReceiveDataCallback(IAsyncResult iAsync_result)
		{
			AsyncStateObject recvobj = (AsyncStateObject)iAsync_result.AsyncState;
			int receivedDataLength = 0;
			try
			{
				// ObjectDisposedException follows a closed socket and SocketException a network
				// failure; both end the chain without posting a new receive.
				receivedDataLength = recvobj.Socket.EndReceive(iAsync_result);
			}
			catch (ObjectDisposedException)
			{
				_connected = false;
				// An error line is reported only mid-transfer, after a DAN count arrived and
				// before all its tags did.
				if (_tagCount > 0 && _tagCount != _tagReceiveCount)
				{
					OnFindTag("ERR:DISCONECTED");
				}
				OnDisconnected();
				return;
			}
			catch (SocketException)
			{
				_connected = false;
				if (_tagCount > 0 && _tagCount != _tagReceiveCount)
				{
					OnFindTag("ERR:NETWORK ERROR");
				}
				OnDisconnected();
				return;
			}

			if (receivedDataLength > 0)
			{
				recvobj.ReceivedData.Write(recvobj.ReceiveBuffer, 0, receivedDataLength);
				// The frame counts as complete once nothing more is waiting on the socket, and the
				// gathered bytes are then decoded as one frame.
				if (recvobj.Socket.Available == 0)
				{
					byte[] buf = recvobj.ReceivedData.ToArray();
					// Four bytes is the shortest frame with a two-character payload; the first and
					// last bytes, STX and ETX, are dropped from the text.
					if (buf.Length >= 4)
					{
						string str = Encoding.ASCII.GetString(buf, 1, buf.Length - 2);
						OnFindTag("ERR:" + str);
						if (str.Equals("OK"))
						{
						}
						else if (str.Equals("NG"))
						{
							OnFindTag("ERR:CR NG");
							Stop();
						}
						else if (str.Equals("BUSY"))
						{
							OnFindTag("ERR:READER BUSY");
							Stop();
						}
						else if (str.Length > 2 && str.Substring(0, 3).Equals("DAC") && str.Length == 19)
						{
							// DAC frames of exactly 19 characters are only acknowledged.
							SendData("OK");
						}
						else if (str.Length > 2 && str.Substring(0, 3).Equals("DAN") && str.Length == 25)
						{
							// DAN frames of 25 characters are acknowledged twice; characters 3 to
							// 6 hold the tag total, so DAN0012... sets _tagCount to 12.
							SendData("OK");
							SendData("OK");
							int tagCount;
							if (int.TryParse(str.Substring(3, 4), out tagCount))
							{
								_tagCount = tagCount;
							}
						}
						else if (str.Length > 2 && str.Substring(0, 2).Equals("DA"))
						{
							// The rest of a DA frame is comma-separated 22-character entries;
							// entries of another length or with a non-numeric antenna field are
							// skipped.
							SendData("OK");
							string[] tags = str.Split(','); ;
							tags[0] = tags[0].Substring(2);
							for (int i = 0; i < tags.Length; ++i)
							{
								int antenna;
								if (tags[i].Length == 22 && int.TryParse(tags[i].Substring(20, 2), out antenna))
								{
									_tagReceiveCount ++ ;
									// Characters 4 to 19 are reversed in two-character pairs and
									// 20 to 21 give the antenna: ABCD0011223344556677 followed by
									// 02 reports 7766554433221100 on antenna 2.
									OnFindTag(	tags[i].Substring(18, 2) + tags[i].Substring(16, 2) + tags[i].Substring(14, 2) + tags[i].Substring(12, 2) + tags[i].Substring(10, 2) + tags[i].Substring(8, 2) + tags[i].Substring(6, 2) + tags[i].Substring(4, 2),	
												antenna);
								}
							}
						}
					}
					recvobj.ReceivedData.Close();
					recvobj.ReceivedData = new MemoryStream();
				}

				// READ MORE BYTES FROM THE SERVER IF AVAILABLE
				if (_tagCount > 0 && _tagCount == _tagReceiveCount)
				{
					// Every announced tag has arrived, so the session is closed instead of posting
					// another receive.
					OnDisconnected();
					Stop();
				}
				else
				{
					recvobj.Socket.BeginReceive(recvobj.ReceiveBuffer, 0, recvobj.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), recvobj);
				}
			}
			else
			{
				// DISCONNECT FROM THE SERVER SINCE NO MORE BYTES ARE RECEIVED
				recvobj.Socket.Close();
				// A zero-length read means the peer closed; unless stopped, the watch thread
				// reconnects on its next pass because _connected is now false.
				_connected = false;
				OnDisconnected();
			}
		}
	}
}
