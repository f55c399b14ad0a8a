/*
 * Requests map information, optionally including the map file itself, and carries the reply in
 * OUTParam. The reply holds the command name, the file name with spaces encoded, the modification
 * date and time, and the Base64 file data, or an empty slot when there is no data.
 * MANICANet.Function gives this command the 90-second reply timeout instead of 15 seconds.
 */
using System;
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// MANICAManageの　マップ情報を取得するための命令セット
	/// </summary>
	public class GET_MAPINFO : NetCommand
	{
        public struct IN
        {
            public bool GetMapData;
        }

        public struct OUT
        {
            public string MapFileName;
            public DateTime MapModifiedDate;
            public byte[] MapData;
        }

        /// <summary>命令セットのInパラメータ</summary>
        public IN INParam;
        /// <summary>命令セットのOutパラメータ</summary>
        public OUT OUTParam;


		/// <summary>
		/// GET_MAPINFOクラスのコンストラクタ
		/// </summary>
		public GET_MAPINFO() : base()
		{
			CommandName = "GET_MAPINFO";
		}

		/// <summary>
		/// GET_MAPINFO(CommandName .. Space .. MAPデータ取得有無)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
            return CommandName + " " + (INParam.GetMapData ? "1" : "0") ;
        }

        public override void Deserialize(string message)
        {
            base.Deserialize(message);
            INParam.GetMapData = Command[1] == "1";
        }

        /// <summary>
        ///  GET_MAPINFO(CommandName .. Space .. MAPファイル名 .. Space .. ファイル更新日時 .. Space .. MAPファイルBase64エンコード（なしの場合はなし）)
        /// </summary>
        /// <returns>戻り値文字列</returns>
        public override string SerializeResult()
        {
            string ret;

            if(OUTParam.MapData != null)
            {
                // The date format contains a space, so the date and the time become two tokens.
                // DeserializeResult therefore rejoins Command[2] and Command[3].
                ret = CommandName + " " + OUTParam.MapFileName.Replace( " " , SPACE_CODE) + " " + OUTParam.MapModifiedDate.ToString("yyyy/MM/dd HH:mm:ss") + " " + Convert.ToBase64String(OUTParam.MapData);
            }
            else
            {
                // The trailing space leaves an empty fourth slot, which DeserializeResult reads as
                // no map data.
                ret = CommandName + " " + OUTParam.MapFileName.Replace( " " , SPACE_CODE) + " " + OUTParam.MapModifiedDate.ToString("yyyy/MM/dd HH:mm:ss") + " ";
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

            OUTParam.MapFileName = Command[1].Replace( SPACE_CODE , " ");
            // DateTime.Parse uses the current culture to rebuild the value from "yyyy/MM/dd" plus
            // "HH:mm:ss".
            OUTParam.MapModifiedDate = System.DateTime.Parse(Command[2] + " " + Command[3]);
            // An empty Base64 slot maps back to a null MapData, matching the branch in
            // SerializeResult.
            if (Command[4].Length == 0)
            {
                OUTParam.MapData = null;
            }
            else
            {
                OUTParam.MapData = Convert.FromBase64String(Command[4]);
            }
        }
    }
}
