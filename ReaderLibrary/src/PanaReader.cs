/*
 * Runs a networked RFID reader through the RWManagerNET wrapper and reports tags entering and
 * leaving range. The constructor initializes the library. Start registers InventoryProc as the
 * inventory callback and, except in Receive mode, starts Polling, which connects over TCP, then
 * repeatedly issues an inventory and blocks on _pollingEvent until the callback signals that the
 * inventory ended. InventoryProc stamps each tag in _tagList with Environment.TickCount and raises
 * FINDTAG for new ones; after each pass Polling raises LOSTTAG for tags unseen longer than
 * PersistTime. _lock guards _tagList between the two threads, and events go out through EventMan
 * rather than the base-class events.
 */
using RWManagerNET;
using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;
using System.Text;


namespace ReaderLibrary
{
    /// <summary>
    /// Panasonic製Readerのクラス
    /// </summary>
    public class PanaReader : ReaderBase , IDisposable
    {
        // ポーリングの生死
        volatile bool _polling;
        // ポーリングのイベントオブジェクト
        ManualResetEvent _pollingEvent = new ManualResetEvent(false);
        // ポーリングスレッド
        Thread _pollingThread;
        // 応答受信コールバック
        RWControlWrapper.RWINVENTORYEVENTPROC _InventoryProc;
        // 最終読み取りタグリスト
        Hashtable _tagList = new Hashtable();
        // ポーリングモード
        POLLING_MODE _pollingMode;
        // 取得する目的のタグの数
        ushort _countOfTagetTags;
        // リーダーと接続された結果のID
        uint mConID;
        // 接続されたか
        bool _connected;
        // 全情報リセットすフラグ
        volatile bool _clearTagList;
        // ロック
        Object _lock = new Object();

        // イベント通知クラス
        EventMan _eventMan;

        // ポーリングモード
        public enum POLLING_MODE
        {
            /// <summary>
            /// Each inventory ends after _countOfTagetTags tags are found.
            /// </summary>
            Inventry,
            /// <summary>
            /// Each inventory waits for its full wait time; the tag count is not used.
            /// </summary>
            InventryInfinity ,
            /// <summary>
            /// No polling thread is started; tags arrive only through InventoryProc.
            /// </summary>
            Receive,
        }

        // コンストラクタ
        public PanaReader(ushort countOfTagetTags,POLLING_MODE mode)
        {
            // イベント通知クラスを初期化
            _eventMan = new EventMan(this);

            // 取得する目的のタグの数をセット
            _countOfTagetTags = countOfTagetTags;
            // ポーリングモードセット
            _pollingMode = mode;

            // 処理用構造体宣言
            CONF_INF conf = new CONF_INF();
            // Logging is off; RW_LibInitialize runs once per instance and is undone by Dispose.
            conf.LogOutput = OutputLog.LOG_OUTPUT_OFF;
            RWControlWrapper.RW_LibInitialize(ref conf);
        }

        /// <summary>
        ///   全情報をリセットする
        /// </summary>
        public void ClearTagList()
        {
            // Applied at the end of the current Polling pass, which may still be waiting for an
            // inventory to end; cleared tags raise FINDTAG again when next seen.
            this._clearTagList = true;
        }

        /// <summary>
        /// イベントのクリア
        /// </summary>
        public void ClearEvent()
        {
            _eventMan.Clear();
        }

        /// <summary>
        /// リーダーリーダー開始
        /// </summary>
        /// <param name="param">設定情報</param>
        public override void Start(ReaderParameter param)
        {
 
            // A second Start while running is ignored, keeping the first parameters and thread.
            if (_polling)
            {
                return;
            }

            _param = param;

            //イベント通知クラススタート
            _eventMan.Start();

            // ハンドラを設定しておく
            _InventoryProc = new RWControlWrapper.RWINVENTORYEVENTPROC(InventoryProc);
            // The delegate is kept in _InventoryProc so it stays reachable while the library can
            // call it.
            RWControlWrapper.RW_SetInventoryEventProc(_InventoryProc);

            //状態
            _connected = false;
            // Set before the thread starts, since Polling exits as soon as it sees false.
            _polling = true;

            // Pollingスレッド
            _pollingThread = null;
            if (this._pollingMode != POLLING_MODE.Receive)
            {
                _pollingThread = new Thread(new ThreadStart(Polling));
                _pollingThread.Start();
            }
        

        }

        /// <summary>
        /// リーダー停止
        /// </summary>
        public override void Stop()
        {
            if (_polling == true)
            {
                // Pollingスレッドのストップ
                _polling = false;
                // 接続しているなら切る
                if (_connected)
                {
                    // 処理の中断
                    ACCESSSTOP_RES_INF pResInf = new ACCESSSTOP_RES_INF();
                    // Asks the reader to abort the running inventory; the event is also set so
                    // Polling leaves its WaitOne even if no ending callback comes.
                    RWControlWrapper.RW_StopTagAccess(2, mConID, ref pResInf);
                    _pollingEvent.Set();
                }

                if (_pollingThread != null)
                {
                    _pollingEvent.Set();
                    // Polling ends after its current pass, once it sees _polling false.
                    _pollingThread.Join();
                }

                // 切断
                RWControlWrapper.RW_DisConnect(mConID);
                // 切断を通知
                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", this._param.ReaderNumber,0));

                // イベント通知クラスストップ
                _eventMan.Stop();
            }

            
        }


        /// <summary>
        /// 接続状態
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// ポーリング処理
        /// （タグ読み取り）
        /// </summary>
        private void Polling()
        {
            while (_polling == true)
            {
                // 接続されていなければ接続
                if (_connected == false)
                {
                    CON_INF_TCP TcpConInf = new CON_INF_TCP();
                    TcpConInf.Type = ConnectionType.CON_KD_TCP;
                    // Port 3000 is fixed; only the host comes from the parameters.
                    TcpConInf.TcpInf.ServerName = _param.IPAddress; 
                    TcpConInf.TcpInf.PortNum = 3000;

                    // On failure _connected stays false and the next pass tries again.
                    int ret = RWControlWrapper.RW_Connect(0, ref TcpConInf, ref mConID);
                    if (ret == 0)
                    {
                        _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", this._param.ReaderNumber, 0));
                        _connected = true;
                    }

                }
                else
                {

                    // 受信呪文を設定
                    _pollingEvent.Reset();


                    INVENTORY_RES_INF pResInf = new INVENTORY_RES_INF();
                    INVENTORY_END_INF pEndInf = new INVENTORY_END_INF();

                    // 終了条件
                    if (this._pollingMode == POLLING_MODE.Inventry)
                    {
                        pEndInf.Type = InventryEndType.INV_END_TAGETTAG;
                        pEndInf.CountOfTagetTags = this._countOfTagetTags;
                    }
                    else
                    {
                        pEndInf.Type = InventryEndType.INV_END_WAIT;
                        pEndInf.WaitTime = 65535;
                    }

                    // A zero return means the inventory was accepted; its tags then arrive through
                    // InventoryProc.
                    int ret = RWControlWrapper.RW_InventoryTag(1, mConID, 1, System.IntPtr.Zero, CorrespondingTag.TAG_TYPE_EPCC1G2
                        , ref pEndInf, System.IntPtr.Zero, System.IntPtr.Zero, ref pResInf);

                    // Disconnect, send and receive errors drop the connection so the next pass
                    // reconnects; any other error waits 500 ms and retries the inventory.
                    if (ret != 0)
                    {
                        // 接続が切れていたら切断を通知し、次の周回で再接続する
                        if (ret == (int)ErrorCode.U_ERR_DISCONNECTED || ret == (int)ErrorCode.U_ERR_SEND || ret == (int)ErrorCode.U_ERR_RECV)
                        {
                            RWControlWrapper.RW_DisConnect(mConID);
                            _connected = false;
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", this._param.ReaderNumber, 0));
                        }
                        // トリガーOFF時
                        // スリープタイムを追加
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // 受信待ち
                        _pollingEvent.WaitOne();
                    }

                }


                // Runs after every pass, connected or not, so tags keep ageing while reconnecting.
                lock (_lock)
                {
                    // タグ persist処理
                    if (_tagList.Count > 0)
                    {
                        List<String> removeList = new List<string>();
                        foreach (String id in _tagList.Keys)
                        {
                            // With PersistTime 3000, a tag stamped at 10000 and checked at 13500
                            // gives 3500 > 3000, so LOSTTAG is raised.
                            if (Environment.TickCount - (int)(_tagList[id]) > this._param.PersistTime)
                            {
                                _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, id, this._param.ReaderNumber, 0));
                                removeList.Add(id);
                            }
                        }

                        // Removal uses a second loop, since the Hashtable cannot change while its
                        // keys are enumerated.
                        foreach (String id in removeList)
                        {
                            _tagList.Remove(id);
                        }
                    }

                    // 読み取りリストクリア
                    if (_clearTagList == true)
                    {
                        _tagList.Clear();
                        _clearTagList = false;
                    }
                }

               

            } 

           

        }

        /// <summary>
        /// 受信コールバック
        /// </summary>
        /// <param name="ConId"></param>
        /// <param name="RepInf"></param>
        private void InventoryProc(UInt32 ConId, INVENTORY_REP_INF RepInf)
        {

            // stop中はタグを拾わない
            if (_polling == true)
            {
                // Holds _lock so Polling's ageing does not run at the same time as these updates.
                lock (_lock)
                {
                    for (int i = 0; i < RepInf.CountOfSuccessTags; i++)
                    {


                        String id = DataToString(RepInf.SuccessData[i].IdList);

                        // 同一タグリストの中にあるかチェックし
                        // あったら時刻を更新、なかったら追加
                        if (_tagList.ContainsKey(id))
                        {
                            // A known tag only gets a fresh stamp, which keeps it from LOSTTAG; no
                            // event is raised.
                            _tagList[id] = Environment.TickCount;

                        }
                        else
                        {
                            _tagList.Add(id, Environment.TickCount);
                            _eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, DataToString(RepInf.SuccessData[i].IdList), this._param.ReaderNumber, (int)RepInf.SuccessData[i].AntennaNo));

                        }


                    }
                }
            }


            // Receiveモードでは次回の受信呪文はセットしない
            if (this._pollingMode == POLLING_MODE.Receive)
            {
                // In Receive mode tags are still recorded, but _pollingEvent is never signalled.
                return;
            }

            // 受信イベントが来たら次の受信呪文をセット
            if (RepInf.Result == ProcessingResult.REP_RES_TIMEOUT || RepInf.Result == ProcessingResult.REP_RES_STOP || RepInf.Result == ProcessingResult.REP_RES_FINISH || RepInf.Result == (ProcessingResult)32)
            {

                // Timeout, stop, finish or result 32 mark the end of an inventory and release
                // Polling's WaitOne for the next one.
                _pollingEvent.Set();

            }

           

        }

        /// <summary>
        /// HexをStringに変換
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private String DataToString(ID_LIST list)
        {
            // Two hex digits per byte of IDLength: ID bytes 30 0A become "300A".
            StringBuilder id = new StringBuilder((int)list.IDLength);

            for (int count = 0; count < list.IDLength; count++)
            {
                id.Append(list.ID[count].ToString("X2"));

            }

            return id.ToString();
        }


        /// <summary>
        /// リーダの開放
        /// </summary>
        public void Dispose()
        {
            // ポーリング中なら停止してから開放する
            Stop();
            // Stop runs first, so no thread is waiting on the event when it is closed.
            _pollingEvent.Close();
            RWControlWrapper.RW_LibUnInitialize();
        }


    }


}
