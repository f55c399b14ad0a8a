/*
 * Requests the tag list for the action registration screen by sending a version number, and
 * carries the answer back as the TAGLIST table of a HandyDataset. The reply has two
 * space-separated fields: the whole table flattened by SerializeHandyTAG, which holds no spaces,
 * and then the version. The dataset is created in the constructor and released by the base class
 * Dispose.
 */
using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// アクション登録画面のTAG列挙情報を要求するクラスです。
	/// </summary>
	public class GET_ACTION_TAGINFO:ZENNOLIO.Net.NetCommand
	{
		public int Version;

		public ZENNOLIO.Data.HandyDataset TAGData
		{
			get
			{
				return this._handyData;
			}
		}

		/// <summary>
		/// データセットを初期化し、コマンド名を設定します。
		/// </summary>
		public GET_ACTION_TAGINFO()
		{
			this.CommandName="GET_ACTION_TAGINFO";
			this._handyData = new ZENNOLIO.Data.HandyDataset();
		}

		/// <summary>
		/// コマンドをシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string Serialize()
		{
			return this.CommandName+" "+this.Version.ToString();
		}

		/// <summary>
		/// コマンドをデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);

			this.Version = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.Version = int.Parse(this.Command[1]);
			}

		}


		/// <summary>
		/// コマンドの結果をシリアライズします。
		/// </summary>
		/// <returns>シリアライズされた文字列</returns>
		public override string SerializeResult()
		{
			return this.SerializeHandyTAG()+" "+this.Version.ToString();
		}

		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult(message);
			// Field 0 holds the entire table; DeserializeHandyTAG clears TAGLIST before refilling
			// it, so the property shows only the latest reply.
			this.DeserializeHandyTAG(Command[0]);

			this.Version = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.Version = int.Parse(this.Command[1]);
			}
		}


	}
}
