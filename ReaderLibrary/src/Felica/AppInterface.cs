/*
 * Declares the numeric status codes and the sequential-layout structures exchanged with the FeliCa
 * and reader-writer control libraries through platform invoke. The two enumerations give names to
 * raw unsigned return values. FeliCa-layer codes start at 1000 and reader-writer-layer codes start
 * at 100, so the range of a code tells which layer produced it. The structures fix field order and
 * packing so that their memory image has a known size and known offsets. Fields described as
 * pointers are held as 32-bit integers, so the layout gives each of them four bytes.
 */
using System;
using System.Runtime.InteropServices; // DllImport属性を利用可能にする

namespace Felica {
   /// <summary>
   /// FeliCa制御ライブラリで使用する列挙型：
   /// FeliCaコマンド並びにReaderWriter制御ライブラリで発生したエラーを示す
   /// </summary>
   public enum EnumrationFeliCaErrorType : uint {
      /// <summary>
      /// The base type is uint, so a value returned by the native library can be cast straight to
      /// this enumeration. Success is 1000, not zero, so a success test must compare against this
      /// member rather than against 0.
      /// </summary>
      FELICA_ERROR_NOT_OCCURRED = 1000,				   // エラーは発生していません
      FELICA_UNKNOWN_ERROR = 1001,						// 不明なエラーです
      FELICA_ILLEGAL_ARGUMENT = 1002,					// 引数が不正です
      FELICA_MEMORY_ALLOCATION_ERROR = 1003,			// メモリの確保に失敗しました
      FELICA_THREAD_CREATION_ERROR = 1004,			// スレッドの生成に失敗しました
      FELICA_LIBRARY_NOT_INITIALIZED = 1005,			// ライブラリが初期化されていません
      FELICA_LIBRARY_ALREADY_INITIALIZED = 1006,	// ライブラリの初期化に失敗しました
      FELICA_INVALID_FILE_NAME = 1007,					// ファイル名が不正です
      FELICA_FILE_NOT_FOUND = 1008,						// ファイルが見つかりません
      FELICA_FILE_OPEN_ERROR = 1009,					// ファイルのオープンに失敗しました
      FELICA_FILE_NOT_OPENED = 1010,					// ファイルがオープンされていません
      FELICA_FILE_ALREADY_OPENED = 1011,				// ファイルは既にオープンされています
      FELICA_INVALID_DIRECTORY_NAME = 1012,			// ディレクトリ名が不正です
      FELICA_DIRECTORY_NOT_FOUND = 1013,				// ディレクトリが見つかりません
      FELICA_DIRECTORY_OPEN_ERROR = 1014,				// ディレクトリのオープンに失敗しました
      FELICA_DIRECTORY_NOT_OPENED = 1015,				// ディレクトリがオープンされていません
      FELICA_DIRECTORY_ALREADY_OPENED = 1016,		// ディレクトリは既にオープンされています
      FELICA_INVALID_COMMUNICATIONS_PORT_NAME = 1017,	// 通信ポート名が不正です
      FELICA_COMMUNICATIONS_PORT_NOT_FOUND = 1018,		// 通信ポートが見つかりません
      FELICA_COMMUNICATIONS_PORT_OPEN_ERROR = 1019,	// 通信ポートのオープンに失敗しました
      FELICA_COMMUNICATIONS_PORT_NOT_OPENED = 1020,	// 通信ポートがオープンされていません
      FELICA_COMMUNICATIONS_PORT_ALREADY_OPENED = 1021,	// 通信ポートは既にオープンされています
      FELICA_INVALID_TIME_OUT = 1022,					// タイムアウト時間が不正です
      FELICA_INVALID_BAUD_RATE = 1023,					// ボーレートが不正です
      FELICA_INVALID_RETRY_COUNT = 1024,				// リトライ回数が不正です
      /// <summary>
      /// The values run without gaps or repeats from 1000 to 1069. Each member is one more than the
      /// member before it.
      /// </summary>
      FELICA_READER_WRITER_CONTROL_LIBRARY_NOT_FOUND = 1025,	// ReaderWriter制御ライブラリが見つからない
      FELICA_READER_WRITER_CONTROL_LIBRARY_LOAD_ERROR = 1026,	// ReaderWriter制御ライブラリのロードに失敗した
      FELICA_READER_WRITER_OPEN_ERROR = 1027,						// ReaderWriterのオープンに失敗しました
      FELICA_READER_WRITER_OPEN_AUTO_ERROR = 1028,						// ReaderWriterのオートオープンに失敗しました
      FELICA_READER_WRITER_NOT_OPENED = 1029,						// ReaderWriterがオープンされていません
      FELICA_READER_WRITER_ALREADY_OPENED = 1030,				// ReaderWriterは既にオープンされています
      FELICA_READER_WRITER_RECONNECT_ERROR = 1031,						// ReaderWriterの再接続に失敗しました
      FELICA_MESSAGE_OF_CARD_FIND_REGISTRATION_ERROR = 1032,		// カード検出イベントのメッセージ登録に失敗した場合
      FELICA_MESSAGE_OF_CARD_LOSS_REGISTRATION_ERROR = 1033,	// カード紛失イベントのメッセージ登録に失敗した場合
      FELICA_CALL_BACK_PARAMETERS_NOT_SETTED = 1034,				// カード検出イベント通知用のパラメータが未設定
      FELICA_SUCCESSIVE_POLLING_FOR_CALL_BACK_NOT_STARTED = 1035,	// 連続ポーリング開始命令の実行に失敗した場合
      /// <summary>
      /// From here through 1044, and again at 1061 and 1062, each code is named after a single
      /// FeliCa command. The codes around them are named after library, file, port or state
      /// conditions.
      /// </summary>
      FELICA_POLLING_ERROR = 1036,				      // ポーリングエラー
      FELICA_REQUEST_RESPONSE_ERROR = 1037,				// Request Responseエラー
      FELICA_REQUEST_SERVICE_ERROR = 1038,				// Request Serviceエラー
      FELICA_MUTUAL_AUTHENTICATION_ERROR = 1039,		// 相互認証エラー
      FELICA_READ_BLOCK_ERROR = 1040,						// Read Blockエラー
      FELICA_WRITE_BLOCK_ERROR = 1041,					// Write Blockエラー
      FELICA_READ_BLOCK_WITHOUT_ENCRYPTION_ERROR = 1042,	// Read Block Without Encryptionエラー
      FELICA_WRITE_BLOCK_WIHTOUT_ENCRYPTION_ERROR = 1043,	// Write Block Without Encryptionエラー
      FELICA_DUMB_ERROR = 1044,      // Dumbエラー
      FELICA_MAKE_ACCESS_KEYS_ERROR = 1045,				// アクセス鍵生成エラー
      FELICA_CARD_INFORMATION_NOT_FOUND = 1046,			// カード情報未取得
      FELICA_CARD_INFORMATION_ACCESS_ERROR = 1047,		// カード情報アクセスエラー
      FELICA_INVALID_CARD_INDEX = 1048,					// カード番号不正
      FELICA_CARD_IDM_UNMATCHED = 1049,					// IDm不一致エラー
      FELICA_MUTUAL_AUTHENTICATION_NOT_DONE = 1050,		// 相互認証未実行エラー
      FELICA_ILLEGAL_SERVICE_SETTED = 1051,				// サービス設定エラー
      FELICA_BLOCK_LIST_GENERATION_ERROR = 1052,			// ブロックリスト生成エラー
      FELICA_ACCESS_LIBRARY_FUNCTION_ERROR = 1053,		// アクセス制御ライブラリエラー
      FELICA_EXCHANGE_KEY_ERROR = 1054,					// 鍵交換エラー
      FELICA_SUCCESSIVE_POLLING_FOR_CALL_BACK_ALREADY_STARTED = 1055, // 連続ポーリング開始済みエラー
      FELICA_MESSAGE_OF_READER_WRITER_CONNECT_REGISTRATION_ERROR = 1056, // ReaderWriter接続イベントのメッセージ登録に失敗した場合
      FELICA_MESSAGE_OF_READER_WRITER_PULLOUT_REGISTRATION_ERROR = 1057, // ReaderWriter引き抜きイベントのメッセージ登録に失敗した場合
      FELICA_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_NOT_STARTED = 1058, // プラグアンドプレイ通知開始命令の実行に失敗した場合
      FELICA_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_ALREADY_STARTED = 1059,// プラグアンドプレイ通知開始済みエラー
      FELICA_API_NOT_IMPLEMENTED_FOR_THIS_PLATHOME = 1060,	// 当プラットフォーム上実装しないAPIが呼ばれた場合
      FELICA_REQUEST_SYSTEM_CODE_ERROR = 1061,				// Request System Codeエラー
      FELICA_SEARCH_SERVICE_CODE_ERROR = 1062,				// Search Service Codeエラー
      FELICA_APPEND_KEY_LIST_TO_ACCESS_KEYS_ERROR = 1063,	// アクセス鍵テーブルへのキーリスト追加エラー
      FELICA_SET_SHARED_OPEN_MODE_ERROR = 1064,				// ReaderWriterオープンモード変更時の他プロセスオープンエラー
      FELICA_TRANSACTION_LOCK_ERROR = 1065,					// ロック獲得エラー
      FELICA_TRANSACTION_UNLOCK_ERROR = 1066,				// ロック解放エラー
      FELICA_SET_LOCK_TIMEOUT_ERROR = 1067,					// ロック待ち時間設定エラー
      FELICA_GET_LOCK_TIMEOUT_ERROR = 1068,					// ロック待ち時間取得エラー
      /// <summary>
      /// This last member has no trailing comma, so a member added after it needs a comma added
      /// here.
      /// </summary>
      FELICA_GET_DEVICE_INFO_FAILED = 1069					// デバイス情報許可エラー
   };

   /// <summary>
   /// FeliCa制御ライブラリで使用する列挙型：
   /// ReaderWriter制御ライブラリで発生したエラーを示す
   /// </summary>
   public enum EnumrationRwErrorType : uint {
      /// <summary>
      /// Reader-writer codes start at 100 for success, mirroring the FeliCa set at 1000. No member
      /// has the value 0, so casting 0 gives an unnamed value.
      /// </summary>
      RW_ERROR_NOT_OCCURRED = 100,					// エラーは発生していません
      RW_UNKNOWN_ERROR = 101,							// 不明なエラーです
      RW_ILLEGAL_ARGUMENT = 102,						// 引数が不正です
      RW_MEMORY_ALLOCATION_ERROR = 103,				// メモリの確保に失敗しました
      RW_THREAD_CREATION_ERROR = 104,				// スレッドの生成に失敗しました
      RW_LIBRARY_NOT_INITIALIZED = 105,				// ライブラリが初期化されていません
      RW_LIBRARY_ALREADY_INITIALIZED = 106,			// ライブラリの初期化に失敗しました
      RW_INVALID_FILE_NAME = 107,					// ファイル名が不正です
      RW_FILE_NOT_FOUND = 108,						// ファイルが見つかりません
      RW_FILE_OPEN_ERROR = 109,						 // ファイルのオープンに失敗しました
      RW_FILE_NOT_OPENED = 110,						// ファイルがオープンされていません
      RW_FILE_ALREADY_OPENED = 111,					// ファイルは既にオープンされています
      RW_INVALID_DIRECTORY_NAME = 112,				// ディレクトリ名が不正です
      RW_DIRECTORY_NOT_FOUND = 113,					// ディレクトリが見つかりません
      RW_DIRECTORY_OPEN_ERROR = 114,					// ディレクトリのオープンに失敗しました
      RW_DIRECTORY_NOT_OPENED = 115,					// ディレクトリがオープンされていません
      RW_DIRECTORY_ALREADY_OPENED = 116,				// ディレクトリは既にオープンされています
      RW_INVALID_COMMUNICATIONS_PORT_NAME = 117,	// 通信ポート名が不正です
      RW_COMMUNICATIONS_PORT_NOT_FOUND = 118,		// 通信ポートが見つかりません
      RW_COMMUNICATIONS_PORT_OPEN_ERROR = 119,		// 通信ポートのオープンに失敗しました
      RW_COMMUNICATIONS_PORT_NOT_OPENED = 120,		// 通信ポートがオープンされていません
      RW_COMMUNICATIONS_PORT_ALREADY_OPENED = 121,	// 通信ポートは既にオープンされています
      RW_INVALID_TIME_OUT = 122,						// タイムアウト時間が不正です
      RW_INVALID_BAUD_RATE = 123,					// ボーレートが不正です
      RW_PLUGINS_HOME_DIRECTORY_NOT_SETTED = 124,	// プラグインズのホームディレクトリ未設定
      RW_PLUGINS_HOME_DIRECTORY_NOT_FOUND = 125,	// プラグインズのホームディレクトリのディレクトリコケ
      RW_PLUGINS_INITIALIZE_ERROR = 126,				// プラグインズの初期化エラー
      RW_PLUGIN_NOT_FOUND = 127,						// プラグインが見つからない
      RW_COMMAND_PLUGIN_NOT_FOUND = 128,				// コマンドプラグインが見つからない
      RW_DEVICE_PLUGIN_NOT_FOUND = 129,				// デバイスプラグインが見つからない
      RW_SECURITY_PLUGIN_NOT_FOUND = 130,			// セキュリティプラグインが見つからない
      RW_TABLE_ACCESS_ERROR = 131,					// テーブルアクセスエラー
      RW_COMMAND_NOT_FOUND = 132,					// コマンドが見つからない
      RW_SCRIPT_EXECUTION_ERROR = 133,				// スクリプト実行エラー
      RW_COMMUNICATIONS_PORT_INITIALIZE_ERROR = 134,// 通信ポート初期化エラー
      RW_COMMUNICATIONAS_PORT_SET_TIME_OUT_ERROR = 135,//通信ポートタイムアウト設定エラー
      /// <summary>
      /// This member and the one above share the value 135, and the two purging members below share
      /// 138. Comparing against either name matches the same code, and converting the number back
      /// to text may give either spelling.
      /// </summary>
      RW_COMMUNICATIONS_PORT_SET_TIME_OUT_ERROR = 135,//通信ポートタイムアウト設定エラー
      RW_ILLEGAL_COMMUNICATIONS_PORT_STATUS = 136,	// 通信ポートステータス異常
      RW_COMMUNICATIONS_PORT_MASKING_ERROR = 137,	// 通信ポートマスキングエラー
      RW_COMMUNICATIONAS_PORT_PURGING_ERROR = 138,	// 通信ポートパージングエラー
      RW_COMMUNICATIONS_PORT_PURGING_ERROR = 138,	// 通信ポートパージングエラー
      RW_PLAIN_DATA_LOAD_ERROR = 139,				// プレーンデータロードエラー
      RW_PLAIN_DATA_SAVE_ERROR = 140,				// プレーンデータセーブエラー
      RW_CIPHER_DATA_LOAD_ERROR = 141,				// 暗号化データロードエラー
      RW_CIPHER_DATA_SAVE_ERROR = 142,				// 暗号化データセーブエラー
      RW_RANDOM_NUMBER_NOT_SETTED = 143,				// 乱数未設定エラー
      RW_TRANSACTION_ID_NOT_SETTED = 144,			// トランザクションID未設定エラー
      RW_TRANSACTION_KEY_ACCESS_ERROR = 145,		// トランザクション鍵アクセスエラー
      RW_ILLEGAL_TRANSACTION_KEY = 146,				// 不正なトランザクション鍵
      RW_COMMUNICATIONS_PARITY_ERROR = 147,			// 通信パリティエラー
      RW_NAK_RECEIVED = 148,							// NAKを受信
      RW_SYNTAX_ERROR = 149,							// シンタックスエラー
      RW_ILLEGAL_PACKET_RECEIVED = 150,				// 不正なパケットを受信
      RW_SESSION_COUNT_OVER = 151,					// セッションカウント数オーバー
      RW_RESPONSE_PACKET_NOT_RECEIVED = 152,		// レスポンスパケット未受信
      RW_DATA_SENDING_ERROR = 153,					// データ送信エラー
      RW_DATA_SENDING_TIME_OUT = 154,				// データ送信タイムアウトエラー
      RW_DATA_RECEIVING_ERROR = 155,					// データ受信エラー
      RW_DATA_RECEIVING_TIME_OUT = 156,				// データ受信タイムアウトエラー
      RW_CARD_NOT_FOUND = 157,						// カードが見つからない
      RW_INVALID_CARD_INDEX = 158,					// カード番号不正
      RW_CARD_STATUS_FLAG_ERROR = 159,				// カードステータスフラグエラー
      RW_DUMB_RESPONSE_PACKET_NOT_RECEIVED = 160,	// ダムレスポンスパケット未受信
      RW_USER_KEY_ERROR = 161,						// ユーザー鍵エラー
      RW_USER_KEY_EXPIRATION = 162,					// ユーザー鍵有効期限切れ
      RW_CALL_BACK_PARAMETERS_NOT_SETTED = 163,		// カード検出イベント通知用のパラメータが未設定
      RW_MESSAGE_OF_READER_WRITER_CONNECT_REGISTRATION_ERROR = 164, // リーダライタ接続イベントのメッセージ登録に失敗した場合
      RW_MESSAGE_OF_READER_WRITER_PULLOUT_REGISTRATION_ERROR = 165, // リーダライタ引き抜きイベントのメッセージ登録に失敗した場合
      RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_NOT_STARTED = 166,		// プラグアンドプレイ通知開始命令の実行に失敗した場合
      RW_PLUG_AND_PLAY_WATCH_FOR_CALL_BACK_ALREADY_STARTED = 167,	// プラグアンドプレイ通知開始済みエラー
      RW_WINDOW_CLASS_OF_PLUG_AND_PLAY_REGISTRATION_ERROR = 168,	// プラグアンドプレイ通知用ウィンドウクラス登録エラー
      RW_WINDOW_OF_PLUG_AND_PLAY_CREATE_ERROR = 169,				// プラグアンドプレイ通知用ウィンドウ作成エラー
      RW_GUID_DEVICE_INFORMATION_SET_ERROR = 170,	// ＧＵＩＤデバイス情報セットエラー
      RW_GUID_INTERFACE_DATA_ERROR = 171,			// ＧＵＩＤインタフェースデータエラー
      RW_GUID_SYMBOLIC_DATA_ERROR = 172,			// ＧＵＩＤシンボリックデータエラー
      RW_API_NOT_IMPLEMENTED_FOR_THIS_PLATHOME = 173,// 当プラットフォーム上実装しないAPIが呼ばれた場合
      RW_REQUEST_SYSTEM_CODE_ERROR = 174,			// Request System Code実行時エラー
      RW_SEARCH_SERVICE_CODE_ERROR = 175,			// Search Service Code実行時エラー
      RW_USB_COMMUNICATION_ERROR = 176,				// USB通信エラー
      RW_READER_WRITER_DISCONNECTED = 177,			// リーダライタ未接続エラー
      RW_NO_SYSTEM_RESOURCES_ERROR = 178,			// システムリソース未検出エラー
      RW_COMMAND_CHECKSUM_ERROR = 179,				// コマンドパケットのチェックサムエラー
      RW_COMMAND_IDTR_ERROR = 180,					// コマンドパケットのフレームIDエラー
      RW_READER_WRITER_MODE_ERROR = 181,			// リーダライタのモードエラー
      RW_INVALID_COMMAND_PACKET_PARAMETER = 182,	// 無効なコマンドパケットパラメータ
      RW_INVALID_COMMAND_CODE = 183,				// 無効なコマンドコード
      RW_READER_WRITER_VERSION_MISMATCH = 184,		// ＲＷコマンドとリーダライタのバージョンの不一致
      RW_ILLEGAL_COMMAND_PACKET = 185,				// 不正なコマンドパケット指定エラー
      RW_READER_WRITER_UNIT_NUMBER_ERROR = 186,		// リーダライタユニット番号エラー
      RW_LOCK_TIMEOUT = 187,						// ロック待ちタイムアウトエラー
      RW_GET_ACCESS_AUTHORITY_ERROR = 188,			// ロック獲得エラー
      /// <summary>
      /// Values run from 100 to 189. Because of the two shared values, there are 92 names for 90
      /// codes.
      /// </summary>
      RW_READER_WRITER_VERSION_UNSUPPORTED = 189	// リーダライタ未対応エラー
   };

   /// <summary>
   /// FeliCaを定義する構造体
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet=CharSet.Ansi)]
   public struct StructurePolling {
      /// <summary>
      /// Sequential layout with Pack = 4 places this Int32 at offset 0 and the byte at offset 4.
      /// The structure is then padded to 8 bytes so its size is a multiple of four.
      /// </summary>
      public Int32 lngSystemCode;	// システムコード値
      public Byte bytTimeSlot;		// ポーリングにおけるアンチコリジョン処理のタイムスロット値
   };

   /// <summary>
   /// カード情報を定義する構造体
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet=CharSet.Ansi)]
   public struct StructureCardInformation {
      /// <summary>
      /// The two 32-bit fields sit at offsets 0 and 4, giving an 8-byte structure. Their comments
      /// describe them as addresses of the IDm and PMm buffers rather than the bytes themselves.
      /// </summary>
      public Int32 lngCardIdm;	// IDm値のポインタ
      public Int32 lngCardPmm;	// PMm値のポインタ
   };

   /// <summary>
   /// FeliCa Read Block Without Encryption Command用の
   /// 入力構造体を定義する構造体
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet=CharSet.Ansi)]
   public struct InputStructureReadBlockWithoutEncryption {
      /// <summary>
      /// With Pack = 4, each single-byte count is followed by three padding bytes so the next Int32
      /// starts on a four-byte boundary. The offsets are 0, 4, 8, 12 and 16, for a 20-byte
      /// structure.
      /// </summary>
      public Int32 lngCardIdm;			// IDm値のポインタ
      /// <summary>
      /// This count and the block count below are single bytes, so either list can describe at most
      /// 255 entries.
      /// </summary>
      public Byte bytNumberOfServices;	// サービスコードリスト内のサービスコード数
      public Int32 lngServiceCodeList;	// サービスコードリストのポインタ
      public Byte bytNumberOfBlocks;	// ブロックリスト内のブロック数
      public Int32 lngBlockList;		// ブロックリストのポインタ
   };

   /// <summary>
   /// FeliCa Read Block Without Encryption Command用の
   /// 出力構造体を定義する構造体
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet=CharSet.Ansi)]
   public struct OutputStructureReadBlockWithoutEncryption {
      /// <summary>
      /// Four consecutive Int32 fields give a 16-byte image at offsets 0, 4, 8 and 12. The block
      /// data field holds an address, and the field above gives how many blocks it refers to.
      /// </summary>
      public Int32 lngStatusFlag1;			// ステータスフラグ1
      public Int32 lngStatusFlag2;			// ステータスフラグ2
      public Int32 lngResultNumberOfBlocks;	// 結果ブロック数
      public Int32 lngBlockData;			// ブロックデータのポインタ
   };
}
