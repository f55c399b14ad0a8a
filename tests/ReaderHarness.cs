using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using ReaderLibrary;
using Xunit;

namespace Tests
{
	/// <summary>The device stand-in (stubs/device.py) playing one reader, for as long as the test runs.</summary>
	public sealed class Device : IDisposable
	{
		readonly Process _process;

		public static string Root
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "stubs", "device.py")))
					dir = Path.GetDirectoryName(dir.TrimEnd('/'));
				return dir;
			}
		}

		public Device(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("python3", Path.Combine(Root, "stubs", "device.py") + " " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			_process = Process.Start(info);
			Assert.Equal("ready", _process.StandardOutput.ReadLine());
		}

		/// <summary>Whether the stand-in ends within the given time (with --once: its connection was closed).</summary>
		public bool Exits(int seconds)
		{
			return _process.WaitForExit(seconds * 1000);
		}

		public void Dispose()
		{
			if (!_process.HasExited)
				_process.Kill();
			_process.WaitForExit();
		}
	}

	/// <summary>One reader from GetReaderDefaultSetting, started with the parameters ClientWorker gives it.</summary>
	public sealed class ReaderRun : IDisposable
	{
		public readonly ReaderBase Reader;
		readonly ReaderParameter param;
		readonly BlockingCollection<Tuple<TagEventArgs.EventType, TagEventArgs>> _events = new BlockingCollection<Tuple<TagEventArgs.EventType, TagEventArgs>>();
		readonly BlockingCollection<string> _lost = new BlockingCollection<string>();

		public ReaderRun(READER_PRODUCT product, int comPort = 0, string ipAddress = "", int streamPort = 0)
		{
			Reader = ReaderBase.GetReaderDefaultSetting(product);
			// Which event fired tells the kind: some readers raise Connected with the FINDTAG-typed shorthand arguments.
			// As ClientWorker does, reading starts once the reader is connected.
			Reader.Connected += (s, e) => { _events.Add(Tuple.Create(TagEventArgs.EventType.CONNECTED, e)); Reader.PollingStart(); };
			Reader.Disconnected += (s, e) => _events.Add(Tuple.Create(TagEventArgs.EventType.DISCONNECTED, e));
			Reader.FindTag += (s, e) => { if (!e.TagID.StartsWith("ERR:")) _events.Add(Tuple.Create(TagEventArgs.EventType.FINDTAG, e)); };
			Reader.LostTag += (s, e) => _lost.Add(e.TagID);
			param = new ReaderParameter();
			param.COMPort = comPort;
			param.IPAddress = ipAddress;
			param.StreamPort = streamPort;
			param.PersistTime = 3000;
			param.PollingTime = 500;
			param.Power = 10;
			param.ReaderNumber = 3;
			param.RSSIFilter = "0";
			param.EnableTrigger = true;
			Reader.Start(param);
		}

		/// <summary>The next event, which must be of the given type.</summary>
		public TagEventArgs Next(TagEventArgs.EventType type, int seconds = 20)
		{
			Tuple<TagEventArgs.EventType, TagEventArgs> e;
			Assert.True(_events.TryTake(out e, seconds * 1000), "no " + type);
			Assert.True(type == e.Item1, "expected " + type + ", got " + e.Item1 + " " + e.Item2.TagID);
			return e.Item2;
		}

		/// <summary>Stop, then Start again at once, as the Collector's stop and start of collection do.</summary>
		public void Restart()
		{
			Reader.Stop();
			Reader.Start(param);
		}

		/// <summary>The next tag reported lost.</summary>
		public string Lost(int seconds = 20)
		{
			string tag;
			Assert.True(_lost.TryTake(out tag, seconds * 1000), "no LOSTTAG");
			return tag;
		}

		/// <summary>Starts sensor polling and returns the SensorData it raises.</summary>
		public TagEventArgs SensorData(Action start)
		{
			BlockingCollection<TagEventArgs> data = new BlockingCollection<TagEventArgs>();
			Reader.SensorData += (s, e) => data.Add(e);
			start();
			TagEventArgs reading;
			Assert.True(data.TryTake(out reading, 20000), "no SENSORDATA");
			return reading;
		}

		/// <summary>The next event of the given type, after the reads of a reader that reports every inventory.</summary>
		public TagEventArgs SkipTo(TagEventArgs.EventType type)
		{
			Tuple<TagEventArgs.EventType, TagEventArgs> e;
			do
				Assert.True(_events.TryTake(out e, 20000), "no " + type);
			while (e.Item1 != type);
			return e.Item2;
		}

		/// <summary>Connected, then one FindTag per tag (and antenna, where given as EPC:ANT), in any order.</summary>
		public void ExpectTags(params string[] tags)
		{
			Next(TagEventArgs.EventType.CONNECTED);
			var expected = new System.Collections.Generic.List<string>(tags);
			var found = new System.Collections.Generic.List<string>();
			foreach (string tag in tags)
			{
				TagEventArgs e = Next(TagEventArgs.EventType.FINDTAG);
				found.Add(tag.Contains(":") ? e.TagID + ":" + e.AntennaNo : e.TagID);
			}
			expected.Sort();
			found.Sort();
			Assert.Equal(expected, found);
		}

		public void Dispose()
		{
			Reader.Stop();
		}
	}
}
