using System;

namespace ReaderLibrary
{
    /// <summary>
    /// TagEventArgsのイベント内容用クラス
    /// </summary>
    public class TagEventArgs : System.EventArgs
    {
        /// <summary>
        /// イベントの種類
        /// </summary>
        public enum EventType
        {
            /// <summary>
            /// ReaderBase dispatches each type to its own event, and ERROR and the sensor types
            /// each have their own constructor.
            /// </summary>
            CONNECTED = 1,
            DISCONNECTED = 2,
            FINDTAG = 3,
            LOSTTAG = 4,
            ERROR = 5,
            SENSORDATA = 6,
            SENSORSETTING = 7,
        }

        private EventType _eventType;
        private String _tagID;
        private int _readerNo;
        private int _antennaNo;
        private float _speed;
        private float _rssi;
        private String _errorMsg;
        private String _sensorData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tagID"></param>
        /// <param name="readerNo"></param>
        public TagEventArgs(string tagID,int readerNo)
        {
            // This is the shorthand used for Connected and Disconnected as well, so those
            // arguments report FINDTAG as their type.
            _eventType = EventType.FINDTAG;
            _tagID = tagID;
            _readerNo = readerNo;
            _antennaNo = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="tagID"></param>
        /// <param name="readerNo"></param>
        /// <param name="antennaNo"></param>
        public TagEventArgs(EventType eventType,string tagID,int readerNo,int antennaNo)
        {
            _eventType = eventType;
            _tagID = tagID;
            _readerNo = readerNo;
            _antennaNo = antennaNo;
            
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="tagID"></param>
        /// <param name="readerNo"></param>
        public TagEventArgs(EventType eventType,string tagID,int readerNo)
        {
            _eventType = eventType;
            _tagID = tagID;
            _readerNo = readerNo;
            _antennaNo = 0;
        }

        /// <summary>
        ///  コンストラクタ
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="tagID"></param>
        /// <param name="readerNo"></param>
        /// <param name="antennaNo"></param>
        /// <param name="speed"></param>
        /// <param name="rssi"></param>
        public TagEventArgs(EventType eventType,string tagID,int readerNo,int antennaNo,float speed,float rssi)
        {
            _eventType = eventType;
            _tagID = tagID;
            _readerNo = readerNo;
            _antennaNo = antennaNo;
            _speed = speed;
            _rssi = rssi;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="readerNo"></param>
        /// <param name="errorMsg"></param>
        public TagEventArgs(int readerNo,string errorMsg)
        {
            // The tag id stays null for errors.
            _eventType = EventType.ERROR;
            _readerNo = readerNo;
            _errorMsg = errorMsg;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="tagID"></param>
        /// <param name="sensorData"></param>
        public TagEventArgs(EventType eventType,string tagID,string sensorData)
        {
            // Reader number and antenna stay 0 for sensor events.
            _eventType = eventType;
            _tagID = tagID;
            _sensorData = sensorData;
        }

        /// <summary>
        /// イベントの種類
        /// </summary>
        public EventType EventTypeValue
        {
            get { return _eventType; }
        }

        /// <summary>
        /// TagID
        /// </summary>
        public string TagID
        {
            get { return _tagID; }
        }

        /// <summary>
        /// Reader番号
        /// </summary>
        public int ReaderNo
        {
            get { return _readerNo; }
        }

        /// <summary>
        /// アンテナ番号
        /// </summary>
        public int AntennaNo
        {
            get { return _antennaNo; }
        }

        /// <summary>
        /// タグの移動速度
        /// </summary>
        public float Speed
        {
            get { return _speed; }

        }

        /// <summary>
        /// 受信信号強度
        /// </summary>
        public float RSSI
        {
            get { return _rssi; }
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMsg; }
        }

        /// <summary>
        /// センサデータ
        /// </summary>
        public string SensorData
        {
            get { return _sensorData; }
        }
    }
}
