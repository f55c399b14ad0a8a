using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// SCREEN上直詰め指示クラスです。
	/// </summary>
	public class STORE_UPDOWN:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// SCREEN上直詰め指示対象棚コード
		/// </summary>
		public int StoreNumber;

		/// <summary>
		/// 処理結果
		/// </summary>
		public string Result;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public STORE_UPDOWN()
		{
			this.CommandName="STORE_UPDOWN";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			return this.CommandName+" "+this.StoreNumber.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);

			// -1 when the StoreNumber field is missing or not an integer.
			this.StoreNumber = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.StoreNumber = int.Parse(this.Command[1]);
			}
		}

		/// <summary>
		/// コマンドの結果をシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string SerializeResult()
		{
			string ret;
			// Result must be set before this call, since Replace is called on it.
			ret = this.Result.Replace(" ", SPACE_CODE);
			ret = ret.Replace("\r\n", CRLF_CODE);
			// The command name goes first, so the text lands in field 1, e.g. "STORE_UPDOWN
			// line1<CRLF>line2".
			return this.CommandName+" "+ret; 
		}
		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult(message);

			// Field 0 holds the command name; the escaped text is in field 1.
			this.Result = this.Command[1];
			this.Result = this.Result.Replace(SPACE_CODE, " ");
			this.Result = this.Result.Replace(CRLF_CODE, "\r\n");
		}

	}
}
