using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 棚動図コマンド
	/// </summary>
	public class CLICK_CLEAR : NetCommand
	{

		/// <summary>
		/// CLICK_CLEARクラスのコンストラクタ
		/// </summary>
		public CLICK_CLEAR() : base()
		{
			// The command carries no arguments, so both the request and the reply are just the
			// command name.
			CommandName = "CLICK_CLEAR";
		}

		/// <summary>
		/// CLICK_CLEAR(CommandName)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			return CommandName;
		}

		/// <summary>
		/// CLICK_CLEAR(CommandName)
		/// </summary>
		/// <returns>戻り値文字列</returns>
        public override string SerializeResult()
        {
			return CommandName ;
        }
    }
}
