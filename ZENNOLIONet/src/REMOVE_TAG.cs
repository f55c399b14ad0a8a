/// <summary>
/// REMOVE_TAGコマンドのシリアライズ、デシリアライズを行うクラスです。
/// </summary>
namespace ZENNOLIO.Net
{
	/// <summary>
	/// Sends a tag ID as field 1 and reads back an integer result, which is -9 when the reply is
	/// not an integer.
	/// </summary>
	public class REMOVE_TAG:ZENNOLIO.Net.NetCommand
	{
		/// <summary>
		/// タグID
		/// </summary>
		public string TagID;
		/// <summary>
		/// 結果
		/// </summary>
		public int Result;

		public REMOVE_TAG()
		{
			this.CommandName = "REMOVE_TAG";
		}

		public override string Serialize()
		{
			// Spaces become hyphens so an ID with spaces stays one field; Deserialize turns
			// hyphens back into spaces.
			return this.CommandName+" "+TagID.Replace(" ", "-");
		}

		public override void Deserialize(string message)
		{
			base.Deserialize (message);

			this.TagID = Command[1].Replace("-", " ");
		}

		public override string SerializeResult()
		{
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
