namespace ReaderLibrary.Sensor
{
    /// <summary>
    /// センサー処理インターフェース
    /// セットされている端末の中で、SensorControllerON/OFFが実行可能かどうかのチェックを
    /// SensorController処理前に実行して下さい。Sensor機能をサポートしていない端末の場合は、
    /// リーダの初期化エラーの後に判別することが出来ます。
    /// <remarks>
    /// ライブラリ読み込み後に必ず実行させて下さい。
    /// </remarks>
    /// </summary>
    public interface ISensorInterface
    {
        /// <summary>
        /// センサー対象としてTIDの読み取りを開始します。
        /// <remarks>アンテナON、ONLINE状態にて実施して下さい。</remarks>
        /// </summary>
        void TIDPollingStart();

        /// <summary>
        /// アンテナON、Online, TIDPollingStart, SensorPollingStart
        /// の順で実行
        /// </summary>
        /// <param name="sensorTag"></param>
        void SensorPollingStart(SensorTag sensorTag, string sensorName);

        /// <summary>
        /// Like the polling calls, these need a reader that supports sensors. Check for support
        /// first, since a reader without it only reveals this through an initialization error.
        /// </summary>
        void SensorBlinkLED(SensorTag sensorTag);
        void GetSensorSetting(SensorTag sensorTag);
        void SetSensorSetting(SensorTag sensorTag, string data);
    }
}

namespace ReaderLibrary
{
    /// <summary>
    /// Raised with tag data from a reader. Handlers receive the sending object as sender.
    /// </summary>
    public delegate void TagEventHandler(object sender, TagEventArgs e);
}
