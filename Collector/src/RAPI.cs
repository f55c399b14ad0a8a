/*
 * Wraps the Windows CE Remote API in rapi.dll so that the desktop program can tell whether a
 * device is connected and can pull files off it. Start launches a background thread that calls
 * ActiveSyncCheck every five seconds and raises Connected or Disconnected only when the result
 * changes. Each file method opens its own RAPI session with CeRapiInitEx and ends it with
 * CeRapiUninit before its normal returns, so the calls share no session between them. Results come
 * back as the RAPIW_ integer codes, which RapiCustomErrMsg turns into Japanese messages.
 * FileErase_PdaFile reuses FileSize_PdaFile to compare sizes before deleting, and MoveFiles copies
 * and then deletes every device file that matches a pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Collector
{
    /// <summary>
    /// All members are static, so the polling state below is shared by the whole process.
    /// </summary>
    public class RAPI
    {
        /// <summary>
        /// Raised from the polling thread with a null sender and null arguments, so handlers run on
        /// that thread rather than on a UI thread.
        /// </summary>
        public static event EventHandler Connected = null;
        public static event EventHandler Disconnected = null;

        /// <summary>
        /// The polling thread; Stop reads it without a null check, so Start must have run first.
        /// </summary>
        private static Thread _rapiThread = null;
        /// <summary>
        /// Volatile so that the loop in rapiThread sees a stop request made from another thread
        /// without a stale cached value.
        /// </summary>
        private static volatile bool _rapiThreadStop = true;
        /// <summary>
        /// The last state seen by the polling loop; the events fire only when a new check disagrees
        /// with it.
        /// </summary>
        private static bool _connected = false;

        /// <summary>
        /// Return values of WaitForSingleObjectEx; ActiveSyncCheck counts only WAIT_OBJECT_0 as
        /// ready, so a WAIT_TIMEOUT (258) after the wait and any other result are all treated as
        /// not connected.
        /// </summary>
        private const int WAIT_OBJECT_0 = (0);
        private const int WAIT_ABANDONED = (0x00000080);
        private const int WAIT_IO_COMPLETION = (0x000000C0);
        private const int WAIT_TIMEOUT = (258);

        /// <summary>
        /// Values that the ACLineStatus and BatteryFlag bytes of SYSTEM_POWER_STATUS_EX can hold;
        /// the battery flags are bits that can combine, and 0xFF marks an unknown value.
        /// </summary>
        private const byte AC_LINE_OFFLINE = (0);
        private const byte AC_LINE_ONLINE = (1);
        private const byte AC_LINE_BACKUP_POWER = (2);
        private const byte AC_LINE_UNKNOWN = 0xFF;
        private const byte BATTERY_FLAG_HIGH = 0x01;
        private const byte BATTERY_FLAG_LOW = 0x02;
        private const byte BATTERY_FLAG_CRITICAL = 0x04;
        private const byte BATTERY_FLAG_CHARGING = 0x08;
        private const byte BATTERY_FLAG_NO_BATTERY = 0x80;
        private const byte BATTERY_FLAG_UNKNOWN = 0xFF;
        private const byte BATTERY_PERCENTAGE_UNKNOWN = 0xFF;
        private const uint BATTERY_LIFE_UNKNOWN = 0xFFFFFFFF;

        /// <summary>
        /// Declared as uint so the high-bit failure codes fit without a sign; the methods here
        /// compare against S_OK only, and any other result counts as a failed connection.
        /// </summary>
        internal enum HRESULT : uint
        {
            S_OK = 0x00000000,
            E_UNEXPECTED = 0x8000FFFF,
            E_NOTIMPL = 0x80004001,
            E_OUTOFMEMORY = 0x8007000E,
            E_INVALIDARG = 0x80070057,
            E_NOINTERFACE = 0x80004002,
            E_POINTER = 0x80004003,
            E_HANDLE = 0x80070006,
            E_ABORT = 0x80004004,
            E_FAIL = 0x80004005,
            E_ACCESSDENIED = 0x80070005
        }

        /// <summary>
        /// Bit flags passed as dwDesiredAccess to CeCreateFile; every open in this class asks for
        /// GENERIC_READ only.
        /// </summary>
        internal enum DesiredAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x20000000,
        }

        /// <summary>
        /// Share flags for CeCreateFile; FILE_SHARE_READ lets other readers open the file while
        /// this class holds it.
        /// </summary>
        internal enum ShareMode : uint
        {
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002,
            FILE_SHARE_DELETE = 0x00000004,
        }

        /// <summary>
        /// OPEN_EXISTING is the only mode used, so CeCreateFile fails with -1 instead of creating a
        /// missing file.
        /// </summary>
        internal enum CreationDisposition : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5
        }

        /// <summary>
        /// Attribute flags for CeCreateFile; FILE_ATTRIBUTE_NORMAL is the only one passed.
        /// </summary>
        internal enum FlagsAndAttributes : uint
        {
            FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
            FILE_ATTRIBUTE_ENCRYPTED = 0x00004000,
            FILE_ATTRIBUTE_HIDDEN = 0x00000002,
            FILE_ATTRIBUTE_NORMAL = 0x00000080,
            FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000,
            FILE_ATTRIBUTE_OFFLINE = 0x00001000,
            FILE_ATTRIBUTE_READONLY = 0x00000001,
            FILE_ATTRIBUTE_SYSTEM = 0x00000004,
            FILE_ATTRIBUTE_TEMPORARY = 0x00000100
        }

        /// <summary>
        /// Layout must match the native CE find data field by field. sFileName is an inline
        /// MAX_PATH (260) character Unicode buffer. It is a class so PtrToStructure can return it as an
        /// object.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class FIND_DATA
        {
            /// <summary>
            /// The ten Int32 fields come first and take 40 bytes, so sFileName starts at offset 40
            /// of the native block.
            /// </summary>
            public Int32 dwFileAttributes = 0;
            public Int32 ftCreationTime_dwLowDateTime = 0;
            public Int32 ftCreationTime_dwHighDateTime = 0; // ftCreationTime is a 64 bit value
            public Int32 ftLastAccessTime_dwLowDateTime = 0;
            public Int32 ftLastAccessTime_dwHighDateTime = 0; // ftLastAccessTime is a 64 bit value
            public Int32 ftLastWriteTime_dwLowDateTime = 0;        // ftLastWriteTime is a 64 bit value
            public Int32 ftLastWriteTime_dwHighDateTime = 0;
            public Int32 nFileSizeHigh = 0;        //should be zero because we are using CE
            public Int32 nFileSizeLow = 0;
            public Int32 dwOID = 0;                //should be zero because we are using CE
            /// <summary>
            /// ByValTStr with SizeConst 260 makes the name an inline fixed buffer; the marshaller
            /// reads the text up to the first null character.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string sFileName = null;        //the name of the file we want to get
        }

        /// <summary>
        /// Passed by ref to CeRapiInitEx; cbsize must hold the size of the struct, which is 12
        /// bytes for three ints.
        /// </summary>
        internal struct RAPIINIT
        {
            public int cbsize;
            /// <summary>
            /// Receives the event handle that is signalled when the connection attempt ends;
            /// ActiveSyncCheck waits on it.
            /// </summary>
            public int heRapiInit;
            /// <summary>
            /// Receives the result of the asynchronous connection attempt; no method here reads it.
            /// </summary>
            public int hrRapiInit;
        }

        /// <summary>
        /// Sequential layout of bytes and UInt32 values; the Reserved bytes keep each UInt32 at an
        /// offset divisible by four, so the struct takes 24 bytes.
        /// </summary>
        internal struct SYSTEM_POWER_STATUS_EX
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public UInt32 BatteryLifeTime;
            public UInt32 BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public UInt32 BackupBatteryLifeTime;
            public UInt32 BackupBatteryFullLifeTime;
        }

        /// <summary>
        /// Starts a RAPI connection without blocking; a successful return means the request was
        /// accepted, and the event in RAPIINIT reports when the connection is ready.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeRapiInitEx")]
        internal static extern HRESULT
        CeRapiInitEx(ref RAPIINIT pRapiInit);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeRapiUninit")]
        internal static extern HRESULT
        CeRapiUninit();

        /// <summary>
        /// Fills the unmanaged FIND_DATA block at pFindData and returns a search handle, or -1 when
        /// nothing matches.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeFindFirstFile")]
        internal static extern int
        CeFindFirstFile(string lpFileName, IntPtr pFindData);

        /// <summary>
        /// Moves the search to the next match and overwrites the same block; it returns 0 when no
        /// more files match.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeFindNextFile")]
        internal static extern int
        CeFindNextFile(int lpFileHandle, IntPtr lpFindFileData);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeFindClose")]
        internal static extern int
        CeFindClose(int lpFileHandle);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeCloseHandle")]
        internal static extern int
        CeCloseHandle(int hObject);

        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeCopyFile")]
        internal static extern int
        CeCopyFile(string lpFromPathName, string lpToPathName, bool bFailIfExists);

        /// <summary>
        /// Handles are carried as int here; -1 means the open failed.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeCreateFile")]
        internal static extern int
        CeCreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// Reads up to nNumberOfbytesToRead bytes into lpBuffer and returns 0 on failure;
        /// lpOverlapped is passed as 0.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeReadFile")]
        internal static extern int
        CeReadFile(int hFile, byte[] lpBuffer, int nNumberOfbytesToRead, out int lpNumberOfbytesRead, int lpOverlapped);

        /// <summary>
        /// Returns the low 32 bits of the size and writes the high 32 bits into lpFileSizeHigh.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeGetFileSize")]
        internal static extern uint
        CeGetFileSize(IntPtr hFile, ref uint lpFileSizeHigh);

        /// <summary>
        /// Waits on a handle for at most dwMilliseconds; this is a desktop kernel call, not a
        /// device call.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern uint
        WaitForSingleObjectEx(IntPtr hHandle, uint dwMilliseconds, bool bAlertable);

        /// <summary>
        /// Returns 0 when the device status could not be read.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeGetSystemPowerStatusEx")]
        internal static extern int
        CeGetSystemPowerStatusEx(out SYSTEM_POWER_STATUS_EX pStatus, int fUpdate);

        /// <summary>
        /// Takes the device path of the file and returns 0 when the delete fails.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CeDeleteFile")]
        internal static extern int
        CeDeleteFile(string lpPathName);

        #region 結果コード
        /// <summary>
        /// Zero means success and every failure is negative; the hundreds group the causes into
        /// connection (-1xx), file (-2xx) and other (-900).
        /// </summary>
        public const int RAPIW_GENERAL_OK = 0; //処理正常終了
        public const int RAPIW_PDA_NO_CONNECT = -100; //PDA接続エラー
        public const int RAPIW_PDA_CANNOT_GET_STATUS = -101; //電源バッテリー状態取得エラー
        public const int RAPIW_FILE_NO_PATH = -200; //ファイルPathなし
        public const int RAPIW_FILE_CANNOT_OPEN = -201; //ファイル非存在エラー
        public const int RAPIW_FILE_ILLEGAL_DATA = -202; //ファイル不正エラー
        public const int RAPIW_FILE_CANNOT_READ = -203; //ファイル読込みエラー
        public const int RAPIW_FILE_IN_WORKS_DATA = -204; //バッチ稼働中エラー
        public const int RAPIW_FILE_ILLEGAL_SIZE = -205; //ファイルサイズ不正エラー
        public const int RAPIW_FILE_CANNOT_WRITE = -206; //ファイル書込みエラー
        public const int RAPIW_FILE_NOT_SAME_DATA = -207; //ファイル同一性エラー
        public const int RAPIW_FILE_CANNOT_DELETE = -208; //ファイル削除エラー
        public const int RAPIW_GENERAL_ERROR = -900;             //その他エラー
        #endregion

        /// <summary>
        /// The flag is cleared before Start is called on the thread, so the loop does not see a
        /// stop request left by an earlier Stop and exit at once.
        /// </summary>
        public static void Start()
        {
            // Resetting to false means a device already attached when Start runs still raises
            // Connected on the first check.
            _connected = false;
            _rapiThread = new Thread(rapiThread);
            _rapiThreadStop = false;
            _rapiThread.Start();
        }
        /// <summary>
        /// Abort ends the thread even while it sleeps; the flag alone would only stop the loop
        /// after the current sleep of up to five seconds.
        /// </summary>
        public static void Stop()
        {
            _rapiThreadStop = true;
            _rapiThread.Abort();
            _rapiThread = null;
        }

        /// <summary>
        /// Checks the connection once every five seconds until _rapiThreadStop is set, and raises
        /// an event only on a change: not connected to connected raises Connected, and connected to
        /// not connected raises Disconnected.
        /// </summary>
        private static void rapiThread()
        {
            while (!_rapiThreadStop)
            {
                // Every nonzero code counts as not connected, including
                // RAPIW_PDA_CANNOT_GET_STATUS when the session opened but the status call failed.
                if (ActiveSyncCheck() == RAPI.RAPIW_GENERAL_OK)
                {
                    if (!_connected)
                    {
                        _connected = true;
                        if (Connected != null)
                        {
                            Connected(null, null);
                        }
                    }
                }
                else
                {
                    if (_connected)
                    {
                        _connected = false;
                        if (Disconnected != null)
                        {
                            Disconnected(null, null);
                        }
                    }
                }

                // Each cycle takes the check time, up to about five seconds of waiting in
                // ActiveSyncCheck, plus this five-second pause.
                Thread.Sleep(5000);
            }
        }

        #region
        //*********************************************************
        //##ModuleId = ErrString
        //
        //●外部プロシージャー名　
        //　	RapiCustomErrMsg
        //
        //●概要
        //　カスタマイズエラーメッセージ
        //
        //●引数
        //　
        //
        //●返却値
        //　エラーメッセージ
        //
        //*********************************************************
        #endregion
        public static string RapiCustomErrMsg(int errNumber)
        {
            // Any code not handled by the switch, such as a positive number, returns this starting
            // value unchanged.
            string errmsg = "";
            switch (errNumber)
            {
                case RAPI.RAPIW_GENERAL_OK: //処理正常終了
                    errmsg = "処理が正常に終了しました。";
                    break;

                case RAPI.RAPIW_PDA_NO_CONNECT: //PDA接続エラー
                    errmsg = "PDAへの接続に失敗しました。";
                    break;

                case RAPI.RAPIW_PDA_CANNOT_GET_STATUS:
                    //電源バッテリー状態取得エラー
                    errmsg = "PDAのステータス情報を取得を取得できませんでした。";
                    break;

                case RAPI.RAPIW_FILE_NO_PATH:
                    //ファイルPathなし
                    errmsg = "ファイルの指定がありません。";
                    break;

                case RAPI.RAPIW_FILE_CANNOT_OPEN:
                    //ファイル非存在エラー
                    errmsg = "ファイルを開けませんでした。";
                    break;

                case RAPI.RAPIW_FILE_ILLEGAL_DATA:
                    //ファイル不正エラー
                    errmsg = "ファイルの内容が不正です。";
                    break;

                case RAPI.RAPIW_FILE_CANNOT_READ:
                    //ファイル読込みエラー
                    errmsg = "ファイルを読み込めませんでした。";
                    break;

                case RAPI.RAPIW_FILE_IN_WORKS_DATA:
                    //バッチ稼働中エラー
                    errmsg = "PDAでの処理画面が実行中です。";
                    break;

                case RAPI.RAPIW_FILE_CANNOT_WRITE:
                    //ファイル書込みエラー
                    errmsg = "ファイルへ書き込めませんでした。";
                    break;

                case RAPI.RAPIW_FILE_ILLEGAL_SIZE:
                    //ファイルサイズ不正エラー
                    errmsg = "PDAデータファイルのサイズが不正です。";
                    break;

                case RAPI.RAPIW_FILE_NOT_SAME_DATA:
                    //ファイル同一性エラー
                    errmsg = "比較したファイルのサイズが違います。";
                    break;

                case RAPI.RAPIW_FILE_CANNOT_DELETE:
                    //ファイル削除エラー
                    errmsg = "ファイルを削除できませんでした。";
                    break;

                case RAPI.RAPIW_GENERAL_ERROR:
                    errmsg = "処理が異常終了しました。";
                    break;
            }

            return errmsg;
        }

        #region 
        //*********************************************************
        //##ModuleId = PdaIsConnect
        //
        //●外部プロシージャー名　
        //　	ActiveSyncCheck
        //
        //●概要
        //　ActiveSyncの状態確認
        //　
        //●引数
        //　
        //
        //●返却値
        //　接続状態(0:接続有り、0以外:接続無し)
        //　
        //*********************************************************
        #endregion
        public static int ActiveSyncCheck()
        {
            // Opens a session, waits up to nWaitReady milliseconds for it to be ready, and then
            // reads the power status as a test that the device answers.
            RAPI.RAPIINIT info;
            int nReturn = RAPI.RAPIW_GENERAL_ERROR;

            try
            {
                RAPI.SYSTEM_POWER_STATUS_EX PowerStatusEx;
                int nWaitReady = 5000;

                info = new RAPI.RAPIINIT();
                // Marshal.SizeOf gives the unmanaged size of the struct, 12 bytes, which the call
                // uses to check the struct.
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                // The HRESULT is not checked here; a failed request leaves heRapiInit at 0, and
                // the wait below then does not return WAIT_OBJECT_0.
                CeRapiInitEx(ref info);

                // The alertable wait ends when the event is signalled, when 5000 ms pass, or on an
                // I/O completion callback.
                uint res = WaitForSingleObjectEx((IntPtr)info.heRapiInit, (uint)nWaitReady, true);
                // CeRapiUninit is called even when the wait times out, which ends the pending
                // connection attempt before the code is returned.
                if (res != WAIT_OBJECT_0)
                {
                    CeRapiUninit();
                    nReturn = RAPI.RAPIW_PDA_NO_CONNECT;
                }
                else
                {
                    // The call returns 0 when it could not read the status. A BatteryFlag of 0 is a
                    // valid state (neither high, low nor charging).
                    if (CeGetSystemPowerStatusEx(out PowerStatusEx, 1) == 0)
                    {
                        CeRapiUninit();
                        nReturn = RAPI.RAPIW_PDA_CANNOT_GET_STATUS;
                    }
                    else
                    {

                        CeRapiUninit();
                        nReturn = RAPI.RAPIW_GENERAL_OK;
                    }
                }
            }
            catch
            {
                // Exceptions, for example when rapi.dll cannot be loaded, become
                // RAPIW_GENERAL_ERROR instead of reaching the polling loop.
                nReturn = RAPI.RAPIW_GENERAL_ERROR;
            }

            return nReturn;
        }


        #region
        //*********************************************************
        //##ModuleId = PdaApp_IsActive
        //
        //●外部プロシージャー名　
        //　	PdaApp_IsActive
        //
        //●概要
        //　PDA稼働状態チェック
        //
        //●引数
        //　fileName
        //　チェックするPDA側のファイル名称のパス
        //
        //●返却値
        //　エラーコード
        //
        //*********************************************************
        #endregion
        public static int PdaApp_IsActive(string fileName)
        {
            RAPI.RAPIINIT info;
            int nReturn = RAPI.RAPIW_GENERAL_ERROR;

            try
            {
                int nOpenedFile;
                uint FHigh = 0;
                uint FSize = 0;
                string sidoufRecord;

                info = new RAPI.RAPIINIT();
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                // An empty path returns before any session is opened, so this path needs no
                // cleanup; a null path does not match this test.
                if (fileName == string.Empty)
                {
                    return RAPIW_FILE_NO_PATH;
                }

                // Unlike ActiveSyncCheck, this method does not wait on the ready event; it only
                // checks that the connection request was accepted.
                if (CeRapiInitEx(ref info) != HRESULT.S_OK)
                {
                    CeRapiUninit();
                    return RAPIW_PDA_NO_CONNECT;
                }

                // The file must already exist on the device because of OPEN_EXISTING; a missing
                // file gives -1.
                nOpenedFile = CeCreateFile(fileName, (uint)RAPI.DesiredAccess.GENERIC_READ, (int)RAPI.ShareMode.FILE_SHARE_READ, (int)IntPtr.Zero,
                   (int)RAPI.CreationDisposition.OPEN_EXISTING, (int)RAPI.FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0);
                // Only the session is closed here because no file handle was opened.
                if (nOpenedFile == -1)
                {
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_OPEN;
                }

                // CeGetFileSize returns the low 32 bits of the size and writes the high 32 bits
                // into the ref argument. Here FSize gets the low part and FHigh the high part. For
                // a 1200-byte file this gives 1200 and 0.
                FSize = RAPI.CeGetFileSize((IntPtr)nOpenedFile, ref FHigh);
                // An empty file has no first byte to check, so it returns RAPIW_FILE_ILLEGAL_DATA.
                if (FSize == 0)
                {
                    RAPI.CeCloseHandle(nOpenedFile);
                    RAPI.CeRapiUninit();
                    return RAPIW_FILE_ILLEGAL_DATA;
                }

                // The buffer length is FSize + FHigh, so for the 1200-byte example it is 1200 + 0
                // = 1200 bytes.
                byte[] buff = new byte[FSize + FHigh];
                int resultReadedSizeLowHigh;
                // The whole file is read, but only the first byte is checked below.
                if (CeReadFile(nOpenedFile, buff, (int)(FSize + FHigh), out resultReadedSizeLowHigh, (int)IntPtr.Zero) == 0)
                {
                    CeCloseHandle(nOpenedFile);
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_READ;
                }

                // Decodes just the first byte as ASCII; the file is treated as a flag whose first
                // character shows the device state.
                sidoufRecord = Encoding.ASCII.GetString(buff, 0, 1);
                // Only the character '0' counts as idle; for example a first byte of '1' returns
                // RAPIW_FILE_IN_WORKS_DATA, and the caller is expected not to touch the device
                // data.
                if (sidoufRecord != "0")
                {
                    CeCloseHandle(nOpenedFile);
                    CeRapiUninit();
                    return RAPIW_FILE_IN_WORKS_DATA;
                }

                CeCloseHandle(nOpenedFile);
                CeRapiUninit();
                nReturn = RAPIW_GENERAL_OK;

            }
            catch
            {
                // Any exception, including one from the interop calls, gives RAPIW_GENERAL_ERROR
                // without a CeRapiUninit call.
                nReturn = RAPI.RAPIW_GENERAL_ERROR;
            }

            return nReturn;
        }


        #region
        //*********************************************************
        //##ModuleId = RAPI
        //
        //●外部プロシージャー名　
        //　	FileCopy_PdaToPc
        //
        //●概要
        //　コピー処理
        //
        //●引数
        //　
        //
        //●返却値
        //　結果コード
        //
        //*********************************************************
        #endregion
        public static int FileCopy_PdaToPc(string pdaFileName, string pcFileName)
        {
            RAPI.RAPIINIT info;
            int nReturn = RAPI.RAPIW_GENERAL_ERROR;

            try
            {

                int nOpenedFile;
                uint FHigh = 0;
                uint FSize = 0;

                info = new RAPI.RAPIINIT();
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                //RAPI初期化
                if (CeRapiInitEx(ref info) != HRESULT.S_OK)
                {
                    CeRapiUninit();
                    return RAPIW_PDA_NO_CONNECT;
                }

                // Opens the device file read only; the session is closed before returning when the
                // file cannot be opened.
                nOpenedFile = CeCreateFile(pdaFileName, (uint)RAPI.DesiredAccess.GENERIC_READ, (int)RAPI.ShareMode.FILE_SHARE_READ, (int)IntPtr.Zero,
                   (int)RAPI.CreationDisposition.OPEN_EXISTING, (int)RAPI.FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0);
                if (nOpenedFile == -1)
                {
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_OPEN;
                }

                // An empty device file returns RAPIW_FILE_ILLEGAL_SIZE, so no empty PC file is
                // created.
                FSize = RAPI.CeGetFileSize((IntPtr)nOpenedFile, ref FHigh);
                if (FSize == 0)
                {
                    RAPI.CeCloseHandle(nOpenedFile);
                    RAPI.CeRapiUninit();
                    return RAPIW_FILE_ILLEGAL_SIZE;
                }

                // Read
                byte[] buff = new byte[FSize + FHigh];
                int resultReadedSizeLowHigh;
                // The whole file is read in one call into a buffer of FSize + FHigh bytes, and all
                // of that buffer is written to the PC.
                if (CeReadFile(nOpenedFile, buff, (int)(FSize + FHigh), out resultReadedSizeLowHigh, (int)IntPtr.Zero) == 0)
                {
                    CeCloseHandle(nOpenedFile);
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_READ;
                }

                // Write
                try
                {
                    // FileMode.Create makes a new PC file or truncates an existing one, so an
                    // earlier copy at pcFileName is replaced.
                    using (BinaryWriter wFile = new BinaryWriter(System.IO.File.Open(pcFileName, FileMode.Create)))
                    {
                        wFile.Write(buff);
                        wFile.Flush();
                        wFile.Close();
                    }
                }
                catch
                {
                    // A failure to open or write the PC file still closes the device handle and
                    // the session before returning RAPIW_FILE_CANNOT_WRITE.
                    CeCloseHandle(nOpenedFile);
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_WRITE;
                }

                // The device file stays in place; deleting it is a separate step in
                // FileErase_PdaFile after the sizes are compared.
                CeCloseHandle(nOpenedFile);
                CeRapiUninit();
                nReturn = RAPIW_GENERAL_OK;
            }
            catch
            {
                // The outer catch covers interop failures; it returns RAPIW_GENERAL_ERROR without
                // closing the session.
                nReturn = RAPIW_GENERAL_ERROR;
            }

            return nReturn;
        }



        #region
        //*********************************************************
        //##ModuleId = FileSize_PdaFile
        //
        //●外部プロシージャー名　
        //　	FileSize_PdaFile
        //
        //●概要
        //　PDA側で指定したファイルサイズをバイト単位で取得
        //
        //●引数
        //　
        //
        //●返却値
        //　結果コード
        //
        //*********************************************************
        #endregion
        public static int FileSize_PdaFile(string fileName, ref uint fileSizeLow, ref uint fileSizeHigh)
        {
            RAPI.RAPIINIT info;
            int nReturn = RAPI.RAPIW_GENERAL_ERROR;

            try
            {

                int nOpenedFile;
                // Local copies keep the caller's ref arguments unchanged on every error return;
                // they are assigned only after success.
                uint FLow = 0;
                uint FHigh = 0;

                info = new RAPI.RAPIINIT();
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                //RAPI初期化
                if (CeRapiInitEx(ref info) != HRESULT.S_OK)
                {
                    CeRapiUninit();
                    return RAPIW_PDA_NO_CONNECT;
                }

                nOpenedFile = CeCreateFile(fileName, (uint)RAPI.DesiredAccess.GENERIC_READ, (int)RAPI.ShareMode.FILE_SHARE_READ, (int)IntPtr.Zero,
                   (int)RAPI.CreationDisposition.OPEN_EXISTING, (int)RAPI.FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0);
                if (nOpenedFile == -1)
                {
                    CeRapiUninit();
                    return RAPIW_FILE_CANNOT_OPEN;
                }

                // The return value is the low part and FHigh receives the high part.
                FLow = RAPI.CeGetFileSize((IntPtr)nOpenedFile, ref FHigh);
                // A zero low part is treated as an invalid size, which also stops
                // FileErase_PdaFile from deleting an empty file.
                if (FLow == 0)
                {
                    RAPI.CeCloseHandle(nOpenedFile);
                    RAPI.CeRapiUninit();
                    return RAPIW_FILE_ILLEGAL_SIZE;
                }

                // The handle and session are closed before the results are stored, so the method
                // holds no device resources after it returns.
                CeCloseHandle(nOpenedFile);
                CeRapiUninit();
                // For a 1200-byte file the caller gets 1200 in fileSizeLow and 0 in fileSizeHigh.
                fileSizeLow = FLow;
                fileSizeHigh = FHigh;
                nReturn = RAPIW_GENERAL_OK;
            }
            catch
            {
                nReturn = RAPI.RAPIW_GENERAL_ERROR;
            }

            return nReturn;
        }


        #region
        //*********************************************************
        //##ModuleId = FileErase_PdaFile
        //
        //●外部プロシージャー名　
        //　	FileErase_PdaFile
        //
        //●概要
        //　PDA側ファイルの削除
        //
        //●引数
        //　pdaFileName：PDA側のファイル名称のパス
        //　pcFileName：PC側のファイル名称のパス
        //　PDA側ファイル削除とさらにPDAとPCでファイルのサイズチェックをして同一性を確認する処理です
        //
        //●返却値
        //　結果コード
        //
        //*********************************************************
        #endregion
        public static int FileErase_PdaFile(string pdaFileName, string pcFileName)
        {
            // Runs two separate RAPI sessions, one inside FileSize_PdaFile and one for the delete,
            // so the device file is checked and then deleted in different sessions.
            int nReturn = RAPI.RAPIW_GENERAL_ERROR;

            try
            {
                RAPI.RAPIINIT info;
                uint fileSizeLow = 0;
                uint fileSizeHigh = 0;

                info = new RAPI.RAPIINIT();
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                //PDA側のファイルサイズを取得(ERROR時は中断)
                nReturn = FileSize_PdaFile(pdaFileName, ref fileSizeLow, ref fileSizeHigh);
                // Any failure from the size query, such as the file being missing or empty, is
                // returned as is and nothing is deleted.
                if (nReturn != RAPI.RAPIW_GENERAL_OK)
                {
                    return nReturn;
                }

                // FileInfo.Length throws when pcFileName does not exist; the catch then returns
                // RAPIW_GENERAL_ERROR and the device file is kept.
                System.IO.FileInfo fi = new System.IO.FileInfo(pcFileName);
                // Compares the sum of the two device size parts with the PC length; for 1200 + 0
                // against a 1200-byte PC file the delete goes ahead, while a 1100-byte PC file
                // returns RAPIW_FILE_NOT_SAME_DATA.
                if((fileSizeLow + fileSizeHigh) != fi.Length)
                {
                    return RAPIW_FILE_NOT_SAME_DATA;
                }

                //RAPI初期化
                if (RAPI.CeRapiInitEx(ref info) != HRESULT.S_OK)
                {
                    // The RAPIINIT prepared at the top is used only for this second session.
                    RAPI.CeRapiUninit();
                    return RAPIW_PDA_NO_CONNECT;
                }

                // A failed delete closes the session and returns RAPIW_FILE_CANNOT_DELETE, leaving
                // the device file and the PC copy in place.
                if (RAPI.CeDeleteFile(pdaFileName) == 0) //pdaFileNameはフルパス
                {
                    RAPI.CeRapiUninit();
                    return RAPIW_FILE_CANNOT_DELETE;
                }
                
                RAPI.CeRapiUninit();
                nReturn = RAPIW_GENERAL_OK;
            }
            catch
            {
                nReturn = RAPI.RAPIW_GENERAL_ERROR;
            }

            return nReturn;
        }


        #region
        //*********************************************************
        //##ModuleId = MoveFiles
        //
        //●外部プロシージャー名　
        //　	MoveFiles
        //
        //●概要
        //　ファイル移動
        //
        //●引数
        //　
        //
        //●返却値
        //　移動したファイル名の一覧
        //
        //*********************************************************
        #endregion
        public static List<string> MoveFiles(string pdaDir, string pdaFileName, string pcDir)
        {
            // Holds the names of files that were both written to pcDir and deleted from the
            // device; every exit returns it, empty when nothing was moved.
            List<string> oFileList = new List<string>();

            try
            {
                RAPI.FIND_DATA fd = new RAPI.FIND_DATA();
                int hFindHandle;
                RAPI.RAPIINIT info;
                // Used below only as the out argument that receives the byte count from
                // CeReadFile; the count is not checked.
                int nReturn = RAPI.RAPIW_GENERAL_ERROR;

                int nOpenedFile;
                uint FHigh = 0;
                uint FSize = 0;

                // One session covers the whole search and every copy and delete inside it.
                info = new RAPI.RAPIINIT();
                info.cbsize = Marshal.SizeOf(info);
                info.heRapiInit = 0;
                info.hrRapiInit = 0;

                //RAPI初期化
                if (CeRapiInitEx(ref info) != HRESULT.S_OK)
                {
                    CeRapiUninit();
                    return oFileList;
                }

                //PDA側のデータを参照
                IntPtr findHandle = Marshal.AllocCoTaskMem(Marshal.SizeOf(fd));
                // Copies the empty FIND_DATA into the unmanaged block so it has the native layout
                // before CeFindFirstFile fills it.
                Marshal.StructureToPtr(fd, findHandle, false);
                // The pattern is pdaDir, a backslash and pdaFileName; for example pdaDir \Data and
                // pdaFileName *.csv search \Data\*.csv.
                hFindHandle = RAPI.CeFindFirstFile(pdaDir + @"\" + pdaFileName, findHandle);
                // No match returns the empty list at once.
                if (hFindHandle == -1) // hFindHandle = -1なら見つからない
                {
                    RAPI.CeRapiUninit();
                    return oFileList;
                }

                //Dirに該当ファイルがある限り繰り返す
                do
                {
                    //FindDataの情報(初回はFindFirstの情報が入っている　2回目以降はFindNextの情報が入っている)LPARAM(fData.sFileName(char*))FindFileDataにFindDataの情報が入っている。
                    fd = Marshal.PtrToStructure(findHandle, typeof(RAPI.FIND_DATA)) as RAPI.FIND_DATA;

                    //PDA側のデータを開く
                    nOpenedFile = CeCreateFile(pdaDir + @"\" + fd.sFileName, (uint)RAPI.DesiredAccess.GENERIC_READ, (int)RAPI.ShareMode.FILE_SHARE_READ, (int)IntPtr.Zero,
                                                          (int)RAPI.CreationDisposition.OPEN_EXISTING, (int)RAPI.FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0);
                    // A file that cannot be opened is skipped and stays on the device.
                    if (nOpenedFile != -1)
                    {
                        FSize = CeGetFileSize((IntPtr)nOpenedFile, ref FHigh);
                        // Empty files are closed and skipped, so they stay on the device and are
                        // not listed.
                        if (FSize == 0)
                        {
                            RAPI.CeCloseHandle(nOpenedFile);
                        }
                        else
                        {
                            // 読み込み
                            byte[] buff = new byte[FSize + FHigh];
                            // A failed read only closes the handle; the file stays on the device
                            // and the loop moves to the next match.
                            if (RAPI.CeReadFile(nOpenedFile, buff, (int)(FSize + FHigh), out nReturn, (int)(IntPtr.Zero)) == 0)
                            {
                                RAPI.CeCloseHandle(nOpenedFile);
                            }
                            else
                            {
                                //PCに書き込み
                                try
                                {
                                    // pcDir is created when needed, so files can be moved into a
                                    // folder that does not yet exist.
                                    if (!Directory.Exists(pcDir))
                                    {
                                        Directory.CreateDirectory(pcDir);
                                    }
                                    // Each file is written under its own device name in pcDir, and
                                    // FileMode.Create replaces any PC file of the same name.
                                    using (BinaryWriter wFile = new BinaryWriter(System.IO.File.Open(System.IO.Path.Combine(pcDir, fd.sFileName), FileMode.Create)))
                                    {
                                        wFile.Write(buff);
                                        wFile.Flush();
                                        wFile.Close();
                                    }
                                }
                                catch
                                {
                                    // A PC write failure closes the device handle and leaves the
                                    // device file in place.
                                    RAPI.CeCloseHandle(nOpenedFile);
                                    // In a do-while, continue jumps to the while condition, so
                                    // CeFindNextFile still runs and the search goes on with the
                                    // next file.
                                    continue;
                                }

                                //PDA側のファイルを削除
                                RAPI.CeCloseHandle(nOpenedFile);
                                // The handle is closed before the delete, so the device file is no
                                // longer held open by this search.
                                if (RAPI.CeDeleteFile(pdaDir + @"\" + fd.sFileName) == 0)
                                {
                                    //ファイル削除に失敗したらなんもしない
                                    //書き出してしまったファイルだけ削除する
                                    System.IO.File.Delete(System.IO.Path.Combine(pcDir, fd.sFileName));
                                }
                                else
                                {
                                    // A name is added only after the write and the delete both
                                    // succeed, so the list matches the files that now exist only
                                    // on the PC.
                                    oFileList.Add(fd.sFileName);
                                }
                            }
                        }
                    }
                } while (RAPI.CeFindNextFile(hFindHandle, findHandle) != 0);

                // These cleanup steps run only when the loop ends normally; the catch below
                // returns without them.
                Marshal.FreeCoTaskMem(findHandle);
                RAPI.CeFindClose(hFindHandle);
                RAPI.CeCloseHandle(hFindHandle);
                RAPI.CeRapiUninit();

                // Returns the moved names in the order the search found them.
                return oFileList;
            }
            catch
            {
                // Any exception returns the names moved so far, so the caller still learns which
                // files left the device.
                return oFileList;
            }
        }
    }
}
