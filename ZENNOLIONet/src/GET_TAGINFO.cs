/*
 * Looks up the object registered to an IC tag and returns the object and tag data. The request is
 * the command name and the tag ID, with spaces turned into dashes. The reply repeats the command
 * name and tag ID, then carries the object part and the tag part. DeserializeResult reads those by
 * position into the dataset behind OUTParam.
 */
using System;
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// ICタグに対応するオブジェクトおよびそのタグ情報を取得するための命令セット
	/// </summary>
	public class GET_TAGINFO: NetCommand
	{
        /// <summary>Questionパラメータ</summary>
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


		/// <summary>
		/// GET_TAGINFOクラスのコンストラクタ
		/// </summary>
		public GET_TAGINFO() : base()
		{
			CommandName = "GET_TAGINFO" ;
            // Created here so that DeserializeOBJECT and DeserializeTAG have a dataset to fill
            // when the reply arrives.
            _data = new MANICADataset();
        }

		/// <summary>
		/// GET_TAGINFO(CommandName .. Space .. ICタグID)
		/// ※ICタグIDは内部にスペースを含んでいた場合"-"に変換し送信
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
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
		///  GET_TAGINFO(CommandName .. Space .. ICタグID .. Space .. 登録済みだった場合はオブジェクト情報（なしの場合はなし）..文字列
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// Reply layout by position: 0 is the command name, 1 is the tag ID, 2 is the object
			// data and 3 is the tag data. DeserializeResult depends on this exact order.
			string ret = CommandName + " " 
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

            // Command[0], the echoed command name, is not read. A dash in the returned ID is
            // turned back into a space.
            INParam.TagID = Command[1].Replace( "-" , " ");
            DeserializeOBJECT(Command[2]);
            DeserializeTAG(Command[3]);
        }
    }
}
