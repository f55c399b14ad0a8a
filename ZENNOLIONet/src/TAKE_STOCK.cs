/*
 * Sends an action code and a reflection flag, as "1" or "0", and reads back an integer result. On
 * receipt, an action that is not an integer gives -1 and any flag other than "1" reads as false. A
 * reply that is not an integer gives -1.
 */
using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// TAKE_STOCKコマンドのシリアライズ、デシリアライズを行います。
	/// </summary>
	public class TAKE_STOCK:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// コマンドの結果
		/// </summary>
		public int Result;
		/// <summary>
		/// 動作可否
		/// </summary>
		public int Action;
		/// <summary>
		/// その場に再表示するか否か
		/// </summary>
		public bool Reflection;

		public TAKE_STOCK()
		{
			this.CommandName = "TAKE_STOCK";
		}

		public override string Serialize()
		{
			return this.CommandName+" "+this.Action.ToString()+" "+(this.Reflection?"1":"0");
		}

		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			this.Action = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.Action = int.Parse(Command[1]);
			}
			this.Reflection = (Command[2]=="1");
		}

		public override string SerializeResult()
		{
			return this.Result.ToString();
		}

		public override void DeserializeResult(string message)
		{
			base.DeserializeResult (message);

			this.Result = -1;
			if (MANICANet.IsInteger(this.Command[0]))
			{
				this.Result = int.Parse(Command[0]);
			}
		}

	}
}
