/*
 * Drives an RFID reader over Bluetooth LE. An optional scan finds a device whose advertised name
 * starts with "SR7_". Start launches a background loop that connects to the address in the
 * parameters, finds a service with one write and one notify characteristic, and sends an
 * output-power command. Replies arrive as notifications, are buffered in _receiveData and split
 * into frames on CR LF; tag frames raise FINDTAG events through _eventMan. While polling, the loop
 * asks for tag data on each pass of about 100 ms, and Stop ends the loop, releases the device and
 * raises DISCONNECTED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace ReaderLibrary {
	/// <summary>
	/// SR7 Bluetoothクラス
	/// </summary>
	public class SR7 : ReaderBase, IDisposable {

        /// <summary>
        /// SR7パラメータクラス
        /// </summary>
        public class SR7ReaderParameter : ReaderParameter {
            /// <summary>
            /// 最大出力電力(dBm)
            /// </summary>
            public float ExPowerDbm=30;
        }

		/// <summary>
		/// Set only when Start receives an SR7ReaderParameter; when non-null, liveCheck uses it in
		/// place of _pow to fill the power command.
		/// </summary>
		SR7ReaderParameter _sr7Param;
		/// <summary>
		/// These four are filled by liveCheck while connecting and cleared by Stop or by a failed
		/// discovery; a non-null _device is what IsConnected and the loop treat as connected.
		/// </summary>
		Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService _service;
		Windows.Devices.Bluetooth.BluetoothLEDevice _device;
		Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic _writeCharacteristic;
		Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic _notifyCharacteristic;

		/// <summary>
		/// タグリスト
		/// </summary>
		Hashtable _tagList = new Hashtable();

		/// <summary>
		/// _polling makes each loop pass request tag data; _triggerPolling records whether the last
		/// reader event frame started or stopped inventory when triggers are enabled.
		/// </summary>
		bool _polling = false;
		bool _triggerPolling = false;

		/// <summary>
		/// SR7のコマンド
		/// </summary>
		byte[] SET_ANTENNAPORT_POWER = new byte[] { 0xA5, 0x5A, 0x00, 0x0E, 0x10, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x1F, 0x0D, 0x0A };
		byte[] SET_BEEP_ON = new byte[] { 0xA5, 0x5A, 0x00, 0x0A, 0xE4, 0x03, 0x01, 0xEC, 0x0D, 0x0A };
		byte[] START_INVENTORY = new byte[] { 0xa5, 0x5a, 0x00, 0x0a, 0x82, 0x27, 0x10, 0xbf, 0x0d, 0x0a };
		byte[] STOP_INVENTORY = new byte[] { 0xa5, 0x5a, 0x00, 0x08, 0x8C, 0x84, 0x0d, 0x0a };
		byte[] GET_POWER = new byte[] { 0xa5, 0x5a, 0x00, 0x08, 0x12, 0x1a, 0x0d, 0x0a };
		byte[] GET_TAGDATA = new byte[] { 0xa5, 0x5a, 0x00, 0x08, 0xe0, 0xe8, 0x0d, 0x0a };
		/// <summary>
		/// Non-SR7 power setting, clamped by Start to 50..300; liveCheck multiplies it by 10 to
		/// fill the same fields that ExPowerDbm * 100 fills.
		/// </summary>
		int _pow;

		/// <summary>
		/// Notification bytes collect here until a CR LF closes a frame; the parser locks this
		/// list, and any incomplete tail stays for the next notification.
		/// </summary>
		List<byte> _receiveData = new List<byte>();
		Thread _liveCheckThread = null;
		/// <summary>
		/// Volatile so the loop thread sees the flag that Stop sets.
		/// </summary>
		volatile bool _liveThreadStop = false;
		EventMan _eventMan;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SR7() : base() {
			_eventMan = new EventMan(this);
		}

		
		
		/// <summary>
		/// Listens for BLE advertisements for a fixed time and returns the address of a device
		/// named "SR7_..." as colon-separated hex, the form Start expects in IPAddress.
		/// </summary>
		public string ScanBLEAddress()
		{
			var watcher = new Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementWatcher();
			ulong btaddr = 0;
			// Each matching advertisement overwrites btaddr, so if several SR7_ devices answer,
			// the last one heard in the window is returned.
			watcher.Received += (Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementWatcher sender, Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementReceivedEventArgs args) =>
			{
				Console.WriteLine("+ " + args.Advertisement.LocalName);
				if (args.Advertisement.LocalName.StartsWith("SR7_"))
				{
					Console.WriteLine("Found: " + args.BluetoothAddress.ToString());
					btaddr = args.BluetoothAddress;
				}
			};
			watcher.ScanningMode = Windows.Devices.Bluetooth.Advertisement.BluetoothLEScanningMode.Active;

			watcher.Start();
			Console.WriteLine("Scan Start.");

			// ここでスリープいれて検索中止する
			System.Threading.Thread.Sleep(5000);
			// The calling thread is blocked for the whole 5 s scan.
			watcher.Stop();
			Console.WriteLine("Scan Stop.");

			// 12桁の16進数表記に変換
			string bt = btaddr.ToString("X12");
			// xx:xx:xx:xx:xx:xxの形式に変換
			string pattern = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})"; // 2文字ずつでマッチング
			string replacement = "$1:$2:$3:$4:$5:$6";  // 間に:を挿入
			// Example: address 0x0123456789AB prints as 0123456789AB and becomes
			// 01:23:45:67:89:AB, which liveCheck turns back into a number by removing the colons.
			return Regex.Replace(bt, pattern, replacement);
		}

		/// <summary>
		/// 破棄
		/// </summary>
		public void Dispose() {
			// Only the device is released and nulled; if the loop thread is still running it sees
			// _device as null and connects again.
			if (_device != null) {
				_device.Dispose();
			}
			_device = null;
		}

		/// <summary>
		/// リーダーと接続しているか返す
		/// </summary>
		/// <returns></returns>
		public override bool IsConnected() {
			// True as soon as liveCheck has a device object, which is before service discovery has
			// finished.
			return _device != null;
		}

		/// <summary>
		/// ポーリング開始
		/// </summary>
		public override void PollingStart() {
			// Call only after connection, since the write characteristic is set by liveCheck; with
			// triggers enabled, the reader's event frames start and stop inventory instead.
			_polling = true;
			if (!_param.EnableTrigger)
				_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(START_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
		}

		/// <summary>
		/// ポーリング停止
		/// </summary>
		public override void PollingStop() {
			_polling = false;
			if (!_param.EnableTrigger)
				_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(STOP_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
		}

		/// <summary>
		/// Sets output power while connected, and returns without effect otherwise.
		/// </summary>
		public void SetTxPower(float value)
		{
			if (_device == null || _writeCharacteristic == null)
				return;
			// value * 100 is split into high and low bytes, written to both pairs; example 25
			// gives 2500, so bytes 9 and 196.
			SET_ANTENNAPORT_POWER[7] = (byte)((value * 100) / 256);
			SET_ANTENNAPORT_POWER[8] = (byte)((value * 100) % 256);
			SET_ANTENNAPORT_POWER[9] = (byte)((value * 100) / 256);
			SET_ANTENNAPORT_POWER[10] = (byte)((value * 100) % 256);
			_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(SET_ANTENNAPORT_POWER), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
			
		}

		/// <summary>
		/// SR7 接続
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public override void Start(ReaderParameter param) 
		{
			_param = param;
			// Exact type match, so a subclass of SR7ReaderParameter takes the else branch.
			if (param.GetType() == typeof(SR7ReaderParameter))
			{
				_sr7Param = (SR7ReaderParameter)param;
				// ExPowerDbm is clamped in place to 5..30, which changes the caller's parameter
				// object.
				if (_sr7Param.ExPowerDbm > 30)
					_sr7Param.ExPowerDbm = 30;
				if (_sr7Param.ExPowerDbm < 5)
					_sr7Param.ExPowerDbm = 5;
			}
			else
			{
				// Example: Power 5 gives 150; results are clamped to 50..300.
				_pow = (int)(param.Power * 3 * 10);
				if (_pow < 50)
					_pow = 50;
				if (_pow > 300)
					_pow = 300;
			}
			// A second Start while the thread runs only replaces the parameters, and those are
			// used on the next connection.
			if (_liveCheckThread == null) {
				_eventMan.Start();
				// The thread waits for the whole loop, so Stop's Join waits for it too.
				_liveCheckThread = new Thread(() => liveCheck().Wait());
				_liveCheckThread.IsBackground = true;
				_liveThreadStop = false;
				_liveCheckThread.Start();
			}
		}



		/// <summary>
		/// Connection Stop
		/// </summary>
		public override void Stop() {
			// Does nothing if Start never ran or Stop already ran.
			if (_liveCheckThread == null) {
				return;
			}

			_liveThreadStop = true;
			// Waits at most 5 s; the fields are then released even if the loop has not yet exited.
			_liveCheckThread.Join(5000);
			_liveCheckThread = null;
			_writeCharacteristic = null;
			_notifyCharacteristic = null;
			if (_service != null) {
				_service.Dispose();
			}
			if (_device != null) {
				_device.Dispose();
			}
			_device = null;

            // The DISCONNECTED event is raised before the event manager is stopped so that it is
            // still delivered.
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }

        /// <summary>
        /// Loop run by the background thread: it connects when there is no device, polls while
        /// connected, and ages out _tagList entries until _liveThreadStop is set.
        /// </summary>
        async System.Threading.Tasks.Task liveCheck() {
			while (!_liveThreadStop) {
				if (_device == null) {
					// IPAddress must hold a hex Bluetooth address, with or without colons; a
					// malformed value makes Convert throw.
					_device = await Windows.Devices.Bluetooth.BluetoothLEDevice.FromBluetoothAddressAsync(System.Convert.ToUInt64(_param.IPAddress.Replace(":", ""), 16));
					if (_device != null) {
						bool ok = true;
						Console.Write("Service: ");
						var service = await _device.GetGattServicesForUuidAsync(Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e"));
						Console.WriteLine(service.Status);
						// ok is combined across steps, so any failed lookup skips the rest and
						// reaches the cleanup branch.
						ok &= service.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success;
						if (ok)
						{
							_service = service.Services[0];

	                        Console.Write("Write Characteristic: ");
	                        var characteristic = await service.Services[0].GetCharacteristicsForUuidAsync(Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e"));
							Console.WriteLine(characteristic.Status);
							ok &= characteristic.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success;
							if (ok)
							{
								_writeCharacteristic = characteristic.Characteristics[0];

								Console.Write("Notify Characteristic: ");
								characteristic = await service.Services[0].GetCharacteristicsForUuidAsync(Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e"));
								Console.WriteLine(characteristic.Status);
								ok &= characteristic.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success;
								if (ok)
								{
									_notifyCharacteristic = characteristic.Characteristics[0];
									// Frame parser: bytes are appended under the lock, and each
									// complete frame ending in CR LF is handled and removed in
									// turn.
									_notifyCharacteristic.ValueChanged += (Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args) =>
									{
										byte[] bytes = args.CharacteristicValue.ToArray();
										lock (_receiveData) {
											_receiveData.AddRange(bytes);
											bool skip = true;
											while (skip) {
												skip = false;
												int len;
												// len stops at the index of 0x0D; if no CR LF pair
												// exists, skip stays false and the buffer is kept.
												for (len = 0; len < _receiveData.Count - 1; len++) {
													if (_receiveData[len] == 0x0d && _receiveData[len + 1] == 0x0a) {
														skip = true;
														break;
													}
												}
												if (skip) {
													// len > 7 makes sure the frame reaches index 7,
													// where the block count is read; the byte at index 4
													// selects the frame kind.
													if (len > 7 && _receiveData[4] == 0xe1) {
														int cnt = _receiveData[7];
														int offset = 8;
														for (int i = 0; i < cnt; i++) {
															if (offset >= _receiveData.Count)
																break;
															int blockLen = _receiveData[offset];
															// Each block is a length byte followed by blockLen
															// bytes; a block shorter than 4 or running past the
															// buffer ends the frame's parsing.
															if (blockLen < 4 || offset + blockLen >= _receiveData.Count)
																break;
															string tagid = "";
															// Tag bytes are the block's bytes after its length
															// byte, minus the last two, which hold RSSI.
															for (int j = 0; j < blockLen - 2; j++)
																tagid += _receiveData[offset + j + 1].ToString("X02");
															// RSSI is a big-endian 16-bit value; raw 0xFC18
															// (64536) gives -(65535 - 64536) / 10 = -99.9,
															// accepted because it is above -150.
															float rssi = -(65535 - (_receiveData[offset + blockLen - 1] * 256 + _receiveData[offset + blockLen])) / 10.0f;
															if (rssi > -150) {
																Console.WriteLine("OK " + tagid + "," + rssi.ToString());
																// The first four hex characters, two bytes, are
																// dropped from the reported tag ID.
																_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagid.Substring(4), _param.ReaderNumber, 0, 0, rssi));
		                                                    } else {
																Console.WriteLine("NG " + tagid + "," + rssi.ToString());
															}
															// Skips the length byte and the block to reach the
															// next block's length byte.
															offset += blockLen + 1;
														}
													} else if (len > 4 && _receiveData[4] == 0xe6 && _param.EnableTrigger) {
														// イベント
														_triggerPolling = !_triggerPolling;
														// Each event frame flips the state, so alternate
														// frames send start and stop.
														if (_triggerPolling)
															_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(START_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
														else
															_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(STOP_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
													}
														// Removes the frame and its CR LF, whether or not it
														// was recognised, and the while loop looks for a
														// following frame.
														_receiveData.RemoveRange(0, len + 2);
												}
											}
										}
									};
									// Notifications are switched on after the handler is attached,
									// so early frames reach the parser.
									var result = await _notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(Windows.Devices.Bluetooth.GenericAttributeProfile.GattClientCharacteristicConfigurationDescriptorValue.Notify);
								}
							}
						}

						if (ok) 
						{
							// CONNECTED is raised before the power command is written.
							_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
							if (_sr7Param != null) {
								// Example: ExPowerDbm 20 gives 2000, written as bytes 7 and 208.
								SET_ANTENNAPORT_POWER[7] = (byte)((_sr7Param.ExPowerDbm * 100) / 256);
								SET_ANTENNAPORT_POWER[8] = (byte)((_sr7Param.ExPowerDbm * 100) % 256);
								SET_ANTENNAPORT_POWER[9] = (byte)((_sr7Param.ExPowerDbm * 100) / 256);
								SET_ANTENNAPORT_POWER[10] = (byte)((_sr7Param.ExPowerDbm * 100) % 256);
							} else {
								// _pow is in the same units as ExPowerDbm * 100 / 10; _pow 150
								// gives 1500, written as bytes 5 and 220.
								SET_ANTENNAPORT_POWER[7] = (byte)(_pow * 10 / 256);
								SET_ANTENNAPORT_POWER[8] = (byte)(_pow * 10 % 256);
								SET_ANTENNAPORT_POWER[9] = (byte)(_pow * 10 / 256);
								SET_ANTENNAPORT_POWER[10] = (byte)(_pow * 10 % 256);
							}
							_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(SET_ANTENNAPORT_POWER), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
						}
						else
						{
							// Everything is released and _device is nulled, so the next pass
							// retries after the 3 s wait.
							_notifyCharacteristic = null;
							_writeCharacteristic = null;
							if (_service != null)
								_service.Dispose();
							if (_device != null)
								_device.Dispose();
							_device = null;
						}
					}
				}
				else if (_polling) {
					// Sent on each pass while connected and polling, about every 100 ms.
					_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(GET_TAGDATA), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);


				}
				// Entries are compared by tick count against PersistTime; keys are collected first
				// because a Hashtable cannot be changed while it is enumerated.
				if (_tagList.Count > 0) {
					List<string> expiredTags = new List<string>();
					foreach (var key in _tagList.Keys) {
						if (Environment.TickCount - (int)_tagList[key] > _param.PersistTime)
							expiredTags.Add((string)key);
					}
					foreach (var key in expiredTags) {
						_tagList.Remove(key);
					}
				}
				// Retries while disconnected wait 3 s, and connected passes wait 100 ms; neither
				// sleeps once a stop is requested.
				if (!_liveThreadStop && _device == null) {
					Thread.Sleep(3000);
				}
				else if (!_liveThreadStop) {
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// 受信データ解析
		/// </summary>
		void onValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args) {
			// Same frame parsing as the handler attached in liveCheck: tag frames raise FINDTAG,
			// and trigger event frames toggle inventory.
			byte[] bytes = args.CharacteristicValue.ToArray();
			lock (_receiveData) {
				_receiveData.AddRange(bytes);
				bool skip = true;
				while (skip) {
					skip = false;
					int len;
					for (len = 0; len < _receiveData.Count - 1; len++) {
						if (_receiveData[len] == 0x0d && _receiveData[len + 1] == 0x0a) {
							skip = true;
							break;
						}
					}
					if (skip) {
						if (len > 7 && _receiveData[4] == 0xe1) {
							int cnt = _receiveData[7];
							int offset = 8;
							for (int i = 0; i < cnt; i++) {
								if (offset >= _receiveData.Count)
									break;
								int blockLen = _receiveData[offset];
								if (blockLen < 4 || offset + blockLen >= _receiveData.Count)
									break;
								string tagid = "";
								for (int j = 0; j < blockLen - 2; j++)
									tagid += _receiveData[offset + j + 1].ToString("X02");
								float rssi = -(65535 - (_receiveData[offset + blockLen - 1] * 256 + _receiveData[offset + blockLen])) / 10.0f;
								if (rssi > -150) {
									Console.WriteLine("OK " + tagid + "," + rssi.ToString());
									_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagid.Substring(4), _param.ReaderNumber, 0, 0, rssi));
								} else {
									Console.WriteLine("NG " + tagid + "," + rssi.ToString());
								}
								offset += blockLen + 1;
							}
						} else if (len > 4 && _receiveData[4] == 0xe6 && _param.EnableTrigger) {
							// イベント
							_triggerPolling = !_triggerPolling;
							if (_triggerPolling)
								_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(START_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
							else
								_writeCharacteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(STOP_INVENTORY), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithResponse);
						}
						_receiveData.RemoveRange(0, len + 2);
					}
				}
			}
		}
	}
}
