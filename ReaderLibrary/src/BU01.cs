#define BLE
#define _NETFX
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;

#if BLE
using Windows.Devices.Radios;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
#endif

namespace ReaderLibrary
{
	public class BU01:ReaderBase, IDisposable
	{
#if BLE

		private GattDeviceService _service = null;
		private BluetoothLEDevice _device = null;
		private GattCharacteristic _writeCharacteristic = null;
		private GattCharacteristic _notifyCharacteristic = null;
		private bool _polling = false;
		private bool _inventory = false;
		private bool _battery = false;

		private List<Byte> _receiveData = new List<byte>();
		private Hashtable _tagList = new Hashtable();
		private DateTime _lastPollingTime = DateTime.MinValue;

		private Thread _liveCheckThread;
		private volatile Boolean _liveThreadStop;
		private EventMan _eventMan;

		public BU01()
		{
			_eventMan = new EventMan(this);
		}

		public string ScanBLEAddress()
		{
			BluetoothLEAdvertisementWatcher watcher = new BluetoothLEAdvertisementWatcher();
			List<ulong> btaddrList = new List<ulong>();

			watcher.Received += (sender, args) =>
			{
				if (Regex.IsMatch(args.Advertisement.LocalName, @"^.[0-9]{10}$"))
				{
					Console.WriteLine("Found: " + args.BluetoothAddress.ToString());
					if (!btaddrList.Contains(args.BluetoothAddress))
					{
						btaddrList.Add(args.BluetoothAddress);
					}
				}
			};
			watcher.ScanningMode = BluetoothLEScanningMode.Active;
			watcher.Start();
			Console.WriteLine("Scan Start.");
			Thread.Sleep(3000);
			watcher.Stop();
			Console.WriteLine("Scan Stop.");
			string pattern = @"(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
			string replacement = "$1:$2:$3:$4:$5:$6";
			string addr = "";
			foreach (ulong btaddr in btaddrList)
			{
				string tagId = btaddr.ToString("X12");
				if (addr.Length > 0)
				{
					addr += ",";
				}
				addr += Regex.Replace(tagId, pattern, replacement);
			}
			return addr;
		}

		public void Dispose()
		{
			if (_device != null)
			{
				_device.Dispose();
			}
			_device = null;
		}

		public override bool IsConnected()
		{
			return (_device != null);
		}

		public override void PollingStart()
		{
			_polling = true;
		}

		public override void PollingStop()
		{
			_polling = false;
		}

		public void GetBattery()
		{
			_battery = true;
		}

		public override void Start(ReaderParameter param)
		{
			_param = param;
			if (_param.Power < 0f)
			{
				_param.Power = 0f;
			}
			if (_param.Power > 10f)
			{
				_param.Power = 10f;
			}
			if (_param.PollingTime < 100)
			{
				_param.PollingTime = 100;
			}
			if (_liveCheckThread == null)
			{
				_eventMan.Start();
				// The thread waits for the whole loop, so Stop's Join waits for it too.
				_liveCheckThread = new Thread(() => liveCheck().Wait());
				_liveCheckThread.IsBackground = true;
				_liveThreadStop = false;
				_liveCheckThread.Start();
			}
		}

		public override void Stop()
		{
			if (_liveCheckThread == null)
			{
				return;
			}
			_liveThreadStop = true;
			_liveCheckThread.Join(5000);			// 5sec waits maximum
			_liveCheckThread = null;
				
			_writeCharacteristic = null;
			_notifyCharacteristic = null;
			if (_service != null)
			{
				_service.Dispose();
			}
			if (_device != null)
			{
				_device.Dispose();
			}
			_device = null;
			_eventMan.Raise(
				new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "",
				_param.ReaderNumber, 0));
			_eventMan.Stop();
		}

		private async System.Threading.Tasks.Task liveCheck()
		{
			byte[] REQEST_INVENTORY = new byte[8];
			REQEST_INVENTORY[0] = (byte)0xbb;
			REQEST_INVENTORY[1] = (byte)0x00;
			REQEST_INVENTORY[2] = (byte)0x22;
			REQEST_INVENTORY[3] = (byte)0x00;
			REQEST_INVENTORY[4] = (byte)0x00;
			REQEST_INVENTORY[5] = (byte)0x7e;
			ushort cs = Calc(REQEST_INVENTORY, 1, 5);
			REQEST_INVENTORY[6] = (byte)(cs / 0x100);
			REQEST_INVENTORY[7] = (byte)(cs % 0x100);
			byte[] REQUEST_GETBATTERY = new byte[8];
			REQUEST_GETBATTERY[0] = (byte)0xbb;
			REQUEST_GETBATTERY[1] = (byte)0x00;
			REQUEST_GETBATTERY[2] = (byte)0xe2;
			REQUEST_GETBATTERY[3] = (byte)0x00;
			REQUEST_GETBATTERY[4] = (byte)0x00;
			REQUEST_GETBATTERY[5] = (byte)0x7e;
			cs = Calc(REQUEST_GETBATTERY, 1, 5);
			REQUEST_GETBATTERY[6] = (byte)(cs / 0x100);
			REQUEST_GETBATTERY[7] = (byte)(cs % 0x100);
			byte[] REQUEST_RFIDPOWER = new byte[10];
			REQUEST_RFIDPOWER[0] = (byte)0xbb;
			REQUEST_RFIDPOWER[1] = (byte)0x00;
			REQUEST_RFIDPOWER[2] = (byte)0x16;
			REQUEST_RFIDPOWER[3] = (byte)0x00;
			REQUEST_RFIDPOWER[4] = (byte)0x02;
			REQUEST_RFIDPOWER[7] = (byte)0x7e;

			while (!_liveThreadStop)
			{
				if (_device == null && _param.IPAddress.Length > 0)
				{
					try
					{
						_device = await BluetoothLEDevice.FromBluetoothAddressAsync(Convert.ToUInt64(_param.IPAddress.Replace(":", ""), 16));
						if (_device != null)
						{
							bool result = true;
							_device.ConnectionStatusChanged += _device_ConnectionStatusChanged;
							GattDeviceServicesResult deviceRes = await _device.GetGattServicesForUuidAsync(new Guid("0000ffb0-0000-1000-8000-00805f9b34fb"));
							result &= (deviceRes.Status == GattCommunicationStatus.Success);
							if (result)
							{
								_service = deviceRes.Services[0];
								GattCharacteristicsResult writeRes = await deviceRes.Services[0].GetCharacteristicsForUuidAsync(new Guid("0000ffb1-0000-1000-8000-00805f9b34fb"));
								result &= (writeRes.Status == GattCommunicationStatus.Success);
								if (result)
								{
									_writeCharacteristic = writeRes.Characteristics[0];
									GattCharacteristicsResult notifyRes = await deviceRes.Services[0].GetCharacteristicsForUuidAsync(new Guid("0000ffb2-0000-1000-8000-00805f9b34fb"));
									result &= (notifyRes.Status == GattCommunicationStatus.Success);
									_notifyCharacteristic = notifyRes.Characteristics[0];
									_notifyCharacteristic.ValueChanged += _notifyCharacteristic_ValueChanged;
									await _notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
									REQUEST_RFIDPOWER[5] = (byte)(((float)(_param.Power) * 10f + 150f) / 256f);
									REQUEST_RFIDPOWER[6] = (byte)(((float)(_param.Power) * 10f + 150f) % 256f);
									cs = Calc(REQUEST_RFIDPOWER, 1, 7);
									REQUEST_RFIDPOWER[8] = (byte)(cs / 0x100);
									REQUEST_RFIDPOWER[9] = (byte)(cs % 0x100);
									_inventory = true;
									await _writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(REQUEST_RFIDPOWER), GattWriteOption.WriteWithResponse);
								}
							}
							if (result)
							{
								_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
							}
							else
							{
								_notifyCharacteristic = null;
								_writeCharacteristic = null;
								if (_service != null)
								{
									_service.Dispose();
								}
								if (_device != null)
								{
									_device.Dispose();
								}
								_device = null;
							}
						}
					}
					catch (Exception ie)
					{
						if (_device != null)
						{
							_device.Dispose();
						}
						_device = null;
					}
				}
				else if (_device != null && _polling && !_inventory && (DateTime.Now - _lastPollingTime).TotalMilliseconds > _param.PollingTime)
				{
					_inventory = true;
					try
					{
						await _writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(REQEST_INVENTORY), GattWriteOption.WriteWithResponse);
						_lastPollingTime = DateTime.Now;
					}
					catch (Exception ie)
					{
						_device = null;
					}
				}
				else if (_device != null && _battery && !_inventory)
				{
					_inventory = true;
					try
					{
						await _writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(REQUEST_GETBATTERY), GattWriteOption.WriteWithResponse);
						_battery = false;
					}
					catch (Exception ie)
					{
						_device = null;
					}
				}
				if (_tagList.Count > 0)
				{
					List<string> removeList = new List<string>();
					foreach (string key in _tagList.Keys)
					{
						if ( (int)Environment.TickCount - (int)_tagList[key] > _param.PersistTime )
						{
							removeList.Add(key);
						}
					}
					foreach (string key in removeList)
					{
						_tagList.Remove(key);
					}
				}
				if (!_liveThreadStop && _device == null)
				{
					ScanBLEAddress();
				}
				else if (!_liveThreadStop)
				{
					Thread.Sleep(100);
				}
			}
		}

		private void _device_ConnectionPhyChanged(BluetoothLEDevice sender, object args)
		{
		}

		private void _device_ConnectionParametersChanged(BluetoothLEDevice sender, object args)
		{
		}

		private void _device_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
		{
			if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
			{
				if (_service != null)
				{
					_service.Dispose();
				}
				if (_device != null)
				{
					_device.Dispose();
				}
				_device = null;
				_eventMan.Raise(
					new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "",
					_param.ReaderNumber, 0));
			}
		}

		private ushort Calc(byte[] pData, int offset, int length)
		{
			int i;
			ushort crc = 0xffff;
			ushort poly = 0x1021;
			for (i = 0; i < length; i++)
			{
				byte data = (byte)pData[offset + i];
				crc ^= (ushort)(data << 8);
				for (int j = 0; j < 8; j++)
				{
					if ((crc & 0x8000) == 0)
					{
						crc <<= 1;
					}
					else
					{
						crc <<= 1;
						crc ^= poly;
					}
				}
			}
			return crc;
		}

		private void _notifyCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
		{
			byte[] recvData = args.CharacteristicValue.ToArray();
			lock (_receiveData)
			{
				_receiveData.AddRange(recvData);
				while(_receiveData.Count > 0 && _receiveData[0] != 0xbb)
				{
					_receiveData.RemoveAt(0);
				}
				if (_receiveData.Count >= 5)
				{
					int len = _receiveData[3] * 0x100 + _receiveData[4];
					if (_receiveData.Count >= len + 8)
					{
						if (_receiveData[2] == 0x22)
						{
							string tag = "";
							for (int i = 0; i < len - 6; i++)
							{
								tag += _receiveData[7 + i].ToString("X02");
							}
							_eventMan.Raise(
								new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, 
								_param.ReaderNumber, 0));
						}
						else if (_receiveData[2] == 0xe2)
						{
							_eventMan.Raise(
								new TagEventArgs(TagEventArgs.EventType.FINDTAG, "B" + _receiveData[5].ToString(), 
								_param.ReaderNumber, 0));
						}
						_receiveData.RemoveRange(0, len + 8);
						_inventory = false;
					}
				}
			}
		}
#endif
	}
}
