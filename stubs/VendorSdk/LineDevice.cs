// Stand-in helper (not a vendor part): the link that the SDK stand-ins keep with the device stand-in
// (stubs/device.py) in its plain line mode, one tag a line: EPC[,antenna[,rssi[,tid[,data]]]].
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VendorSdk
{
	internal class LineDevice
	{
		private TcpClient _client;
		private SerialPort _port;
		private Stream _stream;
		private volatile bool _open;

		/// <summary>One line from the device, split on commas.</summary>
		public event Action<string[]> Line;
		/// <summary>The device closed the link.</summary>
		public event Action Closed;

		/// <summary>The port that an environment variable names, or the default.</summary>
		public static int Port(string variable, int defaultPort)
		{
			int port;
			return int.TryParse(Environment.GetEnvironmentVariable(variable), out port) ? port : defaultPort;
		}

		public bool IsOpen
		{
			get { return _open; }
		}

		public bool Connect(string host, int port)
		{
			try
			{
				_client = new TcpClient();
				_client.Connect(host, port);
				return Begin(_client.GetStream());
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool OpenSerial(string portName, int baudRate)
		{
			try
			{
				_port = new SerialPort(portName, baudRate);
				_port.Open();
				return Begin(_port.BaseStream);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool Begin(Stream stream)
		{
			_stream = stream;
			_open = true;
			Thread thread = new Thread(ReadLines);
			thread.IsBackground = true;
			thread.Start();
			return true;
		}

		public void Send(byte[] data)
		{
			if (_open)
				_stream.Write(data, 0, data.Length);
		}

		public void Send(string line)
		{
			Send(Encoding.ASCII.GetBytes(line + "\n"));
		}

		/// <summary>Reads raw bytes instead of lines (Bluetooth LE notifications).</summary>
		public event Action<byte[]> Bytes;

		private void ReadLines()
		{
			StringBuilder line = new StringBuilder();
			byte[] buffer = new byte[1024];
			try
			{
				int n;
				while (_open && (n = _stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (Bytes != null)
					{
						byte[] chunk = new byte[n];
						Array.Copy(buffer, chunk, n);
						Bytes(chunk);
						continue;
					}
					for (int i = 0; i < n; i++)
					{
						char c = (char)buffer[i];
						if (c != '\n')
						{
							if (c != '\r')
								line.Append(c);
							continue;
						}
						if (line.Length > 0 && Line != null)
							Line(line.ToString().Split(','));
						line.Length = 0;
					}
				}
			}
			catch (Exception)
			{
			}
			bool wasOpen = _open;
			Close();
			if (wasOpen && Closed != null)
				Closed();
		}

		public void Close()
		{
			_open = false;
			try
			{
				if (_client != null)
					_client.Close();
				if (_port != null)
					_port.Close();
			}
			catch (Exception)
			{
			}
		}

		public static string Field(string[] fields, int index, string otherwise)
		{
			return fields.Length > index && fields[index].Length > 0 ? fields[index] : otherwise;
		}

		public static byte[] Hex(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return bytes;
		}
	}
}
