// Stand-in for the Apulsetech SDK, with only the members that A312.cs calls. A312Device reaches the device stand-in
// at the given address and port in line mode: EPC[,antenna[,rssi]].
using System;
using Apulsetech.Connectors.Type;
using Apulsetech.Connectors.Type.Events;
using Apulsetech.Devices;
using Apulsetech.Rfid.Types;
using Apulsetech.Rfid.Types.Events;
using VendorSdk;

namespace Apulsetech.Connectors.Type
{
	public enum ConnectState { Disconnected, Connected }
}

namespace Apulsetech.Connectors.Type.Events
{
	public class ConnectStateEventArgs : EventArgs
	{
		public ConnectState State;
	}
}

namespace Apulsetech.Rfid.Types
{
	public class AntParam
	{
		public bool Used = true;
		public int Power;
	}

	public class AntParamInfo
	{
		public AntParam AntParam1 = new AntParam();
		public AntParam AntParam2 = new AntParam();
		public AntParam AntParam3 = new AntParam();
		public AntParam AntParam4 = new AntParam();

		internal AntParam Get(int antenna)
		{
			switch (antenna)
			{
				case 1: return AntParam1;
				case 2: return AntParam2;
				case 3: return AntParam3;
				default: return AntParam4;
			}
		}
	}
}

namespace Apulsetech.Rfid.Types.Events
{
	public class InventoryEventArgs : EventArgs
	{
		public string EPC;
		public int Antenna;
		public float RSSI;
	}
}

namespace Apulsetech.Devices
{
	public abstract class Device
	{
		internal LineDevice Link;

		public ConnectState ConnectState
		{
			get { return Link != null && Link.IsOpen ? ConnectState.Connected : ConnectState.Disconnected; }
		}
	}
}

namespace Apulsetech.Devices.Remote.A312
{
	public class A312Device : Device
	{
		private AntParamInfo _antParam = new AntParamInfo();
		private volatile bool _inventory;

		public event EventHandler<ConnectStateEventArgs> ChangeConnectState;
		public event EventHandler<InventoryEventArgs> InventoryTag;

		public bool ConnectWIthNetwork(string address, int port)
		{
			LineDevice link = new LineDevice();
			link.Line += OnLine;
			link.Closed += () => Raise(ConnectState.Disconnected);
			if (!link.Connect(address, port))
				return false;
			Link = link;
			Raise(ConnectState.Connected);
			return true;
		}

		public void Disconnect()
		{
			if (Link != null)
				Link.Close();
			Raise(ConnectState.Disconnected);
		}

		private void Raise(ConnectState state)
		{
			_inventory = false;
			if (ChangeConnectState != null)
				ChangeConnectState(this, new ConnectStateEventArgs { State = state });
		}

		public AntParamInfo GetAntParam()
		{
			return ConnectState == ConnectState.Connected ? _antParam : null;
		}

		public void SetAntParam(AntParamInfo info)
		{
			_antParam = info;
		}

		public bool Inventory()
		{
			_inventory = ConnectState == ConnectState.Connected;
			return _inventory;
		}

		public void StopAction()
		{
			_inventory = false;
		}

		private void OnLine(string[] fields)
		{
			int antenna = int.Parse(LineDevice.Field(fields, 1, "1"));
			if (!_inventory || !_antParam.Get(antenna).Used || InventoryTag == null)
				return;
			InventoryTag(this, new InventoryEventArgs
			{
				EPC = fields[0],
				Antenna = antenna,
				RSSI = float.Parse(LineDevice.Field(fields, 2, "0"), System.Globalization.CultureInfo.InvariantCulture)
			});
		}
	}
}
