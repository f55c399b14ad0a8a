/*
 * Base for the sensor tag decoders. GetSensorTag chooses the subclass from the TID prefix, each
 * subclass fills _properties in its constructor, and the shared stringToBytes turns hex text into
 * bytes for decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReaderLibrary.Sensor {
	public abstract class SensorTag {
		public class ValueProperty {
			public String NAME;
			public String UNIT;
			public decimal MAX_VALUE;
			public decimal MIN_VALUE;
			public int DECIMAL_COUNT;

			public ValueProperty( String nAME, String uNIT, decimal mAX_VALUE, decimal mIN_VALUE, int dECIMAL_COUNT ) {
				this.NAME = nAME;
				this.UNIT = uNIT;
				this.MAX_VALUE = mAX_VALUE;
				this.MIN_VALUE = mIN_VALUE;
				this.DECIMAL_COUNT = dECIMAL_COUNT;
			}
		}
		public String EPC;
		public String TID;
		protected String _productName;
		/// <summary>
		/// The dictionary is keyed by sensor name. Each name can be added only once, because Add
		/// throws on a duplicate key.
		/// </summary>
		protected Dictionary<String, ValueProperty[]> _properties = new Dictionary<string, ValueProperty[]>();

		public abstract ValueProperty[] GetValueProperties( String sensorName );
		public abstract Boolean CanLEDBlink();
		public abstract String GetProductName();
		public abstract String[] GetSensorNames();
		public abstract List<Double> GetSensorValues( String sensorName, String data );

		public static SensorTag GetSensorTag( String epc, String tid ) {
			SensorTag sensorTag = null;
			// No prefix is the start of another, so the order of the checks does not change the
			// result. An unmatched TID returns null.
			if ( tid.StartsWith( "E28280012000" ) ) {
				sensorTag = new Farsens( epc, tid );
			} else if ( tid.StartsWith( "E283A" ) ) {
				sensorTag = new ASYGN( epc, tid );
			} else if ( tid.StartsWith( "E2833805" ) || tid.StartsWith( "E2833806" ) ) {
				sensorTag = new LAPIS( epc, tid );
			} else if ( tid.StartsWith( "E201E" ) ) {
				sensorTag = new C2EW( epc, tid );
			}
			return sensorTag;
		}
		protected byte[] stringToBytes( String str ) {
			List<byte> bytesList = new List<byte>();

			// Each pair of hex characters becomes one byte: for example, "0A1F" gives 0x0A, 0x1F.
			// A trailing odd character is dropped, and a non-hex pair throws FormatException.
			for ( int i = 0 ; i < str.Length / 2 ; i++ ) {
				bytesList.Add( Convert.ToByte( str.Substring( i * 2, 2 ), 16 ) );
			}

			return bytesList.ToArray();
		}
	}
}
