/*
 * Sends a search number and a SQL string and gets back the count of matching results. The SQL's
 * spaces are encoded as SPACE_CODE so that it travels as the single token Command[2]. The reply is
 * only the count, with no command name, so DeserializeResult reads it from Command[0].
 */
using System;
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// MANICAOfficeに検索命令を発効するための命令セット
	/// </summary>
	public class SEARCH: NetCommand
	{
        public struct IN{
            /// <summary>検索番号</summary>
            public int SearchNumber;
            /// <summary>SQL</summary>
            public string SQL;
            }
        public struct OUT{
            /// <summary>検索結果件数</summary>
            public int Count;
        }

		/// <summary>Questionパラメータ</summary>
		public IN INParam;
		/// <summary>Answerパラメータ</summary>
        public OUT OUTParam;

		/// <summary>
		/// SEARCHクラスのコンストラクタ
		/// </summary>
		public SEARCH() : base()
		{
			CommandName = "SEARCH";
		}

		/// <summary>
		/// SEARCH(CommandName .. Space .. 検索番号．Space .. SQL (スペースは<SPC>に変換))
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// Only spaces are encoded here, so a SQL string with other whitespace such as line
			// breaks is not protected.
			return CommandName + " " + INParam.SearchNumber.ToString() + " " + INParam.SQL.Replace( " " , SPACE_CODE);
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
            // A search number that is not numeric falls back to 0, for example "abc" gives 0.
            INParam.SearchNumber=0;
			if( MANICANet.IsInteger(Command[1]) )
			{
				INParam.SearchNumber = int.Parse(Command[1]);
			}
			INParam.SQL = Command[2].Replace( SPACE_CODE , " ");
		}

		/// <summary>
		/// SEARCH(検索結果件数)
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// The reply is the bare count, for example "42", which is why DeserializeResult reads
			// index 0.
			return OUTParam.Count.ToString() ;
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);
			OUTParam.Count=0;
			// A reply that is not an integer, including an empty one, leaves Count at 0.
			if( MANICANet.IsInteger(Command[0]) )
			{
				OUTParam.Count = int.Parse(Command[0]);
			}
		}
	}
}
