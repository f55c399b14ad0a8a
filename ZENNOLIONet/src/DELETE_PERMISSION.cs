namespace ZENNOLIO.Net
{
	/// <summary>
	/// エリア登録解除通知クラスです。
	/// </summary>
	public class DELETE_PERMISSION:NetCommand
	{
		/// <summary>
		/// 処理結果
		/// </summary>
		public bool Result = false;
		
		/// <summary>
		/// エリア登録解除のエリアコード
		/// </summary>
		public int AreaCode;

		/// <summary>
		/// エリア登録解除のユーザーコード
		/// </summary>
		public int UserCode;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public DELETE_PERMISSION()
		{
			this.CommandName="DELETE_PERMISSION";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			// Wire form is "DELETE_PERMISSION area user", area before user; Deserialize reads them
			// back in that order.
			return this.CommandName+" "+this.AreaCode.ToString()+" "+this.UserCode.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			// Each code stays -1 when its field is missing or not an integer.
			this.AreaCode = -1;
			this.UserCode = -1;

			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.AreaCode = int.Parse(this.Command[1]);
			}
			if (MANICANet.IsInteger(this.Command[2]))
			{
				this.UserCode = int.Parse(Command[2]);
			}
		}

		/// <summary>
		/// コマンドの結果をシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string SerializeResult()
		{
			if (!this.Result)
			{
				return "NG";
			}
			return "OK";
		}

		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);			

			// Only an exact "OK" counts as success; anything else, including an empty reply, gives
			// false.
			this.Result = (Command[0]=="OK");
		}

	}
}
