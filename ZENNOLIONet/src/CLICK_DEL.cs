using System;
using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 棚動図コマンド
	/// </summary>
	public class CLICK_DEL : NetCommand
	{
		/// <summary>オブジェクトコード</summary>
		public int ObjectCode;
		/// <summary>タグID</summary>
		public string TagID;

		/// <summary>
		/// CLICK_DELクラスのコンストラクタ
		/// </summary>
		public CLICK_DEL() : base()
		{
			CommandName = "CLICK_DEL";
		}

		/// <summary>
		/// CLICK_DEL(CommandName .. Space .. オブジェクトコード .. Space .. タグID)
		/// ※※ICタグIDは内部にスペースを含んでいた場合"-"に変換し送信
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// Tag IDs travel as one space-separated field, so inner spaces become hyphens. The
			// reader turns every hyphen back into a space, so a hyphen in the original ID comes
			// back as a space.
			return CommandName + " " + ObjectCode + " " + TagID.Replace( " " , "-");
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			// -1 stands for a code field that is not an integer, so parsing never throws on it.
			ObjectCode=-1;
			if( MANICANet.IsInteger(Command[1]))
			{
				ObjectCode = int.Parse(Command[1]);
			}
			TagID = Command[2].Replace( "-" , " ");
		}

		/// <summary>
		/// CLICK_DEL(CommandName .. Space .. オブジェクトコード .. Space .. タグID)
		/// ※※ICタグIDは内部にスペースを含んでいた場合"-"に変換し送信
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			return CommandName + " " + ObjectCode + " " + TagID.Replace( " " , "-");
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.Deserialize(message);
			ObjectCode=-1;
			if( MANICANet.IsInteger(Command[1]))
			{
				ObjectCode = int.Parse(Command[1]);
			}
			TagID = Command[2].Replace( "-" , " ");
		}
	}
}
