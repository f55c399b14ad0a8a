/*
 * Base class for every reader: it declares the events callers subscribe to, holds the serial port
 * and parameters that subclasses share, and maps each READER_PRODUCT to a configured subclass.
 * Callers get an instance from GetReaderDefaultSetting, attach handlers, then call Start and later
 * Stop. Subclasses report through the On* methods, which build a TagEventArgs carrying
 * _param.ReaderNumber. They invoke the handlers synchronously on whatever thread called them, such
 * as a polling thread or a serial event thread.
 */
using System.IO.Ports;

namespace ReaderLibrary
{
    /// <summary>
    /// Readerクラスの基本となる抽象クラス
    /// </summary>
    public abstract class ReaderBase
    {
        //イベントの定義
        public event TagEventHandler Connected;
        public event TagEventHandler Disconnected;
        public event TagEventHandler FindTag;
        public event TagEventHandler LostTag;
        public event TagEventHandler Error;
        public event TagEventHandler SensorData;
        public event TagEventHandler SensorSetting;


        /// <summary>
        /// Serial subclasses create, replace and null this from their own threads.
        /// </summary>
        protected SerialPort _com;
        /// <summary>
        /// A default instance, so On* calls before a Start that sets _param report ReaderNumber 0.
        /// </summary>
        protected ReaderParameter _param = new ReaderParameter();

        /// <summary>
        /// Mono では SerialPort の DataReceived が発生しないため、受信を監視して発生させる
        /// </summary>
        protected ReaderBase()
        {
            // Runs before each subclass constructor body, so the instance is registered before its
            // own setup.
            SerialEvents.Watch(this);
        }

        /// <summary>
        /// Readerのスタート
        /// </summary>
        /// <param name="param"></param>
        public abstract void Start(ReaderParameter param);

        /// <summary>
        /// Readerのストップ
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// ポーリングの開始
        /// </summary>
        public virtual void PollingStart()
        {
            // do nothing..
        }

        /// <summary>
        /// ポーリングの停止
        /// </summary>
        public virtual void PollingStop()
        {
            // do nothing..
        }

        /// <summary>
        /// 接続状態
        /// </summary>
        /// <returns>接続状態</returns>
        public abstract bool IsConnected();

        /// <summary>
        /// リーダー抽象化処理
        /// リーダー製品の違いを吸収する
        /// 定義したインスタンスを渡して使う。
        /// </summary>
        /// <param name="product">製品</param>
        /// <returns>リーダー抽象化のインスタンス</returns>
        public static ReaderBase GetReaderDefaultSetting(READER_PRODUCT product)
        {

            // Returns null for TIR2450H and for any product without a case, so callers must check
            // the result; several products share a class, e.g. JT250, JT300 and JT320 all get
            // PanasonicHandy, and AT870, Morphic, IU9061, XIT200 and DTX8 all get AT870Handy.
            switch (product)
            {
                case READER_PRODUCT.TIR2450H:
                    // 旧機種は非対応
                    return null;

                case READER_PRODUCT.SmartReader:
                    return new AlienReader();

                case READER_PRODUCT.JT250:
                    return new PanasonicHandy();

                case READER_PRODUCT.JT7720:
                    return new JT7720Handy();

                case READER_PRODUCT.U1600:
                    // The target count 0 goes unused in InventryInfinity mode; constructing the
                    // reader also initializes the RWManagerNET library.
                    return new PanaReader(0, PanaReader.POLLING_MODE.InventryInfinity);
                case READER_PRODUCT.AT870:
                    return new AT870Handy();

                case READER_PRODUCT.ALR9990_GATEA:
                    return new ALRReaderStream(ALRReaderStream.ReadType.GATE_A);


                case READER_PRODUCT.IB02:
                    return new iB02();


                case READER_PRODUCT.MAGELLAN:
                    return new MagellanReader();

                case READER_PRODUCT.ASI4300:
                    return new ASI4300();

                case READER_PRODUCT.CR310D:
                    return new CR310D();

                case READER_PRODUCT.MRFID:
                    return new MRFID();

                case READER_PRODUCT.CIDSReader:
                    return new CIDSReader();

                case READER_PRODUCT.AMBReader:
                    return new AMBReader();

                case READER_PRODUCT.ASIKEY:
                    return new ASIKEY();

                case READER_PRODUCT.ALR9990_GATEB:
                    return new ALRReaderStream(ALRReaderStream.ReadType.GATE_B);

                case READER_PRODUCT.ALR9990_BOX:
                    return new ALRReaderStream(ALRReaderStream.ReadType.BOX);


                case READER_PRODUCT.ACR122:
                    return new ACR122();
                case READER_PRODUCT.ALR9900:
                    return new ALRReader();


                case READER_PRODUCT.DHT126S:
                    return new DHT126S();
                case READER_PRODUCT.PASORI:
                    return new FeliCaReader();
                case READER_PRODUCT.JT300:
                    return new PanasonicHandy();
                case READER_PRODUCT.JT320:
                    return new PanasonicHandy();
                case READER_PRODUCT.DOTR:
                    return new DOTRReader();
                case READER_PRODUCT.REVOLUTION:
                    // The boolean passed here is the only difference between REVOLUTION and XSPAN.
                    return new Revolution(false);
                case READER_PRODUCT.UR20:
                    return new UR_20();
                case READER_PRODUCT.Morphic:
                    return new AT870Handy();

                case READER_PRODUCT.IU9061:
                    return new AT870Handy();

                case READER_PRODUCT.XIT200:
                    return new AT870Handy();
                case READER_PRODUCT.DTX8:
                    return new AT870Handy();
                case READER_PRODUCT.ACR1251:
                    return new ACR1251();

                case READER_PRODUCT.BALTECH:
                    return new BALTECH();

                case READER_PRODUCT.SAMPO:
                    return new Sampo();
                case READER_PRODUCT.Blaster:
                    // Blaster and AT388 get the same Atid2(true); ATD100 gets Atid2(false).
                    return new Atid2(true);
                case READER_PRODUCT.AT388:
                    return new Atid2(true);
                case READER_PRODUCT.Stix:
                    // Stix shares Sampo with SAMPO.
                    return new Sampo();
                case READER_PRODUCT.UR30:
                    return new UR30();
                case READER_PRODUCT.SOBAL:
                    return new Sobal();
                case READER_PRODUCT.ATD100:
                    return new Atid2(false);
                case READER_PRODUCT.MASPRO:
                    // MASPRO_1W gets Maspro(true); MASPRO_6P and MASPRO_6P_1W get MasproHttp with
                    // false and true.
                    return new Maspro(false);
                case READER_PRODUCT.XSPAN:
                    return new Revolution(true);
                case READER_PRODUCT.ALR_F800:
                    // ALR_F800 shares ALRReader with ALR9900, while the ALR9990 products use
                    // ALRReaderStream with a gate or box read type.
                    return new ALRReader();
                case READER_PRODUCT.BHT1281:
                    return new BHT1281();
                case READER_PRODUCT.PSRWU9000:
                    return new ATM2000();
                case READER_PRODUCT.CIR215:
                    return new CIR215();

                case READER_PRODUCT.HUM1900:
                // HUM1900LAN falls through to the same class as HUM1900.
                case READER_PRODUCT.HUM1900LAN:
                    return new HUM1900();

                case READER_PRODUCT.TR3:
                    return new TR3();

                case READER_PRODUCT.M1850S:
                    // M1850S shares CIR215 with CIR215.
                    return new CIR215();
                case READER_PRODUCT.CIR415:
                    return new CIR415();

                case READER_PRODUCT.UTR_SUN:
                    return new TAKAYA();

                case READER_PRODUCT.MASPRO_1W:
                    return new Maspro(true);
                case READER_PRODUCT.SR7:
                    return new SR7();
                case READER_PRODUCT.MASPRO_6P:
                    return new MasproHttp(false);

                case READER_PRODUCT.MASPRO_6P_1W:
                    return new MasproHttp(true);

                case READER_PRODUCT.A312:
                    return new A312();

                case READER_PRODUCT.RFU630:
                    return new RFU630();

                case READER_PRODUCT.BU01:
                    return new BU01();

                case READER_PRODUCT.SR5000:
                    return new SR5000();
                case READER_PRODUCT.MANICA_WIFI:
                    return new ManicaWifi();
                case READER_PRODUCT.MR11A7:
                    return new MR11A7();
                case READER_PRODUCT.V780:
                    return new V780();

            }

            return null;
        }

        // リーダー通知(OnXXXがついてる部分はイベントが発火した時にreaderライブラリ内部で
        //              直接イベントを通知する部分)
        public void OnConnected()
        {
            // With no subscribers nothing happens; otherwise handlers run before this returns, so
            // a slow handler delays the reader thread that called it.
            if (Connected != null)
            {
                Connected(this, new TagEventArgs("",_param.ReaderNumber));
            }
        }

        public void OnDisconnected()
        {
            if (Disconnected != null)
            {
                Disconnected(this, new TagEventArgs("",_param.ReaderNumber));
            }
        }

        public void OnFindTag(string tagid)
        {
            if (FindTag != null)
            {
                FindTag(this, new TagEventArgs(tagid,_param.ReaderNumber));
            }
        }

        /// <summary>
        /// The antenna number is passed through unchanged; the one-argument overload reports
        /// antenna 0.
        /// </summary>
        public void OnFindTag(string tagid, int antenna)
        {
            if (FindTag != null)
            {
                FindTag(this, new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagid, _param.ReaderNumber, antenna));
            }
        }

        public void OnFindTag(string tagid, int antenna, float speed, float rssi)
        {
            if (FindTag != null)
            {
                // Speed and RSSI are passed through unchanged for handlers to read.
                FindTag(this, new TagEventArgs(TagEventArgs.EventType.FINDTAG, tagid, _param.ReaderNumber, antenna, speed, rssi));
            }
        }


        public void OnLostTag(string tagid)
        {
            if (LostTag != null)
            {
                // LostTag args always carry type LOSTTAG; the one-argument form reports antenna 0.
                LostTag(this, new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tagid, _param.ReaderNumber, 0));
            }
        }

        public void OnLostTag(string tagid, int antenna)
        {
            if (LostTag != null)
            {
                LostTag(this, new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tagid, _param.ReaderNumber, antenna));
            }
        }


        public void OnError(string errorMsg)
        {
            if (Error != null)
            {
                // Error args carry no tag ID; ErrorMessage holds the text.
                Error(this, new TagEventArgs(_param.ReaderNumber, errorMsg));
            }
        }

        public void OnSensorData(string tagid, string sensorData)
        {
            if (SensorData != null)
            {
                // These args get no reader number, so ReaderNo reads 0.
                SensorData(this, new TagEventArgs(TagEventArgs.EventType.SENSORDATA, tagid, sensorData));
            }
        }

        public void OnSensorSetting(string tagid, string sensorData)
        {
            if (SensorSetting != null)
            {
                SensorSetting(this, new TagEventArgs(TagEventArgs.EventType.SENSORSETTING, tagid, sensorData));
            }
        }
    }
}
