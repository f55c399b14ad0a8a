using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクトのマウスオーバー時の表示情報をクライアントに
	/// 通知するクラスです。
	/// </summary>
	public class OBJECT_DISPLAYINFO:ZENNOLIO.Net.NetCommand
	{
		
		/// <summary>
		/// 情報表示対象オブジェクトコード
		/// </summary>
		public int ObjectCode;
		/// <summary>
		/// 情報詳細
		/// </summary>
		public string Detail;

		/// <summary>
		/// コマンド名を設定します。
		/// </summary>
		public OBJECT_DISPLAYINFO()
		{
			// Result methods are left to the base, which returns an empty result.
			this.CommandName="OBJECT_DISPLAYINFO";
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			// Spaces and CRLF pairs are escaped so the whole text stays in field 2, e.g. "a
			// b\r\nc" becomes "a<SPC>b<CRLF>c".
			string detail = this.Detail.Replace(" ", SPACE_CODE);
			detail = detail.Replace("\r\n", CRLF_CODE);
			return this.CommandName+" "+this.ObjectCode.ToString()+" "+detail;
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);

			// ObjectCode is not reset here, so an unreadable field leaves the previous value.
			if (MANICANet.IsInteger(this.Command[ 1]))
			{
				this.ObjectCode = int.Parse(this.Command[1]);
			}
			this.Detail = this.Command[2];
			this.Detail = this.Detail.Replace(SPACE_CODE, " ");
			this.Detail = this.Detail.Replace(CRLF_CODE, "\r\n");
		}
	}
}
