using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZENNOLIO.Data;
using ZENNOLIO.Net;

namespace Tests
{
	public class NetTests
	{
		// HELLO has no SerializeResult of its own: the server side answers with the response word.
		class HelloReply : HELLO
		{
			/// <summary>
			/// The reply is the bare response word, which decides Connect's result.
			/// </summary>
			public override string SerializeResult() { return Response; }
		}

		// A server that accepts one client, answers HELLO with the given word and GET_TAGINFO with one OBJECT and one TAG row.
		static int Serve(string helloAnswer)
		{
			// Port 0 lets the system choose a free port, which is read back once listening starts.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				MANICANet server = new MANICANet(false);
				server.Receive += (s, e) =>
				{
					if (e.Message.StartsWith("GET_TAGINFO"))
					{
						GET_TAGINFO cmd = new GET_TAGINFO();
						cmd.Deserialize(e.Message);
						MANICADataset.OBJECTRow obj = cmd.OUTParam.OBJECT.NewOBJECTRow();
						obj.ObjectCode = 7; obj.Type = (int)ObjectType.Stall; obj.Key1 = "A 1"; obj.EntryCode = 3; obj.Count = 2;
						cmd.OUTParam.OBJECT.AddOBJECTRow(obj);
						MANICADataset.TAGRow tag = cmd.OUTParam.TAG.NewTAGRow();
						tag.TagID = cmd.INParam.TagID; tag.ObjectCode = 7;
						cmd.OUTParam.TAG.AddTAGRow(tag);
						server.SendResult(cmd);
					}
					else
					{
						HelloReply hello = new HelloReply();
						hello.Deserialize(e.Message);
						hello.Response = helloAnswer;
						server.SendResult(hello);
					}
				};
				// AcceptSocket blocks until the one client connects. The listener then stops, so
				// only that one client is served.
				server.SetSocket(listener.AcceptSocket());
				listener.Stop();
			}) { IsBackground = true }.Start();
			// The port is returned while the accept is still pending. Start has already begun
			// listening, so the client can connect at once.
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		[Fact]
		public void ConnectAndGetTagInfo()
		{
			MANICANet client = new MANICANet(false);
			Assert.Equal(0, client.Connect("127.0.0.1", Serve("OK").ToString(), "MANICACollector", "3"));

			GET_TAGINFO get = new GET_TAGINFO();
			get.INParam.TagID = "E200 01";
			client.Function(get);
			// The space in the tag survives the trip both ways.
			Assert.Equal("E200 01", get.INParam.TagID);
			Assert.Equal(1, get.OUTParam.OBJECT.Count);
			Assert.Equal(7, get.OUTParam.OBJECT[0].ObjectCode);
			Assert.Equal("A 1", get.OUTParam.OBJECT[0].Key1);
			Assert.Equal(3, get.OUTParam.OBJECT[0].EntryCode);
			Assert.Equal("E200 01", get.OUTParam.TAG[0].TagID);
			Assert.Equal(7, get.OUTParam.TAG[0].ObjectCode);
			client.Disconnect();
		}

		[Fact]
		public void ConnectRefusedOrUnanswered()
		{
			// Connect returns 0 when HELLO is answered OK and 3 when it is answered otherwise. It
			// returns 2 when nothing listens on the port, and 1 when the port is not a number or
			// the host cannot be resolved.
			Assert.Equal(3, new MANICANet(false).Connect("127.0.0.1", Serve("NG").ToString(), "MANICACollector", "3"));

			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			// The port comes from a listener that was just stopped, so nothing should be listening
			// on it.
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			Assert.Equal(2, new MANICANet(false).Connect("127.0.0.1", port.ToString(), "MANICACollector", "3"));
			Assert.Equal(1, new MANICANet(false).Connect("127.0.0.1", "x", "MANICACollector", "3"));
			Assert.Equal(1, new MANICANet(false).Connect("no-such-host.invalid", port.ToString(), "MANICACollector", "3"));
		}

		[Fact]
		public void CodecsCarryTablesAndLists()
		{
			// GET_TAGINFO: the tag with a space and a key with a space survive the trip.
			GET_TAGINFO info = new GET_TAGINFO();
			info.INParam.TagID = "T 1";
			info.Deserialize(info.Serialize());
			Assert.Equal("T 1", info.INParam.TagID);
			MANICADataset.OBJECTRow row = info.OUTParam.OBJECT.NewOBJECTRow();
			row.ObjectCode = 4; row.Type = 1; row.Key1 = "k 1"; row.Key2 = "k2";
			info.OUTParam.OBJECT.AddOBJECTRow(row);
			GET_TAGINFO back = new GET_TAGINFO();
			back.DeserializeResult(info.SerializeResult());
			Assert.Equal("T 1", back.INParam.TagID);
			Assert.Equal("k 1", back.OUTParam.OBJECT[0].Key1);
			Assert.Equal("k2", back.OUTParam.OBJECT[0].Key2);
			// An EntryCode that was never set comes back as -1, and the empty TAG table stays
			// empty.
			Assert.Equal(-1, back.OUTParam.OBJECT[0].EntryCode);
			Assert.Equal(0, back.OUTParam.TAG.Count);

			// ADD_OBJECT: keys with spaces and the tag list, each tag with a space.
			ADD_OBJECT add = new ADD_OBJECT();
			add.INParam.Write = true; add.INParam.ObjectCode = 12; add.INParam.Type = ObjectType.Pallet;
			add.INParam.Key1 = "p 1"; add.INParam.Key2 = ""; add.INParam.Key3 = "x"; add.INParam.Key4 = ""; add.INParam.Key5 = "";
			add.INParam.EntryCode = 9; add.INParam.LocationPoint = new System.Drawing.Point(3, 4);
			add.INParam.TagID = new System.Collections.Generic.List<string> { "T 1", "T2" };
			ADD_OBJECT addBack = new ADD_OBJECT();
			addBack.Deserialize(add.Serialize());
			Assert.True(addBack.INParam.Write);
			Assert.Equal(ObjectType.Pallet, addBack.INParam.Type);
			Assert.Equal("p 1", addBack.INParam.Key1);
			Assert.Equal(9, addBack.INParam.EntryCode);
			Assert.Equal(new System.Drawing.Point(3, 4), addBack.INParam.LocationPoint);
			Assert.Equal(new[] { "T 1", "T2" }, addBack.INParam.TagID.ToArray());

			// ADD_CLIENT: names with spaces leave the area codes in their fields.
			ADD_CLIENT client = new ADD_CLIENT();
			client.INParam.ClientID = -1; client.INParam.ClientName = "Reader 1"; client.INParam.PCName = "PC 1"; client.INParam.AreaCode1 = 2;
			ADD_CLIENT clientBack = new ADD_CLIENT();
			clientBack.Deserialize(client.Serialize());
			Assert.Equal("Reader 1", clientBack.INParam.ClientName);
			Assert.Equal("PC 1", clientBack.INParam.PCName);
			Assert.Equal(2, clientBack.INParam.AreaCode1);

			// GET_ACTION_TAGINFO: the TAGLIST table with a null ObjectType, then the version.
			GET_ACTION_TAGINFO action = new GET_ACTION_TAGINFO();
			HandyDataset.TAGLISTRow t = action.TAGData.TAGLIST.NewTAGLISTRow();
			t.TagID = "H 1"; t.ObjectCode = 8; t.Status = 0;
			action.TAGData.TAGLIST.AddTAGLISTRow(t);
			action.Version = 6;
			GET_ACTION_TAGINFO actionBack = new GET_ACTION_TAGINFO();
			actionBack.DeserializeResult(action.SerializeResult());
			Assert.Equal(6, actionBack.Version);
			// An ObjectType left null comes back as -1.
			Assert.Equal(-1, actionBack.TAGData.TAGLIST.FindByTagID("H 1").ObjectType);
			Assert.Equal(8, actionBack.TAGData.TAGLIST.FindByTagID("H 1").ObjectCode);

			// TAGEVENT: the event time is a long and comes back.
			TAGEVENT ev = new TAGEVENT();
			// Equality afterwards shows the time is carried exactly, not rounded.
			ev.TagID = "A B"; ev.IO = "IN"; ev.EventTime = new DateTime(2026, 12, 13, 10, 20, 30);
			TAGEVENT evBack = new TAGEVENT();
			evBack.Deserialize(ev.Serialize());
			Assert.Equal("A B", evBack.TagID);
			Assert.Equal("IN", evBack.IO);
			Assert.Equal(ev.EventTime, evBack.EventTime);

			// GET_CLIENTLIST: two clients read back as two.
			GET_CLIENTLIST list = new GET_CLIENTLIST();
			list.ClientList.Add("Reader 1");
			list.ClientList.Add("R2");
			GET_CLIENTLIST listBack = new GET_CLIENTLIST();
			listBack.DeserializeResult(list.SerializeResult());
			Assert.Equal(new[] { "Reader 1", "R2" }, listBack.ClientList.ToArray());

			// SEARCH_RESULT: three results, with a space, an empty one and a line break, read back as three.
			SEARCH_RESULT sr = new SEARCH_RESULT();
			sr.SearchNumber = 5;
			sr.Result = new System.Collections.Specialized.StringCollection();
			sr.Result.Add("a b");
			sr.Result.Add("");
			// A line break inside a result must not split it into two results.
			sr.Result.Add("c\r\nd");
			SEARCH_RESULT srBack = new SEARCH_RESULT();
			srBack.Deserialize(sr.Serialize());
			Assert.Equal(5, srBack.SearchNumber);
			Assert.Equal(3, srBack.Result.Count);
			Assert.Equal("a b", srBack.Result[0]);
			Assert.Equal("", srBack.Result[1]);
			Assert.Equal("c\r\nd", srBack.Result[2]);
		}
	}
}
