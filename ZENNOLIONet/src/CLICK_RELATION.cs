using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 棚動図コマンド
	/// </summary>
	public class CLICK_RELATION : NetCommand
	{
		/// <summary>製品棚動図</summary>
		public bool ProductPallet;
		/// <summary>保管棚動図</summary>
		public bool PalletLocation;

		/// <summary>
		/// CLICK_RELATIONクラスのコンストラクタ
		/// </summary>
		public CLICK_RELATION() : base()
		{
			CommandName = "CLICK_RELATION";
		}

		/// <summary>
		/// CLICK_RELATION(CommandName .. Space .. 製品棚動図 .. Space .. 保管棚動図)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// Each flag is sent as 1 or 0. On receipt only the exact string 1 reads as true, and
			// any other value becomes false.
			return CommandName + " " + ( ProductPallet    ? "1" : "0")
								+ " " + (PalletLocation ? "1" : "0");
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			ProductPallet =  (Command[1] == "1");
			PalletLocation	  =  (Command[2] == "1");
		}

		/// <summary>
		/// CLICK_RELATION(CommandName)
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			// The reply echoes only the command name, not the two flags.
			return CommandName ;
		}
	}
}
