using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace ReaderLibrary
{
	/// <summary>
	/// Maspro RWLL2006 / RWHL2006 (1W) over LAN. The project holds nothing of their device
	/// protocol: it is read in the plainest form, polling http://IPAddress/ every PollingTime ms
	/// (1 s when unset) with the power, mapped as Maspro maps it, in the query; each line of the
	/// answer is a tag, and a tag missing from an answer for PersistTime ms is lost.
	/// </summary>
	public class MasproHttp : ReaderBase
	{
		private bool _highPower;
		private Thread _liveCheckThread;
		private volatile bool _liveThreadStop;
		private volatile bool _connected;
		private EventMan _eventMan;
		private Dictionary<string, int> _tagList = new Dictionary<string, int>();

		public MasproHttp(bool highPower)
		{
			_highPower = highPower;
			_eventMan = new EventMan(this);
		}

		public override void Start(ReaderParameter param)
		{
			if (_liveCheckThread != null)
				return;
			_param = param;
			_eventMan.Start();
			_liveThreadStop = false;
			_liveCheckThread = new Thread(liveCheck);
			_liveCheckThread.IsBackground = true;
			_liveCheckThread.Start();
		}

		public override void Stop()
		{
			if (_liveCheckThread == null)
				return;
			_liveThreadStop = true;
			_liveCheckThread.Join(5000);
			_liveCheckThread = null;
			if (_connected)
				_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
			_connected = false;
			_eventMan.Stop();
			_tagList.Clear();
		}

		public override bool IsConnected()
		{
			return _connected;
		}

		private void liveCheck()
		{
			while (!_liveThreadStop)
			{
				try
				{
					WebClient client = new WebClient();
					string answer = client.DownloadString("http://" + _param.IPAddress + "/?power=" + Maspro.PowerDbm(_param.Power, _highPower));
					if (!_connected)
					{
						_connected = true;
						_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.CONNECTED, "", _param.ReaderNumber, 0));
					}
					foreach (string line in answer.Split('\n'))
					{
						string tag = line.Trim();
						if (tag.Length == 0)
							continue;
						if (!_tagList.ContainsKey(tag))
							_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.FINDTAG, tag, _param.ReaderNumber, 0));
						_tagList[tag] = Environment.TickCount;
					}
				}
				catch (Exception)
				{
					if (_connected)
						_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.DISCONNECTED, "", _param.ReaderNumber, 0));
					_connected = false;
				}
				foreach (string tag in new List<string>(_tagList.Keys))
				{
					if (Environment.TickCount - _tagList[tag] > _param.PersistTime)
					{
						_tagList.Remove(tag);
						_eventMan.Raise(new TagEventArgs(TagEventArgs.EventType.LOSTTAG, tag, _param.ReaderNumber, 0));
					}
				}
				if (!_liveThreadStop)
					Thread.Sleep(_param.PollingTime > 0 ? _param.PollingTime : 1000);
			}
		}
	}
}
