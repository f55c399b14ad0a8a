// Stand-in for a Wi-Fi handheld (device 8): it connects to the Collector's port 3801 with the project's own client,
// ZENNOLIO.Net.MANICANet, as "MANICACollector <settingID>", then asks GET_TAGINFO once for each tag given, printing
// each answer.  Usage: Handheld <host> <settingID> <tag> [<tag> ...]
using System;
using ZENNOLIO.Net;

namespace Handheld
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Handheld <host> <settingID> <tag> [<tag> ...]");
				return 1;
			}
			MANICANet net = new MANICANet(false);
			int result = net.Connect(args[0], "3801", "MANICACollector", args[1]);
			Console.WriteLine("Connect " + result);
			if (result != 0)
				return result;
			for (int i = 2; i < args.Length; i++)
			{
				GET_TAGINFO get = new GET_TAGINFO();
				get.INParam.TagID = args[i];
				net.Function(get);
				Console.WriteLine("GET_TAGINFO " + get.INParam.TagID + " objects " + get.OUTParam.OBJECT.Count + " tags " + get.OUTParam.TAG.Count);
			}
			net.Disconnect();
			return 0;
		}
	}
}
