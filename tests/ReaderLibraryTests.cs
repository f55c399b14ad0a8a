using System;
using System.Collections.Generic;
using ReaderLibrary;
using ReaderLibrary.Sensor;
using Xunit;

namespace Tests
{
	public class ReaderLibraryTests
	{
		[Fact]
		public void EveryOfferedDeviceGetsItsReaderClass()
		{
			// Device ID (as the Collector's device list offers it) -> driver class.
			var expected = new Dictionary<int, Type>
			{
				{ 2, typeof(AlienReader) }, { 3, typeof(PanasonicHandy) }, { 4, typeof(JT7720Handy) }, { 5, typeof(PanaReader) },
				{ 6, typeof(AT870Handy) }, { 9, typeof(MagellanReader) }, { 10, typeof(ASI4300) }, { 11, typeof(CR310D) },
				{ 12, typeof(MRFID) }, { 13, typeof(CIDSReader) }, { 14, typeof(AMBReader) }, { 15, typeof(ASIKEY) },
				{ 18, typeof(ACR122) }, { 19, typeof(ALRReader) }, { 20, typeof(DHT126S) }, { 21, typeof(FeliCaReader) },
				{ 22, typeof(PanasonicHandy) }, { 23, typeof(PanasonicHandy) }, { 24, typeof(DOTRReader) }, { 25, typeof(Revolution) },
				{ 26, typeof(UR_20) }, { 27, typeof(AT870Handy) }, { 28, typeof(AT870Handy) }, { 29, typeof(AT870Handy) },
				{ 30, typeof(AT870Handy) }, { 31, typeof(ACR1251) }, { 32, typeof(BALTECH) }, { 33, typeof(Sampo) },
				{ 34, typeof(Atid2) }, { 35, typeof(Atid2) }, { 36, typeof(Sampo) }, { 37, typeof(UR30) }, { 38, typeof(Sobal) },
				{ 39, typeof(Atid2) }, { 40, typeof(Maspro) }, { 41, typeof(Revolution) }, { 42, typeof(ALRReader) },
				{ 43, typeof(BHT1281) }, { 44, typeof(ATM2000) }, { 45, typeof(CIR215) }, { 46, typeof(HUM1900) },
				{ 47, typeof(HUM1900) }, { 48, typeof(TR3) }, { 49, typeof(CIR215) }, { 50, typeof(CIR415) }, { 51, typeof(TAKAYA) },
				{ 52, typeof(ManicaWifi) }, { 53, typeof(Maspro) }, { 54, typeof(MasproHttp) }, { 55, typeof(MasproHttp) },
				{ 56, typeof(A312) }, { 57, typeof(RFU630) }, { 61, typeof(MR11A7) }, { 62, typeof(V780) },
			};
			// The runtime type must equal the listed class exactly; a subclass would fail. Several
			// IDs share one class, and IDs absent from the map are not checked.
			foreach (var pair in expected)
				Assert.True(pair.Value == ReaderBase.GetReaderDefaultSetting((READER_PRODUCT)pair.Key).GetType(), "device " + pair.Key);
			// This product has no reader class, so the factory returns null.
			Assert.Null(ReaderBase.GetReaderDefaultSetting(READER_PRODUCT.TIR2450H));
		}

		[Fact]
		public void SensorTagsDecodeTheirValues()
		{
			SensorTag c2ew = SensorTag.GetSensorTag("E1", "E201E0000000");
			Assert.IsType<C2EW>(c2ew);
			Assert.Equal(new List<double> { 35 }, c2ew.GetSensorValues("Temperature", "50"));

			SensorTag asygn = SensorTag.GetSensorTag("E2", "E283A117000000");
			Assert.Equal("AS3211.7", asygn.GetProductName());
			List<double> a = asygn.GetSensorValues("Temperature", "2005210000000000000000000000");
			// The expected value is computed from the formula itself and compared to 6 decimal
			// places.
			Assert.Equal(-0.3564 * (0x100 + 4758.7 / 8.0) + 242.0, a[0], 6);
			Assert.Equal(5, a[1]);

			// Another test's Zygos tag uses this same TID. Only the EPC, 0x10 here where that one
			// has 0x11, selects Cyclon-RM.
			SensorTag farsens = SensorTag.GetSensorTag("000000000010000000000000", "E28280012000AAAA");
			Assert.Equal("Cyclon-RM", farsens.GetProductName());
			List<double> f = farsens.GetSensorValues("Cyclon V3", "AA0088131027F503");
			Assert.Equal(1013, f[0]);
			Assert.Equal(50, f[1], 6);
			Assert.Equal(25, f[2], 6);
			// The names come in the order of the three values above: absolute pressure, humidity,
			// temperature.
			Assert.Equal(new[] { "絶対圧力", "湿度", "温度" }, Array.ConvertAll(farsens.GetValueProperties("Cyclon V3"), p => p.NAME));
			// With the same middle bytes but other first and last bytes, the frame yields no
			// values at all.
			Assert.Empty(farsens.GetSensorValues("Cyclon V3", "0000881310270000"));

			SensorTag lapis = SensorTag.GetSensorTag("E4", "E2833805000000");
			Assert.Equal("MR7930", lapis.GetProductName());
			Assert.Equal(5.0, lapis.GetSensorValues("静電容量", "01F4000000")[0], 6);
			// Only the last byte differs from the previous frame, yet it moves the result from 5.0
			// to 184/24.
			Assert.Equal(184.0 / 24.0, lapis.GetSensorValues("静電容量", "01F4000040")[0], 6);
		}
	}
}
