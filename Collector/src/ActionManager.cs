/*
 * Turns each tag read into queued actions and runs them off the UI thread. AddActionItem looks up
 * the reader's setting row, builds one ActionItem for each enabled action (key emulation, CSV
 * append, SQL, external process, HTTP webhook) and puts them on an ActionChannel. A single action
 * thread takes them in order and runs doAction. Items that doAction leaves incomplete move to
 * _errorActionList, where a second thread retries them round-robin with growing delays. A third,
 * background thread plays embedded beeps requested through a SoundChannel. Start creates these
 * threads and Stop wakes and joins them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Media;
using ReaderLibrary;

namespace Collector
{
    public class ActionManager
    {
        /// <summary>
        /// One queued unit of work, where EventType decides which string fields doAction reads.
        /// Only a successful run in doAction sets Complete, and ErrorCount counts the retries made
        /// by the error thread.
        /// </summary>
        class ActionItem 
        {
            public enum ActionEventType
            {
                KEY_EMULATE,
                OUTPUT_FILE,
                EXEC_SQL,
                EXEC_PROCESS,
                EXEC_WEBHOOK
            }
            public ActionEventType EventType;
            public string KeyEmulateString;
            public string OutputFileName;
            public string OutputData;
            /// <summary>
            /// For SQL this is a connection string. For processes it holds Domain, UserID and
            /// Password joined with backslashes, which doAction splits apart again.
            /// </summary>
            public string ConnectString;
            /// <summary>
            /// Holds the finished SQL text, process command line or webhook URL, with every
            /// placeholder already filled in when the item is enqueued.
            /// </summary>
            public string ActionString;
            public bool Complete;
            public int ErrorCount;
            public ActionItem()
            {
                Complete = false;
                ErrorCount = 0;
            }
        }


        Thread _actionThread;
        Thread _errorActionThread;

        Thread _soundThread;
        /// <summary>
        /// Set by Stop; the sound thread checks it after each request it takes.
        /// </summary>
        volatile bool _soundThreadClose;

        MainForm _main;

        ActionChannel _actionChannel = new ActionChannel();
        /// <summary>
        /// Starts true, so the loop in doActionBackGround runs only after Start clears it.
        /// </summary>
        volatile bool _actionThreadStop = true;

        /// <summary>
        /// Built once so doAction can pass it to Control.Invoke for every key emulation item.
        /// </summary>
        MainForm.KeyEmulateHandler _keyEmuHandler;

        /// <summary>
        /// Failed items waiting for retry, guarded by locking the list itself. The action thread
        /// only appends to it, and only the error thread removes from it.
        /// </summary>
        List<ActionItem> _errorActionList = new List<ActionItem>();
        volatile bool _errorActionThreadStop = true;

        SoundChannel _soundChannel = new SoundChannel();

        public ActionManager(MainForm main)
        {
            _main = main;
            _keyEmuHandler = new MainForm.KeyEmulateHandler(_main.KeyEmulate);
        }

        /// <summary>
        /// Each call creates fresh threads. The action and error threads are foreground threads and
        /// are ended by Stop; the sound thread is a background thread.
        /// </summary>
        public void Start()
        {
            _actionThread = new Thread(new ThreadStart(doActionBackGround));
            _actionThreadStop = false;
            _actionThread.Start();

            _errorActionThread = new Thread(new ThreadStart(doErrorActionBackGround));
            _errorActionThreadStop = false;
            _errorActionThread.Start();

            _soundThread = new Thread(SoundThread);
            _soundThread.IsBackground = true;
            _soundThread.Start();

        }
        public void Stop()
        {
            // Pending beeps are dropped first. Then the close flag is set, and a dummy request 0
            // wakes the sound thread so it sees the flag; request 0 plays nothing.
            StopSound();
            _soundThreadClose = true;
            PlaySound(0);

            _errorActionThreadStop = true;
            _actionThreadStop = true;
            // takeRequest blocks on an empty queue, so a null item is enqueued to wake the action
            // thread. doActionBackGround skips null and then sees the stop flag.
            _actionChannel.putRequest(null);

            _actionThread.Join();
            _actionThread = null;
            // The error thread may be inside a sleep of up to 15 s or a slow action, so Stop waits
            // for it for at most 3000 ms.
            _errorActionThread.Join(3000);
            _errorActionThread = null;
        }

        /// <summary>
        /// Runs on the caller's thread and only builds and enqueues work, so it returns without
        /// waiting for any action. Tag IDs beginning with '&gt;' are control codes: they skip the
        /// beep and take part only in key emulation.
        /// </summary>
        public void AddActionItem(TagEventArgs args) 
        {
            // args.ReaderNo is used as the SettingID key.
            CollectorDataSet.SettingRow set = Program.settingDT.FindBySettingID(args.ReaderNo);
            // One timestamp is shared by the CSV line, the daily file name and every placeholder,
            // so all actions of one read show the same time.
            DateTime now = DateTime.Now;

            if(set.EnabledSound && (!args.TagID.StartsWith(">")))
            {
                PlaySound(1);
            }

            #region キーエミュレート

            if (set.EnabledKeyEmulate)
            {
                ActionItem act = new ActionItem();
                act.EventType = ActionItem.ActionEventType.KEY_EMULATE;

                // Control codes map to key names in braces. >MD and >ST map to an empty string,
                // which is still enqueued and passed to KeyEmulate.
                switch (args.TagID)
                {
                    case ">UP":
                        act.KeyEmulateString = "{UP}";
                        break;
                    case ">DW":
                        act.KeyEmulateString = "{DOWN}";
                        break;
                    case ">LF":
                        act.KeyEmulateString = "{LEFT}";
                        break;
                    case ">RH":
                        act.KeyEmulateString = "{RIGHT}";
                        break;
                    case ">CL":
                        act.KeyEmulateString = "{BS}";
                        break;
                    case ">F6":
                        act.KeyEmulateString = "{F6}";
                        break;
                    case ">F7":
                        act.KeyEmulateString = "{F7}";
                        break;
                    case ">MD":
                        act.KeyEmulateString = "";
                        break;
                    case ">ST":
                        act.KeyEmulateString = "";
                        break;
                    default:
                        if ((args.TagID.Length == 3) && args.TagID.Substring(0, 2).Equals(">I"))
                        {
                            act.KeyEmulateString = args.TagID.Substring(2, 1);
                        }
                        else
                        {
                            // An ordinary tag is typed as it is, followed by the suffix chosen by
                            // KeyEmulateAddCode. For example, tag ABC with code 1 becomes
                            // ABC{ENTER}, and any code outside 1 to 6 adds nothing.
                            act.KeyEmulateString = args.TagID;
                            switch (set.KeyEmulateAddCode)
                            {
                                case 0:
                                    break;
                                case 1:
                                    act.KeyEmulateString += "{ENTER}";
                                    break;
                                case 2:
                                    act.KeyEmulateString += "{DOWN}";
                                    break;
                                case 3:
                                    act.KeyEmulateString += "{RIGHT}";
                                    break;
                                case 4:
                                    act.KeyEmulateString += " ";
                                    break;
                                case 5:
                                    act.KeyEmulateString += "{TAB}";
                                    break;
                                case 6:
                                    act.KeyEmulateString += ",";
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                }

                // Key emulation is enqueued before the other actions, and the single action thread
                // runs items in the order they were enqueued.
                _actionChannel.putRequest(act);
            }

            #endregion

            #region アクション

            // Control codes stop here, so they never reach the file, SQL, process or webhook
            // actions.
            if (args.TagID.StartsWith(">")) return;

            if (set.EnabledOutputFile)
            {
                ActionItem act = new ActionItem();
                act.EventType = ActionItem.ActionEventType.OUTPUT_FILE;
                act.OutputFileName = set.OutputFileName;
                // The name is OutputFileName, then yyyyMMdd when OutputEachDay is set, then .csv,
                // placed under OutputDirectory. For example, log becomes log plus eight date
                // digits plus .csv, which starts a new file each day.
                if (set.OutputEachDay)
                {
                    act.OutputFileName += now.ToString("yyyyMMdd");
                }
                act.OutputFileName += ".csv";
                act.OutputFileName = Path.Combine(set.OutputDirectory, act.OutputFileName);

                // Each CSV line holds the timestamp, tag ID, reader number and antenna number.
                act.OutputData = string.Format("{0:yyyy/MM/dd HH:mm:ss},{1},{2},{3}",
                                                now, args.TagID, args.ReaderNo.ToString(), args.AntennaNo.ToString());

                _actionChannel.putRequest(act);
            }

            if (set.EnabledSQL)
            {
                ActionItem act = new ActionItem();
                act.EventType = ActionItem.ActionEventType.EXEC_SQL;
                act.ConnectString = set.ConnectString;
                act.ActionString = set.SQL;
                // Single quotes in the tag ID are doubled before substitution, so tag A'B appears
                // as A''B inside a quoted SQL literal.
                act.ActionString = act.ActionString.Replace("[タグID]", args.TagID.Replace("'", "''"));
                act.ActionString = act.ActionString.Replace("[アンテナNO]", args.AntennaNo.ToString());
                act.ActionString = act.ActionString.Replace("[YYYYMMDD]",now.ToString("yyyyMMdd"));
                act.ActionString = act.ActionString.Replace("[HHMMSS]", now.ToString("HHmmss"));
                act.ActionString = act.ActionString.Replace("[HHMM]", now.ToString("HHmm"));
                _actionChannel.putRequest(act);
            }

            if (set.EnabledProcess)
            {
                ActionItem act = new ActionItem();
                act.EventType = ActionItem.ActionEventType.EXEC_PROCESS;
                // An empty UserID here makes doAction start the process as the current user
                // instead of through RunAs.
                act.ConnectString = set.Domain + "\\" + set.UserID + "\\" + set.Password;
                act.ActionString = set.ProcessString;
                // The tag ID is quoted once by QuoteArgument. A placeholder already wrapped in
                // double quotes is replaced as a whole first, so tag a b yields "a b" rather than
                // ""a b"".
                string tagArgument = QuoteArgument(args.TagID);
                act.ActionString = act.ActionString.Replace("\"[タグID]\"", tagArgument);
                act.ActionString = act.ActionString.Replace("[タグID]", tagArgument);
                act.ActionString = act.ActionString.Replace("[アンテナNO]", args.AntennaNo.ToString());
                act.ActionString = act.ActionString.Replace("[YYYYMMDD]", now.ToString("yyyyMMdd"));
                act.ActionString = act.ActionString.Replace("[HHMMSS]", now.ToString("HHmmss"));
                act.ActionString = act.ActionString.Replace("[HHMM]", now.ToString("HHmm"));
                _actionChannel.putRequest(act);
            }

            // EnabledWebhook can be null, so the null check comes first; reading a null column
            // through its typed property throws.
            if ((!set.IsEnabledWebhookNull()) && (set.EnabledWebhook))
            {
                ActionItem act = new ActionItem();
                act.EventType = ActionItem.ActionEventType.EXEC_WEBHOOK;
                // WebProtocol 0 selects HTTP, and any other value selects HTTPS.
                act.ActionString = (set.WebProtocol == 0 ? "HTTP://" : "HTTPS://") + set.WebString;
                act.ActionString = act.ActionString.Replace("[タグID]", args.TagID);
                act.ActionString = act.ActionString.Replace("[アンテナNO]", args.AntennaNo.ToString());
                act.ActionString = act.ActionString.Replace("[YYYYMMDD]", now.ToString("yyyyMMdd"));
                act.ActionString = act.ActionString.Replace("[HHMMSS]", now.ToString("HHmmss"));
                act.ActionString = act.ActionString.Replace("[HHMM]", now.ToString("HHmm"));
                _actionChannel.putRequest(act);
            }

            #endregion
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument, escaping backslashes and quotes. A
        /// value with no space, tab, newline, vertical tab or double quote, including the empty
        /// string, comes back unchanged.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value.IndexOfAny(new char[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }
            StringBuilder sb = new StringBuilder("\"");
            // Backslashes are counted rather than copied, because how they are written depends on
            // the character that follows them.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Before a quote, n backslashes become 2n+1, so each one stays literal and the
                    // quote is escaped. For example, x"y becomes "x\"y".
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes that are not followed by a quote are copied unchanged.
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so they don't escape the closing quote. For
            // example, c d\ becomes "c d\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Runs one item synchronously on the calling thread and returns text for the log, or an
        /// empty string when there is nothing to report. Only a successful path sets act.Complete.
        /// Any exception leaves it false and returns the message, so the caller queues the item for
        /// retry.
        /// </summary>
        string doAction(ActionItem act) 
        {
            DateTime now = DateTime.Now;
            string result = "";
            try
            {
                switch (act.EventType)
                {
                    case ActionItem.ActionEventType.KEY_EMULATE:
                        // Control.Invoke runs KeyEmulate on the UI thread and blocks this thread
                        // until it returns.
                        _main.Invoke(_keyEmuHandler, this, act.KeyEmulateString);
                        act.Complete = true;
                        break;
                    case ActionItem.ActionEventType.OUTPUT_FILE:
                        // Lines are appended with CRLF in code page 932. AppendAllText creates a
                        // missing file but not a missing directory, and that exception leads to a
                        // retry.
                        Encoding enc = Encoding.GetEncoding(932);
                        File.AppendAllText(act.OutputFileName, act.OutputData + "\r\n", enc);
                        act.Complete = true;
                        break;
                    case ActionItem.ActionEventType.EXEC_SQL:
                        // Connection strings that name MSDASQL or contain DSN= go through ODBC,
                        // and all others go through OLE DB. Statements run with ExecuteNonQuery,
                        // so any rows returned are ignored.
                        if (act.ConnectString.IndexOf("MSDASQL") >= 0 || act.ConnectString.IndexOf("DSN=") >= 0)
                        {
                            using (OdbcConnection con = new OdbcConnection(act.ConnectString))
                            {
                                using (OdbcCommand cmd = new OdbcCommand(act.ActionString, con))
                                {
                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                    con.Close();
                                }
                            }
                        }
                        else
                        {
                            using (OleDbConnection con = new OleDbConnection(act.ConnectString))
                            {
                                using (OleDbCommand cmd = new OleDbCommand(act.ActionString, con))
                                {
                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                    con.Close();
                                }
                            }
                        }
                        
                        result = "SQL Complete";
                        act.Complete = true;
                        break;
                    case ActionItem.ActionEventType.EXEC_PROCESS:
                        // arr[0] is the domain, arr[1] the user and arr[2] the password, in the
                        // order AddActionItem joined them.
                        string[] arr = act.ConnectString.Split('\\');
                        if (arr.Length > 2)
                        {
                            // With a user name, the process is started through RunAs.StartProcess
                            // with these credentials; without one, it is started as the current
                            // user.
                            if (arr[1].Length > 0)
                            {
                                Process p = RunAs.StartProcess(arr[1], arr[0], arr[2], act.ActionString);
                                // Each wait is capped at 120000 ms (two minutes). After that the
                                // action counts as done whether or not the process has exited.
                                p.WaitForExit(120000);
                            }
                            else
                            {
                                // The text before the first space is the program and the rest is
                                // its argument string. With no space, the whole string is passed
                                // to Process.Start.
                                string[] args = act.ActionString.Split(' ');
                                if (args.Length == 1)
                                {
                                    Process p = Process.Start(act.ActionString);
                                    p.WaitForExit(120000);
                                }
                                else
                                {
                                    Process p = Process.Start(args[0], act.ActionString.Substring(args[0].Length + 1));
                                    p.WaitForExit(120000);
                                }
                            }

                            result = "Process Complete";
                        }
                        else
                        {
                            // A credential string with fewer than three parts is logged and marked
                            // complete, so it is not retried.
                            result = "Can not Start Process";
                        }
                        act.Complete = true;
                        break;
                    case ActionItem.ActionEventType.EXEC_WEBHOOK:
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(act.ActionString);
                        HttpWebResponse res = null;
                        try 
                        {
                            res = (HttpWebResponse)req.GetResponse();
                            // Any status other than 200 OK that arrives here, including other 2xx
                            // codes, is logged and leaves the item incomplete, so it is retried.
                            if (res.StatusCode != HttpStatusCode.OK)
                            {
                                result = res.StatusCode.ToString();
                            }
                            else
                            {
                                act.Complete = true;
                            }
                        }
                        catch (WebException e) 
                        {
                            // A ProtocolError carries the server's response: its status becomes
                            // the log text, and the response is closed here. Other failures log
                            // the exception message.
                            if (e.Status == WebExceptionStatus.ProtocolError)
                            {
                                result = ((HttpWebResponse)e.Response).StatusCode.ToString();
                                e.Response.Close();
                            }
                            else
                            {
                                result = e.Message;
                            }
                        }
                        finally
                        {
                            // The response is closed on every path so the connection is released.
                            if (res != null)
                                res.Close();
                        }

                        break;
                }

                
            }
            catch (Exception e)
            {
                // Messages are cut to 1000 characters before they are logged.
                if (e.Message.Length > 1000)
                {
                    result = e.Message.Substring(0, 1000);
                }
                else
                {
                    result = e.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Consumer loop of the action thread: it blocks in takeRequest, runs each item, logs any
        /// non-empty result and moves incomplete items to the retry list.
        /// </summary>
        void doActionBackGround()
        {
            while (!_actionThreadStop)
            {
                ActionItem act = _actionChannel.takeRequest();
                // Null items, such as the one Stop enqueues, are skipped.
                if(act != null)
                {
                    string result = doAction(act);
                    if (result != null && result.Length > 0)
                    {
                        _main.Log(result);
                    }
                    if (!act.Complete)
                    {
                        lock (_errorActionList)
                        {
                            _errorActionList.Add(act);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retries failed items one at a time, walking the list round-robin with _errorItemNext so
        /// a single failing item doesn't hold up the rest. An item stays in the list until doAction
        /// completes it, with no limit on attempts.
        /// </summary>
        void doErrorActionBackGround()
        {
            int _errorItemNext = 0;
            while (!_errorActionThreadStop)
            {
                // Checks once a second while the list is empty, which is also how the loop notices
                // the stop flag.
                while (_errorActionList.Count == 0 && !_errorActionThreadStop)
                {
                    Thread.Sleep(1000);
                }
                if (_errorActionList.Count > 0)
                {
                    ActionItem act;
                    lock (_errorActionList)
                    {
                        // The index wraps to 0 once it passes the end. For example, after the last
                        // of three items fails, the next retry goes to item 0.
                        if (_errorActionList.Count <= _errorItemNext)
                        {
                            _errorItemNext = 0;
                        }
                        act = _errorActionList[_errorItemNext];
                    }
                    if (act != null)
                    {
                        // The wait before a retry grows with the attempt count: attempts 1 to 9
                        // wait 1 s, attempts 10 to 19 wait 5 s, and from the 20th on each waits 15
                        // s.
                        act.ErrorCount++;
                        if (act.ErrorCount < 10)
                        {
                            Thread.Sleep(1000);
                        }
                        else if (act.ErrorCount < 20)
                        {
                            Thread.Sleep(5000);
                        }
                        else
                        {
                            Thread.Sleep(15000);
                        }
                        // doAction runs outside the lock, so the action thread can keep appending
                        // during a slow retry.
                        string result = doAction(act);
                        if (result != null && result.Length > 0)
                        {
                            _main.Log(result);
                        }
                        if (act.Complete)
                        {
                            lock (_errorActionList)
                            {
                                // Only this thread removes items and the action thread only
                                // appends, so the index still points at act. After removal the
                                // next item moves into this slot, so the index is not advanced.
                                _errorActionList.RemoveAt(_errorItemNext);
                            }
                        }
                        else
                        {
                            _errorItemNext++;
                        }
                    }
                }
            }
        }

        #region サウンド

        /// <summary>
        /// 音声出力スレッド 先頭からサウンドを再生
        /// </summary>
        private void SoundThread()
        {
            // Loads the two embedded WAV resources once and plays requests in arrival order;
            // PlaySync blocks, so sounds never overlap. Requests 1 and 2 choose a sound. Any other
            // value, such as the 0 from Stop or a -1 from an empty take, plays nothing and lets
            // the loop recheck the close flag.
            System.Reflection.Assembly coreAssm = System.Reflection.Assembly.GetExecutingAssembly();
            SoundPlayer splayer1 = new SoundPlayer(coreAssm.GetManifestResourceStream("Collector.Sound.ジョン(2).wav"));
            SoundPlayer splayer2 = new SoundPlayer(coreAssm.GetManifestResourceStream("Collector.Sound.ピポーン.wav"));
            while (!_soundThreadClose)
            {
                int num = _soundChannel.takeRequest();
                switch (num)
                {
                    case 1:
                        splayer1.PlaySync();
                        break;
                    case 2:
                        splayer2.PlaySync();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 再生要求を追加
        /// </summary>
        private void PlaySound(int number)
        {
            _soundChannel.putRequest(number);
        }

        private void StopSound()
        {
            // Drops pending sounds without waking the sound thread.
            _soundChannel.clearRequest();
        }

        /// <summary>
        /// Blocking FIFO built on Monitor. putRequest never waits in practice because MAX_REQUEST
        /// is Int32.MaxValue, and takeRequest waits until an item is present. Both call PulseAll
        /// after changing the queue so that waiters recheck their condition. Null is accepted and
        /// delivered like any other item.
        /// </summary>
        class ActionChannel
        {
            private readonly Queue requestQueue = new Queue();
            private readonly Object lockObject = new Object();
            private const Int32 MAX_REQUEST = Int32.MaxValue;

            public void putRequest(ActionItem request)
            {
                Monitor.Enter(lockObject);
                try
                {
                    while (requestQueue.Count >= MAX_REQUEST)
                    {
                        Monitor.Wait(lockObject);
                    }
                    requestQueue.Enqueue(request);
                    Monitor.PulseAll(lockObject);
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }

            public ActionItem takeRequest()
            {
                Monitor.Enter(lockObject);
                ActionItem ret = null;
                try
                {
                    while (requestQueue.Count <= 0)
                    {
                        Monitor.Wait(lockObject);
                    }
                    // If anything throws inside the lock, the exception is swallowed and null is
                    // returned.
                    ret = (ActionItem)requestQueue.Dequeue();
                    Monitor.PulseAll(lockObject);
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
                return ret;
            }
        }

        /// <summary>
        /// FIFO of sound numbers in which an AutoResetEvent, set after each put, wakes a waiting
        /// taker.
        /// </summary>
        class SoundChannel
        {
            private readonly System.Collections.Generic.Queue<int> requestQueue = new System.Collections.Generic.Queue<int>();
            private readonly Object lockObject = new Object();
            private System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false);

            public void putRequest(int request)
            {
                Monitor.Enter(lockObject);
                try
                {
                    requestQueue.Enqueue(request);
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
                autoEvent.Set();
            }

            public void clearRequest()
            {
                Monitor.Enter(lockObject);
                try
                {
                    requestQueue.Clear();
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }

            public int takeRequest()
            {
                // The count is read before the lock, and the event can still be signalled by an
                // earlier put, so the queue can be empty at Dequeue. The exception this raises is
                // swallowed and -1 is returned.
                if (requestQueue.Count <= 0)
                {
                    autoEvent.WaitOne();
                }
                Monitor.Enter(lockObject);
                int ret = -1;
                try
                {
                    ret = requestQueue.Dequeue();
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
                return ret;
            }
        }

        #endregion

    }
}
