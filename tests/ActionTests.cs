using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Collector;
using ReaderLibrary;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each action runs through the running program's ActionManager.AddActionItem, with a setting row of its own.
	/// </summary>
	[Collection("app")]
	public class ActionTests
	{
		/// <summary>
		/// Starts above the IDs of the four rows that CollectorApp.Start writes (0 to 3), so rows
		/// added here never share an ID with them. Interlocked keeps the IDs distinct when tests
		/// add rows at the same time.
		/// </summary>
		static int _nextSetting = 20;

		static int AddSetting(Action<CollectorDataSet.SettingRow> set)
		{
			CollectorApp.Start();
			// The settings table is the one the running form uses, so rows are added on its UI
			// thread rather than the test thread.
			return CollectorApp.OnUi(() =>
			{
				CollectorDataSet.SettingDataTable table = CollectorApp.Field<CollectorDataSet.SettingDataTable>("settingDT");
				CollectorDataSet.SettingRow row = table.NewSettingRow();
				row.SettingID = Interlocked.Increment(ref _nextSetting);
				// Every action starts off disabled, so each test turns on only the action it sets
				// in its own callback.
				row.DeviceEnabled = true; row.DeviceID = 0; row.COMPort = 0; row.IPAddress = ""; row.Power = 10; row.Polling = 500;
				row.EnabledSound = false; row.EnabledKeyEmulate = false; row.KeyEmulateAddCode = 0; row.EnabledOutputFile = false;
				row.OutputDirectory = ""; row.OutputFileName = ""; row.OutputEachDay = false; row.EnabledSQL = false; row.ConnectString = "";
				row.SQL = ""; row.EnabledProcess = false; row.Domain = ""; row.UserID = ""; row.Password = ""; row.ProcessString = "";
				row.EnabledWebhook = false; row.WebProtocol = 0; row.WebString = "";
				set(row);
				table.AddSettingRow(row);
				return row.SettingID;
			});
		}

		static void Read(int settingID, string tag, int antenna)
		{
			// Start returns the form that is already running. The action manager is reached
			// through the form's private field.
			ActionManager actions = (ActionManager)CollectorApp.Member(CollectorApp.Start(), "_actionManager");
			actions.AddActionItem(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, settingID, antenna));
		}

		static string WaitForFile(string path, Func<string, bool> done)
		{
			string text = null;
			// Polls up to 100 times at 100 ms, about 10 s. It returns the last text read, or null
			// if the file never opened, so a missing result fails the assert instead of hanging.
			for (int i = 0; i < 100 && (text == null || !done(text)); i++)
			{
				Thread.Sleep(100);
				// The writer may still hold the file open. An IOException just means try again on
				// the next round.
				try { text = File.ReadAllText(path, Encoding.GetEncoding(932)); } catch (IOException) { }
			}
			return text;
		}

		[Fact]
		public void CsvLineGoesToTheDailyFile()
		{
			int id = AddSetting(row => { row.EnabledOutputFile = true; row.OutputDirectory = CollectorApp.OutputFolder; row.OutputFileName = "daily"; row.OutputEachDay = true; });
			string path = Path.Combine(CollectorApp.OutputFolder, "daily" + DateTime.Now.ToString("yyyyMMdd") + ".csv");
			File.Delete(path);
			Read(id, "E2000000000000000000CC01", 2);
			string text = WaitForFile(path, t => t.Length > 0);
			// The whole file must be this one line: timestamp, tag, setting ID and antenna, ending
			// in CRLF.
			Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d,E2000000000000000000CC01," + id + ",2\r\n$", text);
		}

		[Fact]
		public void SqlRowIsInsertedThroughTheOdbcDsn()
		{
			string folder = Path.Combine(CollectorApp.OutputFolder, "odbc");
			Directory.CreateDirectory(folder);
			string db = Path.Combine(folder, "reads.db");
			File.Delete(db);
			File.WriteAllText(Path.Combine(folder, "odbc.ini"), "[collector]\nDriver=SQLite3\nDatabase=" + db + "\n");
			// Points the ODBC driver manager at the DSN file just written, so "DSN=collector"
			// opens reads.db.
			Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(folder, "odbc.ini"));
			using (OdbcConnection con = new OdbcConnection("DSN=collector"))
			{
				con.Open();
				new OdbcCommand("CREATE TABLE reads (tag TEXT, antenna INTEGER, day TEXT)", con).ExecuteNonQuery();
			}
			int id = AddSetting(row => { row.EnabledSQL = true; row.ConnectString = "DSN=collector"; row.SQL = "INSERT INTO reads VALUES ('[タグID]', [アンテナNO], '[YYYYMMDD]')"; });
			// The tag holds a single quote. The SELECT looks for it with the quote doubled, so the
			// row is found only if the action quoted the tag correctly inside its INSERT.
			Read(id, "E20000000000000000'CC02", 3);
			object count = null;
			// Polls up to 50 times at 100 ms and opens a fresh connection each time, so it sees
			// rows committed by the action's own connection.
			for (int i = 0; i < 50 && !"1".Equals(count == null ? null : count.ToString()); i++)
			{
				Thread.Sleep(100);
				using (OdbcConnection con = new OdbcConnection("DSN=collector"))
				{
					con.Open();
					count = new OdbcCommand("SELECT COUNT(*) FROM reads WHERE tag = 'E20000000000000000''CC02' AND antenna = 3 AND day = '" + DateTime.Now.ToString("yyyyMMdd") + "'", con).ExecuteScalar();
				}
			}
			Assert.Equal("1", count.ToString());
		}

		[Fact]
		public void WebHookIsRetriedUntilItSucceeds()
		{
			HttpListener listener = new HttpListener();
			// The port follows the process ID so separate test runs pick different ports. For
			// example, PID 4321 gives 18321.
			int port = 18000 + Process.GetCurrentProcess().Id % 1000;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			int id = AddSetting(row => { row.EnabledWebhook = true; row.WebProtocol = 0; row.WebString = "127.0.0.1:" + port + "/read?tag=[タグID]&ant=[アンテナNO]"; });
			Read(id, "E2000000000000000000CC03", 1);

			// GetContext blocks until the action calls. Answering the first call with 500 forces a
			// second request, which must carry the same URL.
			HttpListenerContext first = listener.GetContext();
			Assert.Equal("/read?tag=E2000000000000000000CC03&ant=1", first.Request.RawUrl);
			first.Response.StatusCode = 500;
			first.Response.Close();
			HttpListenerContext second = listener.GetContext();
			Assert.Equal("/read?tag=E2000000000000000000CC03&ant=1", second.Request.RawUrl);
			second.Response.StatusCode = 200;
			second.Response.Close();
			listener.Stop();
		}

		[Fact]
		public void ProcessGetsTheTagAsOneArgument()
		{
			string output = Path.Combine(CollectorApp.OutputFolder, "process.out");
			string script = Path.Combine(CollectorApp.OutputFolder, "process.sh");
			// The script writes its first two arguments joined by "|". If the tag were split into
			// several arguments, the output would differ.
			File.WriteAllText(script, "printf '%s|%s' \"$1\" \"$2\" > '" + output + "'\n");
			File.Delete(output);
			int id = AddSetting(row => { row.EnabledProcess = true; row.ProcessString = "/bin/sh " + script + " [タグID] [アンテナNO]"; });
			// The tag holds a space and a double quote, yet it must arrive whole as $1.
			Read(id, "E2 00\"CC04", 4);
			Assert.Equal("E2 00\"CC04|4", WaitForFile(output, t => t.Length > 0));
		}

		[Fact]
		public void KeyEmulationTypesIntoTheFocusedWindow()
		{
			string output = Path.Combine(CollectorApp.OutputFolder, "typed.out");
			File.Delete(output);
			string script = Path.Combine(CollectorApp.OutputFolder, "typed.sh");
			File.WriteAllText(script, "read line; printf %s \"$line\" > '" + output + "'\n");
			// A brace with no closing one ends the keys instead of looping for ever.
			Thread typing = new Thread(() => CollectorApp.Start().KeyEmulate(null, "{E2"));
			typing.IsBackground = true;
			typing.Start();
			Assert.True(typing.Join(5000), "key emulation hangs on an open brace");
			// The window is placed at the screen's top-left corner so the pointer move below lands
			// on it.
			Process xterm = Process.Start("xterm", "-geometry 60x4+0+0 -e /bin/sh " + script);
			try
			{
				Thread.Sleep(1500);
				Process.Start("xdotool", "mousemove 40 30").WaitForExit();
				// The script's read returns only at a line end, so the typed keys must finish with
				// one.
				int id = AddSetting(row => { row.EnabledKeyEmulate = true; row.KeyEmulateAddCode = 1; });
				Read(id, "E2000000000000000000CC05", 1);
				// Letter keys without Shift type small letters, as SendInput does on Windows.
				Assert.Equal("e2000000000000000000cc05", WaitForFile(output, t => t.Length > 0));
			}
			finally
			{
				// Killed in finally so the window does not outlive a failed assert.
				if (!xterm.HasExited)
					xterm.Kill();
			}
		}
	
		[Fact]
		public void SoundPlaysIntoTheAlsaFile()
		{
			// The test command points ALSA at stubs/alsa/asound.conf, whose default device writes the sound played
			// to this file.
			string sound = Environment.GetEnvironmentVariable("COLLECTOR_SOUND_FILE") ?? "/tmp/collector-sound.raw";
			File.Delete(sound);
			int id = AddSetting(row => { row.EnabledSound = true; });
			Read(id, "E2000000000000000000CC06", 1);
			// ALSA opens (creates) the file when the sound starts; its samples are flushed when the device closes.
			for (int i = 0; i < 100 && !File.Exists(sound); i++)
				Thread.Sleep(100);
			// Only the file's existence is checked, because its samples arrive only when the
			// device closes.
			Assert.True(File.Exists(sound), "no sound was played");
		}
	}
}
