/*
 * Declares the structures passed between managed code and a native reader-writer manager for
 * Select/Access commands. They cover the stop result, the per-category block ranges and write data
 * to send, the data or error information returned per tag, and the antenna and AFI settings. Every
 * structure uses sequential layout, so memory order follows declaration order. Byte arrays marked
 * ByValArray are embedded inline at their declared size instead of being passed as references.
 */
using System.Runtime.InteropServices;
using Felica;

namespace RWManagerNET {
   #region struct 構造体定義


   /// <summary>
   /// Select/Accessストップコマンドの戻り値情報
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct ACCESSSTOP_RES_INF {
      public ResResult Result;	// 戻り値結果
      public ushort ErrFieldNo;	// エラー情報1

   };



   /// <summary>
   /// Select/Accessの各アクセスコマンドの
   /// ＩＤ指定での対象ｵﾌﾞｼﾞｪｸﾄ情報
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public struct ACCESS_DATA_INF {
      /// <summary>
      /// Four groups follow, each made of a start block number, a block count and an inline write
      /// buffer. With default packing the groups take 36, 36, 36 and 516 bytes, so the structure is
      /// 624 bytes.
      /// </summary>
      public ushort StartObjID_r; // 読み出し先頭ブロックNo
      public ushort CountOfObj_r; // 読み出し対象ブロック数
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] WriteData_r;     // 書き込みデータ
      public ushort StartObjID_e; // 非発行先頭ブロックNo
      public ushort CountOfObj_e; // 非発行対象ブロック数
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] WriteData_e;     // 書き込みデータ
      public ushort StartObjID_t;	// 温度検知トリガリセット先頭ブロックNo
      public ushort CountOfObj_t;	// 温度検知トリガリセット対象ブロック数
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] WriteData_t;     // 書き込みデータ
      public ushort StartObjID_u;	// ユーザ応答前データ先頭ブロックNo
      public ushort CountOfObj_u;	// ユーザ応答前データブロック数
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
      public byte[] WriteData_u;     // 書き込みデータ
   };



   /// <summary>
   /// AccessSuccess_Data,IventのＡＣＫ受信時のデータ情報。
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public struct ACCESS_SUCCESS_DATA {
      public byte AntennaNo;	// アンテナ番号
      public byte ChNo;      // 読み出し時のRF通信のチャンネル番号
      public ushort SignalLevel; // 読み出し時の信号レベル
      public ID_LIST IdList;      // ID情報

      /// <summary>
      /// Each length field comes before a fixed-size buffer that is always marshalled at its full
      /// declared size. The length, not the array's Length, tells how much of the buffer was
      /// transferred.
      /// </summary>
      public ushort DataLength_r;// リードデータのデータの転送量
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] Data_r;     // 読み出し指定時リードデータ1ブロック目～4ブロック目の16バイト分のデータ
      public ushort DataLength_e;// Eデータのデータの転送量
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] Data_e;     // 非発行指定時リードデータ1ブロック目～4ブロック目の16バイト分のデータ
      public ushort DataLength_t;// Tデータのデータの転送量
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
      public byte[] Data_t;     // 温度検知トリガリセット指定時リードデータ1ブロック目～4ブロック目の16バイト分のデータ
      public ushort DataLength_u;// Uデータのデータの転送量
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
      public byte[] Data_u;     // ユーザ応答前データ指定時リードデータ1ブロック目～32ブロック目の512バイト分のデータ
   };



   /// <summary>
   /// AccessError_DataのＮＡＫ受信時及びＡＣＫ無時のデータ情報
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public struct ACCESS_ERROR_DATA {
      public ID_LIST IdList;          // ID情報
      public RWErrorFlag RWError;	// リーダライタ側のエラー情報
      public TagErrorFlag TagError;	// タグ側情報
   };



   /// <summary>
   /// アンテナ情報
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public struct ANTENNA_INF {
      public ushort AntennaTableNo;			// アンテナ出力テーブル番号
      public AntennaDirectionFlag AntennaDirection;	// アンテナ方向出力設定
   };



   /// <summary>
   /// AFI条件
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
   public struct AFI_COND {
      /// <summary>
      /// The AFI value comes first and a reserved byte follows, giving a 2-byte structure.
      /// </summary>
      public byte Afi;		// AFI値
      public byte Reserve;	// 予約
   };

   #endregion

}
