using Xunit;
using ZENNOLIO.Data;

namespace Tests
{
	public class HandyProcedureTests
	{
		static MANICADataset.OBJECTRow AddObject(MANICADataset ds, int code, ObjectType type, string key1, string key2, int entryCode)
		{
			MANICADataset.OBJECTRow row = ds.OBJECT.NewOBJECTRow();
			// Every key is set here. ObjectWithoutOptionalKeysIsListedThenUpdated covers keys left
			// null.
			row.ObjectCode = code; row.Type = (int)type; row.Key1 = key1; row.Key2 = key2; row.Key3 = ""; row.Key4 = ""; row.Key5 = "";
			row.EntryCode = entryCode;
			ds.OBJECT.AddOBJECTRow(row);
			return row;
		}

		static void AddTag(MANICADataset ds, string tagID, int code)
		{
			MANICADataset.TAGRow tag = ds.TAG.NewTAGRow();
			tag.TagID = tagID; tag.ObjectCode = code;
			ds.TAG.AddTAGRow(tag);
		}

		[Fact]
		public void UnknownTagGetsPlaceholderRow()
		{
			HandyDataset handy = new HandyDataset();
			HandyProcedure.GetTagInfoProcedure(handy, "E20000000000123456789", new MANICADataset());
			// A tag with no rows in the result is listed with ObjectCode -1 and status NORMAL. Its
			// display text shows part of the tag ID.
			Assert.Equal("新 123456789", handy.OBJECTLIST[0].DisplayInfo);
			Assert.Equal(-1, handy.TAGLIST.FindByTagID("E20000000000123456789").ObjectCode);
			Assert.Equal((int)ObjectStatus.NORMAL, handy.TAGLIST.FindByTagID("E20000000000123456789").Status);
		}

		[Fact]
		public void ObjectWithoutOptionalKeysIsListedThenUpdated()
		{
			MANICADataset result = new MANICADataset();
			MANICADataset.OBJECTRow row = result.OBJECT.NewOBJECTRow();
			row.ObjectCode = 400; row.Type = (int)ObjectType.Material; row.Key1 = "M1";
			result.OBJECT.AddOBJECTRow(row);
			HandyDataset handy = new HandyDataset();
			HandyProcedure.GetTagInfoProcedure(handy, "MATERIALTAG1", result);
			// Key2 was never set, so it shows as empty after the separating space.
			Assert.Equal("M1 ", handy.OBJECTLIST[0].DisplayInfo);
			// Scanned again: the listed object is refreshed from the same record.
			HandyProcedure.GetTagInfoProcedure(handy, "MATERIALTAG1", result);
			// The second scan updates the listed row instead of adding another.
			Assert.Equal(1, handy.OBJECTLIST.Count);
			Assert.Equal(400, handy.TAGLIST.FindByTagID("MATERIALTAG1").ObjectCode);
		}

		[Fact]
		public void CarPortPreloadsStallsThenEntryTagBecomesNormal()
		{
			HandyDataset handy = new HandyDataset();
			MANICADataset carPort = new MANICADataset();
			// Stall 101's EntryCode is the car port's ObjectCode 100. Scanning the car port
			// therefore pre-lists the stall and its tag as ENTRY.
			AddObject(carPort, 100, ObjectType.CarPort, "P", "01", 0);
			AddObject(carPort, 101, ObjectType.Stall, "S1", "", 100);
			AddTag(carPort, "STALLTAG0001", 101);
			HandyProcedure.GetTagInfoProcedure(handy, "CARPORTTAG01", carPort);

			HandyDataset.OBJECTLISTRow stall = (HandyDataset.OBJECTLISTRow)handy.OBJECTLIST.Select("ObjectCode = 101")[0];
			Assert.Equal((int)ObjectStatus.ENTRY, stall.Status);
			Assert.Equal((int)ObjectStatus.ENTRY, handy.TAGLIST.FindByTagID("STALLTAG0001").Status);

			// The stall's own tag is scanned: a known object, pre-entered, becomes NORMAL.
			MANICADataset stallResult = new MANICADataset();
			AddObject(stallResult, 101, ObjectType.Stall, "S1", "", 100);
			HandyProcedure.GetTagInfoProcedure(handy, "STALLTAG0001", stallResult);
			Assert.Equal((int)ObjectStatus.NORMAL, stall.Status);
			Assert.Equal((int)ObjectStatus.NORMAL, handy.TAGLIST.FindByTagID("STALLTAG0001").Status);
		}

		[Fact]
		public void CarPortCheckMarksStallsOfAnotherEntryWrong()
		{
			HandyDataset handy = new HandyDataset();
			MANICADataset mine = new MANICADataset();
			AddObject(mine, 201, ObjectType.Stall, "S1", "", 200);
			HandyProcedure.GetTagInfoProcedure(handy, "STALLTAG0201", mine);
			MANICADataset other = new MANICADataset();
			AddObject(other, 301, ObjectType.Stall, "S2", "", 300);
			HandyProcedure.GetTagInfoProcedure(handy, "STALLTAG0301", other);
			// Before the car port check, both stalls are NORMAL.
			Assert.Equal((int)ObjectStatus.NORMAL, handy.OBJECTLIST[0].Status);

			MANICADataset check = new MANICADataset();
			AddObject(check, 200, ObjectType.CarPort, "P", "02", 0);
			// Car port 200 keeps its own stall (entry 200) NORMAL and marks the stall of entry 300
			// WRONG.
			HandyProcedure.GetTagInfoProcedure(handy, "CARPORTTAG02", check);
			Assert.Equal((int)ObjectStatus.NORMAL, ((HandyDataset.OBJECTLISTRow)handy.OBJECTLIST.Select("ObjectCode = 201")[0]).Status);
			Assert.Equal((int)ObjectStatus.WRONG, ((HandyDataset.OBJECTLISTRow)handy.OBJECTLIST.Select("ObjectCode = 301")[0]).Status);
		}
	}
}
