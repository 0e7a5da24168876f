/*
 * Writes a message, or an exception's full ToString text, to the trace listeners.
 */
using System;
using System.Diagnostics;

namespace PodConst
{
	public static class PodConst
	{
		public static void TraceWriteLine(string message)
		{
			Trace.WriteLine(message);
		}

		public static void TraceWriteLine(Exception exception)
		{
			Trace.WriteLine(exception.ToString());
		}
	}
}
