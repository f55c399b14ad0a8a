// Stand-in for the Alien reader SDK (nsAlienRFID2), with only the members that ALRReader.cs and ALRReaderStream.cs call.
// clsReader speaks the reader's text protocol (0x01 + command + CRLF, one answer each) to the device stand-in on the
// given address; CAlienServer listens for the notifications and tag streams that the reader sends to NotifyAddress
// or TagStreamAddress, one message per connection or per NUL-terminated block.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsAlienRFID2
{
	public class CAlienServer
	{
		public delegate void ServerConnectionEstablishedEventHandler(string guid);
		public delegate void ServerConnectionEndedEventHandler(string guid);
		public delegate void ServerMessageReceivedEventHandler(string msg);

		public event ServerConnectionEstablishedEventHandler ServerConnectionEstablished;
		public event ServerConnectionEndedEventHandler ServerConnectionEnded;
		public event ServerMessageReceivedEventHandler ServerMessageReceived;

		private TcpListener _listener;

		/// <summary>The port to listen on; 0 takes a free one.</summary>
		public int Port { get; set; }

		/// <summary>host:port that a reader sends its messages to (ALIEN_NOTIFY_HOST names this machine).</summary>
		public string NotificationHost
		{
			get
			{
				string host = Environment.GetEnvironmentVariable("ALIEN_NOTIFY_HOST") ?? Dns.GetHostName();
				return host + ":" + (_listener != null ? ((IPEndPoint)_listener.LocalEndpoint).Port : Port);
			}
		}

		public void StartListening()
		{
			_listener = new TcpListener(IPAddress.Any, Port);
			_listener.Start();
			Thread thread = new Thread(Accept);
			thread.IsBackground = true;
			thread.Start(_listener);
		}

		public void StopListening()
		{
			if (_listener != null)
				_listener.Stop();
		}

		private void Accept(object listener)
		{
			try
			{
				while (true)
				{
					TcpClient client = ((TcpListener)listener).AcceptTcpClient();
					Thread thread = new Thread(Receive);
					thread.IsBackground = true;
					thread.Start(client);
				}
			}
			catch (Exception)
			{
			}
		}

		private void Receive(object state)
		{
			TcpClient client = (TcpClient)state;
			string id = client.Client.RemoteEndPoint.ToString();
			if (ServerConnectionEstablished != null)
				ServerConnectionEstablished(id);
			StringBuilder message = new StringBuilder();
			byte[] buffer = new byte[4096];
			try
			{
				NetworkStream stream = client.GetStream();
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					message.Append(Encoding.ASCII.GetString(buffer, 0, n));
					string text = message.ToString();
					int end;
					while ((end = text.IndexOf('\0')) >= 0)
					{
						Deliver(text.Substring(0, end));
						text = text.Substring(end + 1);
					}
					message = new StringBuilder(text);
				}
			}
			catch (Exception)
			{
			}
			client.Close();
			Deliver(message.ToString());
			if (ServerConnectionEnded != null)
				ServerConnectionEnded(id);
		}

		private void Deliver(string message)
		{
			if (message.Length > 0 && ServerMessageReceived != null)
				ServerMessageReceived(message);
		}
	}

	public class clsReader
	{
		private string _address;
		private int _port;
		private TcpClient _client;

		public clsReader() { }

		public clsReader(string address, int port)
		{
			_address = address;
			_port = port;
		}

		public int ComTimeOutInterval = 5000;

		public bool IsConnected
		{
			get { return _client != null && _client.Connected; }
		}

		public void Connect()
		{
			try
			{
				_client = new TcpClient();
				_client.ReceiveTimeout = ComTimeOutInterval;
				_client.Connect(_address, _port);
				Read();
			}
			catch (Exception)
			{
				_client = null;
			}
		}

		public bool ConnectAndLogin(string address, int port, string user, string password)
		{
			_address = address;
			_port = port;
			Connect();
			return IsConnected && Login(user, password);
		}

		public bool Login(string user, string password)
		{
			string reply = Send(user) + Send(password);
			return reply.Length > 0 && reply.IndexOf("Error", StringComparison.OrdinalIgnoreCase) < 0;
		}

		public void Disconnect()
		{
			if (_client != null)
				_client.Close();
			_client = null;
		}

		public string AutoModeReset() { return Send("AutoModeReset"); }
		public string ClearTagList() { return Send("Clear TagList"); }

		public int RFAttenuation { set { Set("RFAttenuation", value.ToString()); } }
		public int TagType { set { Set("TagType", value.ToString()); } }
		public string AutoAction { set { Set("AutoAction", value); } }
		public string AcquireMode { set { Set("AcquireMode", value); } }
		public string AntennaSequence { set { Set("AntennaSequence", value); } }
		public string SpeedFilter { set { Set("SpeedFilter", value); } }
		public string RSSIFilter { set { Set("RSSIFilter", value); } }
		public string PersistTime { set { Set("PersistTime", value); } }
		public string AutoStopTimer { set { Set("AutoStopTimer", value); } }
		public string NotifyAddress { set { Set("NotifyAddress", value); } }
		public string NotifyTrigger { set { Set("NotifyTrigger", value); } }
		public string NotifyTime { set { Set("NotifyTime", value); } }
		public string NotifyMode { set { Set("NotifyMode", value); } }
		public string AutoMode { set { Set("AutoMode", value); } }
		public string AutoStartTrigger { set { Set("AutoStartTrigger", value); } }
		public string AcqG2Mask { set { Set("AcqG2Mask", value); } }
		public string AcqG2Q { set { Set("AcqG2Q", value); } }
		public string AcqG2Select { set { Set("AcqG2Select", value); } }
		public string AcqG2Session { set { Set("AcqG2Session", value); } }
		public string AcqG2Cycles { set { Set("AcqG2Cycles", value); } }
		public string AcqG2Count { set { Set("AcqG2Count", value); } }
		public string TagListMillis { set { Set("TagListMillis", value); } }
		public string TagStreamAddress { set { Set("TagStreamAddress", value); } }
		public string TagStreamFormat { set { Set("TagStreamFormat", value); } }
		public string TagStreamCustomFormat { set { Set("TagStreamCustomFormat", value); } }
		public string TagStreamMode { set { Set("TagStreamMode", value); } }

		private void Set(string name, string value)
		{
			Send("set " + name + " = " + value);
		}

		private string Send(string command)
		{
			if (!IsConnected)
				throw new InvalidOperationException("Not connected");
			byte[] data = Encoding.ASCII.GetBytes("\x01" + command + "\r\n");
			_client.GetStream().Write(data, 0, data.Length);
			return Read();
		}

		private string Read()
		{
			byte[] buffer = new byte[4096];
			try
			{
				int n = _client.GetStream().Read(buffer, 0, buffer.Length);
				return Encoding.ASCII.GetString(buffer, 0, n).TrimEnd('\0');
			}
			catch (System.IO.IOException)
			{
				return "";
			}
		}
	}
}
