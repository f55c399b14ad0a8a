// Stand-in for the WinRT Bluetooth LE API (Windows.Devices.Bluetooth.*, Windows.Storage.Streams,
// Windows.Security.Cryptography) and the System.Runtime.WindowsRuntime buffer helper, with only the members that
// BU01.cs and SR7.cs call. The radio is the device stand-in at 127.0.0.1:BLE_PORT (default 4334): a scan sends
// "SCAN" and reads "<local name>,<address hex>"; a device link sends "CONNECT <address hex>", then carries
// characteristic writes to the device and its notifications back as raw bytes. Async members return Tasks, which
// the callers await.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using VendorSdk;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
	public interface IBuffer
	{
		uint Length { get; }
	}

	internal class ByteBuffer : IBuffer
	{
		public readonly byte[] Data;

		public ByteBuffer(byte[] data) { Data = data; }

		public uint Length { get { return (uint)Data.Length; } }
	}
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
	public static class WindowsRuntimeBufferExtensions
	{
		public static byte[] ToArray(this IBuffer buffer)
		{
			// Only a buffer made by this stub can be read; WinRT's ToArray accepts any IBuffer.
			return (byte[])((ByteBuffer)buffer).Data.Clone();
		}
	}
}

namespace Windows.Security.Cryptography
{
	public static class CryptographicBuffer
	{
		public static IBuffer CreateFromByteArray(byte[] value)
		{
			return new ByteBuffer((byte[])value.Clone());
		}
	}
}

namespace Windows.Devices.Radios
{
	public enum RadioState { Unknown, On, Off, Disabled }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
	public enum BluetoothLEScanningMode { Passive, Active }

	public class BluetoothLEAdvertisement
	{
		public string LocalName;
	}

	public class BluetoothLEAdvertisementReceivedEventArgs
	{
		public BluetoothLEAdvertisement Advertisement = new BluetoothLEAdvertisement();
		public ulong BluetoothAddress;
	}

	public class BluetoothLEAdvertisementWatcher
	{
		public event Action<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

		public BluetoothLEScanningMode ScanningMode { get; set; }

		private volatile bool _scanning;

		public void Start()
		{
			_scanning = true;
			Task.Run(() =>
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", LineDevice.Port("BLE_PORT", 4334)))
					{
						StreamWriter writer = new StreamWriter(client.GetStream());
						writer.Write("SCAN\n");
						writer.Flush();
						string line;
						StreamReader reader = new StreamReader(client.GetStream());
						while (_scanning && (line = reader.ReadLine()) != null)
						{
							string[] fields = line.Split(',');
							BluetoothLEAdvertisementReceivedEventArgs args = new BluetoothLEAdvertisementReceivedEventArgs();
							args.Advertisement.LocalName = fields[0];
							args.BluetoothAddress = Convert.ToUInt64(fields[1], 16);
							if (Received != null)
								Received(this, args);
						}
					}
				}
				catch (Exception)
				{
				}
			});
		}

		public void Stop()
		{
			_scanning = false;
		}
	}
}

namespace Windows.Devices.Bluetooth
{
	public enum BluetoothConnectionStatus { Disconnected, Connected }

	public class BluetoothLEDevice : IDisposable
	{
		internal readonly LineDevice Link = new LineDevice();
		internal readonly List<GattCharacteristic> Notifying = new List<GattCharacteristic>();

		public event Action<BluetoothLEDevice, object> ConnectionStatusChanged;

		public BluetoothConnectionStatus ConnectionStatus
		{
			get { return Link.IsOpen ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected; }
		}

		public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong address)
		{
			return Task.Run(() =>
			{
				BluetoothLEDevice device = new BluetoothLEDevice();
				device.Link.Bytes += device.Notify;
				device.Link.Closed += () => { if (device.ConnectionStatusChanged != null) device.ConnectionStatusChanged(device, null); };
				if (!device.Link.Connect("127.0.0.1", LineDevice.Port("BLE_PORT", 4334)))
					return null;
				device.Link.Send("CONNECT " + address.ToString("X12"));
				return device;
			});
		}

		/// <summary>
		/// Each notification goes to every characteristic with notifications on, whatever its UUID;
		/// WinRT raises ValueChanged only on the characteristic that notified.
		/// </summary>
		private void Notify(byte[] value)
		{
			GattCharacteristic[] targets;
			lock (Notifying)
				targets = Notifying.ToArray();
			foreach (GattCharacteristic characteristic in targets)
				characteristic.RaiseValueChanged(value);
		}

		public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid uuid)
		{
			GattDeviceServicesResult result = new GattDeviceServicesResult();
			result.Status = Link.IsOpen ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
			result.Services = new List<GattDeviceService> { new GattDeviceService(this, uuid) };
			return Task.FromResult(result);
		}

		public void Dispose()
		{
			Link.Close();
		}
	}
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
	public enum GattCommunicationStatus { Success, Unreachable, ProtocolError, AccessDenied }
	public enum GattWriteOption { WriteWithResponse, WriteWithoutResponse }
	public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

	public class GattDeviceServicesResult
	{
		public GattCommunicationStatus Status;
		public IReadOnlyList<GattDeviceService> Services;
	}

	public class GattCharacteristicsResult
	{
		public GattCommunicationStatus Status;
		public IReadOnlyList<GattCharacteristic> Characteristics;
	}

	public class GattValueChangedEventArgs
	{
		public IBuffer CharacteristicValue;
	}

	public class GattDeviceService : IDisposable
	{
		private readonly Windows.Devices.Bluetooth.BluetoothLEDevice _device;

		public readonly Guid Uuid;

		internal GattDeviceService(Windows.Devices.Bluetooth.BluetoothLEDevice device, Guid uuid)
		{
			_device = device;
			Uuid = uuid;
		}

		public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid uuid)
		{
			GattCharacteristicsResult result = new GattCharacteristicsResult();
			result.Status = _device.Link.IsOpen ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
			result.Characteristics = new List<GattCharacteristic> { new GattCharacteristic(_device, uuid) };
			return Task.FromResult(result);
		}

		public void Dispose()
		{
			lock (_device.Notifying)
				_device.Notifying.Clear();
		}
	}

	public class GattCharacteristic
	{
		private readonly Windows.Devices.Bluetooth.BluetoothLEDevice _device;

		public readonly Guid Uuid;

		public event Action<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

		internal GattCharacteristic(Windows.Devices.Bluetooth.BluetoothLEDevice device, Guid uuid)
		{
			_device = device;
			Uuid = uuid;
		}

		internal void RaiseValueChanged(byte[] value)
		{
			if (ValueChanged != null)
				ValueChanged(this, new GattValueChangedEventArgs { CharacteristicValue = new ByteBuffer(value) });
		}

		public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
		{
			lock (_device.Notifying)
			{
				_device.Notifying.Remove(this);
				if (value != GattClientCharacteristicConfigurationDescriptorValue.None)
					_device.Notifying.Add(this);
			}
			return Task.FromResult(_device.Link.IsOpen ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable);
		}

		public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption option)
		{
			if (!_device.Link.IsOpen)
				return Task.FromResult(GattCommunicationStatus.Unreachable);
			// The write option is ignored and success is returned once the bytes are sent; WinRT,
			// with WriteWithResponse, waits for the device's acknowledgement.
			_device.Link.Send(((ByteBuffer)value).Data);
			return Task.FromResult(GattCommunicationStatus.Success);
		}
	}
}
