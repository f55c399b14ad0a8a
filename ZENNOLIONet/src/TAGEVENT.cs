using System;
using System.Net.Sockets;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// 読取機で読み取られたICタグの情報を送信するための命令セット
	/// </summary>
	public class TAGEVENT : NetCommand
	{
		/// <summary>ICタグID</summary>
		public string TagID;
		/// <summary>タグの入(IN)/出(OUT)</summary>
		public string IO;
		/// <summary>読み取り時間</summary>
		public DateTime EventTime;

		/// <summary>
		/// TAGEVENTクラスのコンストラクタ
		/// </summary>
		public TAGEVENT() : base()
		{
			CommandName= "TAGEVENT" ;
		}

		/// <summary>
		/// TAGEVENT(CommandName .. Space .. ICタグID .. Space .. タグの入(IN)/出(OUT) .. Space .. 読み取り時間)
		/// ※ICタグIDは内部にスペースを含んでいた場合"-"に変換し送信
		/// </summary>
		/// <returns></returns>
		public override string Serialize()
		{
			return CommandName + " " + TagID.Replace( " " , "-") + " " + IO + " " + EventTime.Ticks.ToString() ;
		}

		/// <summary>
		/// シリアライズメソッドによって設定された文字列を各プロパティに保持する
		/// </summary>
		/// <param name="message">入力コマンド</param>
		public override void Deserialize(string message)
		{
			base.Deserialize(message);
			TagID="";
			IO="";
			long ticks;
			if( long.TryParse(Command[3], out ticks) )
			{
				TagID = Command[1].Replace( "-" , " ");
				IO = Command[2];
				EventTime = new DateTime( ticks );
			}
		}
	}
}
