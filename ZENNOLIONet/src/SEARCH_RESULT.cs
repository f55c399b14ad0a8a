/*
 * Carries a search number and a list of result rows in one message. Serialize escapes spaces and
 * CRLF in each row and appends COLUMN_SEPARATOR after every row. Deserialize splits Command[2] on
 * those separators and restores the original text, keeping empty rows but not the piece after the
 * final separator.
 */
using System;
using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// MANICAManageからMANICAOfficeに対する検索結果を送信する命令セット
	/// </summary>
	public class SEARCH_RESULT : NetCommand
	{
        /// <summary>検索番号</summary>
		public int SearchNumber;
		/// <summary>検索結果</summary>
		public System.Collections.Specialized.StringCollection Result;

		/// <summary>
		/// 使用リソースの処理
		/// </summary>
		/// <param name="disposing">処理の是非</param>
		protected override void Dispose(bool disposing)
		{
			// Nothing extra is released here; this only passes through to the base class.
			base.Dispose( disposing );
		}

		/// <summary>
		/// SEARCH_RESULTクラスのコンストラクタ
		/// </summary>
		public SEARCH_RESULT() : base()
		{
			CommandName = "SEARCH_RESULT";
		}

		/// <summary>
		/// SEARCH_RESULT(CommandName .. Space .. 検索番号．Space .. 検索結果 (スペースは<SPC>に変換))
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			string aBuffer="";
			foreach(string p in Result)
			{
				// Result must be set before calling, since every row is read. A row containing a
				// space or a CRLF keeps its content because both are escaped.
				aBuffer += p.Replace(" " , SPACE_CODE).Replace("\r\n" , CRLF_CODE) + COLUMN_SEPARATOR;
			}
			return CommandName + " " + SearchNumber.ToString() + " " + aBuffer;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			SearchNumber=0;
			if( MANICANet.IsInteger(Command[1]) )
			{
				SearchNumber = int.Parse(Command[1]);
			}
			
			// For example, rows ["a",""] serialize as "a" + SEP + SEP, split into ["a","",""], and
			// the loop below keeps "a" and "".
			Result = new System.Collections.Specialized.StringCollection();
			string[] sep=new string[]{"|"};
			string[] aData = Command[2].Replace(COLUMN_SEPARATOR , "|").Split(sep , StringSplitOptions.None);
			// Serialize は各項目の後に区切りを付けるので、最後の区切りの後ろは項目ではない (空の項目は残る)
			for( int i = 0 ; i < aData.Length - 1 ; i++ )
			{
				Result.Add(aData[i].Replace(CRLF_CODE , "\r\n").Replace(SPACE_CODE , " "));
			}
		}
	}
}
