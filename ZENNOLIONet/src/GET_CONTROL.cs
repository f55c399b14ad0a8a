using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 現在の読取機への接続状況を.取得するための命令セット
	/// </summary>
	public class GET_CONTROL : NetCommand
	{
		/// <summary>接続要求の成否 true:成功　false:失敗</summary>
		public bool Result;
		/// <summary>要求受諾のクライアント名</summary>
		public string ControlerName;
		/// <summary>制御対象のクライアント名</summary>
		public string TargetName;

		/// <summary>
		/// GET_CONTROLクラスのコンストラクタ
		/// </summary>
		public GET_CONTROL() : base()
		{
			CommandName = "GET_CONTROL";
		}

		/// <summary>
		/// GET_CONTROL(CommandName .. Space .. 要求受諾クライアント名 .. Space .. 制御対象クライアント名)
		/// </summary>
		/// <returns>入力コマンド</returns>
        public override string Serialize()
        {
			// Both names are sent unescaped, so neither may contain a space.
			return CommandName + " " + ControlerName + " " + TargetName;
        }

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
        public override void Deserialize( string message )
        {
			base.Deserialize(message);
			ControlerName = Command[1];
			TargetName = Command[2];
        }

		/// <summary>
		/// GET_CONTROL(接続成否 .. Space .. 要求受諾クライアント名)
		/// </summary>
		/// <returns>戻り値文字列</returns>
        public override string SerializeResult()
        {
			// The reply starts with OK/NG instead of the command name and carries only the
			// controller name, so TargetName is not returned.
			return (Result ? "OK" : "NG") + " " + ControlerName;
        }

		/// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
        public override void DeserializeResult( string message )
        {
			base.DeserializeResult(message);
			Result = (Command[0] == "OK");
			ControlerName = Command[1];
        }
    }
}
