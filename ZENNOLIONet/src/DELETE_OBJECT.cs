/*
 * Sends a delete request that carries only an object code, and reads back an integer result code.
 * In a received request, a code that is not an integer becomes -1. A reply whose first field
 * cannot be read as an integer gives -9.
 */
namespace ZENNOLIO.Net
{
	/// <summary>
	/// DELETE_OBJECTコマンドのシリアライズ、デシリアライズを行います。
	/// </summary>
	public class DELETE_OBJECT:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// 削除するオブジェクトのオブジェクトコード
		/// </summary>
		public int ObjectCode;
		/// <summary>
		/// コマンドの結果
		/// </summary>
		public int Result;

		public DELETE_OBJECT()
		{
			this.CommandName = "DELETE_OBJECT";
		}

		public override string Serialize()
		{
			return this.CommandName+" "+this.ObjectCode.ToString();
		}

		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			this.ObjectCode = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.ObjectCode = int.Parse(Command[1]);
			}
		}

		public override string SerializeResult()
		{
			// The reply is the bare integer, with no command name, which is why DeserializeResult
			// reads index 0.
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
