using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Collector;
using Xunit;

namespace Tests
{
	[Collection("app")]
	public class CollectorTests
	{
		[Fact]
		public void MainFormListsTheSavedReaders()
		{
			MainForm form = CollectorApp.Start();
			Assert.NotNull(form);
			string[][] rows = CollectorApp.OnUi(() =>
			{
				ListView list = (ListView)CollectorApp.Member(form, "listViewReaders");
				List<string[]> items = new List<string[]>();
				foreach (ListViewItem item in list.Items)
					items.Add(new[] { item.Text, item.SubItems[2].Text, item.SubItems[3].Text });
				return items.ToArray();
			});
			// Each row holds the setting ID, the device column and the state column. Reader 3's
			// state is not checked here.
			Assert.Equal(new[] { "3", "読み取りテスト" }, new[] { rows[3][0], rows[3][1] });
			// The disabled setting shows its disabled state in the state column.
			Assert.Equal(new[] { "1", "Magellan", "無効" }, rows[1]);
			Assert.Equal(new[] { "2", "Atid AT-880(WLAN)" }, new[] { rows[2][0], rows[2][1] });
			// Device 9 was registered with today's validation code, which LicenseValue maps to 30
			// (see TrialAndLicenceRules).
			Assert.Equal(30, CollectorApp.Field<Dictionary<int, int>>("licenseList")[9]);
		}
	
		[Fact]
		public void SettingsSaveAndLoadThroughProgramTables()
		{
			CollectorApp.Start();
			CollectorDataSet.SettingDataTable running = CollectorApp.Field<CollectorDataSet.SettingDataTable>("settingDT");
			// Saved on the UI thread because SaveSettings reads the table that the form uses.
			CollectorApp.OnUi(() => CollectorApp.Call("SaveSettings"));
			CollectorDataSet.SettingDataTable loaded = new CollectorDataSet.SettingDataTable();
			loaded.ReadXml(Path.Combine(CollectorApp.DataFolder, "settings.xml"));
			Assert.Equal(running.Count, loaded.Count);
			// Setting 2 is the third row written by Start, with device 8.
			Assert.Equal(8, loaded.FindBySettingID(2).DeviceID);
			Assert.Equal(CollectorApp.OutputFolder, loaded.FindBySettingID(2).OutputDirectory);
			Assert.False(loaded.FindBySettingID(1).DeviceEnabled);

			// A file from before the web hook, RSSI and trigger columns loads with them null.
			string old = Path.Combine(CollectorApp.OutputFolder, "old-settings.xml");
			File.WriteAllText(old, "<DocumentElement><Setting><SettingID>5</SettingID><DeviceEnabled>true</DeviceEnabled><DeviceID>2</DeviceID>"
				+ "<COMPort>1</COMPort><IPAddress>127.0.0.1</IPAddress><Power>3</Power><Polling>500</Polling></Setting></DocumentElement>");
			CollectorDataSet.SettingDataTable older = new CollectorDataSet.SettingDataTable();
			older.ReadXml(old);
			Assert.True(older.FindBySettingID(5).IsEnabledWebhookNull());
			Assert.True(older.FindBySettingID(5).IsRSSINull());
			Assert.True(older.FindBySettingID(5).IsEnabledTriggerNull());
			Assert.Equal(3, older.FindBySettingID(5).Power);

			// New rows take the next setting ID.
			int last = (int)loaded.Compute("MAX(SettingID)", "");
			// A new row takes one more than the highest ID. For example, a maximum of 23 gives 24.
			Assert.Equal(last + 1, loaded.NewSettingRow().SettingID);

			// A section that client.config does not hold yet loads empty and is added on save.
			string config = Path.Combine(CollectorApp.DataFolder, "client.config");
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(config);
			// The section is removed first so every run starts from a config that lacks it.
			if (doc["Configuration"]["TestSection"] != null)
				doc["Configuration"].RemoveChild(doc["Configuration"]["TestSection"]);
			doc.Save(config);
			MANICAClientUtil section = new MANICAClientUtil("TestSection");
			section.SetConfigValue("Key", "Value");
			section.SaveSetting();
			Assert.Equal("Value", new MANICAClientUtil("TestSection").GetStrValue("Key", ""));
		}

		[Fact]
		public void TrialAndLicenceRules()
		{
			const string name = "Magellan";
			object Value(string validation, string licence) => CollectorApp.Call("LicenseValue", 9, name, validation, licence);
			// A validation code at offset 0 gives 30 and one at -29 gives 1. From -30 onward, a
			// code made for another device, or no code at all, gives 99.
			Assert.Equal(30, Value((string)CollectorApp.Call("GetValidationCode", name, 0), null));
			Assert.Equal(1, Value((string)CollectorApp.Call("GetValidationCode", name, -29), null));
			Assert.Equal(99, Value((string)CollectorApp.Call("GetValidationCode", name, -30), null));
			Assert.Equal(99, Value((string)CollectorApp.Call("GetValidationCode", "ASI4300", 0), null));
			Assert.Equal(99, Value(null, null));
			// A licence string of this form leaves the trial value at 30.
			Assert.Equal(30, Value((string)CollectorApp.Call("GetValidationCode", name, 0), "0123456789ABCDEF"));
		}

		[Fact]
		public void DeviceCodeFindsOnlyItsDevice()
		{
			CollectorApp.Start();
			Assert.Equal(9, DeviceCodeForm.FindDevice((string)CollectorApp.Call("GetDeviceCode", "Magellan")));
			// A device code that matches no device gives -1, and so does an empty one.
			Assert.Equal(-1, DeviceCodeForm.FindDevice("123456789012"));
			Assert.Equal(-1, DeviceCodeForm.FindDevice(""));
		}
	
		static void StartCollecting(MainForm form)
		{
			CollectorApp.OnUi(() =>
			{
				// All tests share one running app, and another test may already have started
				// collecting. Clicking Start again is therefore skipped.
				if (!(bool)CollectorApp.Member(form, "_running"))
					((ToolStripMenuItem)CollectorApp.Member(form, "開始ToolStripMenuItem")).PerformClick();
				return true;
			});
		}

		/// <summary>The CSV output's lines, once it has the given count (or after 10 s).</summary>
		static string[] CsvLines(string csv, int count)
		{
			string[] lines = null;
			// Waits up to 10 s. It returns null if the file never appears, or fewer lines if the
			// count is never reached.
			for (int i = 0; i < 100 && (lines == null || lines.Length < count); i++)
			{
				System.Threading.Thread.Sleep(100);
				if (File.Exists(csv))
					lines = File.ReadAllLines(csv, System.Text.Encoding.GetEncoding(932));
			}
			return lines;
		}

		[Fact]
		public void WlanHandheldSendsReadsToTheActions()
		{
			MainForm form = CollectorApp.Start();
			StartCollecting(form);
			string csv = Path.Combine(CollectorApp.OutputFolder, "reader2.csv");
			File.Delete(csv);

			ZENNOLIO.Net.MANICANet handheld = new ZENNOLIO.Net.MANICANet(false);
			// Client ID 2 matches setting 2, so the connection is accepted with 0.
			Assert.Equal(0, handheld.Connect("127.0.0.1", "3801", "MANICACollector", "2"));
			foreach (string tag in new[] { "E2000000000000000000AA01", "E2000000000000000000AA02" })
			{
				ZENNOLIO.Net.GET_TAGINFO get = new ZENNOLIO.Net.GET_TAGINFO();
				get.INParam.TagID = tag;
				handheld.Function(get);
				Assert.Equal(tag, get.INParam.TagID);
			}
			handheld.Disconnect();

			string[] lines = CsvLines(csv, 2);
			// Each line ends with the setting ID 2 and antenna 0.
			Assert.EndsWith(",E2000000000000000000AA01,2,0", lines[0]);
			Assert.EndsWith(",E2000000000000000000AA02,2,0", lines[1]);

			// No setting has ID 7, so the connection is refused with 3, the same code as a HELLO
			// answered with something other than OK.
			Assert.Equal(3, new ZENNOLIO.Net.MANICANet(false).Connect("127.0.0.1", "3801", "MANICACollector", "7"));
		}

		[Fact]
		public void Hum1900OverLanDialsTheCollector()
		{
			MainForm form = CollectorApp.Start();
			StartCollecting(form);
			string csv = Path.Combine(CollectorApp.OutputFolder, "reader0.csv");
			File.Delete(csv);
			string State() => CollectorApp.OnUi(() => ((ListView)CollectorApp.Member(form, "listViewReaders")).Items[0].SubItems[3].Text);

			using (Device reader = new Device("hum1900 --connect 3801 --bind 127.0.0.2 E2000000000000000000AC01:1 E2000000000000000000AC02:2"))
			{
				string[] lines = CsvLines(csv, 2);
				Assert.Equal("接続", State());
				Assert.EndsWith(",E2000000000000000000AC01,0,1", lines[0]);
				Assert.EndsWith(",E2000000000000000000AC02,0,2", lines[1]);
			}
			// After the device closes, waits up to 5 s for row 0's state to change.
			for (int i = 0; i < 50 && State() != "切断"; i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal("切断", State());
		}
	}
}
