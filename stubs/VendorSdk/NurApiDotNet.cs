// Stand-in for the Nordic ID NurApi library (NurApiDotNet), with only the members that Sampo.cs calls. USB auto-connect
// reaches the device stand-in at 127.0.0.1:NURAPI_PORT (default 4333) in line mode: EPC[,antenna[,rssi]].
using System;
using System.Collections.Generic;
using System.Threading;
using VendorSdk;

namespace NurApiDotNet
{
	public class NurApi
	{
		public class NurEventArgs : EventArgs { }

		public class InventoryStreamData
		{
			public bool stopped;
		}

		public class InventoryStreamEventArgs : EventArgs
		{
			public InventoryStreamData data = new InventoryStreamData();
		}

		public class Tag
		{
			public string epc;
			public int antennaId;
			public int rssi;

			public string GetEpcString() { return epc; }
		}

		public event EventHandler<NurEventArgs> ConnectedEvent;
		public event EventHandler<NurEventArgs> DisconnectedEvent;
		public event EventHandler<InventoryStreamEventArgs> InventoryStreamEvent;

		private LineDevice _device;
		private Thread _autoConnect;
		private volatile bool _autoConnectOn;
		private volatile bool _streaming;
		private readonly List<Tag> _storage = new List<Tag>();

		/// <summary>
		/// TxLevel only stores the value here, so the read range never changes; NurApi sets the
		/// module's transmit level.
		/// </summary>
		public int TxLevel { get; set; }

		public bool IsConnected()
		{
			return _device != null && _device.IsOpen;
		}

		public void SetUsbAutoConnect(bool on)
		{
			_autoConnectOn = on;
			if (on && _autoConnect == null)
			{
				_autoConnect = new Thread(AutoConnect);
				_autoConnect.IsBackground = true;
				_autoConnect.Start();
			}
			if (!on && IsConnected())
			{
				_device.Close();
				_streaming = false;
				if (DisconnectedEvent != null)
					DisconnectedEvent(this, new NurEventArgs());
			}
		}

		private void AutoConnect()
		{
			while (_autoConnectOn)
			{
				if (!IsConnected())
				{
					LineDevice device = new LineDevice();
					device.Line += OnLine;
					device.Closed += () => { _streaming = false; if (_autoConnectOn && DisconnectedEvent != null) DisconnectedEvent(this, new NurEventArgs()); };
					if (device.Connect("127.0.0.1", LineDevice.Port("NURAPI_PORT", 4333)))
					{
						_device = device;
						if (ConnectedEvent != null)
							ConnectedEvent(this, new NurEventArgs());
					}
				}
				Thread.Sleep(500);
			}
			_autoConnect = null;
		}

		public void StartInventoryStream()
		{
			_streaming = IsConnected();
		}

		public void StopInventoryStream()
		{
			_streaming = false;
		}

		public List<Tag> GetTagStorage()
		{
			lock (_storage)
				return new List<Tag>(_storage);
		}

		public void ClearTags()
		{
			lock (_storage)
				_storage.Clear();
		}

		private void OnLine(string[] fields)
		{
			if (!_streaming)
				return;
			Tag tag = new Tag();
			tag.epc = fields[0];
			tag.antennaId = int.Parse(LineDevice.Field(fields, 1, "0"));
			tag.rssi = int.Parse(LineDevice.Field(fields, 2, "0"));
			lock (_storage)
				_storage.Add(tag);
			if (InventoryStreamEvent != null)
				InventoryStreamEvent(this, new InventoryStreamEventArgs());
		}
	}
}
