/*
 * Polls a PC/SC smart-card reader on a background thread and reports each new card ID. liveCheck
 * first establishes a context and scans the reader list until a name passes the subclass's
 * CheckReaderName. It then polls that reader for a card, connects, transmits _sendData and turns
 * the response into a hex ID for OnFindTag. Any failing call while a reader is held releases the
 * context and returns to scanning, which repeats every 2 s. Stop joins the thread before releasing
 * the context.
 */
using System;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ReaderLibrary
{
    public abstract class PCSC : ReaderBase
    {
        private Thread _liveCheckThread;
        private volatile bool _liveThreadStop;
        private string _readerName = "";

        /// <summary>
        /// Return true for a reader name to use; when several names match, the last one in the list
        /// is kept and OnConnected fires for each.
        /// </summary>
        protected abstract bool CheckReaderName(string name);

        public override void Start(ReaderParameter param)
        {
            _param = param;
            // Hashing is turned off here, so IDs are the plain hex of the response; hmacmd5 is
            // used only when _hash is true.
            _hash = false;
            _hashKey = "";

            if (_hashKey.Length > 0)
            {
                hmacmd5 = new HMACMD5(System.Text.Encoding.ASCII.GetBytes(_hashKey));
            }
            else
            {
                hmacmd5 = new HMACMD5(System.Text.Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER"));
            }

            if (_liveCheckThread == null)
            {
                // Starts the 2 s repeat window at Start, before any card is seen.
                _readTime = DateTime.Now;
                _liveCheckThread = new Thread(new ThreadStart(liveCheck));
                _liveCheckThread.IsBackground = true;
                _liveThreadStop = false;
                _liveCheckThread.Start();
            }
        }

        public override bool IsConnected()
        {
            // A non-empty name means a reader was matched and its context is still held.
            return _readerName.Equals("") == false;
        }

        public override void Stop()
        {
            if (_liveCheckThread != null)
            {
                _liveThreadStop = true;
                // Joins with no timeout, so Stop waits out the loop's current sleep.
                _liveCheckThread.Join();
                _liveCheckThread = null;
                if (!_readerName.Equals(""))
                {
                    _readerName = "";
                    ModWinsCard.SCardReleaseContext(hContext);
                    OnDisconnected();
                }
            }
        }

        public void Dispose()
        {
            // Does not stop the thread; it releases the context only if a reader is held.
            if (!_readerName.Equals(""))
            {
                ModWinsCard.SCardReleaseContext(hContext);
            }
        }

        private void liveCheck()
        {
            byte[] a;
            string id;
            // Last ID reported; a card equal to it is not reported again until it is cleared.
            string lastId = "";
            int ReceiveLength;
            int pchReaders = 0;
            string szReader = "";

            while (!_liveThreadStop)
            {
                try
                {
                    bool isTouched = false;
                    if (_readerName.Equals(""))
                    {
                        try
                        {
                            retCode = ModWinsCard.SCardEstablishContext(ModWinsCard.SCARD_SCOPE_USER, 0, 0, ref hContext);
                            if (retCode == ModWinsCard.SCARD_S_SUCCESS)
                            {
                                // The first call, with a null buffer, only returns the size needed
                                // in pchReaders; the second fills a buffer of that size.
                                retCode = ModWinsCard.SCardListReaders(hContext, null, null, ref pchReaders);
                                if (retCode == ModWinsCard.SCARD_S_SUCCESS)
                                {
                                    byte[] pbReaders = new byte[pchReaders];
                                    retCode = ModWinsCard.SCardListReaders(hContext, null, pbReaders, ref pchReaders);
                                    if (retCode == ModWinsCard.SCARD_S_SUCCESS)
                                    {
                                        szReader = "";
                                        int i = 0;
                                        // The list is NUL-separated names ending with an empty
                                        // name; for "A\0B\0\0" the inner loop builds "A", i steps
                                        // past its NUL, then builds "B", and the outer loop stops
                                        // at the final NUL.
                                        while (pbReaders[i] != 0)
                                        {
                                            while (pbReaders[i] != 0)
                                            {
                                                szReader = szReader + ((char)(pbReaders[i])).ToString();
                                                i++;
                                            }
                                            if(CheckReaderName(szReader))
                                            {
                                                _readerName = szReader;
                                                OnConnected();
                                            }
                                            szReader = "";
                                            i++;
                                        }
                                    }
                                }
                                // A scan that finds no reader releases its context; the next pass
                                // establishes a new one.
                                if (_readerName.Equals(""))
                                {
                                    ModWinsCard.SCardReleaseContext(hContext);
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Current state UNAWARE with a zero timeout makes the call return the
                        // present state at once instead of waiting for a change.
                        readerState[0].RdrName = _readerName;
                        readerState[0].RdrCurrState = ModWinsCard.SCARD_STATE_UNAWARE;
                        retCode = ModWinsCard.SCardGetStatusChange(hContext, 0, readerState, 1);
                        if ((retCode == ModWinsCard.SCARD_S_SUCCESS) && ((readerState[0].RdrEventState & ModWinsCard.SCARD_STATE_PRESENT) != 0))
                        {
                            // Shared mode leaves the reader usable by other applications; either
                            // T=0 or T=1 is accepted.
                            retCode = ModWinsCard.SCardConnect(hContext, _readerName, ModWinsCard.SCARD_SHARE_SHARED, ModWinsCard.SCARD_PROTOCOL_T0 | ModWinsCard.SCARD_PROTOCOL_T1, ref hCard, ref Protocol);
                            if (retCode == ModWinsCard.SCARD_S_SUCCESS)
                            {
                                ioRequest.dwProtocol = Protocol;
                                ioRequest.cbPciLength = 8;

                                // 256 + 2 + 4 = 262, which fits within the 263-byte _responseData.
                                ReceiveLength = 256 + 2 + 4;
                                retCode = ModWinsCard.SCardTransmit(hCard, ref(ioRequest), _sendData, _sendData.Length, ref(ioRequest), _responseData, ref(ReceiveLength));
                                // Accepts only a reply that ends in status 90 00 and has data
                                // before it; those two bytes are cut off before the ID is built.
                                if ((retCode == ModWinsCard.SCARD_S_SUCCESS) && (ReceiveLength > 2) && (_responseData[ReceiveLength - 2] == 0x90) && (_responseData[ReceiveLength - 1] == 0x00))
                                {
                                    isTouched = true;
                                    ReceiveLength = ReceiveLength - 2;
                                    a = new byte[ReceiveLength];
                                    System.Array.Copy(_responseData, 0, a, 0, ReceiveLength);
                                    if (_hash)
                                    {
                                        byte[] b;
                                        b = hmacmd5.ComputeHash(a);
                                        id = BitConverter.ToString(b).ToUpper().Replace("-", "");
                                    }
                                    else
                                    {
                                        // Bytes 04 A1 FF give "04A1FF".
                                        id = BitConverter.ToString(a).ToUpper().Replace("-", "");
                                    }
                                    // A card left on the reader is read on every pass but reported
                                    // once.
                                    if (!(id.Equals(lastId)))
                                    {
                                        _readTime = DateTime.Now;
                                        lastId = id;
                                        OnFindTag(lastId);
                                    }
                                }
                                retCode = ModWinsCard.SCardDisconnect(hCard, ModWinsCard.SCARD_LEAVE_CARD);
                                // Pauses 1.5 s after each connect, on top of the 300 ms loop
                                // sleep.
                                Thread.Sleep(1500);
                            }
                        }


                        // Also true after a failed connect or transmit, so those are handled as
                        // losing the reader: the context is released and the next pass scans
                        // again.
                        if (retCode != ModWinsCard.SCARD_S_SUCCESS)
                        {

                            ModWinsCard.SCardReleaseContext(hContext);
                            _readerName = "";
                            OnDisconnected();
                        }
                        // lastId is cleared only on a pass with no card, more than 2 s after the
                        // last new read; a card read at 0 s, lifted, and put back at 1.5 s is not
                        // reported again.
                        if (!isTouched)
                        {
                            //リーダーからタグが離れて2秒間は、同じタグを検出する
                            if ((DateTime.Now - _readTime).TotalMilliseconds > 2000)
                            {
                                lastId = "";
                            }
                        }

                    }

                }
                catch
                {
                    // Any exception forgets the last ID, so the same card is reported again, and
                    // backs off 1.5 s.
                    lastId = "";
                    Thread.Sleep(1500);
                }

                // Scans for a reader every 2 s, and polls a held reader every 300 ms.
                if (_readerName.Equals(""))
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(300);
                }
            }
        }

        /// <summary>
        /// Keyed from _hashKey in Start; used only when _hash is true.
        /// </summary>
        private System.Security.Cryptography.HMACMD5 hmacmd5;
        private bool _hash;
        private string _hashKey;
        /// <summary>
        /// Time of the last new ID, used for the 2 s repeat window.
        /// </summary>
        private DateTime _readTime;

        private int retCode;
        private IntPtr hContext;
        private IntPtr hCard;
        private int Protocol;
        private ModWinsCard.SCARD_IO_REQUEST ioRequest;
        /// <summary>
        /// One-entry state array, passed to SCardGetStatusChange with a count of 1.
        /// </summary>
        private ModWinsCard.SCARD_READERSTATE[] readerState = new ModWinsCard.SCARD_READERSTATE[1];
        private byte[] _sendData = { 0xff, 0xca, 0x00, 0x00, 0x00 };
        private byte[] _responseData = new byte[263];
    }
}
