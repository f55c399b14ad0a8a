// Stand-in for the Panasonic RW manager library's functions (RWControlWrapper) and its INVENTORY_REP_INF report, with
// only the members that PanaReader.cs calls; the data types are the project's own, in RWManagerNET/. RW_Connect
// reaches the device stand-in at the given server and port in line mode: EPC[,antenna]. Each tag read during an
// inventory is reported through the registered procedure; the inventory finishes after the target count of tags,
// and a closed link ends it with REP_RES_STOP, after which an inventory gives U_ERR_DISCONNECTED.
using System;
using System.Collections.Generic;
using VendorSdk;

namespace RWManagerNET
{
	public struct INVENTORY_REP_INF
	{
		public ProcessingResult Result;
		public ushort CountOfSuccessTags;
		public CTRL_SUCCESS_DATA[] SuccessData;
	}

	public static class RWControlWrapper
	{
		public delegate void RWINVENTORYEVENTPROC(UInt32 ConId, INVENTORY_REP_INF RepInf);

		private class Connection
		{
			public LineDevice Device = new LineDevice();
			public bool Inventory;
			public INVENTORY_END_INF End;
			public int Count;
		}

		private static RWINVENTORYEVENTPROC _inventoryProc;
		private static readonly Dictionary<uint, Connection> _connections = new Dictionary<uint, Connection>();
		private static uint _nextId = 1;

		public static int RW_LibInitialize(ref CONF_INF conf)
		{
			return 0;
		}

		public static int RW_LibUnInitialize()
		{
			lock (_connections)
			{
				foreach (Connection c in _connections.Values)
					c.Device.Close();
				_connections.Clear();
			}
			return 0;
		}

		public static int RW_SetInventoryEventProc(RWINVENTORYEVENTPROC proc)
		{
			_inventoryProc = proc;
			return 0;
		}

		public static int RW_Connect(int mode, ref CON_INF_TCP conInf, ref uint conId)
		{
			Connection c = new Connection();
			uint id;
			lock (_connections)
				id = _nextId++;
			c.Device.Line += fields => OnLine(id, c, fields);
			c.Device.Closed += () => Report(id, c, ProcessingResult.REP_RES_STOP, null);
			if (!c.Device.Connect(conInf.TcpInf.ServerName, (int)conInf.TcpInf.PortNum))
				return -1;
			lock (_connections)
				_connections[id] = c;
			conId = id;
			return 0;
		}

		public static int RW_DisConnect(uint conId)
		{
			Connection c;
			lock (_connections)
			{
				if (!_connections.TryGetValue(conId, out c))
					return -1;
				_connections.Remove(conId);
			}
			c.Inventory = false;
			c.Device.Close();
			return 0;
		}

		public static int RW_InventoryTag(int mode, uint conId, int antenna, IntPtr select, CorrespondingTag tagType,
			ref INVENTORY_END_INF endInf, IntPtr reserved1, IntPtr reserved2, ref INVENTORY_RES_INF resInf)
		{
			Connection c;
			lock (_connections)
				if (!_connections.TryGetValue(conId, out c) || !c.Device.IsOpen)
					return (int)ErrorCode.U_ERR_DISCONNECTED;
			c.End = endInf;
			c.Count = 0;
			c.Inventory = true;
			return 0;
		}

		public static int RW_StopTagAccess(int mode, uint conId, ref ACCESSSTOP_RES_INF resInf)
		{
			Connection c;
			lock (_connections)
				if (!_connections.TryGetValue(conId, out c))
					return -1;
			if (c.Inventory)
				Report(conId, c, ProcessingResult.REP_RES_STOP, null);
			return 0;
		}

		private static void OnLine(uint id, Connection c, string[] fields)
		{
			if (!c.Inventory)
				return;
			CTRL_SUCCESS_DATA data = new CTRL_SUCCESS_DATA();
			data.AntennaNo = byte.Parse(LineDevice.Field(fields, 1, "1"));
			byte[] epc = LineDevice.Hex(fields[0]);
			data.IdList.IDLength = (ushort)epc.Length;
			data.IdList.ID = new byte[32];
			Array.Copy(epc, data.IdList.ID, Math.Min(epc.Length, 32));
			c.Count++;
			bool finished = c.End.Type == InventryEndType.INV_END_TAGETTAG && c.End.CountOfTagetTags > 0 && c.Count >= c.End.CountOfTagetTags;
			Report(id, c, finished ? ProcessingResult.REP_RES_FINISH : ProcessingResult.REP_RES_CONTINUE, data);
		}

		private static void Report(uint id, Connection c, ProcessingResult result, CTRL_SUCCESS_DATA? data)
		{
			if (result != ProcessingResult.REP_RES_CONTINUE)
				c.Inventory = false;
			INVENTORY_REP_INF rep = new INVENTORY_REP_INF();
			rep.Result = result;
			rep.SuccessData = data.HasValue ? new CTRL_SUCCESS_DATA[] { data.Value } : new CTRL_SUCCESS_DATA[0];
			rep.CountOfSuccessTags = (ushort)rep.SuccessData.Length;
			if (_inventoryProc != null)
				_inventoryProc(id, rep);
		}
	}
}
