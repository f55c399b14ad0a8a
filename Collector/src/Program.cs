/*
 * Starts the collector application as a single instance. It builds a fixed in-memory catalogue of
 * supported reader devices, loads saved settings and device codes from XML files in the common
 * application data folder, and then runs the main form. Each stored device code is compared with a
 * digest of every device name. A match marks that device valid and records its license state in
 * licenseList. LicenseValue works out that state by comparing stored codes with SHA-256 hashes
 * built from the device name, the machine name and either recent dates or fixed seed strings.
 * SaveSettings and SaveDeviceCode write the tables back to the same files.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using ZENNOLIO.Net;
using System.Threading;
using System.Text;
using System.Security.Cryptography;

namespace Collector
{
  static class Program
  {
    public const int ADVANCE = 1;

    /// <summary>
    /// These tables are shared across the whole application and stay null until Main creates them.
    /// </summary>
    public static CollectorDataSet.DeviceDataTable deviceDT;
    public static CollectorDataSet.SettingDataTable settingDT;
    public static CollectorDataSet.DeviceCodeDataTable deviceCodeDT;

    /// <summary>
    /// アプリケーションのメイン エントリ ポイントです。
    /// </summary>
    [STAThread]
    static void Main()
    {
      bool mutexFlag;
      // A named mutex checked with a zero timeout: WaitOne returns at once, and a second instance
      // exits without showing anything.
      Mutex mutex = new Mutex(false, "MANICA Collector");
      mutexFlag = mutex.WaitOne(0, false);
      if (mutexFlag == false)
      {
        return;
      }

      deviceDT = new CollectorDataSet.DeviceDataTable();
      settingDT = new CollectorDataSet.SettingDataTable();
      deviceCodeDT = new CollectorDataSet.DeviceCodeDataTable();

      // Each row gives an ID, a name, a connection-type text and seven flags defined by the
      // DeviceDataTable schema. IDs have gaps (7, 16 and 17 are absent), so look devices up by
      // DeviceID, not by row position.
      deviceDT.AddDeviceRow(0,"読み取りテスト","COM接続",false,false,false,false,false,false,true);
      deviceDT.AddDeviceRow(1,"TORAY TIR-2450H","COM接続",true,false,true,true,false,false,false);
      deviceDT.AddDeviceRow(2,"Alien スマートリーダ","LAN接続",false,true,true,true,false,false,false);
      deviceDT.AddDeviceRow(3,"Panasonic JT-H250シリーズ","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(4,"Panasonic JT-7720HT","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(5,"Panasonic UHF帯据置型リーダー","LAN接続",false,true,false,true,false,false,false);
      deviceDT.AddDeviceRow(6,"Atid AT-880(Bluetooth)","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(8,"Atid AT-880(WLAN)","WLAN接続",false,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(9,"Magellan","LAN接続",false,true,false,false,false,false,false);
      deviceDT.AddDeviceRow(10,"ASI4300","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(11,"CR-310D","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(12,"NEC マルチリーダ","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(13,"セキュリティロッカー","LAN接続",false,true,false,false,false,false,false);
      deviceDT.AddDeviceRow(14,"TranX-2","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(15,"ASI-KEYBOX","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(18,"ACR-122U","COM接続",false,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(19,"Alien ALR-9990(Notify)","LAN接続",false,true,true,false,false,false,false);
      deviceDT.AddDeviceRow(20,"DHT-126S","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(21,"Sony PaSoRi","COM接続",false,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(22,"Panasonic JT-H300HT","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(23,"Panasonic JT-H320HT","COM接続",true,false,false,false,false,false,false);
      deviceDT.AddDeviceRow(24,"D.O.Tel DOTR-920J/920J","COM接続",true,false,true,false,false,false,false);
      deviceDT.AddDeviceRow(25,"Impinj Revolution","LAN接続",false,true,true,false,false,false,false);
      deviceDT.AddDeviceRow(26, "DENSOテーブルスキャナ", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(27, "Nordic MorphicCD", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(28, "LS IU9061", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(29, "Welcat XIT-200", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(30, "CASIO DT-X8", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(31, "ACR-1251U", "COM接続", false, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(32, "BALTECHリーダ", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(33, "Nordic Sampo", "COM接続", false, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(34, "Atid RF-Blaster", "COM接続", true, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(35, "Atid AT388", "COM接続", true, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(36, "Nordic Stix", "COM接続", false, false, true, false, true, false, false);
      deviceDT.AddDeviceRow(37, "DENSO UR30", "COM接続", true, false, true, false, true, true, false);
      deviceDT.AddDeviceRow(38, "SOBAL UC-100f-J2", "COM接続", false, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(39, "Atid ATD100", "COM接続", true, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(40, "Maspro RWLU1002", "COM接続", true, false, true, false, true, false, false);
      deviceDT.AddDeviceRow(41, "Impinj xSpan(Direction)", "LAN接続", false, true, true, false, false, false, false);
      deviceDT.AddDeviceRow(42, "Alien ALR-F800", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(43, "DENSO BHT1281", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(44, "PSRWU-9000", "COM接続", true, false, true, false, false, false, false);
      deviceDT.AddDeviceRow(45, "AB Circle CIR215/315", "COM接続", false, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(46, "HUM1900(USB)", "COM接続", true, false, true, false, true, false, false);
      deviceDT.AddDeviceRow(47, "HUM1900(LAN)", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(48, "TAKAYA TR3", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(49, "M-1850S", "COM接続", false, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(50, "AB Circle CIR415(USB)", "COM接続", false, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(51, "TAKAYA UTR-SUN", "COM接続", true, false, true, false, true, false, false);
      deviceDT.AddDeviceRow(52, "MANICA WiFi", "LAN接続", false, true, false, false, false, false, false);
      deviceDT.AddDeviceRow(53, "Maspro RWHU1002", "COM接続", true, false, true, false, true, false, false);
      deviceDT.AddDeviceRow(54, "Maspro RWLL2006", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(55, "Maspro RWHL2006", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(56, "Aplustech α312", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(57, "SICK RFU630", "LAN接続", false, true, true, false, true, false, false);
      deviceDT.AddDeviceRow(61, "MARSON MR11A7J", "COM接続", true, false, false, false, false, false, false);
      deviceDT.AddDeviceRow(62, "OMRON V780", "LAN接続", false, true, true, false, true, false, false);

      string filePath = Path.Combine(GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), "settings.xml");
      if (File.Exists(filePath))
      {
        try
        {
          // If the read fails, a message is shown and startup continues.
          settingDT.ReadXml(filePath);
        }
        catch
        {
          MessageBox.Show("設定の読込に失敗しました。\n[" + filePath + "]ファイルを開いているアプリケーションを閉じてください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }

      filePath = Path.Combine(GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), "devicecode.xml");
      if (File.Exists(filePath))
      {
        try
        {
          deviceCodeDT.ReadXml(filePath);
        }
        catch
        {
          MessageBox.Show("設定の読込に失敗しました。\n[" + filePath + "]ファイルを開いているアプリケーションを閉じてください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }

      // Each device-code row marks at most one device, since the inner loop stops at the first
      // match. If two rows match the same device, licenseList.Add throws on the repeated DeviceID.
      foreach (CollectorDataSet.DeviceCodeRow deviceCode in deviceCodeDT)
      {
        foreach (CollectorDataSet.DeviceRow device in deviceDT)
        {
          if (deviceCode.Code == GetDeviceCode(device.DeviceName))
          {
            device.Valid = true;
            // DBNull code columns are passed as null, which LicenseValue treats as "no code".
            licenseList.Add(device.DeviceID, LicenseValue(device.DeviceID, device.DeviceName, (deviceCode.IsValidationCodeNull() ? null : deviceCode.ValidationCode), (deviceCode.IsLicenseCodeNull() ? null : deviceCode.LicenseCode)));
            break;
          }
        }
      }

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      // Run blocks until the main form closes.
      Application.Run(new MainForm());
    }

    public static void SaveSettings()
    {
      string filePath = Path.Combine(GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), "settings.xml");
      try
      {
        // WriteXml overwrites the file with the whole current table.
        settingDT.WriteXml(filePath);
      }
      catch
      {
        MessageBox.Show("データの保存に失敗しました。\n[" + filePath + "]ファイルを開いているアプリケーションを閉じてください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    public static void SaveDeviceCode()
    {
      string filePath = Path.Combine(GetFileSystemPath(Environment.SpecialFolder.CommonApplicationData), "devicecode.xml");
      try
      {
        deviceCodeDT.WriteXml(filePath);
      }
      catch
      {
        MessageBox.Show("データの保存に失敗しました。\n[" + filePath + "]ファイルを開いているアプリケーションを閉じてください。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    // 出力先フォルダ
    public static string GetFileSystemPath(Environment.SpecialFolder folder)
    {
      // The path is the chosen special folder plus two fixed subfolders. Locking on
      // typeof(Application) makes the existence check and the creation one step among threads of
      // this process that lock the same object.
      string rootPath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(folder), "Talnevik Information", "MANICA COLLECTOR");
      lock (typeof(Application))
      {
        if (!Directory.Exists(rootPath))
          Directory.CreateDirectory(rootPath);
      }
      return rootPath;
    }

    // デバイスコードの取得
    public static string GetDeviceCode(string name)
    {
      // Names are encoded as Shift_JIS, so the Japanese device names must stay exactly as written
      // in the catalogue for stored codes to keep matching.
      Byte[] sourceBytes = Encoding.GetEncoding("SHIFT_JIS").GetBytes(name);
      MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
      Byte[] byteHash = MD5.ComputeHash(sourceBytes);
      StringBuilder strbuf = new StringBuilder();
      for (int i = 0; i < byteHash.Length; i++)
      {
        strbuf.Append(byteHash[i].ToString("X2"));
      }
      // Each hex letter becomes its two-digit decimal value, so the result is all digits; e.g. a
      // hash starting "3A" starts "310". The string is at least 32 characters, so taking the first
      // 12 cannot fail.
      strbuf = strbuf.Replace("A", "10").Replace("B", "11").Replace("C", "12").Replace("D", "13").Replace("E", "14").Replace("F", "15");
      return strbuf.ToString().Substring(0, 12);
    }

    /// <summary>
    /// These seeds feed the activation and license hashes; changing any of them makes every issued
    /// license code stop matching.
    /// </summary>
    private static string[] SEED_LIST = {
      "SEED_PLACEHOLDER_1",
      "SEED_PLACEHOLDER_2",
      "SEED_PLACEHOLDER_3",
    };

    // 有効性をチェックするためのハッシュを作る
    private static string GetSHA256(string name)
    {
      // Unlike GetDeviceCode, this uses UTF-8, and it returns 64 uppercase hex characters.
      Byte[] sourceBytes = System.Text.UTF8Encoding.UTF8.GetBytes(name);
      Byte[] hashBytes = System.Security.Cryptography.SHA256.Create().ComputeHash(sourceBytes);
      StringBuilder strbuf = new StringBuilder();
      for (int i = 0; i < hashBytes.Length; i++)
      {
        strbuf.Append(hashBytes[i].ToString("X2"));
      }
      return strbuf.ToString();
    }

    public static string GetValidationCode(string name, int days)
    {
      string e = name;
      string m = Environment.MachineName;
      DateTime d = DateTime.Now;
      d = d.AddDays(days);

      // The date is shifted by days from the local clock, e.g. days = -3 uses the date three days
      // ago; the machine name makes a code match only on the machine it was made for.
      return GetSHA256(e + m + d.ToString("yyyyMMdd"));
    }

    public static string GetActivationCode(int id, string name)
    {
      string tmp = GetSHA256(name + Environment.MachineName + SEED_LIST[0]);
      // The last two hex characters are replaced by the ID in hex, e.g. ID 42 ends in "2A"; an ID
      // of 256 or more gives three characters, so the code grows by one.
      tmp = tmp.Substring(0, tmp.Length - 2) + id.ToString("X2");
      return tmp;
    }

    public static string GetLicenseCode(int id, string name)
    {
      // The license code depends only on ID, name, machine name and the two seeds, so it can be
      // recomputed on this machine to check a stored one.
      return GetSHA256(GetActivationCode(id, name) + SEED_LIST[1]);
    }

    /// <summary>
    /// Keyed by DeviceID; Main fills it, and only for devices with a matching device code.
    /// </summary>
    public static Dictionary<int, int> licenseList = new Dictionary<int,int>();

    public static int LicenseValue(int id, string name, string validationCode, string licenseCode)
    {
      // A matching license code wins and gives -1, whatever the validation code holds.
      if (licenseCode != null && licenseCode.Equals(GetLicenseCode(id, name)) == true)
        return -1;

      if (validationCode == null)
        return 99;

      // The loop tries today and the 29 days before it. A code made today matches at i = 0 and
      // gives 30, a code made 29 days ago gives 1, and anything older, like a missing code, gives
      // 99.
      for (int i = 0; i < 30; i++)
      {
        if (validationCode.Equals(GetValidationCode(name, -i)) == true)
        {
          return 30 - i;
        }
      }

      return 99;

    }
  }
}
