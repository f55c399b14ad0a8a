/*
 * Base for every command exchanged with the server as a single line of space-separated text. A
 * subclass sets CommandName and overrides Serialize and Deserialize for the request, and
 * SerializeResult and DeserializeResult for the reply; the base Deserialize methods only split the
 * line into Command, which each override reads by index after calling them. Because spaces
 * separate fields, values are escaped with SPACE_CODE, CRLF_CODE or hyphens. Dataset tables are
 * flattened into one space-free field, with COLUMN_SEPARATOR between columns and ROW_SEPARATOR
 * after each row. The datasets in _data and _handyData are released by Dispose.
 */
using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// サーバーと通信を行うコマンドのスーパークラスです。
	/// 引数の変更、コマンドのシリアライズ、デシリアライズの機能を継承先のクラスに提供します。
	/// </summary>
	public abstract class NetCommand:IDisposable
	{

		/// <summary>
		/// 引数を区切る文字
		/// </summary>
		protected const string DATA_SEPARATOR = "<:>";
		/// <summary>
		/// 引数を区切る文字(１文字)
		/// </summary>
		protected const char SEPARATOR = '|';
		/// <summary>
		/// カラムを区切る文字
		/// </summary>
		protected const string COLUMN_SEPARATOR = "<,>";
		/// <summary>
		/// 行を区切る文字
		/// </summary>
		protected const string ROW_SEPARATOR = "<;>";
		/// <summary>
		/// スペース文字の置き換え符
		/// </summary>
		protected const string SPACE_CODE = "<SPC>";
		/// <summary>
		/// 改行文字の置き換え符
		/// </summary>
		protected const string CRLF_CODE = "<CRLF>";

		/// <summary>
		/// 送受信データ(半角スペースで区切ったデータ)
		/// </summary>
		protected string[] Command;	
		/// <summary>
		/// コマンド名
		/// </summary>
		public		 string CommandName;	

		/// <summary>
		/// Raised by RaiseEvent with this command as the sender; it has no handlers until a caller
		/// subscribes.
		/// </summary>
		public event ZENNOLIO.Net.NetCommandEventHandler Operation;

		/// <summary>
		/// データセット
		/// </summary>
		protected ZENNOLIO.Data.MANICADataset _data;
		/// <summary>
		/// アクション登録用データセット
		/// </summary>
		protected ZENNOLIO.Data.HandyDataset _handyData;


		/// <summary>
		/// INパラメタをシリアライズします。
		/// </summary>
		/// <returns></returns>
		public virtual string Serialize()
		{
			// The base request and reply are empty strings; a command that does not override these
			// methods sends nothing in that direction.
			return "";
		}

		/// <summary>
		/// INパラメタをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public virtual void Deserialize(string message)
		{
			// Five spaces are appended before splitting so that short messages still give at least
			// six elements. "CLICK_SHIP 7" becomes "CLICK_SHIP 7     " and splits into
			// "CLICK_SHIP", "7" and four empty strings, so reading Command[1] through Command[5]
			// does not throw and missing fields read as empty strings.
			this.Command = (message+"     ").Split(' ');	
		}

		/// <summary>
		/// OUTパラメタをシリアライズします。
		/// </summary>
		/// <returns></returns>
		public virtual string SerializeResult()
		{
			return "";
		}

		/// <summary>
		/// OUTパラメタをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public virtual void DeserializeResult(string message)
		{
			// Uses the same padding as Deserialize. A reply carries no command name, so its fields
			// start at index 0: "12" gives "12" followed by five empty strings.
			this.Command = (message+"     ").Split(' ');						
		}

		/// <summary>
		/// DATA_SEPARATORを、SEPARATORで置換した文字列を返します。
		/// </summary>
		/// <param name="data">分割したい文字列</param>
		/// <returns>空白でスプリットされたstring配列</returns>
		public string[] Separate(string data)
		{
			// The multi-character separator is first replaced by the single SEPARATOR char because
			// Split is called with a char; "a<:>b<:>" gives "a", "b" and a trailing empty string.
			return data.Replace(DATA_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR);
		}

		/// <summary>
		/// イベントを通知します。
		/// </summary>
		/// <param name="e"></param>
		public void RaiseEvent(ZENNOLIO.Net.NetCommandEventArgs e)
		{
			if (this.Operation!=null)
			{
				// Handlers run synchronously on the thread that calls RaiseEvent.
				Operation(this,e);
			}
		}

		#region テーブルのシリアライズ、デシリアライズ
		/// <summary>
		/// A null row gives two empty columns, and a null ObjectCode leaves the second column
		/// empty.
		/// </summary>
		private string serializeTagRow(Data.MANICADataset.TAGRow tagRow)
		{
			// TagID<,>ObjectCode
			string ret = "";
			if (tagRow == null)
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				// Spaces in the ID become hyphens so the flattened table holds no space and fits
				// in one field; tag "A B" with code 7 gives "A-B<,>7".
				ret += tagRow.TagID.Replace(" ", "-") + COLUMN_SEPARATOR;
				if (!tagRow.IsObjectCodeNull())
				{
					ret += tagRow.ObjectCode.ToString();
				}
			}
			return ret;
		}
		/// <summary>
		/// Builds a row from the TAG table of _data without adding it, so _data must already exist;
		/// DeserializeTAG adds the row.
		/// </summary>
		private Data.MANICADataset.TAGRow deserializeTagRow(string serial)
		{
			// TagID<,>ObjectCode
			Data.MANICADataset.TAGRow ret = this._data.TAG.NewTAGRow();
			string[] masterColumns = serial.Replace(COLUMN_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR);
			ret.TagID = masterColumns[0].Replace("-", " ");
			ret.ObjectCode = -1;
			// An empty or non-integer second column, as written for a null ObjectCode, reads back
			// as -1.
			if (masterColumns.Length > 1 && MANICANet.IsInteger(masterColumns[1]))
			{
				ret.ObjectCode = int.Parse(masterColumns[1]);
			}

			return ret;
		}

		/// <summary>
		/// A null row gives three empty columns. A null ObjectType is written as "-1", while a null
		/// ObjectCode leaves the last column empty.
		/// </summary>
		private string serializeHandyTagRow(Data.HandyDataset.TAGLISTRow tagRow)
		{
			// TagID<,>ObjectType<,>ObjectCode
			string ret = "";
			if (tagRow == null)
			{
				ret += COLUMN_SEPARATOR + COLUMN_SEPARATOR;
			}
			else
			{
				ret += tagRow.TagID.Replace(" ", "-") + COLUMN_SEPARATOR;
				if (tagRow.IsObjectTypeNull())
				{
					ret += "-1" + COLUMN_SEPARATOR;
				}
				else
				{
					ret += tagRow.ObjectType + COLUMN_SEPARATOR;
				}
				if (!tagRow.IsObjectCodeNull())
				{
					ret += tagRow.ObjectCode.ToString();
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Needs _handyData to exist. ObjectType and ObjectCode both default to -1, so
		/// "T&lt;,&gt;-1&lt;,&gt;" reads back as tag T with type -1 and code -1.
		/// </summary>
		private Data.HandyDataset.TAGLISTRow deserializeHandyTagRow(string serial)
		{
			// TagID<,>ObjectType<,>ObjectCode
			Data.HandyDataset.TAGLISTRow ret = this._handyData.TAGLIST.NewTAGLISTRow();
			string[] masterColumns = serial.Replace(COLUMN_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR);
			ret.TagID = masterColumns[0].Replace("-", " ");
			ret.ObjectType = -1;
			if (masterColumns.Length > 1 && MANICANet.IsInteger(masterColumns[1]))
			{
				ret.ObjectType = int.Parse(masterColumns[1]);
			}
			ret.ObjectCode = -1;
			if (masterColumns.Length > 2 && MANICANet.IsInteger(masterColumns[2]))
			{
				ret.ObjectCode = int.Parse(masterColumns[2]);
			}

			return ret;
		}

		/// <summary>
		/// Writes nine columns in order: object code, type, Key1 to Key5 with spaces as SPACE_CODE,
		/// entry code and count. A null row yields eight separators, that is nine empty columns. A
		/// null key becomes an empty column, and a null entry code or count becomes "-1".
		/// </summary>
		private string serializeObjectRow(Data.MANICADataset.OBJECTRow objectRow)
		{
			string ret = "";
			if (objectRow == null)
			{
				ret += COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR + COLUMN_SEPARATOR;
			}
			else
			{
				ret += objectRow.ObjectCode + COLUMN_SEPARATOR;
				ret += objectRow.Type + COLUMN_SEPARATOR;
				if (objectRow.IsKey1Null())
				{
					ret += COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.Key1.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
				}
				if (objectRow.IsKey2Null())
				{
					ret += COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.Key2.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
				}
				if (objectRow.IsKey3Null())
				{
					ret += COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.Key3.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
				}
				if (objectRow.IsKey4Null())
				{
					ret += COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.Key4.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
				}
				if (objectRow.IsKey5Null())
				{
					ret += COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.Key5.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
				}
				if (objectRow.IsEntryCodeNull())
				{
					ret += "-1" + COLUMN_SEPARATOR;
				}
				else
				{
					ret += objectRow.EntryCode + COLUMN_SEPARATOR;
				}
				if (objectRow.IsCountNull())
				{
					ret += "-1";
				}
				else
				{
					ret += objectRow.Count;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Defaults are set first: code -1, type 0 and empty keys. The remaining columns are read
		/// only when column 0 is accepted as an integer and more than seven columns exist;
		/// otherwise the row keeps those defaults.
		/// </summary>
		private Data.MANICADataset.OBJECTRow deserializeObjectRow(string serial)
		{
			Data.MANICADataset.OBJECTRow ret = this._data.OBJECT.NewOBJECTRow();
			string[] masterColumns = serial.Replace(COLUMN_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR);

			ret.ObjectCode = -1;
			ret.Type = 0;
			ret.Key1 = "";
			ret.Key2 = "";
			ret.Key3 = "";
			ret.Key4 = "";
			ret.Key5 = "";
			if (MANICANet.IsInteger(masterColumns[0]))
			{
				ret.ObjectCode = int.Parse(masterColumns[0]);
				if (masterColumns.Length > 7)
				{
					if (MANICANet.IsInteger(masterColumns[1]))
					{
						ret.Type = int.Parse(masterColumns[1]);
					}
					ret.Key1 = masterColumns[2].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
					ret.Key2 = masterColumns[3].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
					ret.Key3 = masterColumns[4].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
					ret.Key4 = masterColumns[5].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
					ret.Key5 = masterColumns[6].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
					ret.EntryCode = -1;
					if (MANICANet.IsInteger(masterColumns[7]))
					{
						ret.EntryCode = int.Parse(masterColumns[7]);
					}
					ret.Count = -1;
					if (MANICANet.IsInteger(masterColumns[8]))
					{
						ret.Count = int.Parse(masterColumns[8]);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// TAGテーブルを構造特化したシリアライズデータに変換します。
		/// </summary>
		/// <returns>構造特化したシリアライズデータ</returns>
		public string SerializeTAG()
		{
			// Each row is followed by ROW_SEPARATOR, so two tag rows give "A<,>1<;>B<,><;>" and an
			// empty table gives an empty string.
			string ret = "";
			foreach (Data.MANICADataset.TAGRow row in this._data.TAG.Rows)
			{
				ret += this.serializeTagRow(row) + ROW_SEPARATOR;
			}
			return ret;
		}

		/// <summary>
		/// 構造特化したシリアライズデータを、TAGテーブルに変換します。
		/// </summary>
		/// <param name="serial">構造特化したシリアライズデータ</param>
		public void DeserializeTAG(string serial)
		{
			// Clearing first makes each call replace the table's content rather than append to it.
			this._data.TAG.Clear();
			foreach (string rowSerial in serial.Replace(ROW_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR))
			{
				// Skips the empty piece after the trailing ROW_SEPARATOR, and the single empty
				// piece that an empty input produces.
				if (rowSerial.Length > 0)
				{
					this._data.TAG.AddTAGRow(this.deserializeTagRow(rowSerial));
				}
			}
		}

		/// <summary>
		/// TAGテーブルを構造特化したシリアライズデータに変換します。
		/// </summary>
		/// <returns>構造特化したシリアライズデータ</returns>
		public string SerializeHandyTAG()
		{
			string ret = "";
			// Uses the same row-terminated layout as SerializeTAG, for the TAGLIST table of
			// _handyData.
			foreach (Data.HandyDataset.TAGLISTRow row in this._handyData.TAGLIST.Rows)
			{
				ret += this.serializeHandyTagRow(row) + ROW_SEPARATOR;
			}
			return ret;
		}

		/// <summary>
		/// 構造特化したシリアライズデータを、TAGテーブルに変換します。
		/// </summary>
		/// <param name="serial">構造特化したシリアライズデータ</param>
		public void DeserializeHandyTAG(string serial)
		{
			// Replaces the TAGLIST content; as in DeserializeTAG, empty pieces are skipped.
			this._handyData.TAGLIST.Clear();
			foreach (string rowSerial in serial.Replace(ROW_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR))
			{
				if (rowSerial.Length > 0)
				{
					this._handyData.TAGLIST.AddTAGLISTRow(this.deserializeHandyTagRow(rowSerial));
				}
			}
		}

		/// <summary>
		/// OBJECTテーブルを構造特化したシリアライズデータに変換します。
		/// </summary>
		/// <returns>構造特化したシリアライズデータ</returns>
		public string SerializeOBJECT()
		{
			string ret = "";
			// Uses the same row-terminated layout for the OBJECT table; every row contributes nine
			// columns.
			foreach (Data.MANICADataset.OBJECTRow row in this._data.OBJECT.Rows)
			{
				ret += this.serializeObjectRow(row) + ROW_SEPARATOR;
			}
			return ret;
		}
		/// <summary>
		/// 構造特化したシリアライズデータを、OBJECTテーブルに変換します。
		/// </summary>
		/// <param name="serial">構造特化したシリアライズデータ</param>
		public void DeserializeOBJECT(string serial)
		{
			// Clears OBJECT, then adds one row for each non-empty piece.
			this._data.OBJECT.Clear();
			foreach (string rowSerial in serial.Replace(ROW_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR))
			{
				if (rowSerial.Length > 0)
				{
					this._data.OBJECT.AddOBJECTRow(this.deserializeObjectRow(rowSerial));
				}
			}
		}

		/// <summary>
		/// Flattens thirteen columns: O1 code, type and Key1 to Key5, then O2 code and Key1, then
		/// O3 code and Key1, then O3 X and Y. Every column, the last included, ends in
		/// COLUMN_SEPARATOR, so splitting gives fourteen pieces with an empty one last. The other
		/// O2 and O3 fields are not sent. Null O2 or O3 codes become "-1", and null keys and
		/// coordinates become empty columns.
		/// </summary>
		private string serializeStockViewRow(Data.MANICADataset.STOCKVIEWRow stockView)
		{
			string ret = stockView.O1_ObjectCode + COLUMN_SEPARATOR;
			ret += stockView.O1_Type + COLUMN_SEPARATOR;
			if (stockView.IsO1_Key1Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O1_Key1.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO1_Key2Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O1_Key2.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO1_Key3Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O1_Key3.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO1_Key4Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O1_Key4.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO1_Key5Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O1_Key5.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO2_ObjectCodeNull())
			{
				ret += "-1"+COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O2_ObjectCode + COLUMN_SEPARATOR;
			}
			if (stockView.IsO2_Key1Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O2_Key1.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO3_ObjectCodeNull())
			{
				ret += "-1" + COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O3_ObjectCode + COLUMN_SEPARATOR;
			}
			if (stockView.IsO3_Key1Null())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O3_Key1.Replace(" ", ZENNOLIO.Net.NetCommand.SPACE_CODE) + COLUMN_SEPARATOR;
			}
			if (stockView.IsO3_XNull())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O3_X + COLUMN_SEPARATOR;
			}
			if (stockView.IsO3_YNull())
			{
				ret += COLUMN_SEPARATOR;
			}
			else
			{
				ret += stockView.O3_Y + COLUMN_SEPARATOR;
			}
			return ret;
		}
		/// <summary>
		/// Sets a default for every field, including fields that are never sent. The sent fields
		/// are filled only when column 0 is accepted as an integer and at least thirteen columns
		/// exist. Empty or non-integer numeric columns keep -1.
		/// </summary>
		private Data.MANICADataset.STOCKVIEWRow deserializeStockViewRow(string serial)
		{
			Data.MANICADataset.STOCKVIEWRow ret = this._data.STOCKVIEW.NewSTOCKVIEWRow();
			string[] masterColumns = serial.Replace(COLUMN_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR);

			ret.O1_ObjectCode = -1;
			ret.O1_Type = 0;
			ret.O1_Key1 = "";
			ret.O1_Key2 = "";
			ret.O1_Key3 = "";
			ret.O1_Key4 = "";
			ret.O1_Key5 = "";
			ret.O2_ObjectCode = -1;
			ret.O2_Type = 0;
			ret.O2_Key1 = "";
			ret.O2_Key2 = "";
			ret.O2_Key3 = "";
			ret.O2_Key4 = "";
			ret.O2_Key5 = "";
			ret.O3_ObjectCode = -1;
			ret.O3_Type = 0;
			ret.O3_Key1 = "";
			ret.O3_Key2 = "";
			ret.O3_Key3 = "";
			ret.O3_Key4 = "";
			ret.O3_Key5 = "";
			ret.O3_X = -1;
			ret.O3_Y = -1;
			if (MANICANet.IsInteger(masterColumns[0]) &&
				masterColumns.Length > 12)
			{
				ret.O1_ObjectCode = int.Parse(masterColumns[0]);
				if (MANICANet.IsInteger(masterColumns[1]))
				{
					ret.O1_Type = int.Parse(masterColumns[1]);
				}
				ret.O1_Key1 = masterColumns[2].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				ret.O1_Key2 = masterColumns[3].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				ret.O1_Key3 = masterColumns[4].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				ret.O1_Key4 = masterColumns[5].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				ret.O1_Key5 = masterColumns[6].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				if (MANICANet.IsInteger(masterColumns[7]))
				{
					ret.O2_ObjectCode = int.Parse(masterColumns[7]);
				}
				ret.O2_Key1 = masterColumns[8].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				if (MANICANet.IsInteger(masterColumns[9]))
				{
					ret.O3_ObjectCode = int.Parse(masterColumns[9]);
				}
				ret.O3_Key1 = masterColumns[10].Replace(ZENNOLIO.Net.NetCommand.SPACE_CODE, " ");
				if (MANICANet.IsInteger(masterColumns[11]))
				{
					ret.O3_X = int.Parse(masterColumns[11]);
				}
				if (MANICANet.IsInteger(masterColumns[12]))
				{
					ret.O3_Y = int.Parse(masterColumns[12]);
				}
			}

			return ret;
		}


		/// <summary>
		/// STOCKVIEWテーブルを構造特化したシリアライズデータに変換します。
		/// </summary>
		/// <returns>構造特化したシリアライズデータ</returns>
		public string SerializeSTOCKVIEW()
		{
			string ret = "";
			// Each STOCKVIEW row is followed by ROW_SEPARATOR, as in the other table serializers.
			foreach (Data.MANICADataset.STOCKVIEWRow row in this._data.STOCKVIEW.Rows)
			{
				ret += this.serializeStockViewRow(row) + ROW_SEPARATOR;
			}
			return ret;
		}
		/// <summary>
		/// 構造特化したシリアライズデータを、STOCKVIEWテーブルに変換します。
		/// </summary>
		/// <param name="serial">構造特化したシリアライズデータ</param>
		public void DeserializeSTOCKVIEW(string serial)
		{
			// Replaces the STOCKVIEW content; empty pieces are skipped.
			this._data.STOCKVIEW.Clear();
			foreach (string rowSerial in serial.Replace(ROW_SEPARATOR, SEPARATOR.ToString()).Split(SEPARATOR))
			{
				if (rowSerial.Length > 0)
				{
					this._data.STOCKVIEW.AddSTOCKVIEWRow(this.deserializeStockViewRow(rowSerial));
				}
			}
		}
		#endregion

		#region IDisposable メンバ

		private bool disposed;

		/// <summary>
		/// データセットを破棄します。
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				// Dispose(true) releases the datasets, and SuppressFinalize keeps the finalizer
				// from running afterwards.
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// デストラクタです。
		/// </summary>
		~NetCommand()
		{
			// From the finalizer only Dispose(false) runs, which touches no dataset, since those
			// objects may already have been finalized.
			Dispose(false);
		}

		/// <summary>
		/// A subclass that owns more resources can override this and call the base so the datasets
		/// are still released. Either dataset may be null, because only some subclasses create one.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._data != null)
					this._data.Dispose();
				if (this._handyData != null)
					this._handyData.Dispose();
			}
		}
		#endregion
	}
}
