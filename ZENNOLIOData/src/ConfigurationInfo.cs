/*
 * Holds display settings for four object types, each slot found by the integer value of
 * ObjectType: an object name, a key count and up to five key names. SetObjectInfo fills one type's
 * slot, and ObjectName, KeyCount and KeyName read it back. KeyName takes a 1-based index.
 */
namespace ZENNOLIO.Data
{
	public class ConfigurationInfo
	{
		private string[] _objectName = new string[4];   // 物件類型名稱 4 個物件類型 
		private int[] _keyCount = new int[4];			// 每種類別的 Key 總數
		private string[,] _keyName = new string[4, 5]; // 每種類別的 Key(1~5)，如果沒有就是""

		public int[] ObjectImageIndex = new int[4];

		// 回傳該 ObjectType 的物件名稱，沒有就是 ""
		public string ObjectName(ObjectType type)
		{
			return _objectName[(int)type];
		}

		// 回傳該 ObjectType 的Key 總數，沒有就是 0
		public int KeyCount(ObjectType type)
		{
			return _keyCount[(int)type];
		}

		// 回傳該 ObjectType 第 index 個Key 的名稱 (index = 1~5)
		public string KeyName(ObjectType type, int index)
		{
			// Any index outside 1 to 5 gives an empty string instead of reading past the five key
			// slots.
			if (index < 1 || index > 5)
				return "";
			return _keyName[(int)type, index - 1];
		}

		// 設定 ObjectType 的完整資訊
		public void SetObjectInfo(ObjectType type, string name, 
							int keyCount, string key1, 
							string key2, string key3, 
							string key4, string key5)
		{
			_keyCount[(int)type] = keyCount;
			_objectName[(int)type] = name;

			// All five slots are cleared first, so a later call with a smaller keyCount leaves no
			// key names from an earlier call.
			_keyName[(int)type, 0] = "";
			_keyName[(int)type, 1] = "";
			_keyName[(int)type, 2] = "";
			_keyName[(int)type, 3] = "";
			_keyName[(int)type, 4] = "";

			// key1 is stored whatever keyCount is. keyCount itself is saved as given, with no
			// limit. For example, keyCount 2 fills slots 0 and 1, and slots 2 to 4 stay "".
			_keyName[(int)type, 0] = key1;

			if (keyCount >= 2)
				_keyName[(int)type, 1] = key2;
			
			if (keyCount >= 3)
				_keyName[(int)type, 2] = key3;

			if (keyCount >= 4)
				_keyName[(int)type, 3] = key4;

			if (keyCount >= 5)
				_keyName[(int)type, 4] = key5;
		}
	}
}
