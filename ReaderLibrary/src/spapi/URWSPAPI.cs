/*
 * Exposes the native reader library spapi.dll to managed code. It defines frame marker bytes and
 * result codes, P/Invoke declarations for the library's entry points, the structures those entry
 * points read and fill, and the delegate types the library calls back through. Each call takes a
 * communication number, iCommNo, and returns an int that callers compare with OK and the ERR_
 * constants. Structures holding fixed arrays need their Constructor method run before they are
 * passed, so the marshaler finds each embedded array at its declared length. The tag-reading,
 * operating and keypad modes that call back are each paired with a stop call on the same
 * communication number.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;


namespace spapi {
    /// <summary>
    /// Holds only static members and nested types, so it is used without instances. Every extern
    /// binds by EntryPoint to spapi.dll, which the runtime resolves on the first call to each
    /// method, so the DLL must be loadable from the process's search path by then.
    /// </summary>
    public class URWSPAPI {
        /* Definitions of Fixed-Value	*/
        public const int PREAMBLE = 187;	// 0xbb
        /// <summary>
        /// Frame end byte, 0x7e. Only the start markers PREAMBLE and SYMBOL are written into
        /// headers by the Constructor methods below.
        /// </summary>
        public const int END_MARK = 126;	// 0x7e
        /// <summary>
        /// Written into SoHeader_T.symbol by its Constructor, in the same way PREAMBLE is written
        /// into SpHeader_T.preamble.
        /// </summary>
        public const int SYMBOL = 83;		// 0x53

        /* The failure information returned by the "SPAPI.DLL"	*/
        public const int OK = 0;
        /// <summary>
        /// Failure codes split by sign: these negative values, which skip -5 and -6, and the
        /// positive values that follow. OK at 0 sits between them, so a single test against OK
        /// separates success from either group.
        /// </summary>
        public const int ERR_NG = (-1);
        public const int ERR_ENTRY_MAX = (-2);
        public const int ERR_COM_OPEN = (-3);
        public const int ERR_COM_CLOSE = (-4);
        public const int ERR_TIME_OUT = (-7);

        /// <summary>
        /// The positive codes are not contiguous: 9, 11, 13, 14, 16, 18, 19, 21, 22, 23 and 32,
        /// then 0xe0 and 0xfd through 0xff. Look codes up by constant rather than by range.
        /// </summary>
        public const int ERR_READ_MEMORY = 9;	// Reading of the tag failed.
        public const int ERR_WRITE_DATA = 16;	// Writing of the tag failed.
        public const int ERR_MULTIPLE_OPERATION = 11;	// Multiple Commands can not be executed.
        public const int ERR_NOT_IN_MODE_MULTIPLE = 13;
        public const int ERR_INVALID_PARAMETER = 14;
        public const int ERR_KILL_TAG = 18;	// KillTag failed.
        public const int ERR_LOCK_TAG = 19;	// LockTag failed.
        public const int ERR_READ_TAG = 21;	// Reading tag failed.
        public const int ERR_ACCESS_TAG = 22;
        public const int ERR_NOT_SUPPORTED_COMMAND = 23;
        /// <summary>
        /// Besides being a result code, this value, 32, is reused below as two array lengths and as
        /// a header byte, so changing it changes those as well.
        /// </summary>
        public const int ERR_NOT_RESPONSE = 32;
        /// <summary>
        /// From here the codes are written in hex and sit at the top of the byte range: 0xe0 is
        /// 224, 0xfd 253, 0xfe 254 and 0xff 255.
        /// </summary>
        public const int ERR_CHECK_CODE = 0xe0;	// Verify bit error.
        public const int ERR_PARAMETER = 0xfd;	// Parameter error.
        public const int ERR_BCC = 0xfe;	// Verify error.
        public const int ERR_UNKNOWN = 0xff;	// Unknown error.

        /* Definitions of API	*/
        [DllImport("spapi.dll", EntryPoint = "so_CommSetup")]
        public static extern int so_CommSetup(int iType, int iPort, int lSpeed);

        /// <summary>
        /// The IP address string goes through default string marshaling as an input-only,
        /// null-terminated copy, so nothing the native side does to it comes back.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_CommSetupIP")]
        public static extern int so_CommSetupIP(int iType, string IPAddress, int iPort);

        [DllImport("spapi.dll", EntryPoint = "so_CommDelete")]
        public static extern int so_CommDelete(int iCommNo);

        /// <summary>
        /// cResult is a byte[], which is blittable and passed pinned, so bytes the native side
        /// writes appear in the caller's array without [Out]. Length is by ref, so a value set
        /// before the call can be replaced by one written during it.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetReaderInformation")]
        public static extern int so_GetReaderInformation(int iCommNo, byte Arg, byte[] cResult, ref byte Length);

        /// <summary>
        /// Same buffer-plus-length pattern as so_GetReaderInformation, with a flag byte where that
        /// call takes Arg.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetSPVersion")]
        public static extern int so_GetSPVersion(int iCommNo, byte flag, byte[] cResult, ref byte Length);

        /// <summary>
        /// Single-value getters like this take ref so the native side writes straight into the
        /// caller's variable, which C# requires to be assigned before the call.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetCurrentRegion")]
        public static extern int so_GetCurrentRegion(int iCommNo, ref byte cResult);

        [DllImport("spapi.dll", EntryPoint = "so_SetRegion")]
        public static extern int so_SetRegion(int iCommNo, byte Reg);

        /// <summary>
        /// SelectParameters_T contains an embedded Mask array, so Constructor has to run on the
        /// value before it is passed by ref to either the getter or the setter.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetTypeSelectParameters")]
        public static extern int so_GetTypeSelectParameters(int iCommNo, ref SelectParameters_T sParam);

        [DllImport("spapi.dll", EntryPoint = "so_SetTypeSelectParameters")]
        public static extern int so_SetTypeSelectParameters(int iCommNo, ref SelectParameters_T sParam);

        /// <summary>
        /// QueryParameters_T has only byte fields, so a default value can be passed as is, with no
        /// Constructor step.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetTypeQueryParameters")]
        public static extern int so_GetTypeQueryParameters(int iCommNo, ref QueryParameters_T qParam);

        [DllImport("spapi.dll", EntryPoint = "so_SetTypeQueryParameters")]
        public static extern int so_SetTypeQueryParameters(int iCommNo, ref QueryParameters_T qParam);

        /// <summary>
        /// TypeCTagID_T holds arrays, which makes an array of it non-blittable. [In][Out] makes the
        /// marshaler copy each element back after the call; without it, results written natively
        /// would not reach the managed array. Run Constructor on every element first.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ReadTagID_Single")]
        public static extern int so_ReadTagID_Single(int iCommNo, [In][Out] TypeCTagID_T[] tagID, ref byte Count);

        /// <summary>
        /// Same as so_ReadTagID_Single plus a trailing pattern byte; the overload below fills that
        /// byte with 0.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "su_ReadTagID_Single")]
        public static extern int su_ReadTagID_Single(int iCommNo, [In][Out] TypeCTagID_T[] tagID, ref byte Count, byte pattern);

        /// <summary>
        /// C# picks this overload when three arguments are given, so three-argument calls reach the
        /// pattern-taking entry point with pattern 0.
        /// </summary>
        public static int su_ReadTagID_Single(
            int iCommNo,
            [In][Out] TypeCTagID_T[] tagID,
            ref byte Count)
        {
            // The default pattern is 0; callers needing another value call the four-argument form
            // directly.
            byte pattern = 0;
            return su_ReadTagID_Single(iCommNo, tagID, ref Count, pattern);
        }

        /// <summary>
        /// The Callback delegate is turned into a native function pointer that stays valid only
        /// while the delegate object is alive. Hold a reference to it until
        /// so_StopReadTagID_Multiple has been called. The user value has a matching parameter in
        /// READ_MULTIPLE_CALLBACK.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ReadTagID_Multiple")]
        public static extern int so_ReadTagID_Multiple(int iCommNo, ushort Cycle, READ_MULTIPLE_CALLBACK Callback, int user);

        [DllImport("spapi.dll", EntryPoint = "su_ReadTagID_Multiple")]
        public static extern int su_ReadTagID_Multiple(int iCommNo, ushort Cycle, READ_MULTIPLE_CALLBACK Callback, int user, byte pattern);

        /// <summary>
        /// Same defaulting as the single-read overload: four arguments in, pattern 0 added.
        /// </summary>
        public static int su_ReadTagID_Multiple(
            int iCommNo,
            ushort Cycle,
            READ_MULTIPLE_CALLBACK Callback,
            int user)
        {
            byte pattern = 0;
            return su_ReadTagID_Multiple(iCommNo, Cycle, Callback, user, pattern);
        }

        [DllImport("spapi.dll", EntryPoint = "so_StopReadTagID_Multiple")]
        public static extern int so_StopReadTagID_Multiple(int iCommNo);

        /// <summary>
        /// TagReadWrite_T nests a TypeCTagID_T and a TagMemoryData_T, so its Constructor, which
        /// chains into both, must run before this call. On a read, TMD receives the memory data.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ReadTagMemory")]
        public static extern int so_ReadTagMemory(int iCommNo, ref TagReadWrite_T ReadParam);

        /// <summary>
        /// For a write, TMD.Length and TMD.Data carry the bytes to send, SA the start offset in
        /// bytes and MB the bank. The struct goes in and comes back by ref.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_WriteTagData")]
        public static extern int so_WriteTagData(int iCommNo, ref TagReadWrite_T WriteParam);

        [DllImport("spapi.dll", EntryPoint = "su_WriteTagData")]
        public static extern int su_WriteTagData(int iCommNo, ref TagReadWrite_T WriteParam, byte flag);

        /// <summary>
        /// Two-argument overload that passes flag 0 to the extern su_WriteTagData.
        /// </summary>
        public static int su_WriteTagData(int iCommNo, ref TagReadWrite_T WriteParam)
        {
            byte pattern = 0;
            return su_WriteTagData(iCommNo, ref WriteParam, pattern);
        }

        [DllImport("spapi.dll", EntryPoint = "so_BlockWriteTagData")]
        public static extern int so_BlockWriteTagData(int iCommNo, ref TagReadWrite_T WriteParam, byte flag);

        /// <summary>
        /// Two-argument overload that supplies flag 0 to the extern so_BlockWriteTagData.
        /// </summary>
        public static int so_BlockWriteTagData(int iCommNo, ref TagReadWrite_T WriteParam)
        {
            byte flag = 0;
            return so_BlockWriteTagData(iCommNo, ref WriteParam, flag);
        }

        /// <summary>
        /// tagID holds arrays, so passing it by ref marshals a copy in and copies it back after the
        /// call; its arrays must be at their declared lengths. kPW is a pinned byte array.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_KillTag")]
        public static extern int so_KillTag(int iCommNo, ref TypeCTagID_T tagID, byte[] kPW);

        /// <summary>
        /// aPW and flag are both byte arrays whose lengths this declaration does not fix, so the
        /// caller sizes them.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_LockTag")]
        public static extern int so_LockTag(int iCommNo, ref TypeCTagID_T tagID, byte[] aPW, byte[] flag);

        [DllImport("spapi.dll", EntryPoint = "so_ChangeEAS")]
        public static extern int so_ChangeEAS(int iCommNo, ref TypeCTagID_T tagID, byte[] aPW, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_EASAlarm")]
        public static extern int so_EASAlarm(int iCommNo);

        [DllImport("spapi.dll", EntryPoint = "so_GetCurrentRFchannel")]
        public static extern int so_GetCurrentRFchannel(int iCommNo, ref byte cResult);

        [DllImport("spapi.dll", EntryPoint = "so_SetCurrentRFchannel")]
        public static extern int so_SetCurrentRFchannel(int iCommNo, byte channel, byte cno);

        /// <summary>
        /// FhssLbtParam_T has no arrays and needs no setup. A value read with so_GetFHSScontrol can
        /// be changed and handed to so_SetFHSScontrol.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetFHSScontrol")]
        public static extern int so_GetFHSScontrol(int iCommNo, ref FhssLbtParam_T param);

        [DllImport("spapi.dll", EntryPoint = "so_SetFHSScontrol")]
        public static extern int so_SetFHSScontrol(int iCommNo, ref FhssLbtParam_T param);

        /// <summary>
        /// All three outputs are 16-bit signed values written through ref; the setter below takes a
        /// single value.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetTxPower")]
        public static extern int so_GetTxPower(int iCommNo, ref short PA, ref short DA, ref short Offset);

        [DllImport("spapi.dll", EntryPoint = "so_SetTxPAPower")]
        public static extern int so_SetTxPAPower(int iCommNo, short PWR);

        [DllImport("spapi.dll", EntryPoint = "so_GetBLF")]
        public static extern int so_GetBLF(int iCommNo, ref ushort BLF);

        [DllImport("spapi.dll", EntryPoint = "so_SetBLF")]
        public static extern int so_SetBLF(int iCommNo, ushort BLF);

        [DllImport("spapi.dll", EntryPoint = "so_GetRSSI")]
        public static extern int so_GetRSSI(int iCommNo, ref ushort RSSI);

        /// <summary>
        /// RssiParam_T.RSSI must be allocated by Constructor so its 50 bytes exist in the value
        /// passed by ref.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ScanRSSI")]
        public static extern int so_ScanRSSI(int iCommNo, ref RssiParam_T rssiParam);

        [DllImport("spapi.dll", EntryPoint = "so_SetEEPROM")]
        public static extern int so_SetEEPROM(int iCommNo, byte store);

        [DllImport("spapi.dll", EntryPoint = "so_SetHoppingSequence")]
        public static extern int so_SetHoppingSequence(int iCommNo, byte sequence);

        [DllImport("spapi.dll", EntryPoint = "so_GetHoppingSequence")]
        public static extern int so_GetHoppingSequence(int iCommNo, ref byte sequence);

        [DllImport("spapi.dll", EntryPoint = "so_SetFrequencyHopping")]
        public static extern int so_SetFrequencyHopping(int iCommNo, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_GetFrequencyHopping")]
        public static extern int so_GetFrequencyHopping(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SpSetIOPortState")]
        public static extern int so_SpSetIOPortState(int iCommNo, byte category, byte state);

        [DllImport("spapi.dll", EntryPoint = "so_SpGetIOPortState")]
        public static extern int so_SpGetIOPortState(int iCommNo, byte category, ref byte state);

        [DllImport("spapi.dll", EntryPoint = "so_SpSetIOPortValue")]
        public static extern int so_SpSetIOPortValue(int iCommNo, byte port, byte value);

        [DllImport("spapi.dll", EntryPoint = "so_SpGetIOPortValue")]
        public static extern int so_SpGetIOPortValue(int iCommNo, byte port, ref byte value);

        /// <summary>
        /// The three retry counts travel as separate bytes; the getter below returns them through
        /// three refs in the same order.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SetCommandRetry")]
        public static extern int so_SetCommandRetry(int iCommNo, byte SelectRetry, byte ReadRetry, byte WriteRetry);

        [DllImport("spapi.dll", EntryPoint = "so_GetCommandRetry")]
        public static extern int so_GetCommandRetry(int iCommNo, ref byte SelectRetry, ref byte ReadRetry, ref byte WriteRetry);

        [DllImport("spapi.dll", EntryPoint = "so_SetModulationDepth")]
        public static extern int so_SetModulationDepth(int iCommNo, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_GetModulationDepth")]
        public static extern int so_GetModulationDepth(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetSelectBankSetting")]
        public static extern int so_SetSelectBankSetting(int iCommNo, byte bank, byte TIDLength);

        [DllImport("spapi.dll", EntryPoint = "so_GetSelectBankSetting")]
        public static extern int so_GetSelectBankSetting(int iCommNo, ref byte bank, ref byte TIDLength);

        /// <summary>
        /// Neither call passes a length for readerID; the array is pinned and used in place.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SetReaderID")]
        public static extern int so_SetReaderID(int iCommNo, byte[] readerID);

        [DllImport("spapi.dll", EntryPoint = "so_GetReaderID")]
        public static extern int so_GetReaderID(int iCommNo, byte[] readerID);

        /// <summary>
        /// TypeCTagRssi_T wraps TypeCTagID_T, so the [In][Out] rule and the per-element Constructor
        /// rule for tag ID arrays apply here too.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_GetTagRssi")]
        public static extern int so_GetTagRssi(int iCommNo, [In][Out] TypeCTagRssi_T[] TagRssi, ref byte Count);

        [DllImport("spapi.dll", EntryPoint = "so_ResetReader")]
        public static extern int so_ResetReader(int iCommNo);

        [DllImport("spapi.dll", EntryPoint = "so_SpSetLineSpeed")]
        public static extern int so_SpSetLineSpeed(int iCommNo, byte speed);

        [DllImport("spapi.dll", EntryPoint = "so_SpGetLineSpeed")]
        public static extern int so_SpGetLineSpeed(int iCommNo, ref byte speed);

        [DllImport("spapi.dll", EntryPoint = "so_WriteTagData_CustomVerify")]
        public static extern int so_WriteTagData_CustomVerify(int iCommNo, ref TagReadWrite_T WriteParam);

        /// <summary>
        /// Send and Recv are separate SpMessage_T values, each set up with Constructor, which also
        /// writes PREAMBLE into the header.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SpTransmit")]
        public static extern int so_SpTransmit(int iCommNo, ref SpMessage_T Send, ref SpMessage_T Recv);

        [DllImport("spapi.dll", EntryPoint = "so_SetProtocol")]
        public static extern int so_SetProtocol(int iCommNo, byte protocol);

        [DllImport("spapi.dll", EntryPoint = "so_GetProtocol")]
        public static extern int so_GetProtocol(int iCommNo, ref byte protocol);

        [DllImport("spapi.dll", EntryPoint = "so_SoSetLineSpeed")]
        public static extern int so_SoSetLineSpeed(int iCommNo, byte flag, byte speed);

        [DllImport("spapi.dll", EntryPoint = "so_SoGetLineSpeed")]
        public static extern int so_SoGetLineSpeed(int iCommNo, byte flag, ref byte speed);

        [DllImport("spapi.dll", EntryPoint = "so_GetReaderType")]
        public static extern int so_GetReaderType(int iCommNo, ref byte category);

        /// <summary>
        /// EEPROMReadWrite_T.Data is 64 bytes long, so that is the most one structure can carry in
        /// either direction.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ReadEEPROM")]
        public static extern int so_ReadEEPROM(int iCommNo, ref EEPROMReadWrite_T ReadParam);

        [DllImport("spapi.dll", EntryPoint = "so_WriteEEPROM")]
        public static extern int so_WriteEEPROM(int iCommNo, ref EEPROMReadWrite_T WriteParam);

        [DllImport("spapi.dll", EntryPoint = "so_ReleasePairing")]
        public static extern int so_ReleasePairing(int iCommNo);

        [DllImport("spapi.dll", EntryPoint = "so_SoControlIOPort")]
        public static extern int so_SoControlIOPort(int iCommNo, byte port, byte pattern, byte time);

        [DllImport("spapi.dll", EntryPoint = "so_SoSetIOPortDirection")]
        public static extern int so_SoSetIOPortDirection(int iCommNo, ushort flag);

        [DllImport("spapi.dll", EntryPoint = "so_SoGetIOPortDirection")]
        public static extern int so_SoGetIOPortDirection(int iCommNo, ref ushort flag);

        [DllImport("spapi.dll", EntryPoint = "so_SoOutputIOPort")]
        public static extern int so_SoOutputIOPort(int iCommNo, byte port, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SoInputIOPort")]
        public static extern int so_SoInputIOPort(int iCommNo, byte port, ref byte state);

        [DllImport("spapi.dll", EntryPoint = "so_SetDefaultOutputIOPortValue")]
        public static extern int so_SetDefaultOutputIOPortValue(int iCommNo, ushort flag);

        [DllImport("spapi.dll", EntryPoint = "so_GetDefaultOutputIOPortValue")]
        public static extern int so_GetDefaultOutputIOPortValue(int iCommNo, ref ushort flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetStorageLocation")]
        public static extern int so_SetStorageLocation(int iCommNo, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_GetStorageLocation")]
        public static extern int so_GetStorageLocation(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetPowerOnParameter")]
        public static extern int so_SetPowerOnParameter(int iCommNo, byte param);

        [DllImport("spapi.dll", EntryPoint = "so_GetPowerOnParameter")]
        public static extern int so_GetPowerOnParameter(int iCommNo, ref byte param);

        /// <summary>
        /// Fills tagIDs without a callback. Count is a ref byte, so no more than 255 entries can be
        /// counted in one call.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_ReadTagID_Multiple_Stock")]
        public static extern int so_ReadTagID_Multiple_Stock(int iCommNo, byte flag, ushort value, [In][Out] TypeCTagID_T[] tagIDs, ref byte Count);

        [DllImport("spapi.dll", EntryPoint = "su_ReadTagID_Multiple_Stock")]
        public static extern int su_ReadTagID_Multiple_Stock(int iCommNo, byte flag, ushort value, [In][Out] TypeCTagID_T[] tagIDs, ref byte Count, byte pattern);

        /// <summary>
        /// Five-argument overload that adds pattern 0 and forwards to the extern
        /// su_ReadTagID_Multiple_Stock.
        /// </summary>
        public static int su_ReadTagID_Multiple_Stock(
            int iCommNo,
            byte flag,
            ushort value,
            [In][Out] TypeCTagID_T[] tagIDs,
            ref byte Count)
        {
            byte pattern = 0;

            return su_ReadTagID_Multiple_Stock(iCommNo, flag, value, tagIDs, ref Count, pattern);
        }

        /// <summary>
        /// Same delegate lifetime rule as so_ReadTagID_Multiple: keep Callback referenced until
        /// so_StopOperatingMode has been called.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_StartOperatingMode")]
        public static extern int so_StartOperatingMode(int iCommNo, TAGINFO_NOTICE_CALLBACK Callback, int user);

        [DllImport("spapi.dll", EntryPoint = "so_StopOperatingMode")]
        public static extern int so_StopOperatingMode(int iCommNo);

        [DllImport("spapi.dll", EntryPoint = "so_GetOperatingModeState")]
        public static extern int so_GetOperatingModeState(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetOperatingParameter")]
        public static extern int so_SetOperatingParameter(int iCommNo, ushort antenna, byte wait, byte mode);

        [DllImport("spapi.dll", EntryPoint = "so_GetOperatingParameter")]
        public static extern int so_GetOperatingParameter(int iCommNo, ref ushort antenna, ref byte wait, ref byte mode);

        /// <summary>
        /// Overload that always sends mode 0.
        /// </summary>
        public static int so_SetOperatingParameter(
            int iCommNo,
            ushort antenna,
            byte wait)
        {
            byte mode = 0;
            return so_SetOperatingParameter(iCommNo, antenna, wait, mode);
        }

        public static int so_GetOperatingParameter(
            int iCommNo,
            ref ushort antenna,
            ref byte wait)
        {
            // mode starts at 0 only because ref needs an assigned variable. Whatever the native
            // side writes into it is dropped when this method returns, so use the four-argument
            // form to see mode.
            byte mode = 0;
            return so_GetOperatingParameter(iCommNo, ref antenna, ref wait, ref mode);
        }

        /// <summary>
        /// The setter takes the name length by value; the getter takes it by ref so the native side
        /// can write back a length with the name bytes.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SetReaderName")]
        public static extern int so_SetReaderName(int iCommNo, byte[] readerName, byte Length);

        [DllImport("spapi.dll", EntryPoint = "so_GetReaderName")]
        public static extern int so_GetReaderName(int iCommNo, byte[] readerName, ref byte Length);

        /// <summary>
        /// Like so_SpTransmit but with SoMessage_T, whose Constructor writes SYMBOL into the
        /// header.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SoTransmit")]
        public static extern int so_SoTransmit(int iCommNo, ref SoMessage_T Send, ref SoMessage_T Recv);

        /// <summary>
        /// Two delegates are handed over here, and both must stay referenced until
        /// so_StopKeypadMode has been called.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_StartKeypadMode")]
        public static extern int so_StartKeypadMode(int iCommNo, byte mode, KEYPAD_NOTICE_CALLBACK KeypadCallback, FUNCTION_NOTICE_CALLBACK FuncCallback, int user);

        [DllImport("spapi.dll", EntryPoint = "so_StopKeypadMode")]
        public static extern int so_StopKeypadMode(int iCommNo);

        [DllImport("spapi.dll", EntryPoint = "so_GetKeypadModeState")]
        public static extern int so_GetKeypadModeState(int iCommNo, ref byte mode);

        [DllImport("spapi.dll", EntryPoint = "so_GetKeypadData")]
        public static extern int so_GetKeypadData(int iCommNo, byte[] data, ref byte dataLen);

        [DllImport("spapi.dll", EntryPoint = "so_OutputLCD")]
        public static extern int so_OutputLCD(int iCommNo, byte[] data, byte dataLen);

        [DllImport("spapi.dll", EntryPoint = "so_SetAntennaSwitchNum")]
        public static extern int so_SetAntennaSwitchNum(int iCommNo, byte antennaNum);

        [DllImport("spapi.dll", EntryPoint = "so_GetAntennaSwitchNum")]
        public static extern int so_GetAntennaSwitchNum(int iCommNo, ref byte antennaNum);

        [DllImport("spapi.dll", EntryPoint = "so_SetAntennaSwitchState")]
        public static extern int so_SetAntennaSwitchState(int iCommNo, byte antenna1, byte antenna2);

        [DllImport("spapi.dll", EntryPoint = "so_GetAntennaSwitchState")]
        public static extern int so_GetAntennaSwitchState(int iCommNo, ref byte antenna1, ref byte antenna2);

        /// <summary>
        /// BTSettings_T needs Constructor so PIN and BTName have their 16 and 32 bytes before
        /// marshaling.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SetBTSettings")]
        public static extern int so_SetBTSettings(int iCommNo, ref BTSettings_T BTSettings);

        [DllImport("spapi.dll", EntryPoint = "so_GetBTSettings")]
        public static extern int so_GetBTSettings(int iCommNo, ref BTSettings_T BTSettings);

        [DllImport("spapi.dll", EntryPoint = "so_SetDestinationAddress")]
        public static extern int so_SetDestinationAddress(int iCommNo, byte destAddr);

        [DllImport("spapi.dll", EntryPoint = "so_GetDestinationAddress")]
        public static extern int so_GetDestinationAddress(int iCommNo, ref byte destAddr);

        [DllImport("spapi.dll", EntryPoint = "so_SetSourceAddress")]
        public static extern int so_SetSourceAddress(int iCommNo, byte srcAddr);

        [DllImport("spapi.dll", EntryPoint = "so_GetSourceAddress")]
        public static extern int so_GetSourceAddress(int iCommNo, ref byte srcAddr);

        [DllImport("spapi.dll", EntryPoint = "so_SetSelectSP")]
        public static extern int so_SetSelectSP(int iCommNo, byte number);

        [DllImport("spapi.dll", EntryPoint = "so_GetSelectSP")]
        public static extern int so_GetSelectSP(int iCommNo, ref byte number);

        [DllImport("spapi.dll", EntryPoint = "so_GetControlMultipleSP")]
        public static extern int so_GetControlMultipleSP(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetAntennaCtrlMethod")]
        public static extern int so_SetAntennaCtrlMethod(int iCommNo, byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_GetAntennaCtrlMethod")]
        public static extern int so_GetAntennaCtrlMethod(int iCommNo, ref byte flag);

        [DllImport("spapi.dll", EntryPoint = "so_SetReceiveTimeout")]
        public static extern int so_SetReceiveTimeout(int iCommNo, UInt32 timeout);

        /// <summary>
        /// No stop call is paired with this among these declarations, so the monitor delegate has
        /// to stay referenced for as long as the library might call it.
        /// </summary>
        [DllImport("spapi.dll", EntryPoint = "so_SetCommandMonitor")]
        public static extern int so_SetCommandMonitor(int iCommNo, COMMAND_MONITOR_CALLBACK Callback, int user);

        /* The structure of the data to use the API	*/
        public struct SelectParameters_T
        {
            /// <summary>
            /// With sequential layout, the three byte fields take offsets 0 to 2 and the uint
            /// Pointer is aligned to offset 4. Field order and types here must match the native
            /// structure.
            /// </summary>
            public byte Target;                             // 0~7 (5=Session 0, 6=Session 1, 7=Session 2, 4=Session 3).
            public byte Action;                             // 0~7
            public byte MBank;                              // 0= Reserved bank, Kill PW, 1= EPC bank, 2= TID Bank, 3= User Bank
            /// <summary>
            /// Counted in bits, so a start two bytes into the bank is 16.
            /// </summary>
            public uint Pointer;                            // Bit unit
            public byte Length;                             // Bit length
            public byte Truncate;                           // Specified sequence control
            public byte Reserve;                            // Currently Unused
            /// <summary>
            /// SizeConst fixes 32 inline bytes, 256 bits, right after Reserve at offset 11. The
            /// structure ends at byte 43 and is padded to 44 for the uint alignment.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Mask;                             // Up to 256 bits

            // Performs the required initialization of the structure
            public void Constructor()
            {
                // ERR_NOT_RESPONSE is 32, so the allocation matches SizeConst only while that
                // constant keeps its value.
                Mask = new byte[ERR_NOT_RESPONSE];		// 32 bytes = 256 bits
            }
        }

        /// <summary>
        /// None of these structs carries a StructLayout attribute, so each uses C#'s default
        /// sequential layout, and field order is part of the native contract. This one is all
        /// bytes: 1 + 1 + 2 + 62 + 2 = 68, with no padding.
        /// </summary>
        public struct TypeCTagID_T
        {
            /// <summary>
            /// EPC_Length 8 means the 2 PC bytes plus the first 6 EPC bytes make up the ID; the
            /// remaining EPC bytes are outside it.
            /// </summary>
            public byte EPC_Length;	                        // PC + EPC length	default:8byte (2+6), max:64byte (2+62)
            public byte antenna;	                        // Antenna number (Not related to a specification)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] PC;                               // PC
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
            public byte[] EPC;                              // EPC
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] CRC;                              // CRC

            /// <summary>
            /// An ordinary struct method, not a real constructor. new TypeCTagID_T() or default
            /// leaves the arrays null, so call this on each value, including each element of an
            /// array, before marshaling.
            /// </summary>
            public void Constructor()
            {
                PC = new byte[2];
                EPC = new byte[62];
                CRC = new byte[2];
            }
        }

        public struct TypeCTagRssi_T
        {
            public TypeCTagID_T UII;                        // Tag EPC
            public short RSSI;	                            // Current Tag Rssi

            public void Constructor()
            {
                // UII is a field, not a property, so calling Constructor on it updates the nested
                // value in place rather than a temporary copy.
                UII.Constructor();
            }
        }

        /// <summary>
        /// A ushort Length followed by 250 bytes gives a 252-byte structure in sequential layout.
        /// </summary>
        public struct TagMemoryData_T                // Tag Memory Data area
        {
            /// <summary>
            /// Counts the used bytes of Data. Data holds 250, so a larger Length has no buffer
            /// behind it.
            /// </summary>
            public ushort Length;		                    // Data length (Bytes unit).
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 250)]
            public byte[] Data;	                            // Data at the time of a write (Sending data only)  Memory data at the time of a read (Only receive data)

            public void Constructor()
            {
                Data = new byte[250];	// Max. 250Byte
            }
        }

        /// <summary>
        /// Layout worked through: pass at 0–3, UII 68 bytes at 4–71, MB at 72, one pad byte, SA
        /// aligned to 74, TMD aligned to 76 and 252 bytes long, for 328 bytes in total.
        /// </summary>
        public struct TagReadWrite_T
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] pass;	                            // Access password
            public TypeCTagID_T UII;	                    // TagID
            public byte MB;		                            // 0:EPC, 1:TID, 2:User
            public ushort SA;		                        // Bytes unit.
            public TagMemoryData_T TMD;	                    // Tag Memory Data.

            /// <summary>
            /// One call readies all five embedded arrays: pass, UII's PC, EPC and CRC, and
            /// TMD.Data.
            /// </summary>
            public void Constructor()
            {
                UII.Constructor();
                TMD.Constructor();
                pass = new byte[4];
            }
        }

        /// <summary>
        /// Three channel bytes then 50 RSSI bytes, 53 bytes in all.
        /// </summary>
        public struct RssiParam_T
        {	
            /// <summary>
            /// With CHS 0 and CHE 49, the span covers all 50 slots of RSSI.
            /// </summary>
            public byte CHS;		                        // Starting Channel numbers (From 0)    
            public byte CHE;		                        // The last channel number (Up to 49)  
            public byte CHB;		                        // Skipped channel (One) 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public byte[] RSSI;	                            // RSSI value at each channel (From CHS to CHE + CHB). 1Byte unit. 

            public void Constructor()
            {
                RSSI = new byte[50];
            }
        }

        public struct EEPROMReadWrite_T	                    // Data area memory data of EEPROM
        {
            /// <summary>
            /// SA and Length are both ushort byte counts; with the 64-byte Data this makes a
            /// 68-byte structure.
            /// </summary>
            public ushort SA;	                            // Starting address (Bytes unit. From 0)
            public ushort Length;	                        // Data length (Bytes unit.)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Data;	                            // Data at the time of the data write (Sending data only),  Memory data at the time of data read time (Reception data only)

            public void Constructor()
            {
                Data = new byte[64];
            }
        }

        /// <summary>
        /// Arrives in arrays through TAGINFO_NOTICE_CALLBACK. The layout is antenna, state, then
        /// the 68-byte tagID, 70 bytes in all.
        /// </summary>
        public struct TypeCTagNotice_T
        {
            public byte antenna;	                        // Antenna number (Not related to a specification) 
            public byte state;		                        // 0:NEW、1:STAY、2:REMOVE
            public TypeCTagID_T tagID;		                // Tag ID

            public void Constructor()
            {
                tagID.Constructor();
            }
        }

        public struct BTSettings_T
        {
            public byte BTType;	                            // Bluetooth® type (0: SPP)
            /// <summary>
            /// Says how many of the 16 PIN bytes are used.
            /// </summary>
            public byte PINLength;	                        // Number bytes of arrangement PIN, 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] PIN;                              // PIN.
            /// <summary>
            /// Says how many of the 32 BTName bytes are used.
            /// </summary>
            public byte BTNameLength;	                    // Number bytes of arrangement Bluetooth name,
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] BTName;                           // Bluetooth name.

            public void Constructor()
            {
                // ERR_WRITE_DATA is 16 and ERR_NOT_RESPONSE is 32, matching the SizeConst values
                // of PIN and BTName. The array lengths depend on those constants.
                PIN = new byte[ERR_WRITE_DATA];
                BTName = new byte[ERR_NOT_RESPONSE];
            }
        }

        // Data structure for the MT Common command and reply/response (License Free Protocol)
        public struct SpHeader_T
        {
            /// <summary>
            /// The header is 5 bytes: preamble, MType, code and a two-byte length, with data
            /// following.
            /// </summary>
            public byte preamble;	                        // Fixed value 0xBB
            public byte MType;		                        // Message Type 
            public byte code;		                        // CommandCode    ResponseCode
            /// <summary>
            /// Two separate bytes rather than a ushort, so byte order is whatever the filler
            /// writes. Per the field's note, 10 data bytes give a length of 12.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] length;	                        // Data Length = (Data length + 2byte)

            public void Constructor()
            {
                // Stores PREAMBLE, 0xbb, so a message built through Constructor starts with that
                // byte.
                preamble = (byte)PREAMBLE;
                length = new byte[2];
            }
        }

        public struct SpMessage_T
        {
            public SpHeader_T head;                         // Header
            /// <summary>
            /// Always 1024 inline bytes, however few are used, making SpMessage_T 5 + 1024 = 1029
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] data;                             // Data

            public void Constructor()
            {
                head.Constructor();
                data = new byte[1024];
            }
        }

        // Data structure for the MT Common command and reply/response (License Protocol)
        public struct SoHeader_T
        {
            /// <summary>
            /// Six byte fields, a ushort length at offset 6, year at 8, then six date and time
            /// bytes: 16 bytes in all.
            /// </summary>
            public byte symbol;		                        // Fixed value 0x53
            public byte flag;		                        // Communication options
            public byte MyAddr;		                        // My Address
            public byte PeAddr;		                        // Peer Address
            public byte MsgID;		                        // Serial number
            public byte optFlag;	                        // Option 
            /// <summary>
            /// Unlike SpHeader_T, the length here is a ushort, so it is stored in host byte order.
            /// </summary>
            public ushort length;	                        // Data Length
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] year;	                            // year
            public byte month;		                        //月 month
            public byte day;		                        // day
            public byte hour;		                        // hour
            public byte min;		                        // minute
            public byte sec;		                        // second
            /// <summary>
            /// Counts tens of milliseconds, so 45 means 450 ms.
            /// </summary>
            public byte msec;		                        // 10msec

            public void Constructor()
            {
                symbol = (byte)SYMBOL;
                year = new byte[2];
                // year[0] gets the value of ERR_NOT_RESPONSE, 32, and year[1] stays 0; the other
                // date and time bytes stay 0 until set.
                year[0] = ERR_NOT_RESPONSE;
            }
        }
        /// <summary>
        /// A 16-byte header plus 1024 data bytes, 1040 in all.
        /// </summary>
        public struct SoMessage_T
        {
            public SoHeader_T head;                         // Header
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] data;                             // Data

            public void Constructor()
            {
                head.Constructor();
                data = new byte[1024];
            }
        }

        /* Callback function definitions */
        public delegate int READ_MULTIPLE_CALLBACK(ref TypeCTagID_T tagID, int user);
        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler use Count, the second parameter, as the element
        /// count when it builds the managed array from the native pointer; with Count 3 the handler
        /// receives a three-element array.
        /// </summary>
        public delegate void TAGINFO_NOTICE_CALLBACK(
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] TypeCTagNotice_T[] tagIDs,
            byte Count, int user);
        /// <summary>
        /// Same rule as the tag notice: Length, parameter 1, sets how many key bytes the managed
        /// array gets.
        /// </summary>
        public delegate void KEYPAD_NOTICE_CALLBACK(
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] keyData,
            byte Length, int user);
        public delegate void FUNCTION_NOTICE_CALLBACK(byte func, int user);
        /// <summary>
        /// msg arrives as a native string and is marshaled into a new managed String for the
        /// handler.
        /// </summary>
        public delegate void COMMAND_MONITOR_CALLBACK(String msg, int user);

        // The communication setting value of FHSS/LBT function
        public struct FhssLbtParam_T
        {	
            /// <summary>
            /// Two bytes, then four ushorts at offsets 2, 4, 6 and 8, giving 10 bytes with no
            /// padding.
            /// </summary>
            public byte FHSS;		// FHSS(Frequency Hopping Spread Spectrum) 
                                    // = 0:Fix, = 1:When the error occurs, = 2:Light change 
    	                            // = 3:Change halfway or when the error occurs, = 4:Change halfway
            public byte LBT;		// LBT(Listen Before Talk) 
                                    // = 0:Not use LBT, = 1:Use Fix, = 2:Cross APO gate, = 3:All of the channel scanning
            public ushort RT;		// Remaining Tromsmitting time. 0~1000 (0:Infinity, 1000msec)
            public ushort IT;		// Continuation Transmitting pause time of the same channel. 0~1000 (1000msec)
            public ushort CST;		// Channel Scanning time. 0~50 (usec) 
            public ushort RFL;		// RF Level. The minimum value of Receive Level. (BYTE:0~62:uV(Max.-2dBm)
        }

        /// <summary>
        /// Seven single bytes, so the layout is 7 bytes with no padding, and no Constructor is
        /// needed.
        /// </summary>
        public struct QueryParameters_T
        {
            public byte DR;         // Divide Ratio (0:8 1:64/3) 
            public byte M;          // Miller (0:FM0 1:2 2:4 3:8) 
            public byte TRext;      // TRext (0:Without pilot-tone 1:Use pilot-tone 2:Short-pilot_tone) 
            public byte Sel;        // 0:All 1:All 2:~S 3:S 
            public byte Session;    // 0:S0 1:S1 2:S2 3:S3 
            public byte Target;     // 0:A 1:B 
            public byte Q;          // Q (0~15) 
        }

    }
}
/*********************************************************************************************************************
 * End of Source File
 *********************************************************************************************************************/
