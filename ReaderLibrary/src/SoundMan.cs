/*
 * Plays one of three embedded WAV clips on a single background thread, in the order requested
 * through PlaySound. The worker loads the clips once, blocks until a number arrives, and plays
 * that clip to the end before taking the next; numbers other than 1 to 3 are ignored. StopSound
 * drops the queued requests but not the clip already playing. Stop queues a 0 so the worker wakes,
 * sees the close flag and exits, then waits for it. Start must run before Stop, which joins the
 * thread Start created.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Reflection;
using System.Threading;


namespace ReaderLibrary
{
    public class SoundMan
    {
        private static Thread _soundThread;
        private static SoundChannel _soundChannel = new SoundChannel();
        private static volatile bool _soundThreadClose = false;

        public static void Start()
        {
            _soundThread = new Thread(SoundThread);

            _soundThread.IsBackground = true;
            _soundThread.Start();
        }
        public static void Stop()
        {
            // Pending sounds are cleared first, so they do not play before the worker exits.
            StopSound();

            _soundThreadClose = true;
            PlaySound(0);

            // Join has no time limit, so Stop blocks until the clip now playing ends.
            _soundThread.Join();
        }

        class SoundChannel
        {
            private readonly Queue<int> requestQueue = new Queue<int>();
            private readonly object lockObject = new object();
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            public void clearRequest()
            {
                lock (lockObject)
                {
                    try
                    {
                        requestQueue.Clear();
                    }
                    catch { }
                }
            }

            public void putRequest(int request)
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

            public int takeRequest()
            {
                // A signal left over from earlier puts can release the wait on an empty queue.
                // Dequeue then throws, the catch swallows it and -1 is returned, which matches no
                // case.
                if (requestQueue.Count <= 0)
                    autoEvent.WaitOne();

                lock (lockObject)
                {
                    int e = -1;
                    try
                    {
                        e = requestQueue.Dequeue();
                    }
                    catch { }
                    return e;
                }
            }
        }

        private static void SoundThread()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            SoundPlayer s1 = new SoundPlayer(assembly.GetManifestResourceStream("ReaderLibrary.Sound.ジョン(2).wav"));
            SoundPlayer s2 = new SoundPlayer(assembly.GetManifestResourceStream("ReaderLibrary.Sound.ピポーン.wav"));
            SoundPlayer s3 = new SoundPlayer(assembly.GetManifestResourceStream("ReaderLibrary.Sound.se_maoudamashii_onepoint15.wav"));
            // The flag is checked after each request is handled, so the 0 sent by Stop ends the
            // loop.
            while (!_soundThreadClose)
            {
                int no = _soundChannel.takeRequest();
                switch (no)
                {
                    case 1: 
                        // PlaySync blocks, so clips play one after another instead of cutting each
                        // other off.
                        s1.PlaySync();
                        break;
                    case 2: 
                        s2.PlaySync();
                        break;
                    case 3: 
                        s3.PlaySync();
                        break;
                }
            }
        }

        public static void PlaySound(int number)
        {
            _soundChannel.putRequest(number);
        }

        public static void StopSound()
        {
            _soundChannel.clearRequest();
        }
    }
}
