using System;
using ReaderLibrary;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Readers behind vendor libraries, through the stand-ins in stubs/ (native winscard, spapi and Rfidts, and the
	/// managed SDKs), which reach the device stand-in on loopback.
	/// </summary>
	[Collection("devices")]
	public class LibraryReaderTests
	{
		const string Tag1 = "E2000000000000000000AB01";
		const string Tag2 = "E2000000000000000000AB02";

		static void Run(READER_PRODUCT product, string device, int comPort, params string[] expected)
		{
			using (new Device(device))
			using (ReaderRun run = new ReaderRun(product, comPort: comPort))
			{
				run.ExpectTags(expected);
				// After Stop, the very next event must be DISCONNECTED, with no further tag in
				// between.
				run.Reader.Stop();
				run.Next(TagEventArgs.EventType.DISCONNECTED);
			}
		}

		[Theory]
		[InlineData(READER_PRODUCT.ACR122, "ACS ACR122U PICC Interface 0")]
		[InlineData(READER_PRODUCT.PASORI, "Sony FeliCa Port/PaSoRi 3.0")]
		[InlineData(READER_PRODUCT.ACR1251, "ACS ACR1251 1S CL Reader PICC 0")]
		[InlineData(READER_PRODUCT.CIR215, "AB Circle CIR215 CL 0")]
		[InlineData(READER_PRODUCT.CIR415, "AB Circle CIR415 PICC 0")]
		public void PcscCardReaders(READER_PRODUCT product, string readerName)
		{
			Run(product, "pcsc --tcp 4335 --reader \"" + readerName + "\" 04A1B2C3", 0, "04A1B2C3");
		}

		[Fact]
		public void NordicSampo()
		{
			Run(READER_PRODUCT.SAMPO, "line --tcp 4333 --repeat 1 " + Tag1 + ",1,-50 " + Tag2 + ",1,-60", 0, Tag1, Tag2);
		}

		[Fact]
		public void Sobal()
		{
			Run(READER_PRODUCT.SOBAL, "line --tcp 4336 " + Tag1 + " " + Tag2, 0, Tag1, Tag2);
		}

		[Fact]
		public void DensoTableScanner()
		{
			Run(READER_PRODUCT.UR20, "line --tcp 4337 " + Tag1 + " " + Tag2, 1, Tag1, Tag2);
			// A reader that goes away is reported.
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.UR20, comPort: 1))
			{
				// The device closes while the reader is still started, and the run must still
				// report DISCONNECTED.
				using (new Device("line --tcp 4337 " + Tag1))
					run.ExpectTags(Tag1);
				run.Next(TagEventArgs.EventType.DISCONNECTED);
			}
		}

		[Fact]
		public void Psrwu9000()
		{
			using (new Device("line --com COM49 --link-dir " + Environment.CurrentDirectory + " " + Tag1 + ",0 " + Tag2 + ",1"))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.PSRWU9000, comPort: 49))
			{
				run.ExpectTags(Tag1, Tag2);
			}
		}
	
		[Fact]
		public void Bu01BluetoothLe()
		{
			// This test shares port 4334 with Sr7BluetoothLe. The shared "devices" collection
			// keeps them from running at the same time.
			using (new Device("bu01 --tcp 4334 " + Tag1 + " " + Tag2))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.BU01, ipAddress: "0A:1B:2C:3D:4E:5F"))
			{
				run.ExpectTags(Tag1, Tag2);
				run.Reader.Stop();
				// SkipTo passes over any events before DISCONNECTED, unlike Next.
				run.SkipTo(TagEventArgs.EventType.DISCONNECTED);
			}
		}
	
		[Fact]
		public void Sr7BluetoothLe()
		{
			using (new Device("sr7 --tcp 4334 " + Tag1 + " " + Tag2))
			using (ReaderRun run = new ReaderRun(READER_PRODUCT.SR7, ipAddress: "0A:1B:2C:3D:4E:5F"))
			{
				run.ExpectTags(Tag1, Tag2);
				run.Reader.Stop();
				run.SkipTo(TagEventArgs.EventType.DISCONNECTED);
			}
		}
	}
}
