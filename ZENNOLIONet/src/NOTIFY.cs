using System;
using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 読取機から受信した命令を送信するための命令セット
	/// </summary>
	public class NOTIFY : NetCommand
	{
		/// <summary>クライアント名</summary>
		public string Name;
		/// <summary>送信対象の命令セットインスタンス</summary>
		public NetCommand NotifyCommand;
		/// <summary>メッセージ</summary>
		public string Message;

		/// <summary>送信用命令セット</summary>
		private const string NOTIFY_SPACE_CODE = "<NSPC>";

        /// <summary>
        /// NOTIFYクラスのコンストラクタ
        /// </summary>
        public NOTIFY() : base()
		{
			this.CommandName= "NOTIFY";
		}

		/// <summary>
		/// NOTIFY(CommandName .. Space .. クライアント名 .. Space .. スペースを<NSPC>に置き換えた送信命令セット文字列)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			// The wrapped command's reply is packed into one field by swapping spaces for <NSPC>.
			// Deserialize restores it only as text in Message, not as a command object.
			// NotifyCommand must be set before this runs.
			return CommandName + " " + Name + " " + NotifyCommand.SerializeResult().Replace( " " , NOTIFY_SPACE_CODE );
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			Name = Command[1];
			Message = Command[2].Replace( NOTIFY_SPACE_CODE , " ");
		}

        /// <summary>
        /// 使用リソースの処理
        /// </summary>
        /// <param name="disposing">処理の是非</param>
        protected override void Dispose(bool disposing)
        {
            // The wrapped command is disposed with this one, so it must not be shared with code
            // that still uses it.
            base.Dispose(disposing);
            if (NotifyCommand != null)
            {
                NotifyCommand.Dispose();
            }
        }
    }
}
