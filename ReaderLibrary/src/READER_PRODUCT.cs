/*
 * Lists the supported reader products as integer codes. Numbering starts at 1 and each later
 * member takes the previous value plus one, so a member's value depends on its position in the
 * list.
 */
namespace ReaderLibrary
{
    /// <summary>
    /// 対象リーダー製品端末列挙型（昇順厳守の事。） 
    /// </summary>
    public enum READER_PRODUCT : int
    {
        /// <summary>
        /// Because counting starts here at 1, default(READER_PRODUCT) is 0 and names no product.
        /// SmartReader is 2 and JT250 is 3.
        /// </summary>
        TIR2450H = 1,   //!< 対象リーダー：TIR2450H
        SmartReader,    //!< 対象リーダー：SmartReader
        JT250,          //!< 対象リーダー：JT250
        JT7720,         //!< 対象リーダー：JT7720
        U1600,          //!< 対象リーダー：U1600
        AT870,          //!< 対象リーダー：AT870
        ALR9990_GATEA,  //!< 対象リーダー：ALR9990ゲートA
        IB02,           //!< 対象リーダー：IB02
        MAGELLAN,       //!< 対象リーダー：MAGELLAN
        ASI4300,        //!< 対象リーダー：ASI4300
        CR310D,         //!< 対象リーダー：CR310D
        MRFID,          //!< 対象リーダー：MRFID
        CIDSReader,     //!< 対象リーダー：CIDSReader
        AMBReader,      //!< 対象リーダー：AMBReader
        ASIKEY,         //!< 対象リーダー：ASIKEY
        ALR9990_GATEB,  //!< 対象リーダー：ALR9990ゲートB
        ALR9990_BOX,    //!< 対象リーダー：ALR9990箱モード
        ACR122,         //!< 対象リーダー：ACR122
        ALR9900,        //!< 対象リーダー：ALR9900
        DHT126S,        //!< 対象リーダー：DHT126S
        PASORI,         //!< 対象リーダー：PaSoRi
        JT300,          //!< 対象リーダー：JT300
        /// <summary>
        /// The members from here on have no comments, but their values keep counting up: JT300 is
        /// 22, so JT320 is 23.
        /// </summary>
        JT320,
        DOTR,
        REVOLUTION,
        UR20,
        Morphic,
        IU9061,
        XIT200,
        DTX8,
        ACR1251,
        BALTECH,
        SAMPO,
        Blaster,
        AT388,
        Stix,
        UR30,
        SOBAL,
        ATD100,
        MASPRO,
        XSPAN,
        ALR_F800,
        BHT1281,
        PSRWU9000,
        CIR215,
        HUM1900,
        HUM1900LAN,
        TR3,
        M1850S,
        CIR415,
        UTR_SUN,
        MANICA_WIFI,
        MASPRO_1W,
        MASPRO_6P,
        MASPRO_6P_1W,
        A312,
        RFU630,
        BU01,
        SR7,
        SR5000,
        MR11A7,
        /// <summary>
        /// As the last of 62 members, V780 is 62. Inserting a member above this line would shift
        /// every value after it.
        /// </summary>
        V780,
    }
}
