/// <summary>
/// RELATIONコマンドのシリアライズ、デシリアライズを行うクラスです。
/// </summary>
namespace ZENNOLIO.Net
{
	/// <summary>
	/// Sends an object code and a parent code as fields 1 and 2, and reads back an integer result.
	/// </summary>
	public class RELATION:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// No.
		/// </summary>
		public int ObjectCode;
		/// <summary>
		/// 親のNo.
		/// </summary>
		public int Parents;
		/// <summary>
		/// 結果
		/// </summary>
		public int Result;

		public RELATION()
		{
			this.CommandName = "RELATION";
		}

		public override string Serialize()
		{
			return this.CommandName+" "+this.ObjectCode.ToString()+" "+this.Parents.ToString();
		}

		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			// Each code that is not accepted as an integer becomes -1.
			this.ObjectCode = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.ObjectCode = int.Parse(Command[1]);
			}
			this.Parents = -1;
			if (MANICANet.IsInteger(this.Command[2]))
			{
				this.Parents = int.Parse(Command[2]);
			}
		}

		public override string SerializeResult()
		{
			// The reply is the bare integer, with no command name in front.
			return this.Result.ToString();
		}

		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);

			// A reply whose first field is not an integer gives -9.
			this.Result = -9;
			if (MANICANet.IsInteger(this.Command[0]))
			{
				this.Result = int.Parse(Command[0]);
			}
		}

	}

}
