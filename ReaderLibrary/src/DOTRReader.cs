namespace ReaderLibrary
{
	/// <summary>
	/// DOTR reader. The project holds nothing of its device protocol: it is read in the plainest
	/// serial form, as AT870Handy reads its port (one tag a line, LF, carrier detect held).
	/// </summary>
	public class DOTRReader : AT870Handy
	{
		public DOTRReader()
		{
		}
	}
}
