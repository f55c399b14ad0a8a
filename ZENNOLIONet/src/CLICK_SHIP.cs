namespace ZENNOLIO.Net
{
	/// <summary>
	/// 出荷端末適用通知クラスです。
	/// </summary>
	public class CLICK_SHIP:ZENNOLIO.Net.NetCommand
	{
		
		/// <summary>
		/// クリック指示オブジェクトのコード
		/// </summary>
		public int ObjectCode;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public CLICK_SHIP()
		{
			this.CommandName="CLICK_SHIP";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			// Wire form is "CLICK_SHIP code"; result methods are left to the base, which returns
			// an empty result.
			return this.CommandName+" "+this.ObjectCode.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);

			// -1 when the code field is missing or not an integer.
			this.ObjectCode = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.ObjectCode = int.Parse(this.Command[1]);
			}
		}
	}
}
