/*
 * A PC/SC reader type that claims readers whose name contains both ACR1251 and PICC.
 */
using System;

namespace ReaderLibrary
{
    public class ACR1251 : PCSC
	{
		protected override bool CheckReaderName(string name)
		{
			return (name.IndexOf("ACR1251") != -1 && name.IndexOf("PICC") != -1);
		}
	}
}
