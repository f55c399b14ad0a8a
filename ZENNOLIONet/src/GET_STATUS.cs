using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 現在の読取機への接続状況を.取得するための命令セット
	/// </summary>
	public class GET_STATUS : NetCommand
	{
		/// <summary>クライアント名</summary>
		public string Name;
		/// <summary>Server側の返答("T"：ステータス"O":接続OK,"H":待機,"S":保管,"C":連絡台,)</summary>
		public string Status;

		/// <summary>
		/// GET_STATUSクラスのコンストラクタ
		/// </summary>
		public GET_STATUS() : base()
		{
			CommandName = "GET_STATUS";
		}

		/// <summary>
		/// GET_STATUS(CommandName .. Space .. クライアント名)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// The name is sent unescaped and must stay a single field.
			return CommandName + " " + Name;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			Name = Command[1];
		}

		/// <summary>
		/// GET_STATUS(CommandName .. Space .. クライアント名 .. Space .. ステータス)
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// The reply repeats the client name, so DeserializeResult reads the name from field 1
			// and the status from field 2.
			return CommandName + " " + Name + " " + Status;
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);
			Name = Command[1];
			Status = Command[2];
		}
	}
}
