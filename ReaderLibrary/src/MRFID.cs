/*
 * Drives an RFID reader over a serial port with binary frames made of 7F 80, two type bytes, a
 * little-endian packet number and payload length, the payload and a 16-bit checksum. A background
 * thread opens the port and sends connect command 0x10. It sends the text poll "RFI getid mode=S"
 * once _pollingOK shows the last exchange ended, and reports tags unseen for over 3 s as lost. The
 * DataReceived handler reassembles and acknowledges replies, steps the reader through connect,
 * setuiconf and a 0x51 command before polling starts, and raises a found-tag event and sounds the
 * buzzer for each new tag id. Both threads use the port, buffers and tag table under _lock.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ReaderLibrary
{
    public class MRFID : ReaderBase
    {
        /// <summary>
        /// Every frame, sent or received, acknowledgements included, starts with these two bytes.
        /// </summary>
        const byte STX1 = 0x7F;
        const byte STX2 = 0x80;
        /// <summary>
        /// Type bytes go out low byte (the …1 constant) first, then high byte (…2). Text commands
        /// use 00 40, system commands use 00 42 and acknowledgements use 00 70. Replies are
        /// recognised by their own high bytes, 0xC0 and 0xC2.
        /// </summary>
        const byte TYP_PMN2 = 0x40;
        const byte TYP_PMN1 = 0;
        const byte TYP_SMN2 = 0x42;
        const byte TYP_SMN1 = 0;
        const byte TYP_ACK2 = 0x70;
        const byte TYP_ACK1 = 0;

        /// <summary>
        /// Each instance has its own send and receive buffers; frames are built and sent under
        /// _lock, which the receive handler also holds.
        /// </summary>
        List<byte> _sendData = new List<byte>();
        /// <summary>
        /// Holds only the 8-byte header of the frame being received; the payload and checksum are
        /// read into a separate local buffer.
        /// </summary>
        List<byte> _receiveData = new List<byte>();
        /// <summary>
        /// Goes out as bytes 4 and 5 of every frame built by SendData and is incremented after each
        /// one; acknowledgements echo the received frame's number instead.
        /// </summary>
        int _packetNo = 0;
        object _lock = new object();
        /// <summary>
        /// Maps each tag id seen to the Environment.TickCount of its latest sighting; the value is
        /// stored boxed and read back with an int cast.
        /// </summary>
        Hashtable _tagList = new Hashtable();
        /// <summary>
        /// Set by the receive handler when a reply completes an exchange and cleared when a getid
        /// poll is sent, so a new poll goes out only after a reply has set it again; Stop also
        /// waits on it for the 0x51 reply.
        /// </summary>
        volatile bool _pollingOK = false;

        System.Threading.Thread _liveCheckThread;
        volatile bool _liveThreadStop = false;

        /// <summary>
        /// True from sending the buzzer command until its 0x60 reply arrives.
        /// </summary>
        volatile bool _buzzOn = false;

        EventMan _eventMan;

        public MRFID():base()
        {
            _eventMan = new EventMan(this);
        }

        /// <summary>
        /// Only the first call after construction or after Stop starts the event manager and
        /// polling thread; later calls just replace the parameters, which the thread reads for the
        /// port number and reader number.
        /// </summary>
        public override void Start(ReaderParameter param)
        {
            _param = param;
            if (_liveCheckThread == null)
            {
                _eventMan.Start();

                _liveCheckThread = new System.Threading.Thread(liveCheck);
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        /// <summary>
        /// Stop shuts down the polling thread and then sends command 0x51 with parameters 1,1. It
        /// waits up to 5 s for the reader's reply before closing the port.
        /// </summary>
        public override void Stop()
        {
            // A second Stop call, or one without a prior Start, returns here at once.
            if (_liveCheckThread == null) return;
            _pollingOK = false;
            _liveThreadStop = true;
            // Join is capped at 5 s. The thread can outlive that wait while _buzzOn is set; it is
            // cleared then, so the thread ends instead of reopening the port closed below.
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;
            _buzzOn = false;

            if(IsConnected())
            {
                _pollingOK = false;

                lock (_lock)
                {
                    _sendData.Clear();
                    _sendData.Add(0x51);
                    _sendData.Add(0);
                    _sendData.Add(0x03);
                    _sendData.Add(0x01);
                    _sendData.Add(0x01);
                    SendData(true);
                }

                // This wait ends when the receive handler sees the 0x51 reply, or after 5 s if the
                // reader never replies.
                for (int wait = 0; !_pollingOK && wait < 100; wait++)
                    System.Threading.Thread.Sleep(50);
            }

            try
            {
                if (_com != null && _com.IsOpen)
                {
                    _com.Close();
                }

                if (_com != null)
                    _com.Dispose();
            }
            catch { }

            _com = null;
            // The disconnected event is raised even if no port was open; then the event manager is
            // stopped and the tag table emptied, so after a later Start every tag counts as new
            // again.
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
            _tagList.Clear();
        }

        public override bool IsConnected()
        {
            return (_com != null && _com.IsOpen);
        }

        /// <summary>
        /// Each pass runs under _lock, then sleeps 250 ms while the port is open or 3 s while it is
        /// not, so an absent or unplugged reader is retried until Stop.
        /// </summary>
        void liveCheck()
        {
            // While a buzzer command is still waiting for its reply, the loop keeps running even
            // after Stop, so _pollingOK can be restored.
            while (!_liveThreadStop || _buzzOn)
            {

                lock (_lock)
                {
                    // The port is built afresh whenever it was dropped, with its handlers
                    // attached, and _pollingOK is reset so no poll is sent before the reader
                    // answers the connect command.
                    if (_com == null)
                    {
                        _pollingOK = false;
                        _com = new System.IO.Ports.SerialPort("COM" + _param.COMPort.ToString());    
                        _com.BaudRate = 57600;
                        _com.ReadTimeout = 500;
                        _com.WriteTimeout = 500;
                        _com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_com_DataReceived);
                        _com.PinChanged += new SerialPinChangedEventHandler(_com_PinChanged);
                        _com.ErrorReceived += new SerialErrorReceivedEventHandler(_com_ErrorReceived);    
                        
                    }

                    if (!_com.IsOpen)
                    {
                        try
                        {
                            // Opening is followed at once by system command 0x10 with payload 10
                            // 00; the reader's 0xC2 reply to it leads to the connected event and
                            // setup in the receive handler.
                            _com.Open();
                            _sendData.Clear();
                            _sendData.Add(0x10);
                            _sendData.Add(0);
                            SendData(true);
                        }
                        catch { }
                    }

                    // A port that failed to open is disposed and set to null so the next pass
                    // builds a new one.
                    if (!_com.IsOpen)
                    {
                        _com.Dispose();
                        _com = null;
                    }

                    // Example: a poll sent in one pass clears the flag; if the getid reply arrives
                    // within 250 ms the next pass polls again, otherwise passes skip polling until
                    // a reply sets it.
                    if (_pollingOK)
                    {
                        _pollingOK = false;
                        _sendData.Clear();
                        _sendData.AddRange(System.Text.Encoding.ASCII.GetBytes("RFI getid mode=S"));
                        SendData(false);
                    }

                    // A tag is reported lost once more than 3000 ms have passed since its latest
                    // sighting, e.g. seen at tick 10000 and checked at 13250 gives 3250 and a
                    // lost-tag event.
                    if (_tagList.Count > 0)
                    {
                        List<string> rlist = new List<string>();

                        foreach (string skey in _tagList.Keys)
                        {
                            if (Environment.TickCount - (int)_tagList[skey] > 3000)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, skey, _param.ReaderNumber, 0));
                                rlist.Add(skey);
                            }
                        }

                        // Keys are removed only after the enumeration ends because removing from a
                        // Hashtable while enumerating its keys throws.
                        foreach (string r in rlist)
                            _tagList.Remove(r);
                    }
                }

                // Skipping the sleep on the final pass lets the Join in Stop return without
                // waiting a full interval.
                if (!_liveThreadStop || _buzzOn)
                {
                    if (_com != null && _com.IsOpen)
                        System.Threading.Thread.Sleep(250);
                    else
                        System.Threading.Thread.Sleep(3000);
                }
            }
        }

        void _com_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// DSR going high or low is reported through the base class; this runs on the port's event
        /// thread without taking _lock.
        /// </summary>
        void _com_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if(e.EventType == SerialPinChange.DsrChanged)
            {
                if(_com.DsrHolding)
                    OnConnected();
                else
                    OnDisconnected();
            }
        }

        /// <summary>
        /// Reads one byte at a time, building the header in _receiveData; once 8 header bytes are
        /// in, it reads the payload plus checksum, acts on the frame and clears the header. Holding
        /// _lock keeps the polling thread from sending or replacing the port meanwhile and lets
        /// replies sent from here share _sendData.
        /// </summary>
        void _com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock(_lock)
            {
                if (_com == null || !_com.IsOpen) return;
                if (_com.BytesToRead == 0) return;

                byte[] buf = new byte[1];
                // Sized for the largest accepted payload, 1026 bytes, plus its 2 checksum bytes.
                byte[] debuf = new byte[1028];
                int nn = 0;

                while (true)
                {
                    try
                    {
                        nn = 0;

                        if(_com.BytesToRead != 0)
                            nn = _com.Read(buf, 0, 1);
                    }
                    catch { }

                    // nn stays 0 when no byte is waiting or the read throws, which ends the
                    // handler while keeping any partial header for the next DataReceived call.
                    if (nn != 1) break;

                    // Bytes before a 7F are dropped; if the byte after 7F is not 80, the partial
                    // header is cleared and scanning starts over.
                    if(_receiveData.Count == 0)
                    {
                        if(buf[0] != STX1)
                            continue;
                    }

                    if(_receiveData.Count == 1)
                    {
                        if(buf[0] != STX2)
                        {
                            _receiveData.Clear();
                            continue;
                        }
                    }
                    _receiveData.Add(buf[0]);
                                                            
                    if(_receiveData.Count > 7)
                    {
                        // Frames of type 00 F0 or 00 FF are dropped as soon as their header is
                        // complete; their payload is not read here, so those bytes are scanned
                        // like noise for the next 7F 80.
                        if(_receiveData[2] == 0)
                        {
                            if(_receiveData[3] == 0xF0 || _receiveData[3] == 0xFF)
                            {
                                _receiveData.Clear();
                                continue;
                            }
                        }

                        // The length is little-endian: bytes 1A 00 give 26, so 28 bytes (payload
                        // and checksum) are read next.
                        int dataSize = _receiveData[6] + _receiveData[7] * 256;
                        if (dataSize > 1024 + 2)       // 동작가능 최대 데이터 크기
                        {
                            _receiveData.Clear();
                        }
                        else
                        {
                            try
                            {
                                // The payload may come in several pieces; each Read waits up to
                                // ReadTimeout for the next one.
                                nn = 0;
                                while (nn < dataSize + 2)
                                    nn += _com.Read(debuf, nn, dataSize + 2 - nn);
                            }
                            catch
                            {
                                _receiveData.Clear();
                                continue;
                            }

                            if (nn != dataSize + 2)
                            {
                                _receiveData.Clear();
                            }
                            else
                            {
                                // A 00 C0 reply carries ASCII text answering a text command; it is
                                // acknowledged before _receiveData is cleared because SendACK
                                // copies the packet number from header bytes 4 and 5.
                                if (_receiveData[2] == 0 && _receiveData[3] == 0xC0)
                                {
                                    SendACK();
                                    string str = System.Text.Encoding.ASCII.GetString(debuf, 0, dataSize);
                                    // IndexOf must return more than 0, so a keyword at the very
                                    // start of the text is not matched. The setuiconf answer is
                                    // followed by system command 51 00 03 02 02, whose 0xC2 reply
                                    // sets _pollingOK and lets polling begin.
                                    if (str.IndexOf("setuiconf") > 0)
                                    {
                                        _sendData.Clear();
                                        _sendData.Add(0x51);
                                        _sendData.Add(0x00);
                                        _sendData.Add(0x03);
                                        _sendData.Add(0x02);    // Red, Green LED up
                                        _sendData.Add(0x02);
                                        SendData(true);
                                        _receiveData.Clear();
                                    }
                                    else
                                    {
                                        // The tag id is the text after the last '='; replies of 22
                                        // bytes or fewer are not read as tags but still set
                                        // _pollingOK below.
                                        if (dataSize > 22 && str.IndexOf("getid") > 0)
                                        {
                                            // When "tagid01=" appears, the first four characters
                                            // of that last piece are also dropped, e.g. "ABCD1234"
                                            // becomes "1234".
                                            string[] split = str.Split('=');
                                            if (str.IndexOf("tagid01=") > 0)
                                                split[split.Length - 1] = split[split.Length - 1].Substring(4);   // tagid01=3881340A070001010004B75C
                                            string tagId = split[split.Length - 1];

                                            // A known tag only has its timestamp refreshed, which
                                            // keeps it from being reported lost.
                                            if (_tagList.ContainsKey(tagId))
                                            {
                                                _tagList[tagId] = Environment.TickCount;
                                            }
                                            else
                                            {
                                                // A new tag sounds the buzzer with command 60 00 01,
                                                // is stored with the current tick and raises a
                                                // found-tag event.
                                                _buzzOn = true;
                                                _sendData.Clear();
                                                _sendData.Add(0x60);
                                                _sendData.Add(0);
                                                _sendData.Add(0x01);            // 1sec buzzer
                                                SendData(true);

                                                _tagList.Add(tagId, Environment.TickCount);
                                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagId, _param.ReaderNumber, 0));
                                                _receiveData.Clear();
                                                // _pollingOK stays false here, so the next getid
                                                // poll waits for the buzzer reply to set it.
                                                continue;
                                            }
                                        }
                                        // Any other text reply ends the exchange, letting the
                                        // polling thread send the next poll.
                                        _receiveData.Clear();
                                        _pollingOK = true;
                                    }
                                }
                                else if (_receiveData[2] == 0)
                                {
                                    if (_receiveData[3] == 0xC2)
                                    {
                                        SendACK();
                                        // Payload 10 00 01 01 answers the connect command: the
                                        // connected event is raised and "RFI setuiconf
                                        // data=FFF8FFF8" is sent as a text command, whose answer
                                        // leads to the 0x51 command above.
                                        if (debuf[0] == 0x10 && debuf[1] == 0 && debuf[2] == 0x01 && debuf[3] == 0x01)      // connected
                                        {
                                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                                            _sendData.Clear();
                                            _sendData.AddRange(System.Text.Encoding.ASCII.GetBytes("RFI setuiconf data=FFF8FFF8"));
                                            SendData(false);
                                            _receiveData.Clear();
                                        }
                                        else
                                        {
                                            // Other 0xC2 replies complete an exchange only if
                                            // their first payload byte is 0x51 or 0x60; the 0x60
                                            // reply also clears _buzzOn, which lets liveCheck end
                                            // after Stop.
                                            if (debuf[0] == 0x51)
                                                _pollingOK = true;
                                            else if (debuf[0] == 0x60)
                                            {
                                                _pollingOK = true;
                                                _buzzOn = false;
                                            }
                                            _receiveData.Clear();
                                        }
                                    }
                                }
                                // Whatever its type, a whole frame leaves no header behind.
                                _receiveData.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acknowledgements use type 00 70, echo the received packet number, carry a zero length
        /// and no payload, and are written without a checksum or a _packetNo increment. Callers
        /// must use it while the received header is still in _receiveData, and it overwrites
        /// _sendData, so any frame being built there must already be sent.
        /// </summary>
        void SendACK()
        {
            _sendData.Clear();
            _sendData.Add(STX1);
            _sendData.Add(STX2);
            _sendData.Add(TYP_ACK1);
            _sendData.Add(TYP_ACK2);
            _sendData.Add(_receiveData[4]);
            _sendData.Add(_receiveData[5]);
            _sendData.Add(0x00);
            _sendData.Add(0x00);
            byte[] data = _sendData.ToArray();
            try
            {
                _com.Write(data, 0, data.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns the payload in _sendData into a full frame in place; each Insert at index 0 pushes
        /// earlier ones right, so header fields are inserted last-to-first. Example: payload 10 00
        /// as system packet 0 becomes 7F 80 00 42 00 00 02 00 10 00 before the checksum. Write
        /// errors are swallowed and the packet number still advances.
        /// </summary>
        void SendData(bool system)
        {
            int dataSize = _sendData.Count;
            _sendData.Insert(0, (byte)(dataSize / 256)); // DataSize H
            _sendData.Insert(0, (byte)(dataSize % 256)); // DataSize L
            _sendData.Insert(0, (byte)(_packetNo / 256)); // Packet H
            _sendData.Insert(0, (byte)(_packetNo % 256)); // Packet L
            if(system)
            {
                _sendData.Insert(0, TYP_SMN2); // TYPE H
                _sendData.Insert(0, TYP_SMN1); // TYPE L
            }
            else
            {
                _sendData.Insert(0, TYP_PMN2); // TYPE H
                _sendData.Insert(0, TYP_PMN1); // TYPE L
            }

            _sendData.Insert(0, STX2);
            _sendData.Insert(0, STX1);

            MakeSum();
            
            byte[] data = _sendData.ToArray();
            try
            {
                _com.Write(data, 0, data.Length);
            }
            catch
            {
            }

            _packetNo++;
        }

        /// <summary>
        /// Appends a 16-bit ones'-complement checksum over the whole frame, 7F 80 included: bytes
        /// are paired little-endian and an odd final byte counts as a low byte. For 7F 80 00 42 00
        /// 00 02 00 10 00 the words 807F, 4200, 0000, 0002 and 0010 sum to C291, inverted to 3D6E,
        /// so 6E then 3D is appended.
        /// </summary>
        void MakeSum()
        {
            int dataSize = _sendData.Count;
            ulong sum = 0;
            
            while(dataSize > 1)
            {
                sum += (ulong)_sendData[_sendData.Count - dataSize] + (ulong)_sendData[_sendData.Count - dataSize + 1] * 256;
                dataSize -= 2;
            }

            if (dataSize > 0)
                sum += (ulong)_sendData[_sendData.Count - 1];

            // The first fold adds any carry above 16 bits back into the low word; the second
            // catches a carry produced by that fold, and the ushort cast keeps only the inverted
            // low 16 bits.
            sum = (sum & 0xffff) + (sum >> 16);
            sum = (ushort)~((sum >> 16) + (sum & 0xffff));
            _sendData.Add((byte)(sum % 256));
            _sendData.Add((byte)(sum / 256));
        }
    }
}
