/*
 * Updates a handheld scanner's object list and tag list from the lookup result for one scanned
 * tag. GetTagInfoProcedure takes one of three paths: a tag waiting in ENTRY status is promoted to
 * NORMAL along with its object, an unknown tag gets a placeholder object row, and a known object
 * is added or refreshed. When a car port is scanned, its stalls are then either queued as ENTRY
 * rows or checked and marked WRONG. AddObjectList and DisplayInfo share the row copying and text
 * building. DisplayFormatter is a public static whose virtual Format sets the display text.
 */
using System;
using System.Collections.Generic;

namespace ZENNOLIO.Data
{
	public class HandyProcedure
	{
		// 每一項顯示資訊的格式
		public static DisplayFormat DisplayFormatter = new DisplayFormat();		// 顯示資訊格式

		// 依查詢結果 (resultDS) 更新 Handy 的物件清單與標籤清單
		public static void GetTagInfoProcedure(HandyDataset handyDS, string tagID, MANICADataset resultDS)
		{
			// If either dataset is null, nothing is changed or accepted.
			if (handyDS == null || resultDS == null)
				return;

			// Only the first result row counts as the scanned object. For a car port, the other
			// rows are handled later as its stalls.
			MANICADataset.OBJECTRow objectRow = null;

			// 如果 resultDS 中有欄位表示有資料，則取出
			if (resultDS.OBJECT.Rows.Count > 0)
				// 物件 = 結果資訊.物件
				objectRow = resultDS.OBJECT[0];

			// 是否已掃過這個 TagID
			HandyDataset.TAGLISTRow handyTag = handyDS.TAGLIST.FindByTagID(tagID);	// 找到輸入的TagID

			HandyDataset.OBJECTLISTRow handyDefault = null;	// 物件名單的預設

			//if handy.taglist 已有輸入 以及 資料庫已有資料 以及 狀態為 ENTRY
			if (handyTag != null && objectRow != null && handyTag.Status == (int)ObjectStatus.ENTRY)
			{
				// ENTRY path: this tag was queued by an earlier car port scan. Every object row
				// and tag row sharing the object code becomes NORMAL. The method then returns,
				// skipping the car-port handling and the AcceptChanges calls below.
				foreach (System.Data.DataRow row in 	// 查詢物件代碼欄位的資料庫
					handyDS.OBJECTLIST.Select("ObjectCode = " + objectRow.ObjectCode))
					((HandyDataset.OBJECTLISTRow)row).Status = (int)ObjectStatus.NORMAL;	// 狀態改為正常

				foreach (System.Data.DataRow row in	// 查詢物件代碼欄位的資料庫
					handyDS.TAGLIST.Select("ObjectCode = " + objectRow.ObjectCode))
					((HandyDataset.TAGLISTRow)row).Status = (int)ObjectStatus.NORMAL;		// 狀態改為正常

				return;
			}

			// 以下為掃出來物件不在目前物件設備名單內 (1.已經有物件了 or  2.還沒有物件) 這2種情況
			if (handyTag == null)	// 如果HandyTag 是null	
				handyTag = handyDS.TAGLIST.NewTAGLISTRow();	// 就會立出一個新的TAGLIST Row

			handyTag.TagID = tagID;		// Handy 的 TagID 存進去

			// 兩種狀況的 Branch
			if (objectRow == null)
			{
				// 無此型號，視為一新TAG
				handyDefault = handyDS.OBJECTLIST.NewOBJECTLISTRow();

				// ObjectCode and EntryCode of -1 mark a row with no database object. Its text is
				// built from the tag ID alone.
				handyDefault.ObjectType = (int)ObjectType.None;	//物件類型預設為0
				handyDefault.ObjectCode = -1;				//設備代碼
				handyDefault.DisplayInfo = 					//顯示格式
						HandyProcedure.DisplayFormatter.Format(ObjectType.None, tagID, "", "", "", "", "");
				handyDefault.TagID = tagID;					//標籤代碼
				handyDefault.EntryCode = -1;				//進料代碼
				handyDefault.Status = (int)ObjectStatus.NORMAL;	//一開始的狀態 (0)

				handyDS.OBJECTLIST.Rows.Add(handyDefault);		//加入物件清單

				handyTag.ObjectType = (int)ObjectType.None;		//物件類型
				handyTag.ObjectCode = -1;						//物件代碼
				handyTag.Status = (int)ObjectStatus.NORMAL;		//狀態
			}
			// 有物件資料的情況
			else
			{
				// A count of zero means no list row carries this tag yet, so a new row is added.
				int nRows = handyDS.OBJECTLIST.Select("TagID = '" + tagID + "'").Length;
				if (nRows == 0)
				{
					// If any car port is already listed, the new object is WRONG whatever its
					// type. The refresh branch below flags only stalls.
					int nCarPort =
						handyDS.OBJECTLIST.Select("ObjectType = " + (int)ObjectType.CarPort).Length;

					// 清單中已有停車場則為 WRONG，否則為 NORMAL
					if(nCarPort != 0)
						AddObjectList(handyDS.OBJECTLIST, objectRow, tagID, ObjectStatus.WRONG);
					else
						AddObjectList(handyDS.OBJECTLIST, objectRow, tagID, ObjectStatus.NORMAL);
				}
					// 以下為此 Tag 已在物件清單中
				else
				{
					// 以 ObjectCode 來 Update OBJECT List
					foreach (HandyDataset.OBJECTLISTRow row in
						handyDS.OBJECTLIST.Select("ObjectCode = " + objectRow.ObjectCode))
					{
						// Optional keys and EntryCode are copied only when non-null, so a null in
						// the result keeps the row's earlier value.
						row.ObjectCode = objectRow.ObjectCode;
						row.ObjectType = objectRow.Type;
						row.Key1 = objectRow.Key1;
						row.DisplayInfo = DisplayInfo(objectRow, tagID);
						
						if (!objectRow.IsKey2Null())
							row.Key2 = objectRow.Key2;

						if (!objectRow.IsKey3Null())
							row.Key3 = objectRow.Key3;

						if (!objectRow.IsKey4Null())
							row.Key4 = objectRow.Key4;

						if (!objectRow.IsKey5Null())
							row.Key5 = objectRow.Key5;

						if (!objectRow.IsEntryCodeNull())
							row.EntryCode = objectRow.EntryCode;

						row.Status = (int)ObjectStatus.NORMAL;
					}

					// 以 TagID 撈資料，來 Update OBJECT List
					foreach (HandyDataset.OBJECTLISTRow row in
						handyDS.OBJECTLIST.Select("TagID = '" + tagID + "'"))
					{
						// This second pass, by tag ID, also reaches rows whose code differs. One
						// example is a placeholder row with ObjectCode -1, which gets the real
						// code here.
						row.ObjectCode = objectRow.ObjectCode;
						row.ObjectType = objectRow.Type;
						row.Key1 = objectRow.Key1;
						row.DisplayInfo = DisplayInfo(objectRow, tagID);
						if (!objectRow.IsKey2Null())
							row.Key2 = objectRow.Key2;

						if (!objectRow.IsKey3Null())
							row.Key3 = objectRow.Key3;

						if (!objectRow.IsKey4Null())
							row.Key4 = objectRow.Key4;

						if (!objectRow.IsKey5Null())
							row.Key5 = objectRow.Key5;

						if (!objectRow.IsEntryCodeNull())
							row.EntryCode = objectRow.EntryCode;

						// 如果是停車格且清單中已有停車場，狀態為 WRONG
						if (objectRow.Type == (int)ObjectType.Stall &&
							handyDS.OBJECTLIST.Select("ObjectType = " + (int)ObjectType.CarPort).Length != 0)
							row.Status = (int)ObjectStatus.WRONG;
						else
							row.Status = (int)ObjectStatus.NORMAL;
					}
				}

				// This also turns an earlier placeholder tag (type None, code -1) into the real
				// object.
				handyTag.ObjectType = objectRow.Type;
				handyTag.ObjectCode = objectRow.ObjectCode;
				handyTag.Status = (int)ObjectStatus.NORMAL;							
			}

			// Only a newly created, detached row is added. A row found by FindByTagID is already
			// in the table.
			if (handyDS.TAGLIST.FindByTagID(tagID) == null)
				handyDS.TAGLIST.Rows.Add(handyTag);		//加入TAG list的資料庫

			#region 特別判斷停車場的狀態，當掃描到停車場輸出錯誤的狀態判斷

			if(objectRow != null &&
				objectRow.Type == (int)ObjectType.CarPort)	//如果target輸入的info是停車場
			{
                
				// 如果停車場有對應的停車格
				if (!objectRow.IsKey2Null() && objectRow.Key2.Length > 1 &&
					objectRow.Key2.Substring(1, 1).Equals("1"))
				{
					// The car port row itself is skipped. Stalls not yet listed are added with no
					// tag and in ENTRY status.
					foreach (MANICADataset.OBJECTRow carStall in resultDS.OBJECT.Rows)	//去做結果資訊裡的物件
					{
                        //if 物件代碼尚未在物件清單中
						if (carStall != objectRow &&
							handyDS.OBJECTLIST.Select("ObjectCode = " + carStall.ObjectCode).Length == 0)
						{
							AddObjectList(handyDS.OBJECTLIST, carStall, "", ObjectStatus.ENTRY);	//就把搜尋到的停車格物件加入物件清單
						}
					}

                    // 將結果中尚未加入的 Tag 建立為停車格 Tag
					foreach (MANICADataset.TAGRow tag in resultDS.TAG.Rows)
					{
						// Tags not yet listed become Stall tags in ENTRY status, so a later scan
						// of one takes the ENTRY path at the top. The car port's own tag was
						// already added above.
						if (handyDS.TAGLIST.FindByTagID(tag.TagID) == null)
						{
							handyTag = handyDS.TAGLIST.NewTAGLISTRow();
							handyTag.TagID = tag.TagID;
							handyTag.ObjectCode = tag.ObjectCode;
							handyTag.ObjectType = (int)ObjectType.Stall;
							handyTag.Status = (int)ObjectStatus.ENTRY;							
							handyDS.TAGLIST.AddTAGLISTRow(handyTag);
						}
					}
				}					
				else if (!objectRow.IsKey2Null() && objectRow.Key2.Length > 1 && 
					objectRow.Key2.Substring(1, 1).Equals("2"))
				{
					// A stall listed with no entry code, or with an entry code other than this car
					// port's object code, is marked WRONG. Stalls that match keep their status.
					foreach (HandyDataset.OBJECTLISTRow handyObject in handyDS.OBJECTLIST)
					{
						if (handyObject.ObjectType == (int)ObjectType.Stall)
						{
							if (handyObject.IsEntryCodeNull())
								handyObject.Status = (int)ObjectStatus.WRONG;
							else if (handyObject.EntryCode != objectRow.ObjectCode)
								handyObject.Status = (int)ObjectStatus.WRONG;
						}
					}
				}
			}
			#endregion

			// 接受更動
			handyDS.TAGLIST.AcceptChanges();
			// Accepting the changes leaves every row in both tables marked as unchanged.
			handyDS.OBJECTLIST.AcceptChanges();
		}

		private static void AddObjectList(
				HandyDataset.OBJECTLISTDataTable objectList,	//物件清單
				MANICADataset.OBJECTRow objectRow,				//物件列
				string tagID,									//標籤
				ObjectStatus status)							//狀態
		{
			// Nothing is added when either argument is null.
			if (objectList == null || objectRow == null)
				return;

			HandyDataset.OBJECTLISTRow handyObject	// 產生新的物件列
							= objectList.NewOBJECTLISTRow();

			handyObject.ObjectType = objectRow.Type;		// 物件類型 獲得物件類型
			handyObject.ObjectCode = objectRow.ObjectCode;	// 物件代碼 獲得物件代碼
			handyObject.TagID = tagID;						// 標籤   獲得標籤
			handyObject.Key1 = objectRow.Key1;				// 材料代碼 獲得key1
			// The text uses the same tagID stored in the row. It is empty for stalls queued by a
			// car port scan.
			handyObject.DisplayInfo = DisplayInfo(objectRow, tagID);	// 顯示資訊
			if (!objectRow.IsKey2Null())
				handyObject.Key2 = objectRow.Key2;

			if (!objectRow.IsKey3Null())
				handyObject.Key3 = objectRow.Key3;

			if (!objectRow.IsKey4Null())
				handyObject.Key4 = objectRow.Key4;

			if (!objectRow.IsKey5Null())
				handyObject.Key5 = objectRow.Key5;

			if (!objectRow.IsEntryCodeNull())
				handyObject.EntryCode = objectRow.EntryCode;

			// Null optional keys and EntryCode are simply left unset on the new row before it is
			// added.
			handyObject.Status = (int)status;				// 狀態就是status
			objectList.AddOBJECTLISTRow(handyObject);		// 加入物件清單
		}

		/// <summary>
		/// The display text of a result row; optional keys that are null show as empty.
		/// </summary>
		private static string DisplayInfo(MANICADataset.OBJECTRow objectRow, string tagID)
		{
			return HandyProcedure.DisplayFormatter.Format(		// 顯示格式
									(ObjectType)objectRow.Type, tagID,	//物件類型 標籤
									objectRow.Key1, objectRow.IsKey2Null() ? "" : objectRow.Key2,
									objectRow.IsKey3Null() ? "" : objectRow.Key3,
									objectRow.IsKey4Null() ? "" : objectRow.Key4,
									objectRow.IsKey5Null() ? "" : objectRow.Key5);
		}

		// 顯示資訊格式
		public class DisplayFormat
		{
			public virtual string Format(
								ObjectType objectType, string tagID,
								string key1, string key2, string key3,
								string key4, string key5)
			{
				switch (objectType)
				{
				case ObjectType.None:
					// tagID needs at least nine characters, or Substring throws. For example,
					// "0123456789AB" gives "新 3456789AB".
					return "新 " + tagID.Substring(tagID.Length - 9);	// Tag
				case ObjectType.Stall:
				case ObjectType.Material:
				case ObjectType.Part:
					// An empty key2 still leaves the joining space at the end.
					return key1 + " " + key2;	// Material 材料代碼
				default:
					// Other types, such as CarPort, get an empty display text.
					return "";
				}
			}
		}
	}
}
