/*
 * Talks to a network RFID reader over TCP port 502 and reports connection changes, new tags and
 * lost tags through an EventMan. A background loop started by Start runs once a second: while not
 * connected it opens a socket and sends a read request, and on each pass it raises LOSTTAG for
 * tags unseen for longer than PersistTime. Replies arrive through a chain of asynchronous receives
 * in ReceiveDataCallback. That chain drives a handshake (read reply, then a power write, then the
 * write reply that marks the link connected) and, while polling, answers every tag reply with the
 * next poll request. PollingStart and PollingStop switch polling on and off, and a request made
 * before the link is up is held in _pollingStart until the write reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;

using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ReaderLibrary
{
    public class V780 : ReaderBase
    {
        /// <summary>
        /// Per-socket receive state: the 1024-byte buffer each receive fills, and a stream that
        /// collects bytes until a whole message is present.
        /// </summary>
        class AsyncStateObject
        {
            public Socket Socket = null;
            public byte[] ReceiveBuffer = null;
            public System.IO.MemoryStream ReceivedData = null;

            public AsyncStateObject(Socket soc)
            {
                this.Socket = soc;
                ReceiveBuffer = new byte[1024];
                ReceivedData = new MemoryStream();
            }
        }

        /// <summary>
        /// Set true only by the write reply in ReceiveDataCallback and cleared on every disconnect;
        /// liveCheck keeps trying to open the link while it is false.
        /// </summary>
        private bool _connected;
        private EventMan _eventMan;
        private System.Threading.Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop;
        /// <summary>
        /// _pollingStart holds a polling request to run once the link is connected; _polling says
        /// whether each tag reply is followed by another poll.
        /// </summary>
        private bool _pollingStart;
        private bool _polling;
        private IPEndPoint _ipEndPoint;
        private Socket _socket;

        private IPEndPoint _ipEndPoint_subscribe;
        private Socket _socket_subscribe;

        private object _lock = new object();

        /// <summary>
        /// Maps each tag ID hex string to the Environment.TickCount of its last sighting; the loop
        /// and the receive callback both lock the table itself.
        /// </summary>
        System.Collections.Hashtable _tagList = new System.Collections.Hashtable();
        List<byte> _receiveData = new List<byte>();

        public V780()
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            // A Start call while connected is ignored entirely, including any new parameters.
            if (_connected) return;

            _eventMan.Start();
            _param = param;
            // Power is clamped to 1 to 10; the power write later sends Power + 17, so this range
            // gives 18 to 27.
            if (_param.Power > 10) _param.Power = 10;
            if (_param.Power < 1) _param.Power = 1;
            if (_liveCheckThread == null)
            {
                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public override void Stop()
        {
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;

            // Stop raises DISCONNECTED and stops EventMan only when the link was up; liveCheck
            // shuts the socket down as it exits.
            if (_connected == false) return;

            _connected = false;
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();

            _tagList.Clear();
        }

        public override void PollingStart()
        {
            if (_connected == false) { _pollingStart = true; return; }

            // Clearing the table first means every tag in range is raised again as FINDTAG after a
            // start.
            _tagList.Clear();
            _pollingStart = false;
            _polling = true;
            SendData(new byte[] {0x64, 0x00, 0x03, 0x00, 0x02});

        }
        
        public override void PollingStop()
        {
            // Only the flag is cleared here, so the next tag reply sends no follow-up poll and the
            // chain stops.
            _polling = false;
            if (_connected == false) return;
            
            _tagList.Clear();
        }

        public void SetAnt1AndTx(double tx)
        {
            if (_connected == false) return;
        }

        private void liveCheck()
        {
            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    if (_connected == false)
                    {
                        try
                        {
                            // Open blocks on Connect while _lock is held; SendData then locks
                            // _lock again, which works because a Monitor lock can be re-entered by
                            // the thread that holds it.
                            if (Open(IPAddress.Parse(_param.IPAddress), 502))
                            {
                                // The reply to this request carries 3 at index 7 and starts the
                                // handshake in ReceiveDataCallback.
                                SendData(new byte[] { 0x03, 0xD0, 0x00, 0x00, 0x10 });
                            }
                        }
                        catch { }
                    }

                    lock (_tagList)
                    {
                        if (_tagList.Count > 0)
                        {
                            List<string> lostTags = new System.Collections.Generic.List<string>();
                            foreach (System.Collections.DictionaryEntry de in _tagList)
                            {
                                string tagID = (string)de.Key;
                                int lastTime = (int)de.Value;
                                // PersistTime is used as given here; no default replaces 0.
                                if (Environment.TickCount - lastTime > _param.PersistTime)
                                {
                                    lostTags.Add(tagID);
                                }
                            }

                            foreach (string tagID in lostTags)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tagID, _param.ReaderNumber, 0));
                                _tagList.Remove(tagID);
                            }
                        }
                    }
                }

                if (_liveThreadStop == false) System.Threading.Thread.Sleep(1000);
            }

            if (_connected && _socket != null)
            {
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Close();
                _socket = null;
            }
        }

        public override bool IsConnected()
        {
            return _connected;
        }
        private void SendData(byte[] data)
        {
            lock (_lock)
            {
                // Worked example: a 5-byte request becomes 12 bytes; bytes 0 to 3 are zero, bytes
                // 4 and 5 hold 6 (the request plus byte 6) big-endian, byte 6 is 255, and the
                // request follows.
                byte[] sendBuf = new byte[data.Length + 7];
                sendBuf[0] = 0;
                sendBuf[1] = 0;
                sendBuf[2] = 0;
                sendBuf[3] = 0;
                sendBuf[4] = (byte)((data.Length + 1) / 256);
                sendBuf[5] = (byte)((data.Length + 1) % 256);
                sendBuf[6] = 255;
                Array.Copy(data, 0, sendBuf, 7, data.Length);

                // A request made while no connected socket exists is dropped without error.
                if (_socket != null && _socket.Connected)
                {
                    _socket.Send(sendBuf);
                }
            }
        }

        private bool Open(IPAddress ipAddress, int portNum)
        {
            _ipEndPoint = new IPEndPoint(ipAddress, portNum);
            // Each call builds a new socket and stores it in _socket, which SendData writes to.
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
            // Each socket gets its own state object, and every callback passes that same object on
            // to the next BeginReceive.
            AsyncStateObject async = new AsyncStateObject(_socket);
            _socket.BeginReceive(async.ReceiveBuffer, 0, async.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), async);
            return true;
        }

        private void ReceiveDataCallback(IAsyncResult iAsync_result)
        {
            try{
            AsyncStateObject async = (AsyncStateObject)iAsync_result.AsyncState;
            int receiveLength = 0;
            try
            {
                receiveLength = async.Socket.EndReceive(iAsync_result);
            }
            catch (ObjectDisposedException)
            {
                // The current polling state is saved into _pollingStart so that polling resumes
                // when the link returns; PollingStop then clears _polling.
                _pollingStart = _polling;
                PollingStop();
                async.Socket.Close();
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                return;
            }
            catch (SocketException)
            {
                _pollingStart = _polling;
                PollingStop();
                async.Socket.Close();
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                return;
            }
            // A zero-length receive means the peer closed the link and is handled in the else
            // branch, like an error.
            if (receiveLength > 0)
            {
                async.ReceivedData.Write(async.ReceiveBuffer, 0, receiveLength);
                // Data is treated as one message once it holds the length that its header gives
                // (bytes 4-5 count the bytes after them); a message split across reads stays
                // buffered until then.
                byte[] temp = async.ReceivedData.ToArray();
                // Worked example: when bytes 4 and 5 are 0 and 6, the message is complete at 12
                // bytes, and fewer bytes stay in ReceivedData.
                if (temp.Length >= 6 && temp.Length >= 6 + temp[4] * 256 + temp[5])
                {
                    // The stream is reset so the next message starts empty.
                    async.ReceivedData.Close();
                    async.ReceivedData = new MemoryStream();

                    // Byte 7 selects the kind of reply; its value equals the first byte of the
                    // matching request in this class (3 for the read, 16 for the power write, 0x64
                    // for the poll).
                    if (temp.Length > 8 && temp[7] == 3)
                    {
                        if (temp[8] == 0x18)
                        {
                            SendData(new byte[] { 0x64, 0x00, 0x03, 0x00, 0x02 });
                        }
                        else
                        {
                            // The power byte is Power + 17, so Power 5 sends 22 (0x16); the reply
                            // to this write, with 16 at index 7, marks the link connected.
                            SendData(new byte[] { 0x10, 0xC1, 0x00, 0x00, 0x02, 0x04, 0x00, (byte)(_param.Power+17), 0x00, 0x1B });
                        }
                    }
                    else if (temp.Length > 7 && temp[7] == 16)
                    {
                        // Only this reply sets _connected, after which a held PollingStart request
                        // runs.
                        _connected = true;
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        if(_pollingStart) PollingStart();
                    }
                    else if (temp.Length > 11 && temp[7] == 0x64)
                    {
                        // Byte 11 gives the record count, and records are 68 bytes apart; record i
                        // is used only if the message reaches byte 80 + 68i, so record 0 needs 80
                        // bytes and record 1 needs 148.
                        for (int i = 0; i < temp[11]; i++)
                        {
                            if ((68 * i) + 80 > temp.Length) break;
                            // The tag length comes from the top five bits of byte 14 + 68i,
                            // counted in 16-bit words: 0x30 gives 6 words, so the 12 bytes from
                            // offset 16 + 68i become a 24-digit hex ID.
                            int taglength = ((temp[14 + 68 * i] & 0xF8) >> 3) * 2;
                            string tag = System.BitConverter.ToString(temp, 16 + 68 * i, taglength).Replace("-", "");
                            // The RSSI is read as a 16-bit value at 78 + 68i in the machine's byte
                            // order and is passed only with the FINDTAG event.
                            int rssi = System.BitConverter.ToInt16(temp, (68 * i) + 78);
                            lock (_tagList)
                            {
                                if (_tagList.ContainsKey(tag))
                                {
                                    _tagList[tag] = Environment.TickCount;
                                }
                                else
                                {
                                    _tagList.Add(tag, Environment.TickCount);
                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, _param.ReaderNumber, 0, 0, rssi));
                                }
                            }
                        }
                        // While polling, each tag reply triggers the next poll, so polling runs as
                        // a request-reply loop with no timer.
                        if (_polling)
                            SendData(new byte[] { 0x64, 0x00, 0x03, 0x00, 0x02 });
                    }
                    else if (temp.Length > 7 && temp[7] == 0xE4)
                    {
                        // A reply with 0xE4 at index 7 is answered with a different read request,
                        // whose reply then goes through the branch for byte 3.
                        SendData(new byte[] { 0x03, 0xD9, 0x00, 0x00, 0x0C });
                    }
                }
                // The next receive is posted only after a successful read, so each socket has one
                // receive outstanding at a time.
                async.Socket.BeginReceive(async.ReceiveBuffer, 0, async.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), async);
            }
            else
            {
                _pollingStart = _polling;
                PollingStop();
                async.Socket.Close();
                    _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            }
            }
            catch (Exception)
            {
                // A send that failed while a reply was handled (the reader dropped the link) ends
                // the receive chain: the link is reported down and liveCheck connects again.
                if (_socket != null) _socket.Close();
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            }
        }
    }
}
