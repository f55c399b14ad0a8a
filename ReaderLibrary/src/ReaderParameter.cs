/*
 * Settings shared by reader classes: serial readers open "COM" + COMPort, so 3 gives "COM3", and
 * ReaderNumber tags events.
 */
using System;

namespace ReaderLibrary
{
    /// <summary>
    /// Rederの共有パラメータ用クラス
    /// </summary>
    public class ReaderParameter
    {
        public int ReaderNumber;
        public int COMPort;
        public String IPAddress;
        public int StreamPort;
        public float Power;
        public int PollingTime;
        public String AntennaSequence;
        public String SpeedFilter;
        public String RSSIFilter;
        public bool EnableTrigger;
        /// <summary>
        /// Milliseconds of Environment.TickCount before PanaReader reports a tag lost.
        /// </summary>
        public int PersistTime = 3000;
    }
}
