// Stand-in for the Impinj Octane SDK (Impinj.OctaneSdk), with only the members that Revolution.cs calls.
// ImpinjReader reaches the device stand-in at host:IMPINJ_PORT (5084) in line mode:
// EPC[,antenna[,rssi[,tid[,data]]]]; data is what a tag operation reads.
using System;
using System.Collections.Generic;
using VendorSdk;

namespace Impinj.OctaneSdk
{
	public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);
	public delegate void DirectionReportedHandler(ImpinjReader reader, DirectionReport report);
	public delegate void GpiChangedHandler(ImpinjReader reader, GpiEvent e);
	public delegate void TagOpCompleteHandler(ImpinjReader reader, TagOpReport report);

	public enum ReaderMode { AutoSetDenseReader = 1000 }
	public enum SearchMode { ReaderSelected = 0, SingleTarget = 1, DualTarget = 2 }
	public enum SpatialMode { Inventory, LocationFiltering }
	public enum DirectionMode { Spatial2 }
	public enum DirectionFieldOfView { Fov60Degrees }
	public enum DirectionReportType { Entry, Update, Exit }
	public enum MemoryBank { Reserved, Epc, Tid, User }
	public enum ReadResultStatus { Success, NoResponseFromTag }
	public enum WriteResultStatus { Success, NoResponseFromTag }

	public class OctaneSdkException : Exception
	{
		public OctaneSdkException(string message) : base(message) { }
	}

	public class ImpinjReader
	{
		private LineDevice _device;
		private bool _running;
		private Settings _settings = new Settings();
		private readonly List<TagOpSequence> _sequences = new List<TagOpSequence>();

		public event TagsReportedHandler TagsReported;
		public event DirectionReportedHandler DirectionReported;
		public event GpiChangedHandler GpiChanged;
		public event TagOpCompleteHandler TagOpComplete;

		public bool IsConnected
		{
			get { return _device != null && _device.IsOpen; }
		}

		public void Connect(string address)
		{
			_device = new LineDevice();
			_device.Line += OnLine;
			if (!_device.Connect(address, LineDevice.Port("IMPINJ_PORT", 5084)))
				throw new OctaneSdkException("Cannot connect to " + address);
		}

		public void Disconnect()
		{
			_running = false;
			if (_device != null)
				_device.Close();
		}

		public Settings QueryDefaultSettings() { return new Settings(); }
		public Settings QuerySettings() { return _settings; }
		/// <summary>
		/// ApplySettings only keeps this instance, so QuerySettings hands back the same object and
		/// later edits to it still apply; Octane sends the settings to the reader.
		/// </summary>
		public void ApplySettings(Settings settings) { _settings = settings; }
		public void Start() { _running = true; }
		public void Stop() { _running = false; }
		public void AddOpSequence(TagOpSequence sequence) { lock (_sequences) _sequences.Add(sequence); }
		public void DeleteAllOpSequences() { lock (_sequences) _sequences.Clear(); }

		private void OnLine(string[] fields)
		{
			if (!_running)
				return;
			Tag tag = new Tag();
			tag.Epc = TagData.FromHexString(fields[0]);
			tag.AntennaPortNumber = ushort.Parse(LineDevice.Field(fields, 1, "1"));
			tag.PeakRssiInDbm = double.Parse(LineDevice.Field(fields, 2, "0"), System.Globalization.CultureInfo.InvariantCulture);
			if (_settings.Report.IncludeFastId)
				tag.Tid = TagData.FromHexString(LineDevice.Field(fields, 3, ""));
			AntennaConfig antenna = _settings.Antennas.GetAntenna(tag.AntennaPortNumber);
			if (antenna == null || !antenna.IsEnabled)
				return;

			if (_settings.SpatialConfig.Mode == SpatialMode.LocationFiltering)
			{
				if (DirectionReported != null && _settings.SpatialConfig.Direction.ExitReportEnabled)
				{
					DirectionReport report = new DirectionReport();
					report.ReportType = DirectionReportType.Exit;
					report.Epc = tag.Epc;
					report.LastReadSector = tag.AntennaPortNumber;
					DirectionReported(this, report);
				}
				return;
			}

			TagOpSequence sequence = null;
			lock (_sequences)
			{
				foreach (TagOpSequence s in _sequences)
					if (s.TargetTag.Data == null || tag.Epc.ToHexString().EndsWith(s.TargetTag.Data, StringComparison.OrdinalIgnoreCase))
						sequence = s;
				if (sequence != null)
					_sequences.Remove(sequence);
			}
			if (sequence != null)
			{
				// The read result comes from the line's fifth field, whatever bank, WordPointer or
				// WordCount the op names.
				string data = LineDevice.Field(fields, 4, null);
				TagOpReport opReport = new TagOpReport();
				foreach (TagOp op in sequence.Ops)
				{
					if (op is TagReadOp)
					{
						TagReadOpResult read = new TagReadOpResult();
						read.Tag = tag;
						read.Result = data == null ? ReadResultStatus.NoResponseFromTag : ReadResultStatus.Success;
						read.Data = TagData.FromHexString(data ?? "");
						opReport.Add(read);
					}
					else
					{
						// Every write op is reported as a success and nothing is written; Octane
						// writes the tag and reports the tag's answer.
						TagWriteOpResult write = new TagWriteOpResult();
						write.Tag = tag;
						write.Result = WriteResultStatus.Success;
						opReport.Add(write);
					}
				}
				if (TagOpComplete != null)
					TagOpComplete(this, opReport);
				return;
			}

			if (TagsReported != null)
			{
				TagReport tagReport = new TagReport();
				tagReport.Add(tag);
				TagsReported(this, tagReport);
			}
		}
	}

	public class TagData
	{
		private readonly string _hex;

		private TagData(string hex) { _hex = hex.ToUpperInvariant(); }

		public static TagData FromHexString(string hex) { return new TagData(hex); }
		public string ToHexString() { return _hex; }
		public override string ToString() { return _hex; }
	}

	public class Tag
	{
		public TagData Epc;
		public TagData Tid;
		public ushort AntennaPortNumber;
		public double PeakRssiInDbm;
	}

	public class TagReport : List<Tag> { }

	public class GpiEvent
	{
		public ushort PortNumber;
		public bool State;
	}

	public class DirectionReport
	{
		public DirectionReportType ReportType;
		public TagData Epc;
		public ushort LastReadSector;
	}

	public class ReportConfig
	{
		public bool IncludeFastId;
		public bool IncludeAntennaPortNumber;
		public bool IncludePeakRssi;
	}

	public class AntennaConfig
	{
		public ushort PortNumber;
		public bool IsEnabled = true;
		public bool MaxRxSensitivity;
		public double TxPowerInDbm;
	}

	public class AntennaConfigGroup : List<AntennaConfig>
	{
		public AntennaConfigGroup()
		{
			for (ushort port = 1; port <= 4; port++)
			{
				AntennaConfig antenna = new AntennaConfig();
				antenna.PortNumber = port;
				this.Add(antenna);
			}
		}

		public void EnableAll() { foreach (AntennaConfig a in this) a.IsEnabled = true; }
		public void DisableAll() { foreach (AntennaConfig a in this) a.IsEnabled = false; }
		public AntennaConfig GetAntenna(ushort port) { return this.Find(a => a.PortNumber == port); }
	}

	public class DirectionConfig
	{
		public DirectionMode Mode;
		public List<ushort> EnabledSectorIDs = new List<ushort>();
		public bool EntryReportEnabled;
		public bool UpdateReportEnabled;
		public bool ExitReportEnabled;
		public bool MaxTxPower;
		public double TxPowerInDbm;
		public DirectionFieldOfView FieldOfView;
		public ushort UpdateIntervalSeconds;
		public ushort TagAgeIntervalSeconds;
		public ushort TagPopulationLimit;
	}

	public class SpatialConfig
	{
		public SpatialMode Mode = SpatialMode.Inventory;
		public DirectionConfig Direction = new DirectionConfig();
	}

	public class Settings
	{
		public ReportConfig Report = new ReportConfig();
		public ReaderMode ReaderMode = ReaderMode.AutoSetDenseReader;
		public SearchMode SearchMode = SearchMode.DualTarget;
		public ushort Session;
		public ushort TagPopulationEstimate;
		public List<double> TxFrequenciesInMhz = new List<double>();
		public AntennaConfigGroup Antennas = new AntennaConfigGroup();
		public SpatialConfig SpatialConfig = new SpatialConfig();
	}

	public class TargetTag
	{
		public MemoryBank MemoryBank;
		public ushort BitPointer;
		public string Data;
	}

	public abstract class TagOp { }

	public class TagReadOp : TagOp
	{
		public MemoryBank MemoryBank;
		public ushort WordCount;
		public ushort WordPointer;
	}

	public class TagWriteOp : TagOp
	{
		public MemoryBank MemoryBank;
		public ushort WordPointer;
		public TagData Data;
	}

	public class TagOpSequence
	{
		public List<TagOp> Ops = new List<TagOp>();
		public TargetTag TargetTag = new TargetTag();
	}

	public abstract class TagOpResult
	{
		public Tag Tag;
	}

	public class TagReadOpResult : TagOpResult
	{
		public ReadResultStatus Result;
		public TagData Data;
	}

	public class TagWriteOpResult : TagOpResult
	{
		public WriteResultStatus Result;
	}

	public class TagOpReport : List<TagOpResult> { }
}
