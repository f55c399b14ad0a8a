using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 読取機の接続を通知するための命令セット
	/// </summary>
	public class CONNECTED:NetCommand
	{
		/// <summary>クライアント名</summary>
		public string Name;
		/// <summary>接続（ON）</summary>
		public bool Connect;
		/// <summary>連絡台接続継続(ON)</summary>
		public bool ConnectContinue ;

		/// <summary>
		/// CONNECTEDクラスのコンストラクタ
		/// </summary>
		public CONNECTED() : base()
		{
			CommandName = "CONNECTED";
		}

		/// <summary>
		/// CONNECTED(CommandName .. Space .. クライアント名 .. Space .. 接続通知OFF/ON)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// Connect is spelled ON/OFF but ConnectContinue is spelled 1/0. Deserialize compares
			// each field against its own spelling, so both sides must keep them as they are.
			return CommandName + " " + Name + " "
				+ (Connect ? "ON" : "OFF") + " "
				+ (ConnectContinue ? "1" : "0");
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			Name				=  Command[1];
			Connect				= (Command[2] == "ON");
			ConnectContinue		= (Command[3] == "1");
		}
	}
}
