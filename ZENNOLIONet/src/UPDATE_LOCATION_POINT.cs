namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクトの座標情報を通知するクラスです。
	/// </summary>
	public class UPDATE_LOCATION_POINT:NetCommand
	{
			/// <summary>
		/// 処理結果
		/// </summary>
		public bool Result = false;

		/// <summary>
		///　更新対象のオブジェクトコード
		/// </summary>
		public int ObjectCode;

		/// <summary>
		/// X座標
		/// </summary>
		public int X;

		/// <summary>
		/// Y座標
		/// </summary>
		public int Y;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public UPDATE_LOCATION_POINT()
		{
			this.CommandName="UPDATE_LOCATION_POINT";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			// Wire form is "UPDATE_LOCATION_POINT code x y", for example "UPDATE_LOCATION_POINT 12
			// 300 450".
			return this.CommandName+" "+this.ObjectCode.ToString()+" "+this.X.ToString()+" "+this.Y.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			// -1 stands for a field that is missing or not an integer, so a sent value of -1 reads
			// the same as a missing one.
			this.ObjectCode = -1;
			this.X = -1;
			this.Y = -1;

			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.ObjectCode = int.Parse(this.Command[1]);
			}
			if (MANICANet.IsInteger(this.Command[2]))
			{
				this.X = int.Parse(Command[2]);
			}
			if (MANICANet.IsInteger(this.Command[3]))
			{
				this.Y = int.Parse(Command[3]);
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

			// Only an exact "OK" counts as success; an empty or any other reply gives false.
			this.Result = (Command[0]=="OK");
		}
	}
}
