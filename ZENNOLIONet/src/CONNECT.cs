using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 接続時の詳細をやりとりするための命令セット
	/// </summary>
	public class CONNECT:NetCommand
	{
		/// <summary>クライアント名</summary>
		public string Name;
		/// <summary>Client側の返答("O"：許可、"N"：クライアント名不一致による拒否)</summary>
		public string Status;

		/// <summary>
		/// CONNECTクラスのコンストラクタ
		/// </summary>
		public CONNECT() : base()
		{
			CommandName = "CONNECT";
		}

		/// <summary>
		/// CONNECT(CommandName .. Space .. クライアント名)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			return CommandName + " " + Name ;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			// The name is sent unescaped as field 1, so it must contain no spaces.
			Name = Command[1];
		}

		/// <summary>
		/// CONNECT(Status)
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// The reply is the bare status with no command name, which is why DeserializeResult
			// reads it from field 0.
			return Status;
		}

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);
			Status = Command[0];
		}
	}
}
