/*
 * Polls a reader through the spapi.URWSPAPI functions on a background live thread. With no open
 * handle the thread calls so_CommSetup every 3 seconds, and on success sets region, select bank
 * and transmit power and raises CONNECTED. With a handle it reads up to three tags every 250 ms,
 * raising FINDTAG for each new EPC and refreshing the time of known ones. Tags unseen for 3
 * seconds are raised as LOSTTAG; the tag list is touched only by the live thread and by Stop after
 * the join.
 */
using System;
using System.Threading;
using System.Collections;

namespace ReaderLibrary
{
    public class Sobal : ReaderBase
    {
        /// <summary>
        /// Handle returned by so_CommSetup; above 0 means open, which is all IsConnected reports.
        /// </summary>
        private int _commNo;
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private EventMan _eventMan;
        private Hashtable _tagList = new Hashtable();

        public Sobal()
        {
            _eventMan = new EventMan(this);
        }

        /// <summary>
        /// _param is replaced on every call, but the event manager and live thread start only when
        /// no thread exists.
        /// </summary>
        public override void Start(ReaderParameter param)
        {
            _param = param;

            if (_liveCheckThread == null)
            {
                _eventMan.Start();

                _liveCheckThread = new Thread(new ThreadStart(this.liveCheck));
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        /// <summary>
        /// DISCONNECTED is raised on every Stop that found a thread, whether or not a handle was
        /// open.
        /// </summary>
        public override void Stop()
        {
            if (_liveCheckThread == null) return;

            _liveThreadStop = true;
            _liveCheckThread.Join(5000);
            _liveCheckThread = null;

            if (_commNo > 0)
            {
                spapi.URWSPAPI.so_CommDelete(_commNo);
                _commNo = 0;
            }

            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
            _eventMan.Stop();
            _tagList.Clear();
        }

        public override bool IsConnected()
        {
            return _commNo > 0;
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                if (_commNo < 1)
                {
                    _commNo = spapi.URWSPAPI.so_CommSetup(254, 0, 0);

                    if (_commNo > 0)
                    {
                        spapi.URWSPAPI.so_SetRegion(_commNo, 8);
                        spapi.URWSPAPI.so_SetSelectBankSetting(_commNo, 1, 0);
                        if (_param.Power > 0)
                        {
                            // Power becomes a PA power value of Power × 1500 + 500, so Power 2
                            // gives 3500. A Power of 0 or below leaves the reader's setting
                            // untouched.
                            spapi.URWSPAPI.so_SetTxPAPower(_commNo, (short)(_param.Power * 1500 + 500));
                        }
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber));
                    }
                }
                else
                {
                    // numOfTags goes in as the array's capacity, 3, and comes back as the number
                    // of tags read.
                    spapi.URWSPAPI.TypeCTagID_T[] tagIDs = new spapi.URWSPAPI.TypeCTagID_T[3];
                    byte numOfTags = 3;
                    int iErr = spapi.URWSPAPI.su_ReadTagID_Single(_commNo, tagIDs, ref numOfTags);
                    
                    if (iErr == 0)
                    {
                        for (int i = 0; i < numOfTags; i++)
                        {
                            // The EPC bytes become upper-case hex, trimmed to EPC_Length bytes less
                            // the 2 PC bytes. For example a length of 14 gives 24 characters.
                            string tag = BitConverter.ToString(tagIDs[i].EPC).ToUpper().Replace("-", "").Substring(0, (tagIDs[i].EPC_Length - 2) * 2);
                            
                            if (_tagList.ContainsKey(tag))
                            {
                                _tagList[tag] = Environment.TickCount;
                            }
                            else
                            {
                                _tagList.Add(tag, Environment.TickCount);
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, _param.ReaderNumber));
                            }
                        }
                    }
                    else if (iErr != 21)
                    {
                        // Result 0 is success and 21 keeps the handle; any other code deletes the
                        // handle, so the next pass sets the link up again.
                        spapi.URWSPAPI.so_CommDelete(_commNo);
                        _commNo = 0;
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
                    }
                }
                // Expiry also runs while disconnected, so tags held at a drop are raised as
                // LOSTTAG within about 3 seconds; the limit is fixed at 3000 ms and ignores
                // PersistTime.
                if (_tagList.Count > 0)
                {
                    System.Collections.Generic.List<string> remove = new System.Collections.Generic.List<string>();
                    foreach (string tag in _tagList.Keys)
                    {
                        if (Environment.TickCount - (int)_tagList[tag] > 3000)
                        {
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tag, _param.ReaderNumber));
                            remove.Add(tag);
                        }
                    }
                    foreach (string tag in remove)
                    {
                        _tagList.Remove(tag);
                    }
                }

                if (!_liveThreadStop)
                {
                    // Polling is fast only while a handle is open; reconnect attempts wait 3
                    // seconds.
                    if (_commNo > 0)
                    {
                        Thread.Sleep(250);
                    }
                    else
                    {
                        Thread.Sleep(3000);
                    }
                }
            }
        }
    }
}
