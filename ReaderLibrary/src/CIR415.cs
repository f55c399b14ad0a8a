/*
 * Accepts a reader name only if it contains both CIR415 and PICC; everything else comes from the
 * PCSC base.
 */
using System;

namespace ReaderLibrary
{
	public class CIR415 : PCSC
	{
		protected override bool CheckReaderName(string name)
		{
			return (name.IndexOf("CIR415") != -1 && name.IndexOf("PICC") != -1);
		}
	}
}
