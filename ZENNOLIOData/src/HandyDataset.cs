using System.Data;

namespace ZENNOLIO.Data
{
	/// <summary>
	/// Handy 側の物件清單と標籤清單のデータセット
	/// </summary>
	public class HandyDataset : DataSet
	{
		/// <summary>
		/// Both tables are created with the dataset and added to Tables in this order by the
		/// constructor.
		/// </summary>
		public readonly TAGLISTDataTable TAGLIST = new TAGLISTDataTable();
		public readonly OBJECTLISTDataTable OBJECTLIST = new OBJECTLISTDataTable();

		public HandyDataset()
		{
			this.DataSetName = "HandyDataset";
			this.Tables.Add(this.TAGLIST);
			this.Tables.Add(this.OBJECTLIST);
		}

		public class TAGLISTDataTable : TypedTable<TAGLISTRow>
		{
			public TAGLISTDataTable() : base("TAGLIST",
				"TagID", typeof(string),
				"ObjectType", typeof(int),
				"ObjectCode", typeof(int),
				"Status", typeof(int))
			{
				// As the primary key, TagID must be non-null and unique. Adding a second row with
				// the same TagID throws a ConstraintException.
				this.PrimaryKey = new DataColumn[] { this.Columns["TagID"] };
			}

			public TAGLISTRow NewTAGLISTRow() { return this.NewTypedRow(); }
			public void AddTAGLISTRow(TAGLISTRow row) { this.Rows.Add(row); }
			/// <summary>
			/// Returns null when no row has this TagID.
			/// </summary>
			public TAGLISTRow FindByTagID(string tagID) { return (TAGLISTRow)this.Rows.Find(tagID); }
		}

		public class TAGLISTRow : TypedRow
		{
			public TAGLISTRow(DataRowBuilder builder) : base(builder) { }

			public string TagID { get { return Get<string>("TagID"); } set { Set("TagID", value); } }
			/// <summary>
			/// Get casts the raw value, so reading a DBNull column throws InvalidCastException.
			/// Call IsObjectTypeNull first.
			/// </summary>
			public int ObjectType { get { return Get<int>("ObjectType"); } set { Set("ObjectType", value); } }
			public int ObjectCode { get { return Get<int>("ObjectCode"); } set { Set("ObjectCode", value); } }
			public int Status { get { return Get<int>("Status"); } set { Set("Status", value); } }
			public bool IsObjectTypeNull() { return this.IsNull("ObjectType"); }
			public bool IsObjectCodeNull() { return this.IsNull("ObjectCode"); }
		}

		public class OBJECTLISTDataTable : TypedTable<OBJECTLISTRow>
		{
			/// <summary>
			/// This table has no primary key, so several rows may share a TagID or ObjectCode.
			/// Lookups go through Select.
			/// </summary>
			public OBJECTLISTDataTable() : base("OBJECTLIST",
				"ObjectType", typeof(int),
				"ObjectCode", typeof(int),
				"TagID", typeof(string),
				"Key1", typeof(string),
				"Key2", typeof(string),
				"Key3", typeof(string),
				"Key4", typeof(string),
				"Key5", typeof(string),
				"DisplayInfo", typeof(string),
				"EntryCode", typeof(int),
				"Status", typeof(int))
			{
			}

			public OBJECTLISTRow NewOBJECTLISTRow() { return this.NewTypedRow(); }
			public void AddOBJECTLISTRow(OBJECTLISTRow row) { this.Rows.Add(row); }
		}

		public class OBJECTLISTRow : TypedRow
		{
			public OBJECTLISTRow(DataRowBuilder builder) : base(builder) { }

			public int ObjectType { get { return Get<int>("ObjectType"); } set { Set("ObjectType", value); } }
			public int ObjectCode { get { return Get<int>("ObjectCode"); } set { Set("ObjectCode", value); } }
			/// <summary>
			/// There is no null check for TagID here, so a DBNull value throws when read.
			/// </summary>
			public string TagID { get { return Get<string>("TagID"); } set { Set("TagID", value); } }
			public string Key1 { get { return Get<string>("Key1"); } set { Set("Key1", value); } }
			public string Key2 { get { return Get<string>("Key2"); } set { Set("Key2", value); } }
			public string Key3 { get { return Get<string>("Key3"); } set { Set("Key3", value); } }
			public string Key4 { get { return Get<string>("Key4"); } set { Set("Key4", value); } }
			public string Key5 { get { return Get<string>("Key5"); } set { Set("Key5", value); } }
			public string DisplayInfo { get { return Get<string>("DisplayInfo"); } set { Set("DisplayInfo", value); } }
			public int EntryCode { get { return Get<int>("EntryCode"); } set { Set("EntryCode", value); } }
			public int Status { get { return Get<int>("Status"); } set { Set("Status", value); } }
			/// <summary>
			/// Get&lt;int&gt; throws on DBNull, so test this before reading EntryCode.
			/// </summary>
			public bool IsEntryCodeNull() { return this.IsNull("EntryCode"); }
		}
	}
}
