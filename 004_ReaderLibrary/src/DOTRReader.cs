namespace ReaderLibrary
{
	/// <summary>
	/// Placeholder reader that never connects and does nothing on Start or Stop.
	/// </summary>
	public class DOTRReader : ReaderBase
	{
		public DOTRReader()
		{
		}
		public override void Start(ReaderParameter param)
		{
		}

		public override void Stop()
		{
		}

		public override bool IsConnected()
		{
			return false;
		}
	}
}
