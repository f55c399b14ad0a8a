/*
 * Holds one TCP connection over which NetCommand objects travel as UTF-16 text, each message
 * followed by DATA_TERMINATOR. Connect resolves the server address, starts a background event
 * thread and an asynchronous receive loop, then performs the HELLO exchange; SetSocket adopts an
 * already accepted socket instead. OnReceive reassembles whole messages and passes each to
 * EventReceive. Messages starting with "Result:" complete the pending Function call; all others
 * are queued in ReceiveChannel so the event thread can raise Receive. _functionResult and
 * _functionDone hold a single pending reply, and _lock guards socket use across threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Reflection ;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using ZENNOLIO.Data;

namespace ZENNOLIO.Net
{
	/// <summary>
	/// MANICAManageのイベント(Receive)引数
	/// </summary>
	public class MANICANetEventArgs : EventArgs
	{
		/// <summary>メッセージ内容</summary>
		private string _message;

		/// <summary>
		/// イベント引数のコンストラクタ
		/// </summary>
		/// <param name="message">メッセージ内容</param>
		public MANICANetEventArgs(string message)
		{
			_message = message;
		}

		/// <summary>メッセージ内容</summary>
		public string Message
		{
			get { return _message; }
		}
	}

	/// <summary>
	/// MANICANetクラス
	/// </summary>
	public class MANICANet : IDisposable
	{
		/// <summary>ロックオブジェクト</summary>
		private object _lock = new object();
		/// <summary>ロックオブジェクト</summary>
		private object _lockFunction = new object();

		/// <summary>1回に受信する最大バイト数</summary>
		private const int RECEIVE_SIZE = 4096;
		/// <summary>データ終了文字列</summary>
		public const string DATA_TERMINATOR = "<manica-data-end>";

		/// <summary>受信バッファ</summary>
		private byte[] _buffer = new byte[RECEIVE_SIZE];
		/// <summary>受信メッセージ</summary>
		private string _message = "";
		/// <summary>クライアント名</summary>
		private string _name = "EMS";
		/// <summary>遣り取りされるワーカソケット</summary>
		private Socket _worker;
		/// <summary>HELLO送信用のオブジェクト</summary>
		private HELLO _hello=new HELLO();
		/// <summary>接続処理の返信受信用シグナル</summary>
		private ManualResetEvent _functionDone=new ManualResetEvent(false);
		/// <summary>ファンクションの戻り値</summary>
		private string _functionResult;
		/// <summary>処理継続用の残りバイト数</summary>
		private int _numByteLeft;
		/// <summary>ログ書き込み有無</summary>
		private bool _writelog = true;
		/// <summary>ログファイル名</summary>
		private string _logFileName = "";

		/// <summary>
		/// 受信イベントチャネル
		/// </summary>
		private class ReceiveChannel
		{
			/// <summary>最大要求数</summary>
			private const int MAX_REQUEST = 100 ;

			/// <summary>
			/// 要求格納処理
			/// </summary>
			public void putRequest(MANICANetEventArgs request)
			{
				// This is the bounded producer side. It waits while 100 requests are queued, then
				// enqueues, and PulseAll wakes a consumer blocked in takeRequest as well as any
				// other waiting producers, which recheck the count.
				Monitor.Enter( lockObject );
				try
				{
					//キューサイズが許容限界値を超えた場合待合せ
					while( this.requestQueue.Count >= MAX_REQUEST )
						Monitor.Wait( lockObject );
						//要求格納処理
					this.requestQueue.Enqueue( request );
					//全スレッドに対して状態の変化を通知
					Monitor.PulseAll( lockObject );
				}
				catch{}
				finally
				{
					Monitor.Exit( lockObject );
				}
			}

			/// <summary>
			/// 要求取出し処理
			/// </summary>
			public MANICANetEventArgs takeRequest()
			{
				// This is the consumer side and it blocks while the queue is empty. It can return
				// null when null was queued (Disconnect does this) or when the wait throws,
				// because the empty catch leaves ret as null.
				Monitor.Enter( lockObject );
				MANICANetEventArgs ret = null ;
				try
				{
					// キューサイズが最小値を下回ったら待合せ
					while ( this.requestQueue.Count <= 0 )
						Monitor.Wait( lockObject );
					//要求取出し処理
					ret =this.requestQueue.Dequeue() as MANICANetEventArgs;
					//全スレッドに対して状態の変化を通知
					Monitor.PulseAll(lockObject);
				}
				catch{}
				finally
				{
					Monitor.Exit(lockObject);
				}
				return ret ;		
			}

			/// <summary>要求キュー</summary>
			private readonly Queue requestQueue = new Queue();
			/// <summary>ロックオブジェクト</summary>
			private readonly object lockObject = new object();
		}

		/// <summary>受信イベントチャネル</summary>
		private ReceiveChannel _receiveChannel = new ReceiveChannel();


		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		private MANICANet()
		{
		}

		/// <summary>
		/// 指定したログ書き込み有無の設定で初期化するコンストラクタ
		/// </summary>
		/// <param name="writeLog">ログを書き込むかどうか</param>
		public MANICANet(bool writeLog)
		{
			_writelog = writeLog;

			//ログファイル名は実装ファイルと同じディレクトリ
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			_logFileName = Path.GetDirectoryName(asm.Location) + "\\" + "MANICANet.log" ;
		}

		/// <summary>
		/// ログ書き込み設定とログファイル名を指定して初期化するコンストラクタ
		/// </summary>
		/// <param name="writeLog">ログを書き込むかどうか</param>
		/// <param name="logFileName">ログファイルパス</param>
		public MANICANet(bool writeLog , string logFileName)
		{
			_writelog = writeLog;
			_logFileName = logFileName ;
		}

		/// <summary>
		/// ログを書き込むかどうかの設定
		/// </summary>
		public bool Log
		{
			get{ return _writelog; }
			set{ _writelog = value; }
		}

		/// <summary>
		/// ログファイルのパスを指定
		/// </summary>
		public string LogFileName
		{
			get{ return _logFileName; }
			set{ _logFileName = value ; }
		}

		/// <summary>
		/// 受信イベント発生用スレッド
		/// </summary>
		private void EventThread()
		{
			// Receive is raised on this background thread, not on the socket callback thread, and
			// with a null sender. A null entry is skipped. Together with _eventThreadStop, this
			// lets the null queued by Disconnect end the loop.
			while( ! _eventThreadStop )
			{
					MANICANetEventArgs e = _receiveChannel.takeRequest();
				if ( Receive != null && e != null )
				{
						Receive(null, e);
				}
			}
		}

		/// <summary>
		/// MANICAServerに接続する
		/// </summary>
		/// <param name="ip">MANICAServerのIPアドレス</param>
		/// <param name="port">MANICAServerのポート番号</param>
		/// <param name="storeName">店舗コード</param>
		/// <param name="name">クライアント名</param>
		/// <returns>0:成功,1:失敗,2:返信なし,3:クライアント名不一致</returns>
		public int Connect( string ip , string port , string storeName , string name )
		{
			// ret stays 1 for an empty ip, a port that is not numeric, a host that cannot be
			// resolved, or any Response that matches none of the cases below.
			int ret = 1;

			_name = name ;

			if(ip.Trim().Length == 0 || !IsInteger(port))
			{
				return ret;
			}
			
			//IPが文字列の場合がある。
			IPEndPoint anIPEndPoint;
			IPAddress anIPAddress;
			// A literal address is used as is. Otherwise the DNS lookup's first address is taken,
			// and a failed or empty lookup returns 1.
			if(IPAddress.TryParse(ip,out anIPAddress))
			{
				anIPEndPoint=new IPEndPoint(anIPAddress , int.Parse(port));
			}
			else
			{
				IPAddress[] anIPAddressList = new IPAddress[0];
				try
				{
					anIPAddressList = Dns.GetHostAddresses(ip);
				}
				catch{}
				if(anIPAddressList.Length != 0)
				{
					anIPEndPoint = new IPEndPoint(anIPAddressList[0] , int.Parse(port));
				}
				else
				{
					return ret;
				}
			}

			_worker = new Socket(anIPEndPoint.AddressFamily , SocketType.Stream, ProtocolType.Tcp);
			// Cleared before the exchange so that any exception inside the try, such as a refused
			// connect or a Function timeout, leaves "" and therefore maps to return code 2.
			_hello.Response="";

			try
			{
				//MANICAServerに接続
				_worker.Connect(anIPEndPoint);
				if(_worker.Connected)
				{
					//受信イベント用のスレッド開始
					_eventThread = new Thread(new ThreadStart(EventThread));
					_eventThread.IsBackground = true ;
					_eventThreadStop = false ;
					_eventThread.Start();
					//受信の開始
					lock( _lock )
					{
						_worker.BeginReceive(_buffer , 0 , RECEIVE_SIZE , SocketFlags.None , new AsyncCallback(OnReceive) , null);
					}
					//HELLOメッセージを送信して返信がOKだった場合接続OK
					_hello.Name = name ;
					_hello.StoreName = storeName ;
					
					// Blocks for up to 15 seconds. HELLO.DeserializeResult stores the first reply
					// token in Response, which the switch below then tests.
					Function(_hello);
				}
			}
			catch{}

			switch(_hello.Response)
			{
				case "":					//サーバから返信なし
					ret=2;
					_worker.Close();
					break;
				case "OK":
					ret=0;
					break;
				case "NG":
					ret=3;
					// On "NG" the full Disconnect runs and raises ConnectionClosed. On no reply
					// only the socket is closed.
					Disconnect();
					break;
			}
			return ret;
		}
		/// <summary>
		/// MANICAServerから切断する
		/// </summary>
		public void Disconnect()
		{
			// With no socket held this does nothing, so a second call raises no further
			// ConnectionClosed.
			if( _worker != null )
			{
				lock( _lock )
				{
					try
					{
						if( _worker.Connected )
							_worker.Shutdown(SocketShutdown.Both);
					}
					catch{}
					_worker.Close();
					_worker = null;

				}
				// 受信イベント発生用のスレッドを停止させる
				_eventThreadStop = true ;
				// The stop flag is set before the null is queued, so the woken thread leaves its
				// loop instead of waiting again. Join then waits for it, so calling Disconnect
				// from a Receive handler would make that thread wait on itself.
				this._receiveChannel.putRequest( null ); // イベント発生スレッドを停止させるため、イベント通知チャネルにでたらめなデータを突っ込む
				if( _eventThread != null )
					_eventThread.Join();
				EventDisconnected();
			}
		}

		/// <summary>
		/// MANICAManageより送信されたソケットの設定
		/// </summary>
		/// <param name="worker">MANICAManageのソケット</param>
		public void SetSocket( Socket worker )
		{
			// Any previous socket and event thread are torn down first, raising ConnectionClosed
			// if a socket was held. The new socket is then closed by this object's Disconnect.
			Disconnect();
			
			_worker = worker ;

			//受信イベント用のスレッド開始
			_eventThread = new Thread(new ThreadStart(EventThread));
			_eventThread.IsBackground = true ;
			_eventThreadStop = false ;

			_eventThread.Start();
			//受信の開始
			worker.BeginReceive(_buffer , 0 , RECEIVE_SIZE , SocketFlags.None , new AsyncCallback(OnReceive) , null);
		}

		/// <summary>接続の有無</summary>
		public bool Alive
		{
			get
			{
				if(_worker == null)
					return false;
				else
					return _worker.Connected;
			}
		}

		/// <summary>
		/// メッセージ受信処理
		/// </summary>
		/// <param name="ar">非同期処理</param>
		private void OnReceive( IAsyncResult ar )
		{
			// This is the completion callback for each BeginReceive, and it starts the next
			// receive itself, so receives run one after another on the shared _buffer.
			int recSize = 0 ;
			try
			{
				lock( _lock )
				{
					//受信バイト数の取得
					recSize = _worker.EndReceive( ar );
				}
			}
			catch
			{
				// A null _worker here means Disconnect already ran and raised ConnectionClosed
				// itself, so the event is not raised twice.
				if( _worker != null )
				{
					EventDisconnected();
				}
				return ;
			}

			if( recSize > 0 )
			{
				//受信メッセージ文字列への変換と連結
				int cutSize = recSize + _numByteLeft & Int32.MaxValue - 1;
				this._message += Encoding.Unicode.GetString( this._buffer, 0 ,cutSize );

				//指定した文字列（終了デリミタ）でメッセージの切り出し
				int endPtr = this._message.IndexOf( DATA_TERMINATOR );
				// One read can finish several messages, and each is raised in order. Text after
				// the last terminator stays in _message for the next read.
				while( endPtr >= 0 )
				{
					MANICANetEventArgs e =  new MANICANetEventArgs(this._message.Substring( 0 , endPtr ));
					EventReceive(e);

					//切り出したメッセージをバッファから削る
					_message = _message.Remove(0 , endPtr + DATA_TERMINATOR.Length);
					//再度終了デリミタが出現しているかチェックする
					endPtr = _message.IndexOf(DATA_TERMINATOR);
				}
				//次の受信サイズを調整する
				_numByteLeft = recSize + _numByteLeft - cutSize ;
				//バッファを先頭に持ってくる
				if (this._numByteLeft > 0)
				{
					// At most one byte can be left over, because cutSize only drops the lowest
					// bit. It is moved to the front so the next read completes that character.
					_buffer[0] = _buffer[cutSize];
				}

				lock( _lock )
				{
					//切断されていなければ受信を継続
					if( this._worker != null && _worker.Connected)
					{
						// The next read is written after the carried byte, and its size shrinks by
						// the same amount so it stays within RECEIVE_SIZE.
						this._worker.BeginReceive(this._buffer , this._numByteLeft , RECEIVE_SIZE - _numByteLeft , SocketFlags.None , new AsyncCallback(OnReceive) , null);
					}
				}
			}
			else
			{
				// A zero-byte read means the peer closed the connection. Any text still waiting
				// without a terminator is delivered as it is before the close.
				if(_message.Length > 0)
				{
					MANICANetEventArgs e = new MANICANetEventArgs(_message);
					EventReceive(e);
				}
				lock( _lock )
				{
					_worker.Close();
				}
				EventDisconnected();
			}
		}

		/// <summary>
		/// MANICAの持つ命令セットによるメッセージ送信
		/// 返答を伴わない命令セットで送信する際はこちらのメソッドを利用する
		/// </summary>
		/// <param name="netCommand">命令セットオブジェクト</param>
		public void Send( NetCommand netCommand )
		{
			if( _worker == null || !_worker.Connected)
				throw new System.Exception("接続されていません。");

			Send( netCommand.Serialize() );
		}

		/// <summary>
		/// MANICAの持つ命令セットによる返答メッセージ送信
		/// 命令セットを実行した結果を返答する際に利用する
		/// "Result:"文字列付加し送信
		/// </summary>
		/// <param name="netCommand">命令セットオブジェクト</param>
		public void SendResult( NetCommand netCommand )
		{
			if( _worker == null || !_worker.Connected)
				throw new System.Exception("接続されていません。");

			
			// The "Result:" prefix is what the other side's EventReceive uses to route this
			// message to its waiting Function call instead of to Receive.
			Send( "Result:" + netCommand.SerializeResult() );
		}




		/// <summary>
		/// データ送信メソッド
		/// </summary>
		/// <param name="message">送信データ文字列</param>
		private void Send(string message)
		{
			lock( _lock )
			{
				// If the socket is no longer connected, the message is dropped without any error.
				if( _worker.Connected)
				{
					//メッセージをバイト列に変換して最後にデリミタとしてDATA_TERMINATORを付与
					byte[] aBuffer = Encoding.Unicode.GetBytes(message + DATA_TERMINATOR);

					try
					{
						//送信開始
						_worker.BeginSend(aBuffer , 0 , aBuffer.Length , SocketFlags.None , new AsyncCallback(OnSend) , null);
					}
					catch(System.Exception)
					{
						if( _worker != null )
						{
							EventDisconnected();
						}
						return;
					}											
				}
			}
		}


		/// <summary>
		/// クライアントへのデータ送信処理
		/// </summary>
		/// <param name="ar">非同期処理</param>
		private void OnSend( IAsyncResult ar )
		{
			lock( _lock )
			{
				try
				{
					if( _worker != null )
					{
						// ObjectDisposedException is ignored because the socket can be closed by
						// Disconnect while a send is still completing.
						_worker.EndSend(ar);
					}
				}
				catch(ObjectDisposedException)
				{
				}
			}
		}

		/// <summary>
		/// MANICAの持つ命令セットによるファンクション
		/// 返答を伴う命令セットで送信する際はこちらのメソッドを利用する
		/// </summary>
		/// <param name="netCommand">命令セットオブジェクト</param>
		public void Function( NetCommand netCommand )
		{
			if( _worker == null || !_worker.Connected)
				throw new System.Exception("接続されていません。");

			// GET_MAPINFO gets the 90-second wait and all other commands get 15 seconds. The reply
			// is decoded through the command's own DeserializeResult.
			netCommand.DeserializeResult( Function( netCommand.Serialize() ,  netCommand.CommandName == "GET_MAPINFO") );
		}

		/// <summary>
		/// ファンクション文字列（Response:＋文字列）での送信
		/// </summary>
		/// <param name="command">命令セットのシリアライズメソッドを利用して生成した入力コマンド</param>
		private string Function(string command , bool longWait)
		{
			// Reset must come before Send so that a Set left over from an earlier reply does not
			// end this wait. A reply that arrives before WaitOne is still seen, because the event
			// stays set.
			_functionDone.Reset();
			_functionResult = "";

			Send(command);

			bool timeout;
			if(longWait)
				timeout = !_functionDone.WaitOne(90*1000,false);
			else
				timeout = !_functionDone.WaitOne(15*1000,false);

			// On timeout an exception is thrown, so the caller's DeserializeResult is never run
			// with an empty reply.
			if( timeout )
				throw new System.Exception("サーバからの返答がタイムアウトしました。");

			return _functionResult;
		}

		/// <summary>
		/// PCのローカルIPを取得
		/// </summary>
		public static IPAddress localIP
		{
			get
			{
				//PCのIPアドレスを取得
				IPHostEntry hostent = Dns.GetHostEntry("");
				//IPアドレスを配列へ取得
				IPAddress[] addresses = hostent.AddressList;

				// Returns the first address of the local host entry, whichever address family it
				// belongs to, and throws if the list is empty.
				return addresses[0] ;
			}
		}


		/// <summary>
		/// イベント発生
		/// </summary>
		/// <param name="e">受信イベント引数</param>
		protected void EventReceive(MANICANetEventArgs e)
		{
			// バインドせずにクライアントからの関数実行結果を返すための処理
			if( e.Message.Length >= 7 && e.Message.Substring( 0 , 7 ) == "Result:" )
			{
				_functionResult = e.Message.Remove( 0 , 7); // 返答が帰ってきた場合には、Result:文字列は削除
				_functionDone.Set();	//戻り値受信を通知
			}
			else
			{
				// With no subscriber the message is discarded rather than queued, so nothing
				// builds up in the channel.
				if(Receive != null )
				{
					this._receiveChannel.putRequest( e );
				}
			}
		}

		/// <summary>
		/// 切断イベント発生
		/// </summary>
		protected void EventDisconnected()
		{
			if(ConnectionClosed != null)
				ConnectionClosed( this, EventArgs.Empty);
		}

		/// <summary>
		/// ログファイルに書き込みを行う
		/// </summary>
		/// <param name="log">書き込みを行う文字列</param>
		public void WriteLog(string log)
		{
			if(!_writelog)			//ログを書き込むかどうか
			{
				return;
			}

			lock( _lock )
			{
				try
				{
					// Building the line needs _worker.RemoteEndPoint. With no connection, that
					// exception and any file error are swallowed, and the line is lost.
					StreamWriter sw = new StreamWriter(_logFileName , true);
					sw.WriteLine(DateTime.Now.ToString() + "," + ((IPEndPoint)(_worker.RemoteEndPoint)).Address.ToString() + "," + log);
					sw.Close();
				}
				catch{}
			}
		}

		/// <summary>
		/// 受信イベント
		/// </summary>
		public event MANICANetEventHandler Receive;
		/// <summary>
		/// 切断イベント
		/// </summary>
		public event EventHandler ConnectionClosed;

		/// <summary>
		/// 文字列情報が整数かどうかのチェックを行います。
		/// </summary>
		/// <param name="theValue">チェック対象文字列</param>
		/// <returns>チェック結果</returns>
		public static bool IsInteger(string theValue)
		{
			// int.Parse with default styles accepts surrounding whitespace. null, "", "1.5" and
			// values out of range such as "2147483648" all return false.
			bool IsValid = true;
			try
			{
				int.Parse(theValue);
			}
			catch
			{
				IsValid = false;
			}
			return IsValid;
		}

		#region IDisposable メンバ
		/// <summary>破棄の有無</summary>
		private bool disposed;
		/// <summary>受信スレッド終了フラグ</summary>
		private bool _eventThreadStop ;
		/// <summary>受信スレッド</summary>
		private System.Threading.Thread _eventThread ;

		// オブジェクトによって割り当てられたリソースを開放します。
		public void Dispose()
		{
			if (!(this.disposed)) 
			{
				Dispose(true);

				GC.SuppressFinalize(this);
			}
		}


		// 必要なリソースのクリーンアップ作業を実行します。
		~MANICANet()
		{
			Dispose(false);
		}

		/// <summary>
		/// クリーンアップ
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// The finalizer passes false, so the socket, the thread and the handles are only
			// released through an explicit Dispose.
			if(disposing)
			{
				this.Disconnect();
				_hello.Dispose();
				_functionDone.Close();
			}
		}
		#endregion

	}
}
