/*
 * Sends a delete request that carries only a client ID, and reads back an integer result code. In
 * a received request, an ID that is not an integer becomes -1. A reply whose first field cannot be
 * read as an integer gives -9.
 */
namespace ZENNOLIO.Net
{
	/// <summary>
	/// DELETE_CLIENTコマンドのシリアライズ、デシリアライズを行います。
	/// </summary>
	public class DELETE_CLIENT:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// 削除するクライアントのクライアントID
		/// </summary>
		public int ClientID;
		/// <summary>
		/// コマンドの結果
		/// </summary>
		public int Result;

		public DELETE_CLIENT()
		{
			this.CommandName = "DELETE_CLIENT";
		}

		public override string Serialize()
		{
			return this.CommandName+" "+this.ClientID.ToString();
		}

		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			this.ClientID = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.ClientID = int.Parse(Command[1]);
			}
		}

		public override string SerializeResult()
		{
			// The reply is the bare integer, with no command name in front, so DeserializeResult
			// reads it from index 0.
			return this.Result.ToString();
		}

		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);

			this.Result = -9;
			if (MANICANet.IsInteger(this.Command[0]))
			{
				this.Result = int.Parse(Command[0]);
			}
		}

	}
}
