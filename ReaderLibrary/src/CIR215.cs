/*
 * Accepts any reader name that contains CIR215 or CIR315; everything else comes from the PCSC
 * base.
 */
using System;

namespace ReaderLibrary
{
	public class CIR215 : PCSC
	{
		protected override bool CheckReaderName(string name)
		{
			return (name.IndexOf("CIR215") != -1 || name.IndexOf("CIR315") != -1);
		}
	}
}
