/*
 * Identifies a family of sensor tags from a product number inside the EPC and decodes their hex
 * readings. The constructor derives a product index from the EPC, names the product from a fixed
 * table and registers value ranges for every sensor kind. GetSensorNames lists the kinds for that
 * product. GetSensorValues dispatches on product and kind to a private decoder, which reads
 * little-endian fields starting after the first two bytes of a reading that begins with "AA".
 */
using System;
using System.Collections.Generic;

namespace ReaderLibrary.Sensor {
	public class Farsens : SensorTag {
		/// <summary>
		/// The table is indexed by product number from 0 to 30. Empty entries are numbers without a
		/// name, and the constructor turns them into "Unknown".
		/// </summary>
		private static String[] ProductName = {
			"Ic-R",
			"Stella-R",
			"Kineo-RM",
			"Rmeter-RM",
			"",
			"Spider-R",
			"Fenix-Vortex-RM",
			"Fenix-RM",
			"Hygro-Fenix-RM",
			"X5-R",
			"Titan-R",
			"Medusa-RM",
			"Meteo-RM",
			"Magneto-RM",
			"Cmeter-RM",
			"Spectre-RM",
			"Cyclon-RM",
			"Zygos-RM",
			"Fenix-RML",
			"",
			"",
			"",
			"",
			"",
			"",
			"",
			"Photon-Id-R",
			"Rotor-Wt-RM",
			"Rotor-Wc-RM",
			"Rotor-Wv-RM",
			"Electra-Ct-RM"
		};
		/// <summary>
		/// Only the products listed here report sensor kinds. Each kind also needs an entry in
		/// _properties for GetValueProperties to find its ranges.
		/// </summary>
		private static Dictionary<String, String[]> SensorName = new Dictionary<string, string[]>() {
			{"Rmeter-RM",new String[] {
				"Resistance",
				"Pyros 0373",
				"Shadow-L1805",
				"Hydro-H402"
			}
			},
			{"Cyclon-RM",new String[] {
				"Cyclon V3",
			}
			},
			{"Zygos-RM",new String[] {
				"Zygos V4",
			}
			},
			{"Fenix-Vortex-RM",new String[] {
				"Fenix-Vortex V3",
			}
			},
			{"Hygro-Fenix-RM",new String[] {
				"Hygro-Fenix V3",
			}
			},
			{"Kineo-RM",new String[] {
				"Kineo",
			}
			}
		};
		/// <summary>
		/// The field initializer runs before the constructor body. getProductId therefore sees -1
		/// here and returns it when the EPC length is not handled.
		/// </summary>
		private int _productID = -1;

		public Farsens( string epc, string tid ) {
			EPC = epc;
			TID = tid;

			this._productID = getProductId();

			_productName = "";
			if ( this._productID != -1 ) {
				_productName = ProductName[ this._productID ];
			}

			if ( _productName.Length == 0 ) {
				_productName = "Unknown";
			}

			this._properties.Add(
				"Resistance",
				new ValueProperty[] {
					new ValueProperty("抵抗", "Ω", (decimal)(100000 * 0.1), (decimal)(0 * 0.1), 0)
				}
			);
			this._properties.Add(
				"Pyros 0373",
				new ValueProperty[] {
					new ValueProperty("温度", "℃", (decimal)(1050 * 0.1), (decimal)(-250 * 0.1), 1)
				}
			);
			this._properties.Add(
				"Shadow-L1805",
				new ValueProperty[] {
					new ValueProperty("照度", "lx", (decimal)(240000 * 0.1), (decimal)(0 * 0.1), 0)
				}
			);
			this._properties.Add(
				"Hydro-H402",
				new ValueProperty[] {
					new ValueProperty("湿度", "％", (decimal)(1000 * 0.1), (decimal)(0 * 0.1), 0)
				}
			);
			this._properties.Add(
				"Cyclon V3",
				new ValueProperty[] {
					new ValueProperty("絶対圧力", "mb", (decimal)(140000 * 0.1), (decimal)(0 * 0.1), 0),
					new ValueProperty("湿度", "％", (decimal)(1000 * 0.1), (decimal)(0 * 0.1), 0),
					new ValueProperty("温度", "℃", (decimal)(850 * 0.1), (decimal)(-400 * 0.1), 1)
				}
			);
			this._properties.Add(
				"Zygos V4",
				new ValueProperty[] {
					new ValueProperty("重量", "g", (decimal)(50000 * 0.1), (decimal)(0 * 0.1), 0)
				}
			);
			this._properties.Add(
				"Fenix-Vortex V3",
				new ValueProperty[] {
					new ValueProperty("気圧", "hP", (decimal)(12600 * 0.1), (decimal)(2600 * 0.1), 1),
					new ValueProperty("温度", "℃", (decimal)(850 * 0.1), (decimal)(-300 * 0.1), 1)
				}
			);
			this._properties.Add(
				"Hygro-Fenix V3",
				new ValueProperty[] {
					new ValueProperty("湿度", "％", (decimal)(1000 * 0.1), (decimal)(0 * 0.1), 0),
					new ValueProperty("温度", "℃", (decimal)(850 * 0.1), (decimal)(-400 * 0.1), 1)
				}
			);
			this._properties.Add(
				"Kineo",
				new ValueProperty[] {
					new ValueProperty("X", "mg", (decimal)(40000 * 0.1), (decimal)(-40000 * 0.1), 0),
					new ValueProperty("Y", "mg", (decimal)(40000 * 0.1), (decimal)(-40000 * 0.1), 0),
					new ValueProperty("Z", "mg", (decimal)(40000 * 0.1), (decimal)(-40000 * 0.1), 0)
				}
			);
		}

		public override Boolean CanLEDBlink() {
			return true;
		}

		public override String GetProductName() {
			return this._productName;
		}

		private int getProductId() {
			String productIdString = null;

			// A 24-character EPC takes the two hex digits at offset 10: for example, "03" gives 3,
			// which is "Rmeter-RM". A 32-character EPC takes ten digits from the same offset. Any
			// other length gives -1.
			if ( EPC.Length == 32 ) {
				productIdString = EPC.Substring( 10, 10 );
			} else if ( EPC.Length == 24 ) {
				productIdString = EPC.Substring( 10, 2 );
			} else {
				return this._productID;
			}

			Int32 productId = Convert.ToInt32( productIdString, 16 );

			// Numbers outside the table give -1, which the constructor turns into "Unknown".
			if ( productId >= 0 && productId < ProductName.Length ) {
				return productId;
			} else {
				return -1;
			}
		}

		public override String[] GetSensorNames() {
			if ( SensorName.ContainsKey( this._productName ) ) {
				return SensorName[ this._productName ];
			} else {
				return null;
			}
		}

		public override List<Double> GetSensorValues( String sensorName, String data ) {
			List<Double> retList = new List<Double>();

			// A reading that does not start with "AA" yields an empty list. So does a sensor name
			// that does not belong to the product.
			if ( !data.StartsWith( "AA" ) ) {
				return retList;
			}
			switch ( this._productName ) {
				case "Rmeter-RM":
					switch ( sensorName ) {
						case "Resistance":
							retList.Add( (Double)getRmeterResistance( data ) );
							break;

						case "Pyros 0373":
							retList.Add( getPyrosTemp( data ) );
							break;
					}
					break;

				case "Cyclon-RM":
					switch ( sensorName ) {
						case "Cyclon V3":
							retList.AddRange( getCycronV3( data ) );
							break;
					}
					break;

				case "Zygos-RM":
					switch ( sensorName ) {
						case "Zygos V4":
							retList.Add( getZygosV4( data ) );
							break;
					}
					break;

				case "Fenix-Vortex-RM":
					switch ( sensorName ) {
						case "Fenix-Vortex V3":
							retList.AddRange( getFenixVortexV3( data ) );
							break;
					}
					break;

				case "Hygro-Fenix-RM":
					switch ( sensorName ) {
						case "Hygro-Fenix V3":
							retList.AddRange( getHygroFenixV3( data ) );
							break;
					}
					break;

				case "Kineo-RM":
					switch ( sensorName ) {
						case "Kineo":
							retList.AddRange( getKineo( data ) );
							break;
					}
					break;
			}

			return retList;
		}

		private float getRmeterResistance( string data ) {
			// Characters 4 to 11 hold four bytes, read as a single-precision float in the
			// machine's byte order.
			byte[] resistanceBytes = stringToBytes( data.Substring( 4, 8 ) );
			return BitConverter.ToSingle( resistanceBytes, 0 );
		}

		private double getPyrosTemp( string data ) {
			double resistance = (double)getRmeterResistance( data );

			// This is a beta-model thermistor formula with B = 3984 and 10 kΩ at 25 °C. A reading
			// of 10000 Ω gives ln(e^(B/298.15)) = B/298.15, so the result is 298.15 - 273.15 = 25
			// °C.
			return 3984.0 / Math.Log( resistance / (10000.0 * Math.Exp( -3984.0 / ( 273.15 + 25.0 ) )) ) - 273.15;

		}

		private double[] getCycronV3( string data ) {
			byte[] valueBytes = stringToBytes( data.Substring( 4, 12 ) );

			// Six bytes form three little-endian 16-bit fields. Humidity is in bytes 0-1 in
			// hundredths of a percent, thermistor resistance is in bytes 2-3 and goes through the
			// getPyrosTemp formula, and pressure is in bytes 4-5. The order returned matches the
			// Cyclon V3 property list.
			double pressure = ( valueBytes[ 5 ] * 0x100 + valueBytes[ 4 ] );
			double humidity = ( valueBytes[ 1 ] * 0x100 + valueBytes[ 0 ] ) / 100.0;
			double temp = 3984.0 / Math.Log( ( valueBytes[ 3 ] * 0x100 + valueBytes[ 2 ] ) / ( 10000.0 * Math.Exp( -3984.0 / ( 273.15 + 25.0 ) ) ) ) - 273.15;

			return new double[] { pressure, humidity, temp };
		}

		private double getZygosV4( string data ) {
			byte[] valueBytes = stringToBytes( data.Substring( 4, 4 ) );
			// The weight is two little-endian bytes: for example, 0xE8 0x03 gives 1000 g.
			return ( valueBytes[ 1 ] * 0x100 + valueBytes[ 0 ] );
		}

		private double[] getFenixVortexV3( string data ) {
			// The reading holds two floats in a row, at characters 4 to 11 and 12 to 19.
			double pressure = BitConverter.ToSingle( stringToBytes( data.Substring( 4, 8 ) ), 0 );
			double temp = BitConverter.ToSingle( stringToBytes( data.Substring( 12, 8 ) ), 0 );

			return new double[] { pressure, temp };
		}
		
		private double[] getHygroFenixV3( string data ) {
			double humidity = BitConverter.ToSingle( stringToBytes( data.Substring( 4, 8 ) ), 0 );
			double temp = BitConverter.ToSingle( stringToBytes( data.Substring( 12, 8 ) ), 0 );

			return new double[] { humidity, temp };
		}

		private double[] getKineo( string data ) {
			byte[] valueBytes = stringToBytes( data.Substring( 4, 12 ) );

			// Three signed 16-bit values sit at byte offsets 0, 2 and 4, so negative readings keep
			// their sign: for example, 0x18 0xFC gives -1000.
			double x = BitConverter.ToInt16( valueBytes, 0 );
			double y = BitConverter.ToInt16( valueBytes, 2 );
			double z = BitConverter.ToInt16( valueBytes, 4 );

			return new double[] { x, y, z };
		}

		public override ValueProperty[] GetValueProperties( string sensorName ) {
			return _properties[ sensorName ];
		}
	}
}
