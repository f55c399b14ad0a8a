using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 切断要求通知用の命令セット
	/// </summary>
	public class DISCONNECT : NetCommand
	{
		/// <summary>クライアント名</summary>
		public string Name;

		/// <summary>
		/// DISCONNECTクラスのコンストラクタ
		/// </summary>
		public DISCONNECT() : base()
		{
			CommandName = "DISCONNECT";
		}

		/// <summary>
		/// DISCONNECT(CommandName .. Space .. クライアント名)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// The name is not escaped like tag IDs are, so it must hold no spaces to stay in field
			// 1.
			return CommandName + " " + Name ;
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
	}
}
