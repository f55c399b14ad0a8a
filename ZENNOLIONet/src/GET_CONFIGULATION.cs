/*
 * Sends a bare request for configuration data and carries the reply as a ConfigurationInfo.
 * SerializeResult writes a fixed positional layout: the command name, then three object names,
 * then for each object a key count followed by exactly five key names, then the image index
 * values. DeserializeResult reads the same positions back into a new ConfigurationInfo. Any change
 * to the order or count on one side must be mirrored on the other.
 */
using System;
using System.Net.Sockets;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// MANICAManageの　コンフィギュレーションを取得するための命令セット
	/// </summary>
	public class GET_CONFIGULATION : NetCommand
	{
		/// <summary>コンフィギュレーション情報</summary>
		public ConfigurationInfo ConfigurationInfo;

		/// <summary>
		/// GET_CONFIGULATIONクラスのコンストラクタ
		/// </summary>
		public GET_CONFIGULATION() : base()
		{
			CommandName = "GET_CONFIGULATION";
		}

		/// <summary>
		/// GET_CONFIGULATION(CommandName)
		/// </summary>
		/// <returns>入力コマンド</returns>
		public override string Serialize()
		{
            return CommandName;
		}

		/// <summary>
		///  GET_CONFIGULATION(CommandName .. Space .. 対象物１の名称．Space .. 対象物２の名称 .. Space .. 対象物３の名称 .. Space
		///                   対象物１のキー数 .. Space .. 対象物１の各キー名（５つ）.. Space
		///                   対象物２のキー数 .. Space .. 対象物２の各キー名（５つ）.. Space
		///                   対象物３のキー数 .. Space .. 対象物３の各キー名（５つ）
		/// </summary>
		/// <returns>戻り値文字列</returns>
		public override string SerializeResult()
		{
			string ret;

            // The reply starts with the command name, so the object names sit at Command[1] to
            // Command[3] rather than starting at index 0.
            ret = CommandName + " ";
			ret += ConfigurationInfo.ObjectName(ObjectType.Product).Replace( " " , SPACE_CODE) + " " ;
			ret += ConfigurationInfo.ObjectName(ObjectType.Pallet).Replace( " " , SPACE_CODE) + " " ;
			ret += ConfigurationInfo.ObjectName(ObjectType.Location).Replace( " " , SPACE_CODE) + " " ;
			// Five key names are always written, whatever the key count says. This keeps every
			// later position fixed: Product count at 4 and names at 5–9, Pallet at 10 and 11–15,
			// Location at 16 and 17–21.
			ret += ConfigurationInfo.KeyCount(ObjectType.Product).ToString() + " " ;
			for(int i=1 ; i<=5 ; i++)
			{
				ret += ConfigurationInfo.KeyName(ObjectType.Product , i).Replace( " " , SPACE_CODE) + " " ;
			}
			ret += ConfigurationInfo.KeyCount(ObjectType.Pallet).ToString() + " " ;
			for(int i=1 ; i<=5 ; i++)
			{
				ret += ConfigurationInfo.KeyName(ObjectType.Pallet , i).Replace( " " , SPACE_CODE) + " " ;
			}
			ret += ConfigurationInfo.KeyCount(ObjectType.Location).ToString() + " " ;
			for(int i=1 ; i<=5 ; i++)
			{
				ret += ConfigurationInfo.KeyName(ObjectType.Location , i).Replace( " " , SPACE_CODE) + " " ;
			}
            // Every entry of ObjectImageIndex is written here, starting at position 22.
            // DeserializeResult reads back only four of them, from Command[22] to Command[25].
            foreach (int s in ConfigurationInfo.ObjectImageIndex)
            {
                ret += s.ToString() + " ";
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

            ConfigurationInfo = new ZENNOLIO.Data.ConfigurationInfo();
			// int.Parse throws on a key count that is not numeric, so a malformed reply aborts the
			// whole DeserializeResult. The image indexes below fall back to 0 instead of throwing.
			ConfigurationInfo.SetObjectInfo(ObjectType.Product ,Command[1].Replace( SPACE_CODE , " ") , int.Parse(Command[4]) ,
				Command[5].Replace( SPACE_CODE , " ") , Command[6].Replace( SPACE_CODE , " ") , Command[7].Replace( SPACE_CODE , " ") ,
				Command[8].Replace( SPACE_CODE , " ") , Command[9].Replace( SPACE_CODE , " "));
			ConfigurationInfo.SetObjectInfo(ObjectType.Pallet ,Command[2].Replace( SPACE_CODE , " ") , int.Parse(Command[10]) ,
				Command[11].Replace( SPACE_CODE , " ") , Command[12].Replace( SPACE_CODE , " ") , Command[13].Replace( SPACE_CODE , " ") ,
				Command[14].Replace( SPACE_CODE , " ") , Command[15].Replace( SPACE_CODE , " "));
			ConfigurationInfo.SetObjectInfo(ObjectType.Location,Command[3].Replace( SPACE_CODE , " ") , int.Parse(Command[16]) ,
				Command[17].Replace( SPACE_CODE , " ") , Command[18].Replace( SPACE_CODE , " ") , Command[19].Replace( SPACE_CODE , " ") ,
				Command[20].Replace( SPACE_CODE , " ") , Command[21].Replace( SPACE_CODE , " "));
            // Each of the four image indexes defaults to 0 when its token is not an integer. For
            // example, "x" gives 0 and "3" gives 3.
            for (int i = 0; i < 4; i++)
            {
                ConfigurationInfo.ObjectImageIndex[i] = 0;
                if (MANICANet.IsInteger(Command[22 + i]))
                {
                    ConfigurationInfo.ObjectImageIndex[i] = int.Parse(Command[22 + i]);
                }
            }
        }
    }
}
