/*
 * Requests an object by its object code and returns its object and tag data. The request is the
 * command name plus the code. The reply has only two tokens, the object part then the tag part,
 * with no command name, so DeserializeResult reads them from index 0. They are filled into the
 * dataset exposed through OUTParam.
 */
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクト情報を取得するための命令セット
	/// </summary>
	public class GET_OBJECTINFO : NetCommand
	{
        /// <summary>Questionパラメータ</summary>
		public struct IN{
            public int ObjectCode;
        }

        /// <summary>Questionパラメータ</summary>
		public IN INParam;
        /// <summary>Answerパラメータ</summary>
        public MANICADataset OUTParam
        {
            get{return this._data;}
        }

		/// <summary>
		/// GET_OBJECTINFOクラスのコンストラクタ
		/// </summary>
		public GET_OBJECTINFO() : base()
		{
			CommandName = "GET_OBJECTINFO";
            // The dataset must exist before DeserializeResult, because DeserializeOBJECT and
            // DeserializeTAG write into _data.
            this._data = new MANICADataset();
        }

		/// <summary>
		/// GET_OBJECTINFO(CommandName .. Space .. オブジェクトコード)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
            return CommandName + " " + INParam.ObjectCode.ToString() ;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
            // -1 stands for a code that is not an integer. For example, "12" gives 12 and "abc"
            // gives -1.
            this.INParam.ObjectCode = -1;
			if( MANICANet.IsInteger(Command[1]) )
			{
                this.INParam.ObjectCode = int.Parse(Command[1]);
			}
        }

		/// <summary>
		///   GET_OBJECTINFO(CommandName .. Space .. オブジェクトデータ文字列．登録済みだった場合はオブジェクト情報（なしの場合はなし） .. Space .. タグ情報　登録済みオブジェクト).
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// Unlike GET_TAGINFO, no command name or tag ID comes first, so the object part is
			// Command[0].
			string ret = SerializeOBJECT() + " "
                       + SerializeTAG();
            return ret;
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);

            DeserializeOBJECT(Command[0]);
            DeserializeTAG(Command[1]);
        }
    }
}
