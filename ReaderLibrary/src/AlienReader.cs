/*
 * Polls a networked reader over a raw TCP text session on port 23 and turns its XML tag lists into
 * FINDTAG and LOSTTAG events. Start launches Polling, which logs in and configures the reader
 * through Connect, retrying every 5 s. It then loops: send 'get taglist', read until the closing
 * list tag, stamp each EPC, expire stale tags and sleep PollingTime ms. A failed read calls
 * Disconnect, so the next pass reconnects. Send, Receive and ReceiveWait share the tc and ns
 * fields that Connect replaces.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ReaderLibrary
{
    public class AlienReader : ReaderBase,IDisposable
	{
		TcpClient tc;
		NetworkStream ns;
		
		IPAddress _ReaderAddress;
		IPEndPoint _ReaderEP;
		bool      _connected;

		const int PORT_NUM = 23;
		/// <summary>
		/// Set by ClearTagList from any thread and consumed by the polling thread at the end of a
		/// pass, so only that thread changes _tagList.
		/// </summary>
		private volatile bool _clearTagList;
		/// <summary>
		/// Serves both as the Start guard and as the Polling loop condition; Stop clears it and
		/// then joins.
		/// </summary>
		private volatile bool _polling = false;

		Thread _pollingThread = null;

		private string _userid="";
		private string _password="";

		System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
		EventMan _eventMan;


		public AlienReader()
		{
			_eventMan = new EventMan(this);
		}

		public void ClearTagList()
		{
			_clearTagList = true;
		}

		public void ClearEvent()
		{
			_eventMan.Clear();
		}

		public override void Start(ReaderParameter param)
		{
			if (_polling)
				return;

			_param = param;

			_eventMan.Start();

			_polling = true;
			_pollingThread = null;
			_pollingThread = new Thread(Polling);
			_pollingThread.Start();
		}

		public override void Stop()
		{
			// Join waits out the current pass, including a 5 s reconnect pause or a PollingTime
			// sleep, before the session is closed.
			if (_polling)
			{
				_polling = false;
				if (_pollingThread != null)
					_pollingThread.Join();
				if (_connected)
					Disconnect();
				_eventMan.Stop();
			}
		}

		private void Polling()
		{
			while (_polling)
			{
				if (_connected == false)
				{
					// Connect catches its own exceptions and returns false, so a reader that is
					// down only costs a 5 s pause.
					if (!Connect(_param.IPAddress, "alien", "password"))
						Thread.Sleep(5000);	//5초간 Sleep
				}
				else
				{
					DateTime now;

					string str = Taglist();
					// The timestamp is taken after the reply arrives and is used for both
					// recording and expiry in this pass.
					now = DateTime.Now;
					// An empty reply, as Taglist returns after an error, or the literal Busy skips
					// parsing, but the expiry check below still runs.
					if (str.Trim() != "" && str != "Busy")
					{
						XmlDocument doc = new XmlDocument();
						try
						{
							doc.LoadXml(str);
						}
						catch (XmlException e)
						{
							// A reply that is not a whole tag list is skipped like a Busy one.
							WriteLog(e.ToString());
							doc = new XmlDocument();
						}

						if (doc.HasChildNodes && doc.ChildNodes.Item(0).HasChildNodes)
						{
							foreach (XmlNode rn in doc.ChildNodes.Item(0).ChildNodes)
							{
								if (!rn.HasChildNodes)
									continue;
								// The EPC is the text of each entry's first child node; entries
								// without children were skipped above.
								string epc = rn.ChildNodes.Item(0).InnerText;

								if (_tagList.ContainsKey(epc))
								{
									// Timestamps are DateTime ticks (100 ns); PersistTime (ms) is
									// converted to ticks below.
									_tagList[epc] = now.Ticks;
								}
								else
								{
									_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, epc, _param.ReaderNumber, 0));
									_tagList.Add(epc, now.Ticks);
								}
							}
						}
					}

					if (_tagList.Count > 0)
					{
						var deleteList = new System.Collections.Generic.List<String>();

						foreach (string epc in _tagList.Keys)
						{
							// Example: PersistTime 3000 gives 3000 × 10,000 = 30,000,000 ticks, so
							// a tag unseen for over 3 s is reported lost.
							if (now.Ticks - (long)_tagList[epc] > _param.PersistTime * TimeSpan.TicksPerMillisecond)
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

					if (_clearTagList)
					{
						_tagList.Clear();
						_clearTagList = false;
					}

					System.Threading.Thread.Sleep(_param.PollingTime);
				}
			} // while
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		public bool Connect(string ipaddress,string userid,string password)
		{
			try
			{
                _ReaderAddress = System.Net.IPAddress.Parse(ipaddress);
                _userid = userid;
                _password = password;
                _ReaderEP = new IPEndPoint(_ReaderAddress, PORT_NUM);
				tc = new TcpClient();
				// A reader that stops answering ends a read after 10 seconds instead of blocking it.
				tc.ReceiveTimeout = 10000;
				tc.Connect(_ReaderEP);

				ns = tc.GetStream();

				// Waits for the username prompt, then sends user and password; SendReceive reads
				// one reply for each.
				ReceiveWait("Username>");
				SendReceive(_userid);
				SendReceive(_password);

				// Auto mode is switched off before the settings are sent and on again as the last
				// command.
				SendReceive("set autoMode = OFF");
				SendReceive("Set AntenaSequence = 0");
				SendReceive("set acquireMode = Global Scroll");
				SendReceive("autoModeReset");
				SendReceive("set tagListFormat = XML");
				SendReceive("Clear TagList");
				SendReceive("Set PersistTime = -1");
				SendReceive("set aquireMode = Global Scroll");
				SendReceive("set autoStopTimer = 1000");
				SendReceive("set autoMode = ON");

				_connected = true;

				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
			}
			catch (Exception)
			{
				// Any failure during connect, login or setup closes the socket and returns false
				// without raising an event.
				if (tc != null)
					tc.Close();
				_connected = false;
			}

			return _connected;
		}
		public void Disconnect()
		{
			try
			{
				SendReceive("set autoMode = OFF");
				Send("quit");
				tc.Close();
			}
			catch (Exception)
			{
			}
			_connected = false;
			// Raised even when the commands above failed, because the session is treated as gone
			// either way.
			_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
		}

		public string Taglist()
		{
			string returnvalue="";
			try
			{
				Send("get taglist");
				// Blocks until the closing tag arrives or the 10 s read timeout throws; NULs and
				// CRLFs are then stripped before the XML is parsed.
				returnvalue = ReceiveWait("</Alien-RFID-Tag-List>");
				returnvalue = returnvalue.Replace("\0", "");
				returnvalue = returnvalue.Replace("\r\n","");
			}
			catch(Exception e)
			{
				WriteLog(e.ToString());
				// On error the session is dropped and an empty string is returned, so Polling
				// skips parsing and reconnects on its next pass.
				Disconnect();
			}

			return returnvalue;
		}

		public void WriteLog(string s)
		{
		}

		private string SendReceive(string Command)
		{
			Send(Command);
			return ReceiveWait("");
		}


		private void Send(string command)
		{
			Byte[] ByteSend;

			if (ns.CanWrite)
			{
				// A command that would not fit the socket send buffer is dropped with no send and
				// no error.
				if ((Encoding.ASCII.GetByteCount(command + "\r\n") > tc.SendBufferSize)) return;

				ByteSend = new Byte[Encoding.ASCII.GetByteCount(command + "\r\n") + 1];
				// Each command is framed as a 0x01 byte, then the text, then CRLF.
				ByteSend = Encoding.ASCII.GetBytes("\x01" + command + "\r\n");

				ns.Write(ByteSend, 0, ByteSend.Length);
				ns.Flush();
			}
		}


		private string Receive(ref bool flag)
		{
			StringBuilder MessageFromReader = new StringBuilder("");

			if (ns.CanRead)
			{
				Int32 intNumberOfBytesRead;
				Byte[] ByteGet = new Byte[tc.ReceiveBufferSize];

				do
				{
					intNumberOfBytesRead = ns.Read(ByteGet, 0, ByteGet.Length);
					// Nothing read means the reader closed the connection.
					if (intNumberOfBytesRead == 0)
						throw new System.IO.IOException("connection closed");
					MessageFromReader.Append(Encoding.ASCII.GetString(ByteGet, 0, intNumberOfBytesRead));
					// One chunk is read, then more are read while bytes are already buffered; the
					// flag tells ReceiveWait that something arrived.
					flag = true;
				} while (ns.DataAvailable);
			}

			return MessageFromReader.ToString();
		}


		private string ReceiveWait(string key)
		{
			bool gotData = false;
			StringBuilder buffer = new StringBuilder("");

			// With a key, reads accumulate until the key appears anywhere in the buffer. With an
			// empty key, the first read that returns data ends the wait.
			if (key.Length > 0)
			{
				while (buffer.ToString().IndexOf(key) == -1)
				{
					buffer.Append(Receive(ref gotData));
				}
			}
			else
			{
				while (!gotData)
				{
					buffer.Append(Receive(ref gotData));
				}
			}

			return buffer.ToString();
		}


		#region IDisposable 멤버



		public void Dispose()
		{
			if(ns!=null) ns.Close();
			if(tc!=null) tc.Close();
		}

		#endregion
	}
}
