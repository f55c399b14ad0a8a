using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Collector;

namespace Tests
{
	/// <summary>
	/// Starts the Collector once in the test process, as Program.Main starts it, with the settings.xml and
	/// devicecode.xml that the tests write first into its data folder.
	/// </summary>
	public static class CollectorApp
	{
		static readonly Type ProgramType = typeof(MainForm).Assembly.GetType("Collector.Program");
		static MainForm _form;

		public static string DataFolder
		{
			get { return (string)Call("GetFileSystemPath", Environment.SpecialFolder.CommonApplicationData); }
		}

		public static object Call(string method, params object[] args)
		{
			return ProgramType.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
		}

		public static T Field<T>(string name)
		{
			return (T)ProgramType.GetField(name).GetValue(null);
		}

		public static object Member(object target, string name)
		{
			FieldInfo field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return field.GetValue(target);
		}

		/// <summary>Where the readers' CSV output goes.</summary>
		public static readonly string OutputFolder = Path.Combine(Path.GetTempPath(), "collector-tests");

		/// <summary>
		/// The running main form. Its files, written before the first start: a HUM1900 over LAN at 127.0.0.2
		/// (setting 0), a disabled Magellan (1), a Wi-Fi handheld (2) and the read-test reader (3), each writing CSV;
		/// all but the last are trial devices added today.
		/// </summary>
		public static MainForm Start()
		{
			lock (ProgramType)
			{
				if (_form != null)
					return _form;
				Directory.CreateDirectory(OutputFolder);
				CollectorDataSet.SettingDataTable settings = new CollectorDataSet.SettingDataTable();
				AddSetting(settings, 47, true, "127.0.0.2");
				AddSetting(settings, 9, false);
				AddSetting(settings, 8, true);
				AddSetting(settings, 0, true);
				settings.WriteXml(Path.Combine(DataFolder, "settings.xml"));
				CollectorDataSet.DeviceCodeDataTable codes = new CollectorDataSet.DeviceCodeDataTable();
				foreach (string name in new[] { "Magellan", "Atid AT-880(WLAN)", "HUM1900(LAN)" })
					codes.AddDeviceCodeRow((string)Call("GetDeviceCode", name), (string)Call("GetValidationCode", name, 0), "", "");
				codes.WriteXml(Path.Combine(DataFolder, "devicecode.xml"));
				Thread ui = new Thread(() => ProgramType.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
				ui.SetApartmentState(ApartmentState.STA);
				ui.IsBackground = true;
				ui.Start();
				for (int i = 0; i < 300 && _form == null; i++)
				{
					Thread.Sleep(100);
					foreach (Form f in Application.OpenForms)
						if (f is MainForm)
							_form = (MainForm)f;
				}
				return _form;
			}
		}

		static void AddSetting(CollectorDataSet.SettingDataTable settings, int deviceID, bool enabled, string ipAddress = "127.0.0.1")
		{
			CollectorDataSet.SettingRow row = settings.NewSettingRow();
			row.DeviceEnabled = enabled; row.DeviceID = deviceID; row.COMPort = 0; row.IPAddress = ipAddress; row.Power = 10; row.Polling = 500;
			row.EnabledSound = false; row.EnabledKeyEmulate = false; row.KeyEmulateAddCode = 0;
			row.EnabledOutputFile = true; row.OutputDirectory = OutputFolder; row.OutputFileName = "reader" + settings.Rows.Count; row.OutputEachDay = false;
			row.EnabledSQL = false; row.ConnectString = ""; row.SQL = "";
			row.EnabledProcess = false; row.Domain = ""; row.UserID = ""; row.Password = ""; row.ProcessString = "";
			settings.AddSettingRow(row);
		}

		public static T OnUi<T>(Func<T> func)
		{
			return (T)_form.Invoke(func);
		}
	}
}
