using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// クライアントを追加するコマンドシリアライズ、デシリアライズを行うクラスです。
	/// </summary>
	public class ADD_CLIENT:NetCommand
	{
		/// <summary>
		/// Request parameters; the field order in Serialize and Deserialize must stay the same.
		/// </summary>
		public struct IN
		{
			/// <summary>
			/// TRUEの場合は書込み権限がある
			/// </summary>
			public bool Write;
			/// <summary>
			/// 大本のクライアント追加時、-1、親がいる場合は親のコード
			/// </summary>
			public int ClientID;
			/// <summary>
			/// クライアントまたはユーザの場合があるので、
			/// ClientType列挙型を利用される
			/// </summary>
			public ZENNOLIO.Data.ClientType Type;
			/// <summary>
			/// ユーザまたクライアント名
			/// </summary>
			public string ClientName;
			/// <summary>
			/// 大本のクライアント追加時、PC名
			/// </summary>
			public string PCName;
			/// <summary>
			/// ユーザの場合は無効 -1になる
			/// </summary>
			public int AreaCode1;
			/// <summary>
			/// ユーザの場合は無効 -1になる
			/// </summary>
			public int AreaCode2;
		}

		/// <summary>
		/// The reply holds only the new client's code.
		/// </summary>
		public struct OUT
		{
			/// <summary>
			/// GENERAL0か、追加されたクライアントのコード
			/// </summary>
			public int ClientID;
		}
		
		public ADD_CLIENT.IN INParam;	
		public ADD_CLIENT.OUT OUTParam;

		/// <summary>
		/// IN、OUTを初期化し、コマンド名を設定します。
		/// </summary>
		public ADD_CLIENT()
		{
			this.CommandName="ADD_CLIENT";

			// AREACODE2、1のデフォルトは-1
			INParam.AreaCode1=-1;
			// Serialize sends these as they are, so unset area codes go out as -1.
			INParam.AreaCode2=-1;
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			// Fields: 0 name, 1 write flag, 2 client ID, 3 type, 4 client name, 5 PC name, 6 and 7
			// area codes. Spaces in the names are sent as SPACE_CODE, so no later field shifts.
			return this.CommandName+" "+(this.INParam.Write?"1":"0")+" "+
				this.INParam.ClientID.ToString()+" "+((int)this.INParam.Type).ToString()+" "+
				this.INParam.ClientName.Replace(" ", SPACE_CODE)+" "+this.INParam.PCName.Replace(" ", SPACE_CODE)+" "+
				this.INParam.AreaCode1.ToString()+" "+this.INParam.AreaCode2.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			// Fields 6 and 7 lie past the five padding spaces the base adds, so the message must
			// carry all eight fields.
			base.Deserialize(message);

			// Only "1" means write permission; anything else, including a missing field, means
			// none.
			this.INParam.Write = (this.Command[1]=="1");
			this.INParam.ClientID = -1;
			if (MANICANet.IsInteger(this.Command[2]))
			{
				this.INParam.ClientID = int.Parse(this.Command[2]);
			}
			// An unreadable type falls back to Client.
			this.INParam.Type = ZENNOLIO.Data.ClientType.Client;
			if (MANICANet.IsInteger(this.Command[3]))
			{
				this.INParam.Type = (ZENNOLIO.Data.ClientType)int.Parse(this.Command[3]);
			}
			this.INParam.ClientName = this.Command[4].Replace(SPACE_CODE, " ");
			this.INParam.PCName = this.Command[5].Replace(SPACE_CODE, " ");
			this.INParam.AreaCode1 = -1;
			if (MANICANet.IsInteger(this.Command[6]))
			{
				this.INParam.AreaCode1 = int.Parse(this.Command[6]);
			}
			this.INParam.AreaCode2 = -1;
			if (MANICANet.IsInteger(this.Command[7]))
			{
				this.INParam.AreaCode2 = int.Parse(this.Command[7]);
			}
		}

		/// <summary>
		/// コマンドの結果をシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string SerializeResult()
		{
			return this.OUTParam.ClientID.ToString();
		}

		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);			

			// -1 marks a reply that is not an integer.
			this.OUTParam.ClientID = -1;
			if (MANICANet.IsInteger(this.Command[0]))
			{
				this.OUTParam.ClientID = int.Parse(this.Command[0]);
			}

		}

	}
}
