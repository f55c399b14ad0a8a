namespace ReaderLibrary
{
	/// <summary>
	/// Maspro RWLU1002 / RWHU1002 (1W) over COM. The project holds nothing of their device
	/// protocol: it is read in the plainest serial form, as AT870Handy reads its port (one tag a
	/// line, LF, carrier detect held), and on connect the power, mapped from 1-10 onto the
	/// model's range in dBm, is written to the reader as its digits alone.
	/// </summary>
	public class Maspro : AT870Handy
	{
		private bool _highPower;

		public Maspro(bool highPower)
		{
			_highPower = highPower;
			this.Connected += (sender, e) => this.SendIndex(PowerDbm(_param.Power, _highPower));
		}

		/// <summary>
		/// Power 1-10 onto 12-30 dBm for the 1W models, 2-20 dBm for the others.
		/// </summary>
		public static int PowerDbm(float power, bool highPower)
		{
			int level = (int)System.Math.Max(1, System.Math.Min(10, power));
			return (highPower ? 30 : 20) - (10 - level) * 2;
		}
	}
}
