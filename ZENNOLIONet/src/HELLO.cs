using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	///接続時の詳細をやりとりするための命令セット
	/// </summary>
	public class HELLO:NetCommand
	{
		/// <summary>店舗CD</summary>
		public string StoreName;
		/// <summary>クライアント名</summary>
		public string Name;
		/// <summary>連絡台として接続するかどうかの設定(継続：ON)</summary>
		public bool Continue;
		/// <summary>Client側の返答("OK"：許可、"NG"：クライアント名不一致による拒否)</summary>
		public string Response;

		/// <summary>
		/// HELLOクラスのコンストラクタ
		/// </summary>
		public HELLO() : base()
		{
			CommandName="HELLO";
		}

		/// <summary>
		///HELLO(店舗CD .. Space .. クライアント名.. Space .. 連絡台継続フラグ)
		/// </summary>
		/// <returns></returns>
		public override string Serialize()
		{
			// The request starts with the store code, not the command name.
			return StoreName + " " + Name + " " + (this.Continue ? "1" : "0");
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void DeserializeResult( string message)
		{
			base.DeserializeResult( message );
			// Only field 0 of the reply is kept.
			Response = Command[0];
		}
	}
}
