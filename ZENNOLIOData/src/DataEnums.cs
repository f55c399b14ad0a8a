namespace ZENNOLIO.Data
{
	/// <summary>
	/// 物件類型。Product、Pallet、Location は ConfigurationInfo の配列 (4 個) の添字になる
	/// </summary>
	public enum ObjectType
	{
		None = 0,
		Product = 1,
		Pallet = 2,
		Location = 3,
		Stall,
		Material,
		Part,
		CarPort
	}

	/// <summary>
	/// 物件の状態 (Status 欄に int で保存)
	/// </summary>
	public enum ObjectStatus
	{
		NORMAL = 0,
		ENTRY,
		WRONG
	}

	/// <summary>
	/// ADD_CLIENT で追加されるのがクライアントかユーザか
	/// </summary>
	public enum ClientType
	{
		Client = 0,
		User
	}
}
