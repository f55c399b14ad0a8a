/*
 * Carries the request and reply for looking up an IC tag on the gate. The request is just the
 * command name and the tag ID. The reply, built by SerializeResult and read back by
 * DeserializeResult, holds four tokens: an OK/NG flag, the tag ID, the object data and the tag
 * data. The object and tag parts go through the base class helpers into the dataset created in the
 * constructor. OUTParam exposes that dataset.
 */
using System;
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 該当タグの情報を取得し、タグが入場タグだった場合入場処理を行うための命令セット
	/// </summary>
	public class GATE_TAGINFO: NetCommand
	{
        public struct IN{
            public string TagID;
        }

		 /// <summary>Questionパラメータ</summary>
		public IN INParam;
        /// <summary>Answerパラメータ</summary>
        public MANICADataset OUTParam
        {
            get{return this._data;}
        }
        /// <summary>処理結果</summary>
        public bool Result;

        /// <summary>
		/// GATE_TAGINFOクラスのコンストラクタ
		/// </summary>
		public GATE_TAGINFO() : base()
		{
			CommandName = "GATE_TAGINFO";
			// The dataset must exist before DeserializeResult runs, because DeserializeOBJECT and
			// DeserializeTAG fill the shared _data that OUTParam returns.
			_data = new MANICADataset();
		}

		/// <summary>
		/// GATE_TAGINFO(CommandName .. Space .. ICタグID)
		/// ※ICタグIDは内部にスペースを含んでいた場合"-"に変換し送信
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// Spaces become dashes so that the ID stays one token. Deserialize reverses this, so a
			// dash already in the ID comes back as a space.
			return CommandName + " " + INParam.TagID.Replace( " " , "-");
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			INParam.TagID = Command[1].Replace( "-" , " ");
		}

		/// <summary>
		///  GATE_TAGINFO(成否 .. Space .. ICタグID .. Space .. 登録済みの場合はオブジェクト情報（なしの場合はなし） .. Space .. ICタグIDに対応するタグ情報（なしの場合はなし）)
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
            // For example, "OK TAG-01 <object> <tag>". DeserializeResult reads these tokens back
            // by position 0 to 3, so their order must match.
            string ret = (Result  ? "OK" : "NG") + " " 
                       + INParam.TagID.Replace( " " , "-") + " "
                       + SerializeOBJECT() + " "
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

            // Any first token other than "OK", including an empty one, sets Result to false.
            Result = ( Command[0] == "OK" );
            INParam.TagID = Command[1].Replace( "-" , " ");
            DeserializeOBJECT(Command[2]);
            DeserializeTAG(Command[3]);
        }
    }
}
