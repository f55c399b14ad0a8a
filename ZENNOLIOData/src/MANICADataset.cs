using System.Data;

namespace ZENNOLIO.Data
{
	/// <summary>
	/// サーバーとの通信で遣り取りされる物件・タグ・在庫ビューのデータセット
	/// </summary>
	public class MANICADataset : DataSet
	{
		/// <summary>
		/// The three tables are added to Tables in this order by the constructor.
		/// </summary>
		public readonly TAGDataTable TAG = new TAGDataTable();
		public readonly OBJECTDataTable OBJECT = new OBJECTDataTable();
		public readonly STOCKVIEWDataTable STOCKVIEW = new STOCKVIEWDataTable();

		public MANICADataset()
		{
			this.DataSetName = "MANICADataset";
			this.Tables.Add(this.TAG);
			this.Tables.Add(this.OBJECT);
			this.Tables.Add(this.STOCKVIEW);
		}

		public class TAGDataTable : TypedTable<TAGRow>
		{
			/// <summary>
			/// There is no primary key, so duplicate TagIDs are kept. HandyProcedure walks every
			/// row when loading stall tags.
			/// </summary>
			public TAGDataTable() : base("TAG",
				"TagID", typeof(string),
				"ObjectCode", typeof(int))
			{
			}

			public TAGRow NewTAGRow() { return this.NewTypedRow(); }
			public void AddTAGRow(TAGRow row) { this.Rows.Add(row); }
		}

		public class TAGRow : TypedRow
		{
			public TAGRow(DataRowBuilder builder) : base(builder) { }

			public string TagID { get { return Get<string>("TagID"); } set { Set("TagID", value); } }
			public int ObjectCode { get { return Get<int>("ObjectCode"); } set { Set("ObjectCode", value); } }
			public bool IsObjectCodeNull() { return this.IsNull("ObjectCode"); }
		}

		public class OBJECTDataTable : TypedTable<OBJECTRow>
		{
			/// <summary>
			/// There is no primary key. HandyProcedure treats row 0 as the scanned object and uses
			/// the other rows only when loading stalls for a car port.
			/// </summary>
			public OBJECTDataTable() : base("OBJECT",
				"ObjectCode", typeof(int),
				"Type", typeof(int),
				"Key1", typeof(string),
				"Key2", typeof(string),
				"Key3", typeof(string),
				"Key4", typeof(string),
				"Key5", typeof(string),
				"EntryCode", typeof(int),
				"Count", typeof(int))
			{
			}

			public OBJECTRow NewOBJECTRow() { return this.NewTypedRow(); }
			public void AddOBJECTRow(OBJECTRow row) { this.Rows.Add(row); }
		}

		public class OBJECTRow : TypedRow
		{
			public OBJECTRow(DataRowBuilder builder) : base(builder) { }

			/// <summary>
			/// There is no IsObjectCodeNull, so a DBNull ObjectCode throws InvalidCastException
			/// when read.
			/// </summary>
			public int ObjectCode { get { return Get<int>("ObjectCode"); } set { Set("ObjectCode", value); } }
			/// <summary>
			/// Holds an ObjectType value as an int, which HandyProcedure casts back.
			/// </summary>
			public int Type { get { return Get<int>("Type"); } set { Set("Type", value); } }
			public string Key1 { get { return Get<string>("Key1"); } set { Set("Key1", value); } }
			public string Key2 { get { return Get<string>("Key2"); } set { Set("Key2", value); } }
			public string Key3 { get { return Get<string>("Key3"); } set { Set("Key3", value); } }
			public string Key4 { get { return Get<string>("Key4"); } set { Set("Key4", value); } }
			public string Key5 { get { return Get<string>("Key5"); } set { Set("Key5", value); } }
			/// <summary>
			/// HandyProcedure copies this only after IsEntryCodeNull, because Get&lt;int&gt; throws
			/// on DBNull.
			/// </summary>
			public int EntryCode { get { return Get<int>("EntryCode"); } set { Set("EntryCode", value); } }
			public int Count { get { return Get<int>("Count"); } set { Set("Count", value); } }
			/// <summary>
			/// Every getter casts the raw value, so reading a DBNull column throws
			/// InvalidCastException. These checks must come before the read.
			/// </summary>
			public bool IsKey1Null() { return this.IsNull("Key1"); }
			public bool IsKey2Null() { return this.IsNull("Key2"); }
			public bool IsKey3Null() { return this.IsNull("Key3"); }
			public bool IsKey4Null() { return this.IsNull("Key4"); }
			public bool IsKey5Null() { return this.IsNull("Key5"); }
			public bool IsEntryCodeNull() { return this.IsNull("EntryCode"); }
			public bool IsCountNull() { return this.IsNull("Count"); }
		}

		public class STOCKVIEWDataTable : TypedTable<STOCKVIEWRow>
		{
			/// <summary>
			/// Three column groups, O1, O2 and O3. Each has ObjectCode, Type and Key1 to Key5, and
			/// only O3 adds X and Y.
			/// </summary>
			public STOCKVIEWDataTable() : base("STOCKVIEW",
				"O1_ObjectCode", typeof(int),
				"O1_Type", typeof(int),
				"O1_Key1", typeof(string),
				"O1_Key2", typeof(string),
				"O1_Key3", typeof(string),
				"O1_Key4", typeof(string),
				"O1_Key5", typeof(string),
				"O2_ObjectCode", typeof(int),
				"O2_Type", typeof(int),
				"O2_Key1", typeof(string),
				"O2_Key2", typeof(string),
				"O2_Key3", typeof(string),
				"O2_Key4", typeof(string),
				"O2_Key5", typeof(string),
				"O3_ObjectCode", typeof(int),
				"O3_Type", typeof(int),
				"O3_Key1", typeof(string),
				"O3_Key2", typeof(string),
				"O3_Key3", typeof(string),
				"O3_Key4", typeof(string),
				"O3_Key5", typeof(string),
				"O3_X", typeof(int),
				"O3_Y", typeof(int))
			{
			}

			public STOCKVIEWRow NewSTOCKVIEWRow() { return this.NewTypedRow(); }
			public void AddSTOCKVIEWRow(STOCKVIEWRow row) { this.Rows.Add(row); }
		}

		public class STOCKVIEWRow : TypedRow
		{
			public STOCKVIEWRow(DataRowBuilder builder) : base(builder) { }

			public int O1_ObjectCode { get { return Get<int>("O1_ObjectCode"); } set { Set("O1_ObjectCode", value); } }
			public int O1_Type { get { return Get<int>("O1_Type"); } set { Set("O1_Type", value); } }
			public string O1_Key1 { get { return Get<string>("O1_Key1"); } set { Set("O1_Key1", value); } }
			public string O1_Key2 { get { return Get<string>("O1_Key2"); } set { Set("O1_Key2", value); } }
			public string O1_Key3 { get { return Get<string>("O1_Key3"); } set { Set("O1_Key3", value); } }
			public string O1_Key4 { get { return Get<string>("O1_Key4"); } set { Set("O1_Key4", value); } }
			public string O1_Key5 { get { return Get<string>("O1_Key5"); } set { Set("O1_Key5", value); } }
			public int O2_ObjectCode { get { return Get<int>("O2_ObjectCode"); } set { Set("O2_ObjectCode", value); } }
			public int O2_Type { get { return Get<int>("O2_Type"); } set { Set("O2_Type", value); } }
			public string O2_Key1 { get { return Get<string>("O2_Key1"); } set { Set("O2_Key1", value); } }
			public string O2_Key2 { get { return Get<string>("O2_Key2"); } set { Set("O2_Key2", value); } }
			public string O2_Key3 { get { return Get<string>("O2_Key3"); } set { Set("O2_Key3", value); } }
			public string O2_Key4 { get { return Get<string>("O2_Key4"); } set { Set("O2_Key4", value); } }
			public string O2_Key5 { get { return Get<string>("O2_Key5"); } set { Set("O2_Key5", value); } }
			/// <summary>
			/// O2_ObjectCode and O3_ObjectCode have null checks and O1_ObjectCode has none, so only
			/// the O2 and O3 codes can safely be tested for DBNull before reading.
			/// </summary>
			public int O3_ObjectCode { get { return Get<int>("O3_ObjectCode"); } set { Set("O3_ObjectCode", value); } }
			public int O3_Type { get { return Get<int>("O3_Type"); } set { Set("O3_Type", value); } }
			public string O3_Key1 { get { return Get<string>("O3_Key1"); } set { Set("O3_Key1", value); } }
			public string O3_Key2 { get { return Get<string>("O3_Key2"); } set { Set("O3_Key2", value); } }
			public string O3_Key3 { get { return Get<string>("O3_Key3"); } set { Set("O3_Key3", value); } }
			public string O3_Key4 { get { return Get<string>("O3_Key4"); } set { Set("O3_Key4", value); } }
			public string O3_Key5 { get { return Get<string>("O3_Key5"); } set { Set("O3_Key5", value); } }
			/// <summary>
			/// Read IsO3_XNull and IsO3_YNull first, because Get&lt;int&gt; throws on DBNull.
			/// </summary>
			public int O3_X { get { return Get<int>("O3_X"); } set { Set("O3_X", value); } }
			public int O3_Y { get { return Get<int>("O3_Y"); } set { Set("O3_Y", value); } }
			public bool IsO1_Key1Null() { return this.IsNull("O1_Key1"); }
			public bool IsO1_Key2Null() { return this.IsNull("O1_Key2"); }
			public bool IsO1_Key3Null() { return this.IsNull("O1_Key3"); }
			public bool IsO1_Key4Null() { return this.IsNull("O1_Key4"); }
			public bool IsO1_Key5Null() { return this.IsNull("O1_Key5"); }
			public bool IsO2_ObjectCodeNull() { return this.IsNull("O2_ObjectCode"); }
			public bool IsO2_Key1Null() { return this.IsNull("O2_Key1"); }
			public bool IsO3_ObjectCodeNull() { return this.IsNull("O3_ObjectCode"); }
			public bool IsO3_Key1Null() { return this.IsNull("O3_Key1"); }
			public bool IsO3_XNull() { return this.IsNull("O3_X"); }
			public bool IsO3_YNull() { return this.IsNull("O3_Y"); }
		}
	}
}
