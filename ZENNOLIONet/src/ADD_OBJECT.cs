/*
 * Converts an add-object request to and from one space-separated line, and converts the reply to
 * and from the new object code. Serialize writes thirteen fields in a fixed order and Deserialize
 * reads them back by index, so the two must change together. Spaces in keys become SPACE_CODE and
 * spaces in tag IDs become hyphens, because the base class splits the line on spaces and a stray
 * space would shift every later field. Deserialize or DeserializeResult has to run before INParam
 * or OUTParam is read from a received line.
 */
using System;
using System.Drawing;

using System.Collections.Generic;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクトを追加するコマンドシリアライズ、デシリアライズを行うクラスです。
	/// </summary>
	public class ADD_OBJECT:NetCommand
	{
		public struct IN
		{
			/// <summary>
			/// TRUEの場合は書込み権限がある
			/// </summary>
			public bool Write;
			/// <summary>
			/// オブジェクトコード
			/// </summary>
			public int ObjectCode;
			/// <summary>
			/// オブジェクトの種類
			/// ObjectType列挙型を利用される
			/// </summary>
			public ZENNOLIO.Data.ObjectType Type;
			/// <summary>
			/// 任意文字列
			/// </summary>
			public string Key1;
			/// <summary>
			/// 任意文字列
			/// </summary>
			public string Key2;
			/// <summary>
			/// 任意文字列
			/// </summary>
			public string Key3;
			/// <summary>
			/// 任意文字列
			/// </summary>
			public string Key4;
			/// <summary>
			/// 任意文字列
			/// </summary>
			public string Key5;
			/// <summary>
			/// エントリーコード
			/// </summary>
			public int EntryCode;
			/// <summary>
			/// 座標位置
			/// </summary>
			public Point LocationPoint;
			/// <summary>
			/// Tag名リスト
			/// </summary>
			public List<string> TagID;
		}

		public struct OUT
		{
			/// <summary>
			/// 追加されたオブジェクトのコード
			/// </summary>
			public int ObjectCode;
		}
		
		public ADD_OBJECT.IN  INParam;	
		public ADD_OBJECT.OUT OUTParam;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public ADD_OBJECT()
		{
			this.CommandName="ADD_OBJECT";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			string ret;

			// Fields 0 to 3 are the command name, the write flag as 1 or 0, the object code and
			// the type as its integer value; the keys follow as fields 4 to 8, then the entry code
			// and X and Y as fields 9 to 11.
			ret	= this.CommandName+" "+(this.INParam.Write?"1":"0")+" "+
							this.INParam.ObjectCode.ToString()+" "+((int)this.INParam.Type).ToString()+" ";
			// キー項目の空白は制御コードに
			ret += this.INParam.Key1.Replace(" ", SPACE_CODE) + " " +
						 this.INParam.Key2.Replace(" ", SPACE_CODE) + " " +
						 this.INParam.Key3.Replace(" ", SPACE_CODE) + " " +
						 this.INParam.Key4.Replace(" ", SPACE_CODE) + " " +
						 this.INParam.Key5.Replace(" ", SPACE_CODE) + " ";

			ret += this.INParam.EntryCode.ToString()+" "+
						 this.INParam.LocationPoint.X.ToString() + " " +
						 this.INParam.LocationPoint.Y.ToString() + " ";

			// Tag名リストのスペースは置き換える
			foreach (string tagid in this.INParam.TagID)
			{
				// Every tag is followed by DATA_SEPARATOR, so all tags together form the single
				// field 12; tags "A B" and "C" give "A-B<:>C<:>", ending in a separator.
				ret += tagid.Replace(" ", "-") + ZENNOLIO.Net.NetCommand.DATA_SEPARATOR;
			}

			return ret;
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);

			this.INParam.Write = (this.Command[1]=="1");
			this.INParam.ObjectCode = -1;
			if (MANICANet.IsInteger(this.Command[2]))
			{
				this.INParam.ObjectCode = int.Parse(this.Command[2]);
			}
			// Type falls back to enum value 0 when field 3 is not accepted as an integer.
			this.INParam.Type = (ZENNOLIO.Data.ObjectType)0;
			if (MANICANet.IsInteger(this.Command[3]))
			{
				this.INParam.Type = (ZENNOLIO.Data.ObjectType)int.Parse(this.Command[3]);
			}
			this.INParam.Key1 = this.Command[4].Replace(SPACE_CODE, " ");
			this.INParam.Key2 = this.Command[5].Replace(SPACE_CODE, " ");
			this.INParam.Key3 = this.Command[6].Replace(SPACE_CODE, " ");
			this.INParam.Key4 = this.Command[7].Replace(SPACE_CODE, " ");
			this.INParam.Key5 = this.Command[8].Replace(SPACE_CODE, " ");
			if (MANICANet.IsInteger(this.Command[9]))
			{
				this.INParam.EntryCode = int.Parse(this.Command[9]);
			}
			// Both coordinates must be accepted as integers; if either one is not, the point stays
			// at (5000, 5000).
			this.INParam.LocationPoint = new Point(5000, 5000);
			if (MANICANet.IsInteger(this.Command[10]) && MANICANet.IsInteger(this.Command[11]))
			{
				this.INParam.LocationPoint = new Point(int.Parse(this.Command[10]), int.Parse(this.Command[11]));
			}
			// データはあるのか、正しい文字列かのバリエーションチェックはクライアント側でします。
			string serialTag = this.Command[12];
			this.INParam.TagID = new List<string>();
			// Separate turns "A-B<:>C<:>" into "A-B", "C" and a trailing empty piece; the length
			// check drops that empty piece, and hyphens are turned back into spaces.
			foreach (string tagid in this.Separate(serialTag))
			{
				if (tagid.Length > 0)
				{
					this.INParam.TagID.Add(tagid.Replace("-", " "));
				}
			}

		}

		/// <summary>
		/// コマンドの結果をシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string SerializeResult()
		{
			return this.OUTParam.ObjectCode.ToString();
		}

		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);			

			// A reply whose first field is not accepted as an integer yields -1.
			this.OUTParam.ObjectCode = -1;
			if (MANICANet.IsInteger(this.Command[0]))
			{
				this.OUTParam.ObjectCode = int.Parse(this.Command[0]);
			}

		}

	}
}
