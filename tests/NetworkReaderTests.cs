using ReaderLibrary;
using Xunit;

namespace Tests
{
	/// <summary>Each LAN reader against the device stand-in on loopback, as the Collector starts it.</summary>
	[Collection("devices")]
	public class NetworkReaderTests
	{
		const string Tag1 = "E2000000000000000000AB01";
		const string Tag2 = "E2000000000000000000AB02";

		/// <summary>Connected and each tag found; then Stop, or the device closing, raises Disconnected.</summary>
		static void Run(READER_PRODUCT product, string device, bool deviceCloses, string ipAddress, int streamPort, params string[] expected)
		{
			using (Device standIn = new Device(device))
			using (ReaderRun run = new ReaderRun(product, ipAddress: ipAddress, streamPort: streamPort))
			{
				run.ExpectTags(expected);
				if (deviceCloses)
					standIn.Dispose();
				else
					run.Reader.Stop();
				// Either way, the very next queued event must be DISCONNECTED; a FINDTAG still
				// queued ahead of it fails the test.
				run.Next(TagEventArgs.EventType.DISCONNECTED);
			}
		}

		/// <summary>A reader whose device goes away is reported, and connected again when it comes back.</summary>
		static void Reconnects(READER_PRODUCT product, string device, string tag, string deviceAgain, string tagAgain)
		{
			using (ReaderRun run = new ReaderRun(product, ipAddress: "127.0.0.1"))
			{
				using (new Device(device))
					run.ExpectTags(tag);
				run.Next(TagEventArgs.EventType.DISCONNECTED);
				using (new Device(deviceAgain))
					run.ExpectTags(tagAgain);
			}
		}

		[Fact]
		public void AlienSmartReader()
		{
			Run(READER_PRODUCT.SmartReader, "alien --tcp 23 " + Tag1 + " " + Tag2, false, "127.0.0.1", 0, Tag1, Tag2);
			// The reader closing its connection ends the wait for a reply.
			Run(READER_PRODUCT.SmartReader, "alien --tcp 23 " + Tag1, true, "127.0.0.1", 0, Tag1);
		}

		[Fact]
		public void Magellan()
		{
			Run(READER_PRODUCT.MAGELLAN, "magellan --tcp 8023 ABCD0001 ABCD0002", false, "127.0.0.1", 0, "ABCD0001", "ABCD0002");
			// Started again right after a stop, it reconnects and reads.
			using (new Device("magellan --tcp 8023 ABCD0001"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.MAGELLAN, ipAddress: "127.0.0.1"))
			{
				run.ExpectTags("ABCD0001");
				// Restart can leave a DISCONNECTED and more FINDTAGs from the first session
				// queued, so SkipTo drops everything up to the new CONNECTED.
				run.Restart();
				run.SkipTo(TagEventArgs.EventType.CONNECTED);
				Assert.Equal("ABCD0001", run.Next(TagEventArgs.EventType.FINDTAG).TagID);
			}
		}

		[Fact]
		public void SecurityLocker()
		{
			Run(READER_PRODUCT.CIDSReader, "cids --tcp 1024 0102030405060708:3 1112131415161718:4", true, "127.0.0.1", 0,
				"0102030405060708:3", "1112131415161718:4");
		}

		[Fact]
		public void ManicaWifi()
		{
			Run(READER_PRODUCT.MANICA_WIFI, "line --tcp 7722 " + Tag1 + " " + Tag2, true, "127.0.0.1", 0, Tag1, Tag2);
		}

		[Fact]
		public void SickRfu630()
		{
			Run(READER_PRODUCT.RFU630, "rfu630 --tcp 2111 --tcp 2112 " + Tag1 + ":1 " + Tag2 + ":3", false, "127.0.0.1", 0, Tag1 + ":1", Tag2 + ":3");
			Reconnects(READER_PRODUCT.RFU630, "rfu630 --tcp 2111 --tcp 2112 " + Tag1 + ":1", Tag1 + ":1", "rfu630 --tcp 2111 --tcp 2112 " + Tag2 + ":3", Tag2 + ":3");
		}

		[Fact]
		public void OmronV780()
		{
			Run(READER_PRODUCT.V780, "v780 --tcp 502 " + Tag1 + " " + Tag2, false, "127.0.0.1", 0, Tag1, Tag2);
		}

		[Fact]
		public void KeyenceSr5000()
		{
			Run(READER_PRODUCT.SR5000, "sr5000 --tcp 9004 CODE-0001 CODE-0002", true, "127.0.0.1", 9004, "CODE-0001", "CODE-0002");
		}

		[Fact]
		public void AlienGateStream()
		{
			// The variable is process-wide and stays set for later tests. The "devices" collection
			// keeps these tests from running in parallel.
			System.Environment.SetEnvironmentVariable("ALIEN_NOTIFY_HOST", "127.0.0.1");
			Run(READER_PRODUCT.ALR9990_GATEA, "alien --tcp 23 " + Tag1 + ":1 " + Tag2 + ":2", false, "127.0.0.1", 7798, Tag1 + ":1", Tag2 + ":2");
		}

		[Fact]
		public void AlienNotify()
		{
			System.Environment.SetEnvironmentVariable("ALIEN_NOTIFY_HOST", "127.0.0.1");
			Run(READER_PRODUCT.ALR9900, "alien --tcp 23 " + Tag1 + " " + Tag2, false, "127.0.0.1", 0, Tag1, Tag2);
		}

		[Fact]
		public void PanasonicUhf()
		{
			Run(READER_PRODUCT.U1600, "line --tcp 3000 " + Tag1 + ",1 " + Tag2 + ",2", false, "127.0.0.1", 0, Tag1 + ":1", Tag2 + ":2");
			Reconnects(READER_PRODUCT.U1600, "line --tcp 3000 " + Tag1 + ",1", Tag1 + ":1", "line --tcp 3000 " + Tag2 + ",2", Tag2 + ":2");
		}

		[Fact]
		public void MasproLan()
		{
			Run(READER_PRODUCT.MASPRO_6P, "http --tcp 8780 " + Tag1 + " " + Tag2, false, "127.0.0.1:8780", 0, Tag1, Tag2);
		}
	
		[Fact]
		public void ImpinjRevolution()
		{
			Run(READER_PRODUCT.REVOLUTION, "line --tcp 5084 " + Tag1 + ",1,-50 " + Tag2 + ",2,-60", false, "127.0.0.1", 0, Tag1 + ":1", Tag2 + ":2");
			Reconnects(READER_PRODUCT.REVOLUTION, "line --tcp 5084 " + Tag1 + ",1,-50", Tag1 + ":1", "line --tcp 5084 " + Tag2 + ",2,-60", Tag2 + ":2");
		}

		[Fact]
		public void ImpinjXspanDirection()
		{
			Run(READER_PRODUCT.XSPAN, "line --tcp 5084 " + Tag1 + ",3 " + Tag2 + ",4", false, "127.0.0.1", 0, Tag1 + ":3", Tag2 + ":4");
		}
	
		[Fact]
		public void Alpha312()
		{
			Run(READER_PRODUCT.A312, "line --tcp 20058 --repeat 1 " + Tag1 + ",1,-50 " + Tag2 + ",2,-60", false, "127.0.0.1", 0, Tag1 + ":1", Tag2 + ":2");
			// Stop closes the link to the reader: the stand-in, which ends with its first connection, exits.
			using (Device standIn = new Device("line --tcp 20058 --once --repeat 1 " + Tag1 + ",1,-50"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.A312, ipAddress: "127.0.0.1"))
			{
				run.ExpectTags(Tag1 + ":1");
				run.Reader.Stop();
				Assert.True(standIn.Exits(10), "the link stayed open");
			}
		}
	
		[Fact]
		public void ImpinjSensorPolling()
		{
			// A C2EW temperature tag whose TID word read gives 0x50: 80 - 45 = 35 degrees.
			using (new Device("line --tcp 5084 --repeat 1 " + Tag1 + ",1,-50,,50"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.REVOLUTION, ipAddress: "127.0.0.1"))
			{
				run.ExpectTags(Tag1 + ":1");
				TagEventArgs reading = run.SensorData(() => ((Revolution)run.Reader).SensorPollingStart(
					ReaderLibrary.Sensor.SensorTag.GetSensorTag(Tag1, "E201E0000000"), "Temperature"));
				Assert.Equal(Tag1, reading.TagID);
				Assert.Equal("35", reading.SensorData);
			}
		}
	}
}
