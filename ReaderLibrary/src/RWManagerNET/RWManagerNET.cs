/*
 * Declares the enums and structs passed to and from unmanaged code through
 * System.Runtime.InteropServices marshalling. The enums fix each code's numeric value and
 * underlying width. The structs copy a native layout field by field, with inline strings and
 * arrays sized by MarshalAs SizeConst or by fixed buffers. Some of those sizes come from the
 * Definition enum and some are literal numbers, so the two can drift apart. Several enums give one
 * number to two names, or share numbers with another enum, so a value has to be read according to
 * the field it came from.
 */
using System.Runtime.InteropServices;

namespace RWManagerNET
{
    public enum AntennaDirectionFlag : ushort
    {
        AN_DIRECT_REG = 0x00,
        AN_DIRECT_REV = 0x01,
    };

    /// <summary>
    /// MAX is 0 and MIN is 7, so the numeric value runs opposite to the member names.
    /// </summary>
    public enum AttenatorParameter : byte
    {
        ATTENATOR_MAX = 0x00,
        ATTENATOR_MIN = 0x07,
    };

    /// <summary>
    /// The member value is an index, not the rate itself: BITRATE_40K is 3 and BITRATE_200K is 9.
    /// </summary>
    public enum Bitrate : byte
    {
        BITRATE_8K = 0x00,
        BITRATE_16K = 0x01,
        BITRATE_20K = 0x02,
        BITRATE_40K = 0x03,
        BITRATE_60K = 0x04,
        BITRATE_80K = 0x05,
        BITRATE_120K = 0x06,
        BITRATE_140K = 0x07,
        BITRATE_160K = 0x08,
        BITRATE_200K = 0x09,
    };

    public struct CHANNEL_INF
    {
        public byte ChWidth;
        public byte ChNo;
    };

    /// <summary>
    /// The fields are marshalled in declaration order, and the inline LogDir sits between LogDay
    /// and SendRetry.
    /// </summary>
    public struct CONF_INF
    {
        public OutputLog LogOutput;
        public int LogDay;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)Definition.LOG_DIR_LEN)]
        public string LogDir;
        public int SendRetry;
        public int ResTimeout;
        public int StateWatchCycleTime;
        public int ConRetry;
        public int RecvQueSize;

    };

    /// <summary>
    /// This struct and CON_INF_TCP both start with a two-byte ConnectionType. The native side can
    /// therefore read those two bytes first to learn which payload follows.
    /// </summary>
    public struct CON_INF_SER
    {
        public ConnectionType Type;
        public SER_INF SerInf;
    };

    public struct CON_INF_TCP
    {
        public ConnectionType Type;
        public TCP_INF TcpInf;
    };


    public struct CTRL_ERROR_DATA
    {
        public ID_LIST IdList;
        public RWErrorFlag RWError;
        public TagErrorFlag TagError;
    };

    public struct CTRL_SUCCESS_DATA
    {
        public byte AntennaNo;
        public byte ChNo;
        public ushort SignalLevel;
        public ID_LIST IdList;
    };

    /// <summary>
    /// The values form two families, 0x0n and 0x1n, so the numbers do not follow the width: 250 kHz
    /// is 0x10, above 600 kHz at 0x02.
    /// </summary>
    public enum ChannelWidth : byte
    {
        CHW_200KHZ = 0x00,
        CHW_400KHZ = 0x01,
        CHW_600KHZ = 0x02,
        CHW_250KHZ = 0x10,
        CHW_500KHZ = 0x11,
    };

    public enum ConnectionType : ushort
    {
        CON_KD_TCP = 0x0000,
        CON_KD_SER = 0x0001,
    };

    public enum CorrespondingTag : ushort
    {
        TAG_TYPE_ATMEL = 0x0001,
        TAG_TYPE_EPCC1G2 = 0x0002,
    };


    /// <summary>
    /// The members are single bits: 1, 2, 4 and 8. ADT_UID reuses 0x02 from ADT_EPC, so ToString
    /// cannot tell them apart. A switch with case labels for both does not compile because the
    /// labels are duplicates.
    /// </summary>
    public enum DataCategory : byte
    {
        ADT_RESERVE = 0x01,
        ADT_EPC = 0x02,
        ADT_TID = 0x04,
        ADT_USER = 0x08,
        // ATMEL TAG
        ADT_UID = 0x02,
    };

    /// <summary>
    /// The lengths are held as int enum members and cast where a size is needed, as in
    /// (int)Definition.LOG_DIR_LEN. ID_LEN (32) and IDLIST_LEN (200) match the literal SizeConst
    /// values in ID_LIST, MASK_COND and TAG_COND. Editing the enum does not change those literals.
    /// </summary>
    public enum Definition : int
    {
        SVNAME_LEN = 0x100,
        ID_LEN = 0x20,
        WRITEDATA_LEN = 0x20,
        WRITEDATA_U_LEN = 0x200,
        ANNTENA_LEN = 0x10,
        MASK_LEN = 32,
        IDLIST_LEN = 200,
        TRMSTAT_LEN = 0x08,
        BOOTVER_LEN = 0x08,
        DLVER_LEN = 0x08,
        APLVER_LEN = 0x08,
        FPGVER_LEN = 0x08,
        RSSICH_LEN = 0x64,
        LOG_DIR_LEN = 0x7F,
        SUCCESSTAG_LEN = 200,
        ERRORTAG_LEN = 200,
        TROUBLESTAT_LEN = 0x08,
        RSSIINF_LEN = 0x64,
        PORTSTAT_LEN = 0x05,
        ANNTENA_INF_LEN = 0x10,
        VENDOR_NAME_LEN = 0x10,
        PRODUCT_NO_LEN = 0x10,
        SERIAL_NO_LEN = 0x10,
        MAC_ADDRESS_LEN = 0x06,
        HW_VERSION_LEN = 0x10,
        TEST_TIME_1CYCLE = 0x00,
        PASSWORD_LEN = 0x4,
    };

    /// <summary>
    /// The same bits mean different things in different groups. 0x01 is RWST_APL_NONE in one group
    /// and RWST_FPGACONF_ERR in another, so a byte is decoded by the field it came from. The
    /// communication bits, 0x10 to 0x40, stay clear of the lower nibble.
    /// </summary>
    public enum DeviceState : byte
    {
        /* The field is shows the state of security which is necessary for operation. */
        RWST_APL_NONE = 0x01,
        RWST_FPGACONF_NONE = 0x02,
        RWST_FLPGM_ERR = 0x04,
        RWST_FLPRM_ERR = 0x08,
        /* The field is shows the state of operation. */
        RWST_FPGACONF_ERR = 0x01,
        RWST_EEPROM_READ_ERR = 0x02,
        RWST_EEPROM_WRITE_ERR = 0x04,
        RWST_EEPROM_CHKSUM_ERR = 0x08,
        /* The field is shows communication state.*/
        RWST_ETHER_ERR = 0x10,
        RWST_UART0_ERR = 0x20,
        RWST_UART1_ERR = 0x40,
    };

    /// <summary>
    /// Every *_RES_INF struct in this file has this same shape: a two-byte ResResult followed by
    /// the two-byte ErrFieldNo, four bytes in all.
    /// </summary>
    public struct ERASE_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public enum EncodeType : byte
    {
        ENC_FM0 = 0x0,
        ENC_Miller2 = 0x1,
        ENC_Miller4 = 0x2,
        ENC_Miller8 = 0x3,
    };

    /// <summary>
    /// Zero means success and every failure is negative. The thousands digit groups the codes:
    /// -1xxx for argument and state errors, -2xxx for connection errors, -3xxx for support and
    /// resource errors, and -9999 for system errors.
    /// </summary>
    public enum ErrorCode : int
    {
        /* Success */
        U_OK = 0x000000,

        // Argument Error
        U_ERR_PARAM = -1001,
        // Connection Error
        U_ERR_CONNECT = -2001,
        U_ERR_TIMEOUT = -2002,
        U_ERR_DISCONNECTED = -2003,
        U_ERR_SEND = -2004,
        U_ERR_RECV = -2005,
        U_ERR_FORMAT = -2006,
        U_ERR_RESPONSE = -2007,

        /// <summary>
        /// These codes belong to the -1000 group even though they are listed after the connection
        /// codes. -1005 is not defined.
        /// </summary>
        U_ERR_NOCOM = -1002,
        U_ERR_CONNECTED = -1003,
        U_ERR_NOINIT = -1004,
        U_ERR_BUSY = -1006,

        // Not Support Error
        U_ERR_OUTSUPPORT = -3001,
        // Not Sufficient Resource
        U_ERR_LOGINIT = -3002,

        // System Error
        U_ERR_SYSTEM = -9999,

    };

    /// <summary>
    /// Software flow-control values sit in the low range (0x01, 0x02) and hardware ones at 0x11 and
    /// 0x12.
    /// </summary>
    public enum FlowControlFlag : byte
    {
        FLOW_NONE = 0x00,
        FLOW_XON = 0x01,
        FLOW_XOFF = 0x02,
        FLOW_CTS = 0x11,
        FLOW_RTS = 0x12,
    };

    public struct GETOFFLINE_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public struct HWINIT_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public struct HWREBOOT_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public struct HWRSSI_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public struct HWTEST_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    /// <summary>
    /// ID is marshalled inline as a fixed 32-byte block, whatever IDLength holds. In a default
    /// instance ID is null, so a caller allocates the array before marshalling.
    /// </summary>
    public struct ID_LIST
    {
        public ushort IDLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ID;
    };

    /// <summary>
    /// A union in the C style. Type fills bytes 0–1, and the three ushort fields all sit at offset
    /// 2, so the struct is 4 bytes. Writing one overlapping field changes the others: after
    /// WaitTime = 5, CountOfNoResponses also reads 5.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct INVENTORY_END_INF
    {
        [FieldOffset(0)]
        public InventryEndType Type;

        [FieldOffset(2)]
        public ushort CountOfNoResponses;

        [FieldOffset(2)]
        public ushort CountOfTagetTags;

        [FieldOffset(2)]
        public ushort WaitTime;
    };

    public struct INVENTORY_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public enum InventoryReportType : byte
    {
        INV_TYPE_INDIVIDUAL = 0x00,
        INV_TYPE_BATCH = 0x01,
    };

    /// <summary>
    /// The ushort base gives Type exactly the two bytes in front of offset 2 in INVENTORY_END_INF.
    /// </summary>
    public enum InventryEndType : ushort
    {
        INV_END_NORESP = 0x00,
        INV_END_TAGETTAG = 0x01,
        INV_END_WAIT = 0x02,
    }

    public struct KILL_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    }

    /// <summary>
    /// MaskDataType uses MaskDataCategory, which numbers 0 to 3. DataCategory uses bits 1, 2, 4 and
    /// 8 instead, so EPC is 0x01 here and 0x02 there, and the two enums cannot be swapped for each
    /// other.
    /// </summary>
    public struct MASK_COND
    {
        public byte MaskLength;
        public MaskDataCategory MaskDataType;
        public ushort MaskAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] MaskData;
    };

    public struct MEMLOCK_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public struct MEM_LOCK_DTL
    {
        public PasswordLock Pwdlock;
        public UpdateLock PwdlockFix;
        public PermanentLock Parmalock;
        public UpdateLock ParmalockFix;
    };

    /// <summary>
    /// Holds five MEM_LOCK_DTL blocks of four one-byte fields each, 20 bytes in all, in the order
    /// Kill, Access, EPC, TID, User.
    /// </summary>
    public struct MEM_LOCK_INF
    {
        public MEM_LOCK_DTL KillMemLockInf;

        public MEM_LOCK_DTL AccessMemLockInf;

        public MEM_LOCK_DTL EPCMemLockInf;

        public MEM_LOCK_DTL TIDMemLockInf;

        public MEM_LOCK_DTL UserMemLockInf;
    };

    /// <summary>
    /// MDT_UID reuses 0x01 from MDT_EPC, so the two cannot be told apart once a value is stored.
    /// </summary>
    public enum MaskDataCategory : byte
    {
        MDT_RESERVE = 0x00,
        MDT_EPC = 0x01,
        MDT_TID = 0x02,
        MDT_USER = 0x03,
        // ATMEL TAG
        MDT_UID = 0x01,
    };

    public enum MemoryType : byte
    {
        MEM_TYPE_SDRAM = 0x00,
        MEM_TYPE_FLASH = 0x01,
        MEM_TYPE_E2PROM = 0x02,
    };

    /// <summary>
    /// MDT_PHASE_MASK uses the high bit, 0x80, outside the 0–2 range of the other members.
    /// </summary>
    public enum ModulationType : byte
    {
        MDT_ASK = 0x00,
        MDT_ARASK = 0x01,
        MDT_SSB = 0x02,
        MDT_PHASE_MASK = 0x80,
    };

    public struct OUTPUTIO_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    };

    public enum OfflineDataAccess : ushort
    {
        OFFLD_INVALID = 0x0000,
        OFFLD_GET = 0x0001,
        OFFLD_CLEAR = 0x0002,
    };

    public enum OnlineCategory : byte
    {
        OT_ONLINE = 0x00,
        OT_OFFLINE = 0x01,
    };

    public enum OutputLog : int
    {
        LOG_OUTPUT_OFF = 0,
        LOG_OUTPUT_ON = 1
    };

    public enum ParityFlag : byte
    {
        PRTY_NO = 0x00,
        PRTY_ODD = 0x01,
        PRTY_EVEN = 0x02,
        PRTY_MARK = 0x03,
    };

    public enum PasswordLock : byte
    {
        PW_UNLOCK = 0x0,
        PW_LOCK = 0x1,
    };

    public enum PermanentLock : byte
    {
        PM_LOCK_NONE = 0x0,
        PM_LOCK = 0x1,
    };

    public enum ProcessingResult : byte
    {
        REP_RES_CONTINUE = 0x00,
        REP_RES_TIMEOUT = 0x01,
        REP_RES_FINISH = 0x02,
        REP_RES_NOTANS = 0x03,
        REP_RES_STOP = 0x10,
        REP_RES_OPARATE = 0xF0,
    }

    public struct READ_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    }


    /// <summary>
    /// The fixed buffer holds 16 ushorts (0x10) inline, which makes the struct 34 bytes. Anntena
    /// can only be read or written in an unsafe context.
    /// </summary>
    public unsafe struct RSSI_INF
    {
        public CHANNEL_INF ChInf;
        public fixed ushort Anntena[(int)Definition.ANNTENA_INF_LEN];
    };

    /// <summary>
    /// Despite the Flag name, the members are sequential codes 0 to 3, not separate bits.
    /// </summary>
    public enum RWErrorFlag : byte
    {
        RWERR_RRANS_NONE = 0x00,
        RWERR_ANS_EXIST = 0x01,
        RWERR_RRANS_ACPASS = 0x02,
        RWERR_RRANS_KIPASS = 0x03,
    }

    public enum RcControl : byte
    {
        RX_OFF = 0x00,
        RX_ON = 0x01,
    };

    public enum ReportCategory : ushort
    {
        REP_TYPE_HOST = 0x00,
        REP_TYPE_SENSOR = 0x01,
        REP_TYPE_INSENS_PASS = 0x02,
        REP_TYPE_OUTSENS_PASS = 0x03,
        REP_TYPE_INSENS_RETURN = 0x04,
        REP_TYPE_OUTSENS_RETURN = 0x05,
    }

    public enum ResResult : ushort
    {
        RES_NORMAL = 0x0000,
        RES_COM_ERROR = 0x0100,
    }

    /// <summary>
    /// BaudRate is a ushort, so it tops out at 65535. 115200, for example, does not fit. The layout
    /// is two ushorts and four single bytes, 8 bytes in all.
    /// </summary>
    public struct SER_INF
    {
        public ushort BaudRate;
        public ushort ByteSize;
        public ParityFlag Parity;
        public StopBitFlag StopBits;
        public FlowControlFlag FlowCtrl;
        public byte Rreserve;
    };

    public enum SignalMeterFlag : byte
    {
        SIG_METER_OFF = 0x00,
        SIG_METER_ON = 0x01
    };

    public enum StopBitFlag : byte
    {
        SB_ONE = 0x00,
        SB_ONE5 = 0x01,
        SB_TO = 0x02,
    };

    /// <summary>
    /// These numbers overlap ErrorCode but mean something else. -1001 is SYS_ERR_FORMAT here and
    /// U_ERR_PARAM there, and -2001 is a send error here and a connection error there.
    /// </summary>
    public enum SystemErrorCode : int
    {
        SYS_ERR_FORMAT = -1001,
        SYS_ERR_SEND = -2001,
        SYS_ERR_RECV = -2002,
        SYS_ERR_DISCONNECTED = -2003,
    };

    /// <summary>
    /// The 200 ID_LIST entries of 34 bytes each are stored inline, so with CountOfId the struct
    /// marshals to 6802 bytes. Each entry also carries its own 32-byte ID array.
    /// </summary>
    public struct TAG_COND
    {
        public ushort CountOfId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public ID_LIST[] IdList;
    };

    /// <summary>
    /// Each of the three selection structs starts with the same two-byte TagIdDesignationType,
    /// followed by its own condition.
    /// </summary>
    public struct TAG_SELECT_COND_BY_AFI
    {
        public TagIdDesignationType Type;
        public AFI_COND AfiCond;
    };

    public struct TAG_SELECT_COND_BY_MASK
    {
        public TagIdDesignationType Type;
        public MASK_COND MaskCond;
    };

    public struct TAG_SELECT_COND_BY_TAG
    {
        public TagIdDesignationType Type;
        public TAG_COND TagCond;
    };

    /// <summary>
    /// ServerName is an inline block of 256 characters, so at most 255 characters remain once the
    /// terminator is counted.
    /// </summary>
    public struct TCP_INF
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)Definition.SVNAME_LEN)]
        public string ServerName;
        public uint PortNum;
    };


    public enum TagErrorFlag : byte
    {
        TGERR_NONE = 0x00,
        TGERR_MEMADDR = 0x03,
        TGERR_MEMLOCK = 0x04,
        TGERR_POWER_DOWN = 0x0B,
        TGERR_OTHER = 0x0F,
    }

    public enum TagIdDesignationType : ushort
    {
        TAG_COND_MASK = 0x0000,
        TAG_COND_AFI = 0x0001,
        TAG_COND_TAGID = 0x0002,
    };

    /// <summary>
    /// The members are bits meant to be combined. RF_TX_OFF and RF_DUTY_CTRL_INEFFECT_OFF are both
    /// 0. RF_TX_ON | RF_CAREER_SENSE_ON gives 0x05, and because the enum has no [Flags] attribute,
    /// ToString shows that value as "5".
    /// </summary>
    public enum TrControl : byte
    {
        RF_TX_OFF = 0x00,
        RF_TX_ON = 0x01,
        RF_DUTY_CTRL_INEFFECT_OFF = 0x00,
        RF_DUTY_CTRL_INEFFECT_ON = 0x02,
        RF_CAREER_SENSE_ON = 0x04,
    };

    public enum TxDataType : byte
    {
        TXD_NONE = 0x0,
        TXD_RN9 = 0x1,
        TXD_RN13 = 0x2,
        TXD_0 = 0x3,
        TXD_1 = 0x4,
        TXD_01 = 0x5,
        TXD_QUERY = 0x6,
    };

    /// <summary>
    /// PW_LOCK_FIX uses the high bit, 0x80, unlike the 0/1 values of PasswordLock and
    /// PermanentLock.
    /// </summary>
    public enum UpdateLock : byte
    {
        PW_LOCK_IGNOR = 0x0,
        PW_LOCK_FIX = 0x80,
    };

    public struct WRITESYSPARA_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    }

    public struct WRITE_RES_INF
    {
        public ResResult Result;
        public ushort ErrFieldNo;
    }
}
