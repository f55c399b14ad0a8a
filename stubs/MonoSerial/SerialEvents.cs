// Stand-in for what Mono's SerialPort lacks on Unix: its DataReceived event, which Mono never raises there. Compiled
// into ReaderLibrary: under Mono, a background thread watches each reader's serial port (ReaderBase._com) and raises
// DataReceived, as Windows does, while bytes wait to be read. On .NET Framework it does nothing.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace ReaderLibrary
{
	internal static class SerialEvents
	{
		static readonly List<WeakReference> _readers = new List<WeakReference>();
		static readonly FieldInfo _com = typeof(ReaderBase).GetField("_com", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly MethodInfo _raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
			null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
		static Thread _thread;

		public static void Watch(ReaderBase reader)
		{
			if (Type.GetType("Mono.Runtime") == null || _raise == null)
				return;
			lock (_readers)
			{
				_readers.Add(new WeakReference(reader));
				if (_thread == null)
				{
					_thread = new Thread(Run);
					_thread.IsBackground = true;
					_thread.Start();
				}
			}
		}

		static void Run()
		{
			object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
				null, new object[] { SerialData.Chars }, null);
			while (true)
			{
				WeakReference[] readers;
				lock (_readers)
				{
					_readers.RemoveAll(r => !r.IsAlive);
					readers = _readers.ToArray();
				}
				foreach (WeakReference reference in readers)
				{
					try
					{
						SerialPort port = _com.GetValue(reference.Target) as SerialPort;
						if (port != null && port.IsOpen && port.BytesToRead > 0)
							_raise.Invoke(port, new object[] { args });
					}
					catch (Exception)
					{
					}
				}
				Thread.Sleep(20);
			}
		}
	}
}
