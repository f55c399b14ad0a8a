/*
 * Queues TagEventArgs from any thread and hands them, one at a time and in arrival order, to the
 * owning ReaderBase on a single background worker thread. Raise puts an item into the
 * ReceiveChannel, and the worker blocks in takeRequest until one arrives, then calls the On…
 * method that matches its event type. Stop and Clear each enqueue a null only to wake the worker:
 * Stop lets it drain what is already queued and then exit, while Clear makes it drop what is
 * pending. Events raised before Start stay queued until the worker runs.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace ReaderLibrary
{
    public class EventMan
    {
        private ReaderBase _reader;
        private bool _eventThreadStop;
        private Thread _eventThread;
        /// <summary>
        /// Set by Clear on the caller's thread and reset by the worker once it has emptied the
        /// queue, so it is volatile.
        /// </summary>
        private volatile bool _clearEvent;

        private ReceiveChannel _eventChannel
            = new ReceiveChannel();

        public EventMan(ReaderBase reader)
        {
            _reader = reader;
        }

        public void Start()
        {
            // Each call makes a new worker over the same channel. As a background thread it does
            // not keep the process alive.
            _eventThread = new Thread(EventThread);
            _eventThread.IsBackground = true;

            _eventThreadStop = false;
            _eventThread.Start();
        }

        public void Stop()
        {
            _eventThreadStop = true;
            // The null wakes a worker blocked in takeRequest. The loop keeps going while items
            // remain, so events raised just before Stop, such as DISCONNECTED, are still
            // delivered.
            _eventChannel.putRequest(null);
        }

        public void Clear()
        {
            if (_eventThread == null || _eventThreadStop)
                return;

            // The worker discards the next item it takes and then empties the queue, so events
            // queued before this call are dropped, along with any raised before the worker gets to
            // the clear.
            _clearEvent = true;
            _eventChannel.putRequest(null);
        }

        public void Raise(TagEventArgs evt)
        {
            if(_eventThreadStop == true) return;
            _eventChannel.putRequest(evt);
        }

        private void EventThread()
        {
            while (_eventThreadStop == false || _eventChannel.QueueCount() > 0)
            {
                TagEventArgs evt = _eventChannel.takeRequest();
                // Nulls are only wake-ups. While a clear is pending, the item taken is discarded
                // as well.
                if (evt != null && _clearEvent == false)
                {
                    // The callbacks run on this worker thread. An event type with no case here is
                    // ignored.
                    switch (evt.EventTypeValue)
                    {
                        case TagEventArgs.EventType.CONNECTED:
                            _reader.OnConnected();
                            break;
                        case TagEventArgs.EventType.DISCONNECTED:
                            _reader.OnDisconnected();
                            break;
                        case TagEventArgs.EventType.FINDTAG:
                            _reader.OnFindTag(evt.TagID, evt.AntennaNo, evt.Speed, evt.RSSI);
                            break;
                        case TagEventArgs.EventType.LOSTTAG:
                            _reader.OnLostTag(evt.TagID, evt.AntennaNo);
                            break;
                        case TagEventArgs.EventType.ERROR:
                            _reader.OnError(evt.ErrorMessage);
                            break;
                        case TagEventArgs.EventType.SENSORDATA:
                            _reader.OnSensorData(evt.TagID, evt.SensorData);
                            break;
                        case TagEventArgs.EventType.SENSORSETTING:
                            _reader.OnSensorSetting(evt.TagID, evt.SensorData);
                            break;
                    }
                }

                if (_clearEvent)
                {
                    _eventChannel.clearRequest();
                    _clearEvent = false;
                }
            }

        }

        private class ReceiveChannel
        {
            private readonly Queue requestQueue = new Queue();
            private readonly object lockObject = new object();
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            public void putRequest(TagEventArgs request)
            {
                lock (lockObject)
                {
                    try
                    {
                        requestQueue.Enqueue(request);
                    }
                    catch { }
                }
                autoEvent.Set();
            }

            public TagEventArgs takeRequest()
            {
                // AutoResetEvent holds a single signal however many puts came before a wait, so
                // the count is checked first. If a leftover signal releases the wait on an empty
                // queue, Dequeue throws, the catch swallows it and null comes back, which the
                // worker treats like a wake-up.
                if (requestQueue.Count <= 0)
                    autoEvent.WaitOne();

                lock (lockObject)
                {
                    TagEventArgs e = null;
                    try
                    {
                        e = requestQueue.Dequeue() as TagEventArgs;
                    }
                    catch { }
                    return e;
                }
            }

            public void clearRequest()
            {
                lock (lockObject)
                {
                    requestQueue.Clear();
                }
            }

            public int QueueCount()
            {
                return requestQueue.Count;
            }
        }
    }
}
