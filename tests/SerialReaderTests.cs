using System;
using ReaderLibrary;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each COM reader against the device stand-in on a pty linked as COM&lt;n&gt; in the working folder (the test
	/// command preloads stubs/native/bin/libptyserial.so for the modem lines), as the Collector starts it.
	/// </summary>
	[Collection("devices")]
	public class SerialReaderTests
	{
		const string Tag1 = "E2000000000000000000AB01";
		const string Tag2 = "E2000000000000000000AB02";

		static Device Serial(int com, string arguments)
		{
			string[] parts = arguments.Split(new[] { ' ' }, 2);
			return new Device(parts[0] + " --com COM" + com + " --link-dir " + Environment.CurrentDirectory + " " + parts[1]);
		}

		/// <summary>Connected, each tag found, then Disconnected on Stop.</summary>
		static void Run(READER_PRODUCT product, int com, string device, params string[] expected)
		{
			using (Serial(com, device))
			using (ReaderRun run = new ReaderRun(product, comPort: com))
			{
				run.ExpectTags(expected);
				run.Reader.Stop();
				run.Next(TagEventArgs.EventType.DISCONNECTED);
			}
		}

		/// <summary>The tag found; stopped and started again, the reader sets the device up anew (Connected).</summary>
		static void Restarts(READER_PRODUCT product, int com, string device, string tag)
		{
			using (Serial(com, device))
			using (ReaderRun run = new ReaderRun(product, comPort: com))
			{
				run.ExpectTags(tag);
				run.Restart();
				run.SkipTo(TagEventArgs.EventType.DISCONNECTED);
				run.Next(TagEventArgs.EventType.CONNECTED);
			}
		}

		[Theory]
		[InlineData(READER_PRODUCT.JT250, 31, "LF")]
		[InlineData(READER_PRODUCT.JT7720, 32, "LF")]
		[InlineData(READER_PRODUCT.AT870, 33, "LF")]
		[InlineData(READER_PRODUCT.DHT126S, 34, "CR")]
		[InlineData(READER_PRODUCT.DOTR, 35, "LF")]
		[InlineData(READER_PRODUCT.MASPRO, 36, "LF")]
		[InlineData(READER_PRODUCT.BHT1281, 37, "LF")]
		[InlineData(READER_PRODUCT.IB02, 38, "CR")]
		public void LineReaders(READER_PRODUCT product, int com, string eol)
		{
			Run(product, com, "line --eol " + eol + " " + Tag1 + " " + Tag2, Tag1, Tag2);
		}

		[Fact]
		public void TranX2()
		{
			Run(READER_PRODUCT.AMBReader, 39, "line --eol CRLF AAAAA123456BBBBBBBBBBBBBB AAAAA654321BBBBBBBBBBBBBB", "123456", "654321");
			// A tag no longer read is reported lost after the persist time.
			using (Serial(39, "line --eol CRLF AAAAA123456BBBBBBBBBBBBBB"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.AMBReader, comPort: 39))
			{
				run.ExpectTags("123456");
				Assert.Equal("123456", run.Lost());
			}
		}

		[Fact]
		public void MarsonMr11a7()
		{
			Run(READER_PRODUCT.MR11A7, 40, "line --eol CRLF 01,02," + Tag1 + " 01,02," + Tag2, Tag1, Tag2);
		}

		[Fact]
		public void AtidReaders()
		{
			Run(READER_PRODUCT.Blaster, 41, "atid " + Tag1 + " " + Tag2, Tag1, Tag2);
		}

		[Fact]
		public void Asi4300()
		{
			Run(READER_PRODUCT.ASI4300, 42, "asi 0102030405060708 1112131415161718", "0102030405060708", "1112131415161718");
			Restarts(READER_PRODUCT.ASI4300, 42, "asi 0102030405060708", "0102030405060708");
		}

		[Fact]
		public void TakayaTr3()
		{
			Run(READER_PRODUCT.TR3, 43, "tr3 0102030405060708 1112131415161718", "0102030405060708", "1112131415161718");
			Restarts(READER_PRODUCT.TR3, 43, "tr3 0102030405060708", "0102030405060708");
		}

		[Fact]
		public void TakayaUtr()
		{
			Run(READER_PRODUCT.UTR_SUN, 44, "takaya " + Tag1 + ":1 " + Tag2 + ":2", Tag1 + ":1", Tag2 + ":2");
		}

		[Fact]
		public void TakayaSensorPolling()
		{
			// A C2EW temperature tag: its data byte 0x50 is 80 - 45 = 35 degrees.
			using (Serial(50, "takaya " + Tag1 + ":1:-50:50"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.UTR_SUN, comPort: 50))
			{
				run.ExpectTags(Tag1);
				TagEventArgs reading = run.SensorData(() => ((TAKAYA)run.Reader).SensorPollingStart(
					ReaderLibrary.Sensor.SensorTag.GetSensorTag(Tag1, "E201E0000000"), "Temperature"));
				Assert.Equal(Tag1, reading.TagID);
				Assert.Equal("35", reading.SensorData);
			}
		}

		[Fact]
		public void Hum1900Usb()
		{
			Run(READER_PRODUCT.HUM1900, 45, "hum1900 " + Tag1 + ":1 " + Tag2 + ":2", Tag1 + ":1", Tag2 + ":2");
		}

		[Fact]
		public void DensoUr30()
		{
			Run(READER_PRODUCT.UR30, 46, "ur30 " + Tag1 + " " + Tag2, Tag1, Tag2);
		}

		[Fact]
		public void Baltech()
		{
			Run(READER_PRODUCT.BALTECH, 48, "baltech 04A1B2C3 04D4E5F6", "04A1B2C3", "04D4E5F6");
		}
	
		[Fact]
		public void AsiKeybox()
		{
			// The key box logs to C:\keybox.log: under MONO_IOMAP that is the folder "C:" in the working folder.
			System.IO.Directory.CreateDirectory("C:");
			Run(READER_PRODUCT.ASIKEY, 51, "asi 0102030405060708", "0102030405060708");
		}

		[Fact]
		public void Cr310dSensorRecord()
		{
			// A frame too short for its fields is dropped; then human body 1, speed 44, GPS speed 0 and code 1234:
			// a CSV record with the time between.
			using (Serial(52, "cr310d 0001 0001002C000000001234"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.CR310D, comPort: 52))
			{
				run.Next(TagEventArgs.EventType.CONNECTED);
				string record = run.Next(TagEventArgs.EventType.FINDTAG).TagID;
				Assert.StartsWith("1234,", record);
				Assert.EndsWith(",0,0,44,1,0,0,0", record);
			}
		}
	
		[Fact]
		public void NecMultiReader()
		{
			using (Serial(47, "mrfid " + Tag1 + " " + Tag2))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.MRFID, comPort: 47))
			{
				run.ExpectTags(Tag1, Tag2);
				// Past an empty poll (no tag left), nothing more is found before Stop.
				System.Threading.Thread.Sleep(3000);
				run.Reader.Stop();
				run.Next(TagEventArgs.EventType.DISCONNECTED);
			}
		}
	
		[Fact]
		public void AtidSensorPolling()
		{
			// A Farsens Zygos tag (product 17 in its EPC): the word after AA00 is little-endian 0x1234 = 4660.
			const string zygos = "000000000011000000000001";
			using (Serial(53, "atid " + zygos + ":1:-50:AA0034120000"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.Blaster, comPort: 53))
			{
				run.ExpectTags(zygos);
				TagEventArgs reading = run.SensorData(() => ((Atid2)run.Reader).SensorPollingStart(
					ReaderLibrary.Sensor.SensorTag.GetSensorTag(zygos, "E28280012000AAAA"), "Zygos V4"));
				Assert.Equal(zygos, reading.TagID);
				Assert.Equal("4660", reading.SensorData);
			}
		}
	}
}
