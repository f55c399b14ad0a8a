/*
 * Requests the tag list for the current-location screen by sending a version number, and carries
 * the answer back as the TAG table of a MANICADataset. The reply has two space-separated fields:
 * the whole table flattened by SerializeTAG, which holds no spaces, and then the version. The
 * dataset is created in the constructor and released by the base class Dispose.
 */
using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 現在位置画面のTAG列挙情報を要求するクラスです。
	/// </summary>
	public class GET_LOCATION_TAGINFO:ZENNOLIO.Net.NetCommand
	{
		public int Version;

		public ZENNOLIO.Data.MANICADataset TAGData
		{
			get
			{
				return this._data;
			}
		}

		/// <summary>
		/// データセットを初期化し、コマンド名を設定します。
		/// </summary>
		public GET_LOCATION_TAGINFO()
		{
			this.CommandName="GET_LOCATION_TAGINFO";
			this._data = new ZENNOLIO.Data.MANICADataset();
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
			return this.SerializeTAG()+" "+this.Version.ToString();
		}

		/// <summary>
		/// コマンドの結果をデシリアライズします。
		/// </summary>
		/// <param name="message"></param>
		public override void DeserializeResult(string message)
		{
			base.DeserializeResult(message);
			// Field 0 holds the entire table; DeserializeTAG clears TAG before refilling it, so
			// TAGData reflects only the latest reply.
			this.DeserializeTAG(Command[0]);

			this.Version = -1;
			if (MANICANet.IsInteger(this.Command[1]))
			{
				this.Version = int.Parse(this.Command[1]);
			}
		}


	}
}
