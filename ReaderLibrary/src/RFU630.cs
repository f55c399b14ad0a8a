/*
 * Drives a networked RFID reader over two TCP links to the same address: commands go out on port
 * 2111 and tag reports arrive on port 2112. Start launches a background live thread that, once a
 * second, opens both links, sends the setup commands and raises CONNECTED, then expires tags not
 * seen within PersistTime as LOSTTAG. The subscribe callback cuts the incoming byte stream into
 * STX/ETX frames, parses tag triples and raises FINDTAG the first time each tag-and-antenna pair
 * appears. _lock guards the sockets, the connected flag and the tag list, which the live thread,
 * callers and socket callbacks share; a dropped link resets them through Disconnect so the live
 * thread reconnects.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ReaderLibrary
{
    public class RFU630 : ReaderBase
    {
        /// <summary>
        /// Settings for four antennas, indexed 0 to 3 in each array. An ExPowerDbm of 0 switches
        /// that antenna off; Start clamps other values to 5 through 30 dBm. ExCableLoss, ExGain and
        /// ExGainUnit are sent only for indices 1 to 3.
        /// </summary>
        public class RFU630ReaderParameter : ReaderParameter
        {
            public float[] ExPowerDbm = new float[] { 30, 30, 30, 30 };

            public float[] ExGain = new float[] { 0, 9, 9, 9 };
            /// <summary>
            /// Sent as a decimal number, unlike gain and cable loss, which go out as tenths in hex.
            /// </summary>
            public int[] ExGainUnit = new int[4];
            public float[] ExCableLoss = new float[4];
        }

        /// <summary>
        /// Per-socket receive state handed to BeginReceive: a 1024-byte buffer for each read and a
        /// stream that gathers reads until the socket has nothing more waiting.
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

        /// <summary>
        /// Set only when Start gets a parameter whose exact type is RFU630ReaderParameter; while
        /// null, the live thread configures antenna 0 from _param.Power alone.
        /// </summary>
        private RFU630ReaderParameter _rfu630Param;
        private bool _connected;
        private EventMan _eventMan;
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private object _lock = new object();
        /// <summary>
        /// Keys are "UII,antenna" strings and values the Environment.TickCount of the last read;
        /// filled only when PersistTime is above zero.
        /// </summary>
        private Hashtable _tagList = new Hashtable();
        private bool _pollingStart;
        private IPEndPoint _ipEndPoint;
        private Socket _socket;
        private IPEndPoint _ipEndPoint_subscribe;
        private Socket _socket_subscribe;
        /// <summary>
        /// Bytes from the subscribe port not yet consumed as a complete frame; a partial frame
        /// stays here until a later callback brings its ETX.
        /// </summary>
        private List<byte> _receiveData = new List<byte>();

        public RFU630()
        {           
            _eventMan = new EventMan(this);
        }

        /// <summary>
        /// Returns at once while connected. Clamping changes the caller's parameter object in
        /// place. A second Start while the live thread still exists only replaces _param.
        /// </summary>
        public override void Start(ReaderParameter param)
        {
            if (_connected) return;

            _eventMan.Start();

            _param = param;
            // GetType equality, not "is", so a subclass of RFU630ReaderParameter is handled like a
            // plain ReaderParameter. Example clamps: 40 becomes 30, 3 becomes 5, and 0 stays 0 so
            // the antenna stays off.
            if (param.GetType() == typeof(RFU630ReaderParameter))
            {
                _rfu630Param = (RFU630ReaderParameter)param;
                for (int i = 0; i < _rfu630Param.ExPowerDbm.Length; i++)
                {
                    if (_rfu630Param.ExPowerDbm[i] > 30) _rfu630Param.ExPowerDbm[i] = 30;
                    if (_rfu630Param.ExPowerDbm[i] < 5 && _rfu630Param.ExPowerDbm[i] != 0) _rfu630Param.ExPowerDbm[i] = 5;
                }
            }

            // Power is clamped to 2 through 10; it is sent only when _rfu630Param is null.
            if (_param.Power > 10) _param.Power = 10;
            if (_param.Power < 2) _param.Power = 2;

            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(new ThreadStart(this.liveCheck));
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        /// <summary>
        /// The live thread is stopped first, so that it cannot reconnect while the connection state
        /// is being torn down. The DISCONNECTED event is raised only if a connection had actually
        /// been made and is still up.
        /// </summary>
        public override void Stop()
        {
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;
            // The live thread's closing block shuts the sockets only while _connected is true, so
            // the flag is cleared here only after Join has let that block run.
            if (_connected)
            {
                _connected = false;
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
            }
            _eventMan.Stop();
            // Tags still held are dropped without LOSTTAG events.
            _tagList.Clear();
        }

        /// <summary>
        /// While not connected nothing is sent. Clearing the list under _lock makes tags already in
        /// the field raise FINDTAG again after the start command.
        /// </summary>
        public override void PollingStart()
        {
            if (!_connected)
            {
                _pollingStart = true;
                return;
            }

            lock (_lock)
                _tagList.Clear();
            SendData("sMN MIStartIn");
        }

        public override void PollingStop()
        {
            _pollingStart = false;

            if (!_connected) return;

            // The list is cleared after the stop command, without LOSTTAG events for the tags it
            // held.
            SendData("sMN MIStopIn");
            lock (_lock)
                _tagList.Clear();
        }

        /// <summary>
        /// Sets only antenna 0, always enabled, in the same order as the live thread's setup:
        /// access-mode command, configuration, then Run. tx is in dBm and goes out as tenths in
        /// upper-case hex with the fraction truncated: 27.5 gives 275, sent as "113". Does nothing
        /// while disconnected.
        /// </summary>
        public void SetAnt1AndTx(double tx)
        {
            if (!_connected) return;

            SendData("sMN SetAccessMode 3 F4724744");
            SendData("sWN ADconfig0 1 64 " + Convert.ToString((int)(tx * 10), 16).ToUpper() + " E6 2000 1 32 A 0");
            SendData("sMN Run");
        }

        /// <summary>
        /// Everything in a pass holds _lock, so connecting, setup and tag expiry never overlap with
        /// Disconnect or with a subscribe callback updating the tag list. SendData takes the same
        /// lock again, which works because a monitor is re-entrant on the thread that owns it.
        /// </summary>
        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (!_connected)
                    {
                        // Any exception, such as an unparsable IPAddress or a failed send during
                        // setup, is swallowed and the whole attempt runs again on the next pass, a
                        // second later.
                        try
                        {
                            if (Open(IPAddress.Parse(_param.IPAddress), 2111))
                            {
                                // The subscribe port is tried only after the command port
                                // connects; if it fails, the command socket is shut down so the
                                // next pass starts from two fresh sockets.
                                if (OpenSubscribe(IPAddress.Parse(_param.IPAddress), 2112))
                                {
                                    SendData("sMN SetAccessMode 3 F4724744");
                                    // The verbatim (@) literal sends its backslash sequences as
                                    // text, not as control bytes.
                                    SendData(@"sWN OFtplstr1 61 \x02[iec _GoodReadCond][fc TransponderDone][$UII;#000020%wdh],[$AID],[$RSAVG],[e][l]NoRead[e]\x03");
                                    
                                    if (_rfu630Param != null)
                                    {
                                        // Antenna 0 line: enable flag "0" for a power of 0, else
                                        // "1", then the power in tenths of a dBm as upper-case
                                        // hex. 30 dBm gives 300, sent as "12C"; a power of 0 is
                                        // sent as 5 dBm, "32", with the flag off.
                                        SendData("sWN ADconfig0 " + (_rfu630Param.ExPowerDbm[0] == 0 ? "0" : "1") + " 64 " + Convert.ToString((int)((_rfu630Param.ExPowerDbm[0] == 0 ? 5 : _rfu630Param.ExPowerDbm[0]) * 10), 16).ToUpper() + " E6 2000 1 32 A 0");
                                        // Antennas 1 to 3 also carry cable loss and gain in tenths
                                        // as hex and the gain unit in decimal; the default gain of
                                        // 9 becomes 90, sent as "5A", and a cable loss of 0 is
                                        // sent as "0".
                                        SendData(string.Format("sWN ADconfig2 {0} 64 {1} E6 {2} {3} {4} 2000 1 32 A 0",
                                                    _rfu630Param.ExPowerDbm[1] == 0 ? "0" : "1",
                                                    Convert.ToString((int)((_rfu630Param.ExPowerDbm[1] == 0 ? 5 : _rfu630Param.ExPowerDbm[1]) * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExCableLoss[1] * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExGain[1] * 10), 16).ToUpper(),
                                                    _rfu630Param.ExGainUnit[1]));
                                        SendData(string.Format("sWN ADconfig3 {0} 64 {1} E6 {2} {3} {4} 2000 1 32 A 0",
                                                    _rfu630Param.ExPowerDbm[2] == 0 ? "0" : "1",
                                                    Convert.ToString((int)((_rfu630Param.ExPowerDbm[2] == 0 ? 5 : _rfu630Param.ExPowerDbm[2]) * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExCableLoss[2] * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExGain[2] * 10), 16).ToUpper(),
                                                    _rfu630Param.ExGainUnit[2]));
                                        SendData(string.Format("sWN ADconfig4 {0} 64 {1} E6 {2} {3} {4} 2000 1 32 A 0",
                                                    _rfu630Param.ExPowerDbm[3] == 0 ? "0" : "1",
                                                    Convert.ToString((int)((_rfu630Param.ExPowerDbm[3] == 0 ? 5 : _rfu630Param.ExPowerDbm[3]) * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExCableLoss[3] * 10), 16).ToUpper(),
                                                    Convert.ToString((int)(_rfu630Param.ExGain[3] * 10), 16).ToUpper(),
                                                    _rfu630Param.ExGainUnit[3]));
                                    }
                                    else
                                    {
                                        // Without per-antenna settings, antenna 0 is enabled at
                                        // _param.Power, already clamped to 2 through 10: a Power
                                        // of 10 gives 100, sent as "64".
                                        SendData("sWN ADconfig0 1 64 " + Convert.ToString((int)(_param.Power * 10), 16).ToUpper() + " E6 2000 1 32 A 0");
                                    }
                                    SendData("sMN Run");

                                    // Set only after every setup command has been sent, so callers
                                    // never see a connected reader that has not been configured.
                                    _connected = true;
                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber));
                                }
                                else if (_socket != null)
                                {
                                    _socket.Shutdown(SocketShutdown.Both);
                                    _socket.Close();
                                    _socket = null;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Keys to drop are collected first because a Hashtable cannot be changed while
                    // it is being enumerated.
                    if (_tagList.Count > 0)
                    {
                        List<string> remove = new List<string>();
                        foreach (string tag in _tagList.Keys)
                        {
                            // The subtraction is unchecked int arithmetic, so elapsed time stays
                            // right when Environment.TickCount wraps past int.MaxValue. Example:
                            // read at 10000, now 13500, PersistTime 3000; 3500 exceeds it, so the
                            // tag is lost.
                            if (Environment.TickCount - (int)_tagList[tag] > _param.PersistTime)
                            {
                                remove.Add(tag);
                            }
                        }
                        foreach (string tag in remove)
                        {
                            // The key splits back into exactly UII and antenna because the UII
                            // came from a comma-split field and so holds no comma.
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tag.Split(',')[0], _param.ReaderNumber, int.Parse(tag.Split(',')[1])));
                            _tagList.Remove(tag);
                        }
                    }
                }
                // Skipping the sleep once stop is requested lets Stop's Join return promptly.
                if (!_liveThreadStop) Thread.Sleep(1000);
            }
            // Runs on the live thread after the stop flag is seen. Both sockets are shut down
            // here, not in Stop, under the lock that Disconnect also takes.
            lock (_lock)
            {
                if (_connected)
                {
                    if (_socket != null)
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                        _socket.Close();
                        _socket = null;
                    }
                    if (_socket_subscribe != null)
                    {
                        _socket_subscribe.Shutdown(SocketShutdown.Both);
                        _socket_subscribe.Close();
                        _socket_subscribe = null;
                    }
                }
            }
        }

        public override bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// Wraps the ASCII bytes of a command between STX (2) and ETX (3): "sMN Run", 7 bytes, goes
        /// out as 9 bytes. Always uses the command socket, and characters outside ASCII become '?'.
        /// The lock keeps frames from two callers from interleaving on the socket.
        /// </summary>
        private void SendData(string data)
        {
            lock (_lock)
            {
                byte[] tempData = Encoding.ASCII.GetBytes(data);
                byte[] sendData = new byte[tempData.Length + 2];
                sendData[0] = 2;
                Array.Copy(tempData, 0, sendData, 1, tempData.Length);
                sendData[sendData.Length - 1] = 3;
                _socket.Send(sendData);
            }
        }

        /// <summary>
        /// Stores the new socket in _socket before connecting, and on success starts the receive
        /// loop that ReceiveDataCallback keeps re-arming. Returns false when Connect throws.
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

        /// <summary>
        /// Works like Open, but for the subscribe socket, whose reads go to
        /// SubscribeReceiveDataCallback.
        /// </summary>
        private bool OpenSubscribe(IPAddress ipAddress, int portNum)
        {
            _ipEndPoint_subscribe = new IPEndPoint(ipAddress, portNum);
            _socket_subscribe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            if (_socket_subscribe != null && _ipEndPoint_subscribe != null)
            {
                try
                {
                    _socket_subscribe.Connect(_ipEndPoint_subscribe);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            AsyncStateObject asyncStateObject = new AsyncStateObject(_socket_subscribe);

            _socket_subscribe.BeginReceive(asyncStateObject.ReceiveBuffer, 0, asyncStateObject.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(SubscribeReceiveDataCallback), asyncStateObject);

            return true;
        }

        /// <summary>
        /// A dropped link closes both sockets and raises DISCONNECTED; liveCheck connects again on
        /// its next pass. A socket that is no longer the current one (closed by Stop or by an
        /// earlier drop) changes nothing.
        /// </summary>
        private void Disconnect(Socket socket)
        {
            lock (_lock)
            {
                if (!_connected || (socket != _socket && socket != _socket_subscribe)) return;
                _connected = false;
                if (_socket != null) _socket.Close();
                if (_socket_subscribe != null) _socket_subscribe.Close();
                _socket = null;
                _socket_subscribe = null;
                // Tags are cleared without LOSTTAG, so tags still in the field raise FINDTAG again
                // after the reconnect.
                _tagList.Clear();
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
            }
        }

        /// <summary>
        /// Data on the command port is collected and then dropped; replies are not interpreted. A
        /// read of zero bytes or a socket error drops the link (Disconnect).
        /// </summary>
        private void ReceiveDataCallback(IAsyncResult iAsync_result)
        {
            // The outer catch ends this socket's receive loop without disconnecting if anything
            // else throws, such as BeginReceive on a socket closed in the meantime.
            try
            {
                AsyncStateObject asyncStateObject = (AsyncStateObject)iAsync_result.AsyncState;
                int iRxBytes = 0;
                try
                {
                    iRxBytes = asyncStateObject.Socket.EndReceive(iAsync_result);
                }
                catch (ObjectDisposedException)
                {
                    Disconnect(asyncStateObject.Socket);
                    return;
                }
                catch (SocketException)
                {
                    Disconnect(asyncStateObject.Socket);
                    return;
                }

                if (iRxBytes > 0)
                {
                    asyncStateObject.ReceivedData.Write(asyncStateObject.ReceiveBuffer, 0, iRxBytes);

                    // Available being 0 marks the end of a burst; the gathered bytes are then
                    // taken and the stream starts fresh.
                    if (asyncStateObject.Socket.Available == 0)
                    {
                        byte[] data = asyncStateObject.ReceivedData.ToArray();

                        asyncStateObject.ReceivedData.Close();
                        asyncStateObject.ReceivedData = new MemoryStream();
                    }
                    // Re-arming only after the current read is handled means at most one callback
                    // runs at a time for each socket.
                    asyncStateObject.Socket.BeginReceive(asyncStateObject.ReceiveBuffer, 0, asyncStateObject.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), asyncStateObject);
                }
                else
                {
                    Disconnect(asyncStateObject.Socket);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// _receiveData is touched only here, and the next receive is armed only after parsing, so
        /// no two threads ever parse frames at once.
        /// </summary>
        private void SubscribeReceiveDataCallback(IAsyncResult iAsync_result)
        {
            try
            {
                AsyncStateObject asyncStateObject = (AsyncStateObject)iAsync_result.AsyncState;
                int iRxBytes = 0;
                try
                {
                    iRxBytes = asyncStateObject.Socket.EndReceive(iAsync_result);
                }
                catch (ObjectDisposedException)
                {
                    Disconnect(asyncStateObject.Socket);
                    return;
                }
                catch (SocketException)
                {
                    Disconnect(asyncStateObject.Socket);
                    return;
                }

                if (iRxBytes > 0)
                {
                    asyncStateObject.ReceivedData.Write(asyncStateObject.ReceiveBuffer, 0, iRxBytes);

                    if (asyncStateObject.Socket.Available == 0)
                    {
                        _receiveData.AddRange(asyncStateObject.ReceivedData.ToArray());
                        // Each pass drops bytes before the next STX, looks for the first ETX and
                        // parses the frame between them; with no ETX left the loop stops and the
                        // partial frame waits. With no STX at all, the buffer is emptied.
                        while (_receiveData.Count > 0)
                        {
                            while (_receiveData.Count > 0 && _receiveData[0] != 2)
                            {
                                _receiveData.RemoveAt(0);
                            }
                            bool frameFound = false;
                            for (int i = 0; i < _receiveData.Count; i++)
                            {
                                if (_receiveData[i] == 3)
                                {
                                    frameFound = true;
                                    // Skips the STX at index 0 and takes the i-1 bytes before the
                                    // ETX: an ETX at index 20 gives a 19-character string. Fields
                                    // are read as triples of UII, antenna and RSSI; one or two
                                    // leftover fields are ignored.
                                    string[] data = Encoding.ASCII.GetString(_receiveData.ToArray(), 1, i - 1).Split(',');
                                    for (int j = 0; j + 2 < data.Length; j += 3)
                                    {
                                        int antenna, rssi;
                                        // Triples with a UII shorter than 4 characters, or with an
                                        // antenna or RSSI that is not an integer, are skipped.
                                        if (data[j].Length < 4) continue;
                                        if (!int.TryParse(data[j + 1], out antenna)) continue;
                                        if (!int.TryParse(data[j + 2], out rssi)) continue;
                                        // The antenna field is a bit mask mapped to 1 to 4. Each
                                        // test sees the value an earlier line may have set, and 1,
                                        // 2 and 3 have no bits a later test checks, so the lowest
                                        // set bit of the four wins: 0x05 gives 1, 0x0C gives 3. A
                                        // value with none of these bits, such as 16, passes
                                        // through unchanged.
                                        if ((antenna & 0x01) > 0) antenna = 1;
                                        if ((antenna & 0x02) > 0) antenna = 2;
                                        if ((antenna & 0x04) > 0) antenna = 3;
                                        if ((antenna & 0x08) > 0) antenna = 4;
                                        // With PersistTime above zero, a tag-and-antenna pair
                                        // raises FINDTAG once and afterwards only refreshes its
                                        // timestamp; the same UII on two antennas is two entries.
                                        // Otherwise every read raises FINDTAG and nothing is
                                        // tracked for LOSTTAG.
                                        if (_param.PersistTime > 0)
                                        {
                                            lock (_lock)
                                            {
                                                string tag = data[j] + "," + antenna.ToString();
                                                if (_tagList.ContainsKey(tag))
                                                {
                                                    _tagList[tag] = Environment.TickCount;
                                                }
                                                else
                                                {
                                                    _tagList.Add(tag, Environment.TickCount);
                                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, data[j], _param.ReaderNumber, antenna, 0, (float)rssi));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, data[j], _param.ReaderNumber, antenna, 0, (float)rssi));
                                        }
                                    }
                                    // Removes the frame through its ETX, i+1 bytes, and the outer
                                    // loop then rescans from the new start.
                                    for (int j = 0; j <= i; j++)
                                        _receiveData.RemoveAt(0);
                                    break;
                                }
                            }
                            if (!frameFound) break;
                        }
                        asyncStateObject.ReceivedData.Close();
                        asyncStateObject.ReceivedData = new MemoryStream();
                    }
                    asyncStateObject.Socket.BeginReceive(asyncStateObject.ReceiveBuffer, 0, asyncStateObject.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(SubscribeReceiveDataCallback), asyncStateObject);
                }
                else
                {
                    Disconnect(asyncStateObject.Socket);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
