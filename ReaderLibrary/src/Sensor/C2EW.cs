/*
 * Reads a temperature-only sensor tag. The temperature is the first byte of the hex data minus 45:
 * for example, "46" gives 70 - 45 = 25 °C. The registered range is -55 to 120 with one decimal.
 */
using System;
using System.Collections.Generic;

namespace ReaderLibrary.Sensor {
	public class C2EW : SensorTag {
		public C2EW( string epc, string tid ) {
			EPC = epc;
			TID = tid;
			_productName = "C2EW";
			_properties.Add(
				"Temperature",
				new ValueProperty[] {
					new ValueProperty( "温度", "℃", (decimal)(1200 * 0.1), (decimal)(-550 * 0.1), 1 )
				}
			);
		}

		public override Boolean CanLEDBlink() {
			return false;
		}


		public override String GetProductName() {
			return _productName;
		}


		public override String[] GetSensorNames() {
			return new String[] {
				"Temperature",
			};
		}

		public override List<Double> GetSensorValues( String sensorName, String data ) {
			List<Double> retList = new List<Double>();

			byte[] byteData = stringToBytes( data );

			// Only byte 0 is read, and sensorName is ignored. Empty data has no byte 0 and throws.
			double temp = byteData[0] - 45.0F;

			retList.Add( temp );

			return retList;
		}

		public override SensorTag.ValueProperty[] GetValueProperties( string sensorName ) {
			return _properties[ sensorName ];
		}

	}
}
