/*
 * Drives a reader over one TCP link to StreamPort, using plain-text commands ended by a carriage
 * return. A background live thread, every 3 seconds until connected, opens a fresh socket and
 * sends a fixed handshake command; the receive callback sets the connected flag and raises
 * CONNECTED when a reply starts with the handshake's acknowledgement. Every other received burst
 * is raised whole as FINDTAG text. PollingStart and PollingStop send LON and LOFF, and a dropped
 * current link calls Stop, which ends the live thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Text;

namespace ReaderLibrary
{
    public class SR5000 : ReaderBase
    {
        private class AsyncStateObject
        {
            public Socket Socket;
            public byte[] ReceiveBuffer;
            public MemoryStream ReceivedData;

            public AsyncStateObject(Socket soc)
            {
                Socket = soc;
                ReceiveBuffer = new byte[1024];
                ReceivedData = new MemoryStream();
            }
        }

        /// <summary>
        /// Set only by the receive callback on the handshake reply, so an open socket that has not
        /// yet answered counts as not connected.
        /// </summary>
        private bool _connected;
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private EventMan _eventMan;
        private object _lock = new object();
        private IPEndPoint _ipEndPoint;
        private Socket _socket;
        private List<byte> _receiveData = new List<byte>();

        public SR5000()
        {
            _eventMan = new EventMan(this);
        }
        
        /// <summary>
        /// Returns at once while connected; a second call while the live thread exists only
        /// replaces _param.
        /// </summary>
        public override void Start(ReaderParameter param)
        {
            if (_connected) return;

            _eventMan.Start();
            _param = param;
            
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(new ThreadStart(this.liveCheck));
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }              
        }

        /// <summary>
        /// Joins the live thread before clearing _connected, so that the thread's closing block
        /// still sees the flag and shuts the socket down. DISCONNECTED is raised, and the event
        /// manager stopped, only on the connected path.
        /// </summary>
        public override void Stop()
        {
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;

            if (!_connected) return;

            _connected = false;
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
            _eventMan.Stop();
        }

        /// <summary>
        /// Sent only after the handshake has been answered; while disconnected the call does
        /// nothing.
        /// </summary>
        public override void PollingStart()
        {
            if (_connected)
            {
                SendData("LON");
            }
        }

        public override void PollingStop()
        {
            if (_connected)
            {
                SendData("LOFF");
            }
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    // Until the handshake reply sets _connected, each pass opens a new socket and
                    // sends the handshake again. The previous socket is closed first.
                    if (!_connected)
                    {
                        try
                        {
                            if (_socket != null)
                            {
                                Socket unanswered = _socket;
                                _socket = null;
                                unanswered.Close();
                            }
                            if (Open(IPAddress.Parse(_param.IPAddress), _param.StreamPort))
                            {
                                SendData("KEYENCE");                                
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Skipping the sleep once stop is requested lets Stop's Join return promptly.
                if (!_liveThreadStop) Thread.Sleep(3000);
            }
            // The socket is shut down here only if the handshake completed; otherwise it stays in
            // _socket until the first pass after the next Start closes it.
            if (_connected)
            {
                if (_socket != null)
                {
                    try
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (ObjectDisposedException)
                    {
                        // The receive callback closed it when the reader closed the link.
                    }
                    _socket.Close();
                    _socket = null;
                }
                _connected = false;
            }
        }

        public override bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// Appends a carriage return to the ASCII command, so "LON" goes out as 4 bytes. The lock
        /// keeps commands from interleaving with the live thread's reconnect.
        /// </summary>
        private void SendData(string data)
        {
            lock (_lock)
            {
                byte[] sendData = Encoding.ASCII.GetBytes(data + "\r");

                _socket.Send(sendData);
            }
        }

        /// <summary>
        /// Assigns _socket before connecting and starts the receive loop only when Connect
        /// succeeds; returns false when it throws.
        /// </summary>
        private bool Open(IPAddress ipAddress, int portNum)
        {
            _ipEndPoint = new IPEndPoint(ipAddress, portNum);
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            if (_socket != null && _ipEndPoint != null)
            {
                try
                {
                    _socket.Connect(_ipEndPoint);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            AsyncStateObject asyncStateObject = new AsyncStateObject(_socket);

            _socket.BeginReceive(asyncStateObject.ReceiveBuffer, 0, asyncStateObject.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), asyncStateObject);

            return true;
        }

        private void ReceiveDataCallback(IAsyncResult iAsync_result)
        {
            try
            {
                AsyncStateObject asyncStateObject = (AsyncStateObject)iAsync_result.AsyncState;
                int iRxBytes = 0;
                try
                {
                    iRxBytes = asyncStateObject.Socket.EndReceive(iAsync_result);
                }
                // A socket that is no longer the current one (an unanswered handshake's) stops
                // nothing.
                catch (ObjectDisposedException)
                {
                    if (asyncStateObject.Socket == _socket) Stop();
                    return;
                }
                catch (SocketException)
                {
                    if (asyncStateObject.Socket == _socket) Stop();
                    return;
                }

                if (iRxBytes > 0)
                {
                    asyncStateObject.ReceivedData.Write(asyncStateObject.ReceiveBuffer, 0, iRxBytes);

                    // A burst ends when Available is 0. Its bytes minus the final one become one
                    // string, so 10 bytes give 9 characters, and two messages arriving together
                    // are raised as one.
                    if (asyncStateObject.Socket.Available == 0)
                    {
                        byte[] data = asyncStateObject.ReceivedData.ToArray();
                        string code = Encoding.ASCII.GetString(data, 0, (int)(data.Length - 1));

                        asyncStateObject.ReceivedData.Close();
                        asyncStateObject.ReceivedData = new MemoryStream();

                        // The handshake reply marks the link connected and is not raised as a tag.
                        if (code.StartsWith("OK,KEYENCE"))
                        {
                            _connected = true;
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber));
                        }
                        else
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, code, _param.ReaderNumber));
                        }                        
                    }
                    asyncStateObject.Socket.BeginReceive(asyncStateObject.ReceiveBuffer, 0, asyncStateObject.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), asyncStateObject);
                }
                else
                {
                    // A read of zero bytes means the reader closed the link. The socket is closed,
                    // but only the current socket's closure calls Stop.
                    asyncStateObject.Socket.Close();
                    if (asyncStateObject.Socket == _socket) Stop();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
