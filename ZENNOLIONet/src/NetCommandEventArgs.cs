/*
 * Carries a message string to handlers of NetCommand.Operation; the message is fixed at
 * construction and read through Message.
 */
using System;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// コマンド情報を保持します。
	/// </summary>
	public class NetCommandEventArgs: System.EventArgs
	{
		private string _message;
		public NetCommandEventArgs(string message)
		{
			_message = message;
		}

		public string Message
		{
			get
			{
				return _message;
			}
		}
	}

}
