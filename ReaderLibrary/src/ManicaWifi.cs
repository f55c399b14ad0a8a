/*
 * Keeps a TCP link to a reader on port 7722 and reports each text line it sends as a found tag. A
 * background thread tries to connect every 3 s while IsConnected is false. Each successful connect
 * starts a separate thread that reads the stream byte by byte until end of stream or an error.
 * That reader thread owns teardown: it closes the client, clears _client and _ns and calls
 * OnDisconnected, and the next connect attempt relies on those cleared fields.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReaderLibrary
{
    public class ManicaWifi : ReaderBase
    {
		private const int TCP_PORT = 7722;

        //
		// Command protocol
		//
		private Encoding _enc = Encoding.UTF8;

        private TcpClient _client = null;
		private NetworkStream _ns = null;

		private object _lock = new object();

        private System.Threading.Thread _liveCheckThread = null;

        private volatile bool _liveThreadStop = false;

		public ManicaWifi() 
        {
		}

        public override bool IsConnected()
        {
            return _client != null && _client.Connected;
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;

            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                if (!IsConnected())
                {
                    BroadcastReply(_param.IPAddress);
                }

                if (!_liveThreadStop)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        public override void Stop()
        {
            _liveThreadStop = true;
            if (_liveCheckThread != null)
            {
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;

            wifiDisconnect();
        }

		public void BroadcastReply(string ip) 
        {
			lock (_lock) 
            {
				// A non-null stream means a link and its reader thread already exist, so
				// connecting again is skipped.
				if (_ns != null) 
                {
					return;
				}

				try 
                {
					// Connects synchronously under the lock. On failure both fields return to null
					// so the next pass can retry.
					_client = new TcpClient(ip, TCP_PORT);
					_ns = _client.GetStream();

					// With a 10 s read timeout, a link that stays silent that long is closed by
					// the reader thread and rebuilt by liveCheck.
					_ns.ReadTimeout = 10000;
					_ns.WriteTimeout = 10000;

					Thread t = new Thread(wifiReadThread);
					t.Start();

                    OnConnected();
				} 
                catch (Exception ) 
                {
					_client = null;
					_ns = null;
				}
			}
		}

		private void wifiReadThread() 
        {
            Byte[] buf = new Byte[4096];
            int offsetForRead = 0;

			while (_ns != null) 
            {
                while (true)
                {
                    int nbyte = 0;
                    try
                    {
                        // Reads one byte at a time so a line ends exactly at its '\n' without
                        // consuming the next line.
                        nbyte = _ns.Read(buf, offsetForRead, 1);
                    }
                    catch (Exception )
                    {
                        nbyte = 0;
                    }
                    // End of stream, or a read exception such as the 10 s ReadTimeout on a silent
                    // link, closes the client and clears both fields. That ends this thread and
                    // lets liveCheck reconnect.
                    if (nbyte == 0)
                    {
                        TcpClient client = _client;
                        if (client != null)
                            client.Close();
                        _client = null;
                        _ns = null;
                        OnDisconnected();
                        break;
                    }

                    offsetForRead += nbyte;

                    if (buf[offsetForRead - 1] == '\n')
                    {
                        break;
                    }
                }

				// The '\n' is dropped before decoding: bytes "AB12\n" give offset 5 and the tag
				// "AB12", while a lone "\n" gives offset 1 and is ignored. Lines starting with '>'
				// are not reported.
				if (offsetForRead > 1) 
                {
                    string tag = _enc.GetString(buf, 0, offsetForRead - 1);

                    if (!tag.StartsWith(">"))
                    {
                        OnFindTag(tag);
                    }
				}

				offsetForRead = 0;
			}
		}

		protected void wifiWrite(byte[] data) 
        {
			if(_client == null && _ns == null) 
            {
				return;
			}

			try 
            {
				_ns.Write(data, 0,data.Length);
			} 
            catch (Exception ) 
            {
                // Closing the client makes the reader thread's pending Read fail; that thread then
                // clears the fields and raises the disconnect.
                if(_client != null)
				    _client.Close();
			}
		}

		protected void wifiWrite(string data) 
        {
			//
			// data should compose of ascii code.
			//
			byte[] buf = _enc.GetBytes(data);

			wifiWrite(buf);
		}

		protected void wifiDisconnect()
        {
            if (_ns != null && _client != null)
            {
                // Only closes the client. The reader thread then sees its Read fail and carries
                // out the rest of the teardown.
                _client.Close();
            }
        }
    }
}
