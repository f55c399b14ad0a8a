using System.Data;
using ZENNOLIO.Data;

namespace Collector
{
    /// <summary>
    /// Collector のデータ: デバイス一覧 (Device)、リーダー設定 (Setting, settings.xml)、
    /// デバイスコード (DeviceCode, devicecode.xml)
    /// </summary>
    public class CollectorDataSet : DataSet
    {
        /// <summary>
        /// Device list table. DeviceID is the primary key, so each device ID appears at most once.
        /// </summary>
        public class DeviceDataTable : TypedTable<DeviceRow>
        {
            public DeviceDataTable() : base("Device",
                "DeviceID", typeof(int),
                "DeviceName", typeof(string),
                "ConnectMethod", typeof(string),
                "EnabledComPort", typeof(bool),
                "EnabledIPAddress", typeof(bool),
                "EnabledPower", typeof(bool),
                "EnabledPolling", typeof(bool),
                "EnableRSSI", typeof(bool),
                "EnableTrigger", typeof(bool),
                "Valid", typeof(bool))
            {
                // The key lets FindByDeviceID use Rows.Find. Adding a second row with an existing
                // DeviceID throws ConstraintException.
                this.PrimaryKey = new DataColumn[] { this.Columns["DeviceID"] };
            }

            public DeviceRow AddDeviceRow(int DeviceID, string DeviceName, string ConnectMethod, bool EnabledComPort, bool EnabledIPAddress,
                bool EnabledPower, bool EnabledPolling, bool EnableRSSI, bool EnableTrigger, bool Valid)
            {
                // Rows.Add fills the values in column order, so the arguments must stay in the
                // order of the column list in the constructor. The cast fails unless the table
                // creates DeviceRow objects.
                return (DeviceRow)this.Rows.Add(DeviceID, DeviceName, ConnectMethod, EnabledComPort, EnabledIPAddress,
                    EnabledPower, EnabledPolling, EnableRSSI, EnableTrigger, Valid);
            }

            /// <summary>
            /// Rows.Find returns null when no row has this ID, so the result is null for an unknown
            /// device.
            /// </summary>
            public DeviceRow FindByDeviceID(int DeviceID) { return (DeviceRow)this.Rows.Find(DeviceID); }
        }

        /// <summary>
        /// Typed access to one Device row. Each property reads or writes the column of the same
        /// name.
        /// </summary>
        public class DeviceRow : TypedRow
        {
            public DeviceRow(DataRowBuilder builder) : base(builder) { }

            public int DeviceID { get { return Get<int>("DeviceID"); } set { Set("DeviceID", value); } }
            public string DeviceName { get { return Get<string>("DeviceName"); } set { Set("DeviceName", value); } }
            public string ConnectMethod { get { return Get<string>("ConnectMethod"); } set { Set("ConnectMethod", value); } }
            public bool EnabledComPort { get { return Get<bool>("EnabledComPort"); } set { Set("EnabledComPort", value); } }
            public bool EnabledIPAddress { get { return Get<bool>("EnabledIPAddress"); } set { Set("EnabledIPAddress", value); } }
            public bool EnabledPower { get { return Get<bool>("EnabledPower"); } set { Set("EnabledPower", value); } }
            public bool EnabledPolling { get { return Get<bool>("EnabledPolling"); } set { Set("EnabledPolling", value); } }
            public bool EnableRSSI { get { return Get<bool>("EnableRSSI"); } set { Set("EnableRSSI", value); } }
            public bool EnableTrigger { get { return Get<bool>("EnableTrigger"); } set { Set("EnableTrigger", value); } }
            public bool Valid { get { return Get<bool>("Valid"); } set { Set("Valid", value); } }
        }

        /// <summary>
        /// Reader settings table, keyed by the auto-numbered SettingID.
        /// </summary>
        public class SettingDataTable : TypedTable<SettingRow>
        {
            public SettingDataTable() : base("Setting",
                "SettingID", typeof(int),
                "DeviceEnabled", typeof(bool),
                "DeviceID", typeof(int),
                "COMPort", typeof(int),
                "IPAddress", typeof(string),
                "Power", typeof(int),
                "Polling", typeof(int),
                "RSSI", typeof(int),
                "EnabledTrigger", typeof(bool),
                "EnabledSound", typeof(bool),
                "EnabledKeyEmulate", typeof(bool),
                "KeyEmulateAddCode", typeof(int),
                "EnabledOutputFile", typeof(bool),
                "OutputDirectory", typeof(string),
                "OutputFileName", typeof(string),
                "OutputEachDay", typeof(bool),
                "EnabledSQL", typeof(bool),
                "ConnectString", typeof(string),
                "SQL", typeof(string),
                "EnabledProcess", typeof(bool),
                "Domain", typeof(string),
                "UserID", typeof(string),
                "Password", typeof(string),
                "ProcessString", typeof(string),
                "EnabledWebhook", typeof(bool),
                "WebProtocol", typeof(int),
                "WebString", typeof(string))
            {
                // Generated IDs start at 0 and step by 1, so the first three new rows get 0, 1 and
                // 2. They are never negative, which keeps -1 free to mean "new setting" in
                // DeviceSettingForm.
                this.Columns["SettingID"].AutoIncrement = true;
                this.Columns["SettingID"].AutoIncrementSeed = 0;
                // The key lets FindBySettingID use Rows.Find.
                this.PrimaryKey = new DataColumn[] { this.Columns["SettingID"] };
            }

            /// <summary>
            /// The new row is not in Rows until AddSettingRow is called.
            /// </summary>
            public SettingRow NewSettingRow() { return this.NewTypedRow(); }
            public void AddSettingRow(SettingRow row) { this.Rows.Add(row); }
            /// <summary>
            /// Returns null for an unknown SettingID. DeviceSettingForm uses the result without a
            /// null check, so it must only be given existing IDs.
            /// </summary>
            public SettingRow FindBySettingID(int SettingID) { return (SettingRow)this.Rows.Find(SettingID); }
        }

        public class SettingRow : TypedRow
        {
            public SettingRow(DataRowBuilder builder) : base(builder) { }

            public int SettingID { get { return Get<int>("SettingID"); } set { Set("SettingID", value); } }
            public bool DeviceEnabled { get { return Get<bool>("DeviceEnabled"); } set { Set("DeviceEnabled", value); } }
            public int DeviceID { get { return Get<int>("DeviceID"); } set { Set("DeviceID", value); } }
            public int COMPort { get { return Get<int>("COMPort"); } set { Set("COMPort", value); } }
            public string IPAddress { get { return Get<string>("IPAddress"); } set { Set("IPAddress", value); } }
            public int Power { get { return Get<int>("Power"); } set { Set("Power", value); } }
            public int Polling { get { return Get<int>("Polling"); } set { Set("Polling", value); } }
            public int RSSI { get { return Get<int>("RSSI"); } set { Set("RSSI", value); } }
            public bool EnabledTrigger { get { return Get<bool>("EnabledTrigger"); } set { Set("EnabledTrigger", value); } }
            public bool EnabledSound { get { return Get<bool>("EnabledSound"); } set { Set("EnabledSound", value); } }
            public bool EnabledKeyEmulate { get { return Get<bool>("EnabledKeyEmulate"); } set { Set("EnabledKeyEmulate", value); } }
            public int KeyEmulateAddCode { get { return Get<int>("KeyEmulateAddCode"); } set { Set("KeyEmulateAddCode", value); } }
            public bool EnabledOutputFile { get { return Get<bool>("EnabledOutputFile"); } set { Set("EnabledOutputFile", value); } }
            public string OutputDirectory { get { return Get<string>("OutputDirectory"); } set { Set("OutputDirectory", value); } }
            public string OutputFileName { get { return Get<string>("OutputFileName"); } set { Set("OutputFileName", value); } }
            public bool OutputEachDay { get { return Get<bool>("OutputEachDay"); } set { Set("OutputEachDay", value); } }
            public bool EnabledSQL { get { return Get<bool>("EnabledSQL"); } set { Set("EnabledSQL", value); } }
            public string ConnectString { get { return Get<string>("ConnectString"); } set { Set("ConnectString", value); } }
            public string SQL { get { return Get<string>("SQL"); } set { Set("SQL", value); } }
            public bool EnabledProcess { get { return Get<bool>("EnabledProcess"); } set { Set("EnabledProcess", value); } }
            public string Domain { get { return Get<string>("Domain"); } set { Set("Domain", value); } }
            public string UserID { get { return Get<string>("UserID"); } set { Set("UserID", value); } }
            public string Password { get { return Get<string>("Password"); } set { Set("Password", value); } }
            public string ProcessString { get { return Get<string>("ProcessString"); } set { Set("ProcessString", value); } }
            public bool EnabledWebhook { get { return Get<bool>("EnabledWebhook"); } set { Set("EnabledWebhook", value); } }
            public int WebProtocol { get { return Get<int>("WebProtocol"); } set { Set("WebProtocol", value); } }
            public string WebString { get { return Get<string>("WebString"); } set { Set("WebString", value); } }
            /// <summary>
            /// A null column must be checked with these methods before its typed property is read.
            /// DeviceSettingForm fills the Webhook, WebProtocol, WebString, RSSI and EnabledTrigger
            /// columns with defaults when they are null.
            /// </summary>
            public bool IsDeviceIDNull() { return this.IsNull("DeviceID"); }
            public bool IsCOMPortNull() { return this.IsNull("COMPort"); }
            public bool IsRSSINull() { return this.IsNull("RSSI"); }
            public bool IsEnabledTriggerNull() { return this.IsNull("EnabledTrigger"); }
            public bool IsEnabledWebhookNull() { return this.IsNull("EnabledWebhook"); }
            public bool IsWebProtocolNull() { return this.IsNull("WebProtocol"); }
            public bool IsWebStringNull() { return this.IsNull("WebString"); }
        }

        /// <summary>
        /// Device code table. It has no primary key, so duplicate Code values are allowed and there
        /// is no Find. Rows are removed by reference.
        /// </summary>
        public class DeviceCodeDataTable : TypedTable<DeviceCodeRow>
        {
            public DeviceCodeDataTable() : base("DeviceCode",
                "Code", typeof(string),
                "ValidationCode", typeof(string),
                "ActivationCode", typeof(string),
                "LicenseCode", typeof(string))
            {
            }

            public DeviceCodeRow AddDeviceCodeRow(string Code, string ValidationCode, string ActivationCode, string LicenseCode)
            {
                // Values are filled in column order: Code, ValidationCode, ActivationCode,
                // LicenseCode.
                return (DeviceCodeRow)this.Rows.Add(Code, ValidationCode, ActivationCode, LicenseCode);
            }

            /// <summary>
            /// Rows.Remove takes the row out of the collection at once instead of marking it
            /// Deleted, so RejectChanges cannot bring it back.
            /// </summary>
            public void RemoveDeviceCodeRow(DeviceCodeRow row) { this.Rows.Remove(row); }
        }

        public class DeviceCodeRow : TypedRow
        {
            public DeviceCodeRow(DataRowBuilder builder) : base(builder) { }

            public string Code { get { return Get<string>("Code"); } set { Set("Code", value); } }
            public string ValidationCode { get { return Get<string>("ValidationCode"); } set { Set("ValidationCode", value); } }
            public string ActivationCode { get { return Get<string>("ActivationCode"); } set { Set("ActivationCode", value); } }
            public string LicenseCode { get { return Get<string>("LicenseCode"); } set { Set("LicenseCode", value); } }
            /// <summary>
            /// Null checks exist only for ValidationCode and LicenseCode. Code and ActivationCode
            /// have none here.
            /// </summary>
            public bool IsValidationCodeNull() { return this.IsNull("ValidationCode"); }
            public bool IsLicenseCodeNull() { return this.IsNull("LicenseCode"); }
        }
    }
}
