/*
 * Connects to a networked tag reader over TCP port 8023 and turns its text replies into tag-found
 * and tag-lost events. A single background thread, kept alive across Stop and Start, retries the
 * connection every 1.5 s while disconnected and sends one request line after each connect.
 * Received bytes arrive on an asynchronous receive chain that re-arms itself after each chunk and
 * parses complete lines. On any failure it marks the link down, which lets the thread reconnect.
 * Stop only raises a flag; the thread then closes the socket, raises DISCONNECTED, stops the event
 * manager and idles until Start clears the flag.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections.Generic;

namespace ReaderLibrary
{
    public class MagellanReader : ReaderBase
    {
        /// <summary>
        /// Set by the live thread after a connect. It is cleared by that thread on Stop, or by the
        /// receive callback when the link fails. It alone decides whether the thread reconnects and
        /// what IsConnected reports.
        /// </summary>
        private bool _connected;
        private string _ipaddress;

        private Thread _liveCheckThread = null;

        private volatile bool _liveThreadStop = false;

        private EventMan _eventMan = null;

        IPEndPoint _ipEndPoint = null;

        private Socket _socket = null;

        private object _lock = new object();

        public MagellanReader() 
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            // A Stop the live thread has not handled yet is let finish first: it closes the link,
            // raises DISCONNECTED and stops the event manager before this resumes them.
            while (_liveThreadStop && _connected)
            {
                Thread.Sleep(100);
            }
            // Already linked, so the parameters and the event manager are left as they are.
            if (_connected)
            {
                return;
            }

            _param = param;
         
            _ipaddress = param.IPAddress;
            _eventMan.Start();

            // The thread is created once. Later Starts just clear the flag, which releases it from
            // its idle loop.
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
            else
            {
                _liveThreadStop = false;
            }
        }

        public override void Stop()
        {

            // Only flags the thread. The socket close and the events happen on that thread, so
            // this returns before the link is down.
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
            }
        }

        public override bool IsConnected()
        {
            return _connected;
        }
        private void liveCheck()
        {
            while (true)
            {
                lock (_lock)
                {
                    if (!_connected)
                    {
                        try
                        {
                            // Open builds a new socket on each try and blocks in Connect while
                            // holding _lock. IPAddress.Parse throws on a malformed address; the
                            // catch absorbs it and the thread retries on its next pass.
                            if (Open(IPAddress.Parse(_ipaddress), 8023))
                            {
                                // If Send fails, _connected stays false, so the next pass
                                // reconnects with a fresh socket.
                                byte[] buffer = Encoding.ASCII.GetBytes("Actions(Command())" + "\r\n");
                                _socket.Send(buffer);
                                _connected = true;
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                            }
                        }
                        catch { }
                    }
                }
                if(!_liveThreadStop)
                {
                    Thread.Sleep(1500);
                }
                else
                {
                    if (_connected)
                    {
                        if (_socket != null)
                        {
                            _socket.Close();
                        }
                        _connected = false;
                    }

                    if (_liveThreadStop)
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                        _eventMan.Stop();
                        // Parks the thread with the link down until Start sets the flag false; the
                        // outer loop then reconnects.
                        while (_liveThreadStop)
                        {
                            Thread.Sleep(3000);
                        }
                    }
                }
            }
        }

        private bool Open(IPAddress ipAddress, int portNum)
        {
            //Creates a new end point
            _ipEndPoint = new IPEndPoint(ipAddress, portNum);

            //Creates a socket
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Connects to the server
            if (_socket != null && _ipEndPoint != null)
            {
                try
                {
                    _socket.Connect(_ipEndPoint);
                }
                catch (Exception )
                {
                    return false;
                }
            }

            // One state object per socket carries the 1 KB buffer and the bytes not yet parsed
            // from one callback to the next.
            AsyncStateObject state = new AsyncStateObject(_socket);
            //Starts receiving data       
            _socket.BeginReceive(state.ReceiveBuffer, 0, state.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), state);

            return true;
        }
        
        private void ReceiveDataCallback(IAsyncResult iAsync_result)
        {
            AsyncStateObject state = (AsyncStateObject)iAsync_result.AsyncState;
            int num_of_received_bytes = 0;

            try
            {
                num_of_received_bytes = state.Socket.EndReceive(iAsync_result);
            }
            catch (ObjectDisposedException)
            {
                // A closed socket or a network error ends the receive chain without a new
                // BeginReceive. The live thread reconnects later because _connected is false.
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                return;
            }
            catch (SocketException)
            {
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                return;
            }

            try
            {
                if (num_of_received_bytes > 0)
                {
                    state.ReceivedData.Write(state.ReceiveBuffer, 0, num_of_received_bytes);

                    // Parses whenever nothing more is queued. The complete lines are parsed; a line
                    // still incomplete is kept for the next data.
                    if (state.Socket.Available == 0)
                    {
                        // Deduplicates within this batch only. A tag seen twice in one parse gives
                        // one FINDTAG, but the same tag in a later batch is reported again.
                        List<string> arrTags = new List<string>();

                        // Split keeps the piece after the last newline: "A\nB" gives "A" to parse
                        // and "B" to keep, while "A\n" leaves an empty remainder. Any '\r' stays
                        // at the end of a line, after the fields read below.
                        string[] lines = Encoding.ASCII.GetString(state.ReceivedData.ToArray()).Split(new char[] { '\n' });

                        for (int i = 0; i < lines.Length - 1; i++)
                        {
                            string line = lines[i];
                            if (line == "")
                            {
                                continue;
                            }

                            int index;

                            // Info,Reply: SpecificID FFFFFFFF, ...
                            if (line.Contains("Info,Reply:"))
                            {
                                index = line.IndexOf("SpecificID ");
                                // "SpecificID " is 11 characters and the ID is 8, so the line must
                                // reach index+19. In "Info,Reply: SpecificID " the marker sits at
                                // 12 and the ID at 23 to 30, so at least 31 characters are needed.
                                if (index > 0 && line.Length >= index + 11 + 8)
                                {
                                    string tag = line.Substring(index + 11, 8);

                                    if (!arrTags.Contains(tag))
                                    {
                                        arrTags.Add(tag);
                                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, _param.ReaderNumber, 0));
                                    }
                                }
                            }
                            else if (line.Contains("Info,Tag:"))
                            {
                                index = line.IndexOf("Expired ");
                                // Same pattern for a lost tag: "Expired " is 8 characters,
                                // followed by the 8-character ID.
                                if (index > 0 && line.Length >= index + 8 + 8)
                                {
                                    string tag = line.Substring(index + 8, 8);
                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tag, _param.ReaderNumber, 0));
                                }
                            }

                        }
                        state.ReceivedData.Close();

                        state.ReceivedData = new MemoryStream();
                        byte[] rest = Encoding.ASCII.GetBytes(lines[lines.Length - 1]);
                        state.ReceivedData.Write(rest, 0, rest.Length);
                    }

                    // Re-armed after every chunk, so receiving continues until a failure or a
                    // zero-byte read.
                    state.Socket.BeginReceive(state.ReceiveBuffer, 0, state.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), state);
                }
                else
                {
                    // A read of zero bytes means the peer closed the connection.
                    state.Socket.Close();
                    _connected = false;
                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                }
            }
            catch (Exception)
            {
                // The socket was closed (by Stop's live thread, or the link dropped) while the
                // data was handled; the receive chain ends as in EndReceive's failures.
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            }
        }

        /// <summary>
        /// Per-connection receive state, passed through BeginReceive's state argument.
        /// </summary>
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
    }
}
