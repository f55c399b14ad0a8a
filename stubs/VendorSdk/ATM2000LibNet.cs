// Stand-in for the ATM2000 module library (ATM2000LibNet), with only the members that ReaderManager.cs (ATM2000) calls.
// ModuleApi opens the module's COM port, where the device stand-in sends one tag a line: EPC[,antenna[,rssi]].
// The inventory callback gets the PC word and the EPC, as the module reports them.
using System;
using System.Collections.Generic;
using VendorSdk;

namespace ATM2000LibNet
{
	public class Types
	{
		public class Result
		{
			public enum Type { SUCCESS, ERROR }

			public Type ErrorType;
		}

		public class AntennaState
		{
			public bool Enable;
			public int RfPower;
			public int DwellTime;
		}

		public class ExtInformation
		{
			public int Antenna;
			public int Rssi;
		}
	}

	public class ModuleApi
	{
		public delegate void InventoryCallback(List<byte> data, Types.ExtInformation information);

		private LineDevice _device;
		private InventoryCallback _callback;
		private readonly Dictionary<int, Types.AntennaState> _antennas = new Dictionary<int, Types.AntennaState>();

		public bool IsOpened
		{
			get { return _device != null && _device.IsOpen; }
		}

		public Types.Result Open(int comPort, int baudRate)
		{
			_device = new LineDevice();
			_device.Line += OnLine;
			Types.Result result = new Types.Result();
			result.ErrorType = _device.OpenSerial("COM" + comPort, baudRate) ? Types.Result.Type.SUCCESS : Types.Result.Type.ERROR;
			return result;
		}

		public Types.Result SetAntennaState(int antenna, Types.AntennaState state)
		{
			_antennas[antenna] = state;
			Types.Result result = new Types.Result();
			result.ErrorType = IsOpened ? Types.Result.Type.SUCCESS : Types.Result.Type.ERROR;
			return result;
		}

		public Types.Result Inventory(bool continuous, InventoryCallback callback)
		{
			_callback = callback;
			Types.Result result = new Types.Result();
			result.ErrorType = IsOpened ? Types.Result.Type.SUCCESS : Types.Result.Type.ERROR;
			return result;
		}

		public void StopOperation()
		{
			_callback = null;
		}

		public void Close()
		{
			_callback = null;
			if (_device != null)
				_device.Close();
		}

		private void OnLine(string[] fields)
		{
			InventoryCallback callback = _callback;
			Types.ExtInformation information = new Types.ExtInformation();
			information.Antenna = int.Parse(LineDevice.Field(fields, 1, "0"));
			information.Rssi = int.Parse(LineDevice.Field(fields, 2, "0"));
			Types.AntennaState state;
			if (callback == null || (_antennas.TryGetValue(information.Antenna, out state) && !state.Enable))
				return;
			byte[] epc = LineDevice.Hex(fields[0]);
			List<byte> data = new List<byte>();
			int pc = (epc.Length / 2) << 11;
			data.Add((byte)(pc >> 8));
			data.Add((byte)pc);
			data.AddRange(epc);
			callback(data, information);
		}
	}
}
