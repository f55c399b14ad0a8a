/*
 * Polls an RFID reader through the native Rfidts.dll and reports connection changes, new tags and
 * lost tags through an EventMan. Start launches a background loop that runs every 250 ms under
 * _lock. On each pass it opens the DLL session if it is not open, asks the reader for a read,
 * drains the results in batches of up to 500 and records each tag's last-seen tick in _tagList.
 * Tags unseen for longer than the persist time raise LOSTTAG and are removed. The loop closes the
 * session itself when it ends, and Stop waits for it with no time limit before raising
 * DISCONNECTED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace ReaderLibrary
{
    public class UR_20 : ReaderBase
    {
        private int _port;
        private int _persist;
        private EventMan _eventMan;
        private System.Threading.Thread _liveCheckThread = null;
        private volatile bool _liveThreadStop;
        private object _lock = new object();
        private bool _open;

        private System.Collections.Hashtable _tagList = new System.Collections.Hashtable();

        /// <summary>
        /// Every DLL call takes the port number as a byte, and the code treats a return value of 0
        /// as success.
        /// </summary>
        [DllImport("Rfidts.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 UtsOpen(byte bPortNum);

        [DllImport("Rfidts.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 UtsClose(byte bPortNum);

        [DllImport("Rfidts.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 UtsReadUii(byte portNum);

        [DllImport("Rfidts.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 UtsGetUii(byte portNum, out UiiDatas uiiBuf, UInt32 bufCount, out UInt32 getCount, out UInt32 restCount);

        /// <summary>
        /// Mirrors one native record: a 32-bit byte count, a 2-byte pc array and up to 62 bytes of
        /// uii, of which only the first length bytes are used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct UiiData
        {
            public UInt32 length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] pc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
            public Byte[] uii;
        }


        /// <summary>
        /// A fixed block of 500 records, matching the buffer count passed to UtsGetUii.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct UiiDatas 
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
            public UiiData[] data;
        }


        public UR_20()
        {
            _eventMan = new EventMan(this);
        }

        public override void Start(ReaderParameter param)
        {
            _param = param;
            _port = param.COMPort;
            _persist = param.PersistTime;
            if (_persist == 0) _persist = 3000;  // default 3 sec

            // EventMan is started on every Start call, even when the loop is already running.
            _eventMan.Start();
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
            if (_liveCheckThread == null) return;

            _liveThreadStop = true;
            // Join has no timeout; it returns once the loop sees the stop flag, which the retry
            // below also checks.
            _liveCheckThread.Join();

            _liveCheckThread = null;
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
            _eventMan.Stop();
        }

        public override bool IsConnected()
        {
            // The DLL session opened by UtsOpen.
            return _open;
        }

        private void liveCheck()
        {
            // The 500-record buffer is created once and refilled by each UtsGetUii call.
            UiiDatas uiiDatas = new UiiDatas();
            UInt32 getCount = 0;
            UInt32 restCount = 0;

            while (_liveThreadStop == false)
            {
                lock (_lock)
                {
                    if (_open == false)
                    {
                        try
                        {
                            // An exception from the DLL call, such as a missing Rfidts.dll, leaves
                            // _open false, and the open is tried again on the next pass.
                            _open = UtsOpen((Byte)_port) == 0;
                            if (_open) _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
                        }
                        catch { }
                    }
                    
                    // If UtsReadUii returns non-zero on an open session, the close branch below
                    // runs instead.
                    if (_open && UtsReadUii((Byte)_port) == 0)
                    {
                        while (true)
                        {
                            UInt32 result = UtsGetUii((Byte)_port, out uiiDatas, 500, out getCount, out restCount);

                            // Result 1 asks for the call again; it is retried every 10 ms until
                            // Stop.
                            if (result == 1 && _liveThreadStop == false)
                            {
                                System.Threading.Thread.Sleep(10);
                                continue;
                            }
                            // Any other non-zero result ends draining for this pass; once the stop
                            // flag is set, result 1 also ends up here.
                            if (result != 0) break;
                                
                            // Only the first getCount records hold data, and each ID is the hex
                            // form of its record's first length bytes.
                            for (int i = 0; i < getCount; i++)
                            {
                                string tagID = ToHexString(uiiDatas.data[i].uii, (int)uiiDatas.data[i].length);
                                if (_tagList.ContainsKey(tagID))
                                {
                                    _tagList[tagID] = Environment.TickCount;
                                }
                                else
                                {
                                    _tagList.Add(tagID, Environment.TickCount);
                                    _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagID, _param.ReaderNumber, 0));
                                }
                            }
                            // A non-zero restCount means more records are waiting, so another
                            // batch is fetched.
                            if (restCount == 0) break;
                        }
                    }
                    else if (_open)
                    {
                        // A reader that no longer takes the read is closed, reported and opened
                        // again on a later pass.
                        UtsClose((Byte)_port);
                        _open = false;
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
                    }

                    if (_tagList.Count > 0)
                    {
                        List<string> lostTags = new System.Collections.Generic.List<string>();
                        foreach (System.Collections.DictionaryEntry de in _tagList)
                        {
                            string tagID = (string)de.Key;
                            int lastTime = (int)de.Value;
                            // Checked every 250 ms, so with the default 3000 ms a tag is reported
                            // lost about 3.0 to 3.25 seconds after its last read, plus any time
                            // spent reading.
                            if (Environment.TickCount - lastTime > _persist)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tagID, _param.ReaderNumber, 0));
                                lostTags.Add(tagID);
                            }
                        }

                        // Removal waits until enumeration has finished, since a Hashtable cannot
                        // be changed while it is being enumerated.
                        foreach (string tagID in lostTags)  _tagList.Remove(tagID);
                    }
                }
                
                if (_liveThreadStop == false) System.Threading.Thread.Sleep(250);
            }

            // The session is closed on the loop's own thread once it ends, so Stop itself makes no
            // DLL call.
            if (_open)
            {
                UtsClose((Byte)_port);
                _open = false;
            }


        }

        /// <summary>
        /// Builds uppercase two-digit hex for the first length bytes: 0x30, 0x0A gives 300A, and a
        /// length of 0 gives an empty string.
        /// </summary>
        private String ToHexString(Byte[] bytes, int length)
        {
            string result = "";
            for (int i = 0; i < length; i++)
            {
                result += bytes[i].ToString("X2"); ;
            }
            return result;
        }

    }

    
}
