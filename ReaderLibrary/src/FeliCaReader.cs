/*
 * Narrows the PC/SC polling in PCSC to readers whose name contains "PaSoRi".
 */
using System;
using System.IO.Ports;
using System.Security.Cryptography;

namespace ReaderLibrary
{
    public class FeliCaReader : PCSC
    {
        protected override bool CheckReaderName(string name)
        {
            return (name.IndexOf("PaSoRi") != -1);
        }
    }
}
