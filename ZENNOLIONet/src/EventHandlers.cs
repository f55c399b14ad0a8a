using ZENNOLIO.Net;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// サーバーから通知されたコマンドを返すイベント
	/// </summary>
	public delegate void MANICANetEventHandler(object sender, ZENNOLIO.Net.MANICANetEventArgs e);

		/// <summary>
	/// サーバーから通知されたコマンドを返すイベント
	/// </summary>
	public delegate void NetCommandEventHandler(object sender, ZENNOLIO.Net.NetCommandEventArgs e);
}
