using System;
using System.Runtime.InteropServices;

namespace ReaderLibrary
{
	/// <summary>
	/// PC/SC (winscard.dll) の宣言。PCSC.cs が使う定数、構造体と関数のみ
	/// </summary>
	public class ModWinsCard
	{
		public const int SCARD_S_SUCCESS = 0;
		public const int SCARD_SCOPE_USER = 0;
		public const int SCARD_STATE_UNAWARE = 0x0000;
		public const int SCARD_STATE_PRESENT = 0x0020;
		public const int SCARD_SHARE_SHARED = 2;
		public const int SCARD_PROTOCOL_T0 = 0x0001;
		public const int SCARD_PROTOCOL_T1 = 0x0002;
		public const int SCARD_LEAVE_CARD = 0;

		/// <summary>
		/// Two 32-bit ints, 8 bytes in all, which is the cbPciLength that PCSC.cs sets.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SCARD_IO_REQUEST
		{
			public int dwProtocol;
			public int cbPciLength;
		}

		/// <summary>
		/// Ansi marshals RdrName as an 8-bit string, matching the A entry points.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct SCARD_READERSTATE
		{
			public string RdrName;
			public IntPtr UserData;
			public int RdrCurrState;
			public int RdrEventState;
			public int ATRLength;
			/// <summary>
			/// Fixed at 36 bytes so the managed layout matches the native array.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
			public byte[] ATRValue;
		}

		[DllImport("winscard.dll")]
		public static extern int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref IntPtr phContext);

		[DllImport("winscard.dll")]
		public static extern int SCardReleaseContext(IntPtr hContext);

		/// <summary>
		/// With mszReaders null, pcchReaders returns the needed length. With a buffer, it gives the
		/// buffer size on input.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
		public static extern int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref int pcchReaders);

		/// <summary>
		/// In, Out so that RdrEventState is copied back into the caller's array.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeA", CharSet = CharSet.Ansi)]
		public static extern int SCardGetStatusChange(IntPtr hContext, int dwTimeout, [In, Out] SCARD_READERSTATE[] rgReaderStates, int cReaders);

		[DllImport("winscard.dll", EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
		public static extern int SCardConnect(IntPtr hContext, string szReader, int dwShareMode, int dwPreferredProtocols, ref IntPtr phCard, ref int pdwActiveProtocol);

		/// <summary>
		/// pcbRecvLength is the buffer capacity on input and the received byte count on output.
		/// </summary>
		[DllImport("winscard.dll")]
		public static extern int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, int cbSendLength, ref SCARD_IO_REQUEST pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);

		[DllImport("winscard.dll")]
		public static extern int SCardDisconnect(IntPtr hCard, int dwDisposition);
	}
}
