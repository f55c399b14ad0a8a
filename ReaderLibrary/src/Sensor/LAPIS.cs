/*
 * Decodes capacitance readings from a sensor tag and keeps a separate copy of its setting bytes,
 * whose range bit can be read and changed. SetSettingData must be called before GetSettingData,
 * GetRange or SetRange, because all three read that copy.
 */
using System;
using System.Collections.Generic;

namespace ReaderLibrary.Sensor {
	public class LAPIS : SensorTag {
		private byte[] settingData;
		public LAPIS( string epc, string tid ) {
			EPC = epc;
			TID = tid;

			// The factory sends only TIDs whose character 7 is 5 or 6 to this class. Any other
			// value leaves the product name null.
			switch ( tid.Substring( 7, 1 ) ) {
				case "5":
					this._productName = "MR7930";
					break;
				case "6":
					this._productName = "MR793200";
					break;
			}
			this._properties.Add(
				"静電容量",
				new ValueProperty[] {
					new ValueProperty("静電容量", "pF", (decimal)(400 * 0.1), (decimal)(0 * 0.01), 3)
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
			return new String[] { "静電容量" };
		}

		public override List<Double> GetSensorValues( String sensorName, String data ) {

			byte[] byteData = stringToBytes( data );
			// The low nibble of byte 0 and byte 1 form a 12-bit count in 0.01 pF steps: for
			// example, 0x01 0x2C is 300, or 3.0 pF. With the range bit of byte 4 set, this becomes
			// (105 + 9) / (29 - 3) ≈ 4.38 pF.
			double cap = ( ( byteData[ 0 ] & 0x0F ) * 0x100 + byteData[ 1 ] ) * 10.0 / 1000.0;

			if ( ( byteData[ 4 ] & 0x40 ) != 0 /* range */) {
				cap = ( 35 * cap + 9 ) / ( 29 - cap );
			}
			return new List<Double>() { cap };
		}

		public override SensorTag.ValueProperty[] GetValueProperties( string sensorName ) {
			return _properties[ sensorName ];
		}
		public void SetSettingData( String data ) {
			this.settingData = stringToBytes( data );
		}
		public String GetSettingData() {
			String ret = "";

			foreach ( byte b in settingData ) {
				ret += b.ToString( "X2" );
			}
			return ret;
		}

		public Boolean GetRange() {
			return ( this.settingData[ 0 ] & 0x40 ) != 0;
		}

		public void SetRange( Boolean high ) {
			if ( high ) {
				this.settingData[ 0 ] |= 0x40;
			} else {
				// 0xBF clears only bit 0x40 and leaves the other setting bits unchanged.
				this.settingData[ 0 ] &= 0xBF;
			}
		}
	}
}
