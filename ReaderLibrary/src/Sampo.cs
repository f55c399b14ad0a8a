/*
 * Wraps a NurApiDotNet.NurApi reader that connects over USB by itself once auto-connect is on. A
 * background live thread checks every 3 seconds whether the library reports a connection, and on
 * first seeing one sets the transmit level and starts the inventory stream. Each inventory event
 * reads the library's tag storage, applies the RSSI filter, raises FINDTAG for new EPCs and clears
 * the storage; the live thread raises LOSTTAG for EPCs unseen for PersistTime. _lock keeps the
 * stream handler and the expiry pass off the tag list at the same time.
 */
using System;
using System.Threading;
using System.Collections;

namespace ReaderLibrary
{
    public class Sampo : ReaderBase, IDisposable
    {
        /// <summary>
        /// Set by the live thread after setup, not by the library's connected event, so it can lag
        /// CONNECTED by up to 3 seconds.
        /// </summary>
        private bool _connected;
        private EventMan _eventMan;
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private object _lock = new object();
        private NurApiDotNet.NurApi _reader;
        private int rssi_filter;
        private Hashtable _tagList = new Hashtable();

        public Sampo()
        {
            _eventMan = new EventMan(this);
            _reader = new NurApiDotNet.NurApi();
            _reader.ConnectedEvent += new EventHandler<NurApiDotNet.NurApi.NurEventArgs>(_reader_ConnectedEvent);
            _reader.DisconnectedEvent += new EventHandler<NurApiDotNet.NurApi.NurEventArgs>(_reader_DisconnectedEvent);
            _reader.InventoryStreamEvent += new EventHandler<NurApiDotNet.NurApi.InventoryStreamEventArgs>(_reader_InventoryStreamEvent);
        }

        private void _reader_ConnectedEvent(object sender, NurApiDotNet.NurApi.NurEventArgs e)
        {
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber));
        }

        /// <summary>
        /// Clearing the flag makes the live thread redo setup and restart the stream once the
        /// library reports a connection again.
        /// </summary>
        private void _reader_DisconnectedEvent(object sender, NurApiDotNet.NurApi.NurEventArgs e)
        {
            _connected = false;
            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber));
        }

        public override bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// Runs once per live thread. A PersistTime of 0 becomes 3000 ms, and an RSSIFilter that
        /// does not parse as an integer turns filtering off.
        /// </summary>
        public override void Start(ReaderParameter param)
        {
            if (_liveCheckThread != null) return;

            _eventMan.Start();

            _param = param;
            if (_param.PersistTime == 0) _param.PersistTime = 3000;
            if (!int.TryParse(_param.RSSIFilter, out rssi_filter)) rssi_filter = 0;

            _reader.SetUsbAutoConnect(true);

            if (_liveCheckThread == null)
            {
                _liveCheckThread = new Thread(new ThreadStart(this.liveCheck));
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        /// <summary>
        /// The stop flag is set before the stream is stopped, so the inventory handler does not
        /// restart it.
        /// </summary>
        public override void Stop()
        {
            if (_liveCheckThread != null && _liveCheckThread.IsAlive)
            {
                _liveThreadStop = true;
                _liveCheckThread.Join(5000);
            }
            _liveCheckThread = null;
            _connected = false;
            if (_reader.IsConnected())
                _reader.StopInventoryStream();
            _reader.SetUsbAutoConnect(false);
            _eventMan.Stop();
            _tagList.Clear();
        }

        private void liveCheck()
        {
            while (!_liveThreadStop)
            {
                lock (_lock)
                {
                    if (!_connected && _reader.IsConnected())
                    {
                        _connected = true;
                        // Power maps inversely to TxLevel: Power 10 gives 0, Power 2 gives 8;
                        // values outside 0 to 10 leave the level unchanged.
                        if (_param.Power >= 0 && _param.Power <= 10) _reader.TxLevel = 10 - (int)_param.Power;
                        _reader.StartInventoryStream();
                    }
                    if (_tagList.Count > 0)
                    {
                        System.Collections.Generic.List<string> remove = new System.Collections.Generic.List<string>();
                        foreach (string tag in _tagList.Keys)
                        {
                            // Unchecked int subtraction keeps the elapsed time right when
                            // TickCount wraps.
                            if (Environment.TickCount - (int)_tagList[tag] > _param.PersistTime)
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
                }
                if (!_liveThreadStop) Thread.Sleep(3000);
            }
        }

        private void _reader_InventoryStreamEvent(object sender, NurApiDotNet.NurApi.InventoryStreamEventArgs e)
        {
            lock (_lock)
            {
                foreach (NurApiDotNet.NurApi.Tag tag  in _reader.GetTagStorage())
                {
                    // A filter of 0 passes everything; otherwise a tag needs an RSSI of at least
                    // the filter, so -60 keeps -55 and drops -70.
                    if (rssi_filter == 0 || rssi_filter <= tag.rssi)
                    {
                        if (_tagList.ContainsKey(tag.GetEpcString()))
                        {
                            _tagList[tag.GetEpcString()] = Environment.TickCount;
                        }
                        else
                        {
                            _tagList.Add(tag.GetEpcString(), Environment.TickCount);
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag.GetEpcString(), _param.ReaderNumber));
                        }
                    }
                }
                // Clearing the storage makes the next event list only tags read since this one.
                _reader.ClearTags();

                // The stream can stop by itself, so it is restarted to keep inventory running,
                // unless Stop ended it.
                if (e.data.stopped && !_liveThreadStop)
                    _reader.StartInventoryStream();
            }
        }

        public void Dispose()
        {
        }
    }
}
