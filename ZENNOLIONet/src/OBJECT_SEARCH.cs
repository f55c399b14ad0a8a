/*
 * Sends a search condition plus a delete flag and carries back the list of object codes found. The
 * condition's spaces are encoded as SPACE_CODE so it stays one token. In the reply, each code is
 * escaped for spaces and CRLF and followed by COLUMN_SEPARATOR, and the whole list sits in
 * Command[1]. DeserializeResult splits that list and undoes the escapes.
 */
using System;
using System.Net.Sockets;
using System.Text;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクトの検索を行いオブジェクトコードを取得するための命令セット
	/// </summary>
	public class OBJECT_SEARCH : NetCommand
	{
		/// <summary>WHERE句</summary>
		public string WHERE="";
		/// <summary>削除の有無(ON)</summary>
		public bool Delete;
		/// <summary>オブジェクトコード</summary>
		public System.Collections.Specialized.StringCollection ObjectCodeList;

		/// <summary>
		/// OBJECT_SEARCHクラスのコンストラクタ
		/// </summary>
		public OBJECT_SEARCH() : base()
		{
			CommandName = "OBJECT_SEARCH";
		}

		/// <summary>
		/// OBJECT_SEARCH(CommandName .. WHERE句(スペースは<SPC>に変換) .. 削除の有無(ON))
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// The delete flag is sent as "1" or "0". Deserialize treats only "1" as true.
			return CommandName + " " + WHERE.Replace( " " , SPACE_CODE) + " "+ (Delete ? "1" : "0") ;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			WHERE = Command[1].Replace( SPACE_CODE , " ");
			Delete=false;
			// Any value other than "1", including "ON", leaves Delete false.
			if(Command[2] == "1")Delete=true;
		}

		/// <summary>
		/// OBJECT_SEARCH[CommandName .. オブジェクトをスペースで区切った文字列のCSV(スペースは<SPC>に置き換える))
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			StringBuilder aBuffer=new StringBuilder("");
			foreach(string p in ObjectCodeList)
			{
				aBuffer.Append(p.Replace(" " , SPACE_CODE).Replace("\r\n" , CRLF_CODE));
				// A separator follows every code, including the last. For example, ["10","20"]
				// becomes "10" + SEP + "20" + SEP.
				aBuffer.Append(COLUMN_SEPARATOR);
			}

			return CommandName + " " + aBuffer.ToString();
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);

			ObjectCodeList = new System.Collections.Specialized.StringCollection();
			string[] sep=new string[]{"|"};
			// Each separator is swapped for "|" and then split on it. Continuing the example, the
			// result is ["10","20",""].
			foreach( string aData in Command[1].Replace(COLUMN_SEPARATOR , "|").Split(sep , StringSplitOptions.None))
			{
				// Empty pieces, such as the one after the final separator, are dropped. Escapes
				// are undone in the reverse of the order SerializeResult applied them.
				if(aData.Length > 0)
					ObjectCodeList.Add(aData.Replace(CRLF_CODE , "\r\n").Replace(SPACE_CODE , " "));
			}
		}
	}
}
