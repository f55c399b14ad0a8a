/*
 * Decodes readings from one family of sensor tags. The constructor picks a product from three TID
 * characters and registers the value ranges of each sensor group. GetSensorNames maps the product
 * to its group names, and GetSensorValues turns a hex reading into a temperature and a second raw
 * channel.
 */
using System;
using System.Collections.Generic;

namespace ReaderLibrary.Sensor {
	public class ASYGN : SensorTag {
		public ASYGN( string epc, string tid ) {
			EPC = epc;
			TID = tid;

			// Characters 5 to 7 of the TID select the product, so the TID needs at least 8
			// characters. An unlisted code leaves the product name null, and GetSensorNames then
			// returns null.
			switch ( tid.Substring( 5, 3 ) ) {
				case "117":
					this._productName = "AS3211.7";
					break;
				case "133":
					this._productName = "AS3213.3";
					break;
				case "134":
					this._productName = "AS3213C.4";
					break;
				case "135":
					this._productName = "AS3213S.5";
					break;
			}
			this._properties.Add(
				"Temperature",
				new ValueProperty[] {
					new ValueProperty( "温度", "℃", (decimal)(1000 * 0.1), (decimal)(-300 * 0.1), 1 )
				}
			);
			this._properties.Add(
				"LIGHT",
				new ValueProperty[] {
					new ValueProperty( "温度", "℃", (decimal)(1000 * 0.1), (decimal)(-300 * 0.1), 1 ),
					new ValueProperty( "照度", "lx", (decimal)(100000 * 0.1), (decimal)(0 * 0.1), 0 )
				}
			);
			this._properties.Add(
				"MOTION",
				new ValueProperty[] {
					new ValueProperty( "温度", "℃", (decimal)(1000 * 0.1), (decimal)(-300 * 0.1), 1 ),
					new ValueProperty( "加速度", "", (decimal)(100000 * 0.1), (decimal)(0 * 0.1), 0 )
				}
			);
		}

		public override Boolean CanLEDBlink() {
			return false;
		}

		public override String GetProductName() {
			return this._productName;
		}

		public override String[] GetSensorNames() {
			String[] ret = null;

			switch ( this._productName ) {
				case "AS3211.7":
					ret = new String[] { "Temperature" };
					break;
				case "AS3213.3":
					ret = new String[] { "LIGHT", "STRAIN" };
					break;
				case "AS3213C.4":
					ret = new String[] { "MOTION" };
					break;
				case "AS3213S.5":
					ret = new String[] { "STRAIN" };
					break;
			}

			return ret;
		}

		public override List<Double> GetSensorValues( String sensorName, String data ) {
			List<Double> retList = new List<Double>();
			byte[] byteData = stringToBytes( data );

			// Bytes 12 and 13 hold a correction term, so 28 hex characters are needed. Shorter
			// data yields an empty list.
			if ( byteData.Length >= 14 ) {
				// Bit 0x20 of byte 2 marks a temperature. For example, with bytes 2-3 = 0x20 0x64
				// and bytes 12-13 = 0: wt0 = 4758.7, wt = 100 + 594.84 = 694.84, and the
				// temperature is -0.3564 × 694.84 + 242 ≈ -5.64.
				if ( ( byteData[2] & 0x20 ) != 0 ) {
					double wt0 = 4758.7 - ( ( byteData[12] & 0x1F ) * 0x100 + byteData[13] );
					double wt = ( byteData[2] & 0x1F ) * 0x100 + byteData[3] + wt0 / 8.0;
					retList.Add( -0.3564 * wt + 242.0 );
				}
				// Bit 0x20 of byte 0 marks the second channel, which is returned as its raw 13-bit
				// value. Each entry is added only when its flag is set, so a one-element list may
				// hold either value. sensorName is not used.
				if ( ( byteData[0] & 0x20 ) != 0 ) {
					retList.Add( ( byteData[0] & 0x1F ) * 0x100 + byteData[1] );
				}
			}

			return retList;
		}

		public override SensorTag.ValueProperty[] GetValueProperties( string sensorName ) {
			return this._properties[ sensorName ];
		}
	}
}
