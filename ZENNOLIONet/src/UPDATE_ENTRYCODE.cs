/*
 * Requests that an object's entry code be changed and returns whether it succeeded. The request
 * carries the object code and the new entry code as decimal tokens. Deserialize maps either token
 * to -1 when it is not an integer. The reply is only "OK" or "NG", and DeserializeResult turns it
 * back into Result.
 */
using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// オブジェクトに紐づくエントリーコードの設定を要求するための命令セット
	/// </summary>
	public class UPDATE_ENTRYCODE : NetCommand
	{
        /// <summary>変更対象オブジェクトコード</summary>
		public int ObjectCode;
        /// <summary>変更後エントリーコード</summary>
		public int EntryCode;
        /// <summary>Answerパラメータ</summary>
        public bool Result;

		/// <summary>
		/// UPDATE_ENTRYCODEクラスのコンストラクタ
		/// </summary>
		public UPDATE_ENTRYCODE() : base()
		{
			CommandName = "UPDATE_ENTRYCODE";
		}

        /// <summary>
        /// UPDATE_ENTRYCODE(CommandName .. Space .. オブジェクトコード .. Space .. エントリーコード)
        /// </summary>
        /// <returns>入力コマンド</returns>
        public override string Serialize()
        {
            // Both values are written as plain integers. A negative code such as -1 is sent as
            // "-1", which Deserialize still parses.
            return CommandName + " " + ObjectCode.ToString() + " " + EntryCode.ToString();
        }

        /// <summary>
        /// シリアライズメソッドによって設定された文字列を各プロパティに保持する
        /// </summary>
        /// <param name="message">入力コマンド</param>
        public override void Deserialize( string message )
        {
			base.Deserialize(message);
            // -1 marks a field that could not be parsed, and each field falls back on its own. For
            // example, "5 x" gives ObjectCode 5 and EntryCode -1.
            ObjectCode = -1;
            EntryCode = -1;
            if (MANICANet.IsInteger(Command[1]))
			{
                ObjectCode = int.Parse(Command[1]);
            }
			if(MANICANet.IsInteger(Command[2]))
			{
				EntryCode = int.Parse(Command[2]);
			}
        }


        /// <summary>
        /// UPDATE_ENTRYCODE(設定のOK/NG)
        /// </summary>
        /// <returns>戻り値文字列</returns>
        public override string SerializeResult()
        {
            // The reply is just "NG" or "OK", with no command name, so DeserializeResult reads
            // Command[0].
            if( !Result ) return "NG";
            return "OK";
        }

        /// <summary>
        /// ファンクション復路文字列をプロパティにセットする
        /// </summary>
        /// <param name="message">受信文字列</param>
        public override void DeserializeResult( string message )
        {
			base.DeserializeResult(message);
			// Only an exact "OK" counts as success. An empty reply or any other text gives false.
			Result = (Command[0] == "OK");
		}
    }
}
