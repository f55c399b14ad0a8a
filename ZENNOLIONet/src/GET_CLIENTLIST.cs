/*
 * Asks the peer for its connected client names and carries the reply. The request is only the
 * command name. The reply is the names, each with its spaces replaced by SPACE_CODE and each
 * followed by a space. DeserializeResult rebuilds ClientList from every non-empty token.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 現在の読取機への接続状況を.取得するための命令セット
	/// </summary>
	public class GET_CLIENTLIST : NetCommand
	{
        /// <summary>クライアント名</summary>
		public List<string> ClientList = new List<string>();

        /// <summary>
		/// GET_CLIENTLISTクラスのコンストラクタ
		/// </summary>
		public GET_CLIENTLIST() : base()
		{
			CommandName = "GET_CLIENTLIST";
		}

		/// <summary>
		/// GET_CLIENTLIST(CommandName)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
			return CommandName;
		}

        /// <summary>
        ///  GET_CLIENTLIST(クライアント名 .. Space .. クライアント名 ...)
        /// </summary>
        /// <returns>戻り値文字列</returns>
        public override string SerializeResult()
        {
            string ret = "";

            foreach( string client in ClientList )
            {
                // A space follows every name, including the last. For example, ["A B","C"] is
                // written as "A" + SPACE_CODE + "B C ".
                ret += client.Replace(" ", SPACE_CODE) + " ";
            }
           return ret;
        }

        /// <summary>
		/// ファンクション復路文字列をプロパティにセットする
		/// </summary>
		/// <param name="message">受信文字列</param>
		public override void DeserializeResult( string message )
		{
			base.DeserializeResult(message);

            ClientList.Clear();
            foreach( string client in Command )
            {
                // Empty entries are skipped, so the trailing separator that SerializeResult writes
                // adds no blank name.
                if( client.Length > 0 )
                    ClientList.Add(client.Replace(SPACE_CODE, " "));
            }
        }
    }
}
