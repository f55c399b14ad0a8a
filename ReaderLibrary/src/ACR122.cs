/*
 * A PC/SC reader type that claims any reader whose name contains ACR122.
 */
using System;

namespace ReaderLibrary
{
    public class ACR122 : PCSC
    {
		protected override bool CheckReaderName(string name)
		{
			return name.IndexOf("ACR122") != -1;
		}
	}
}
