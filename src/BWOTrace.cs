/*
 * Wraps one MTrace channel under a fixed id so the plug-in can trace with one call. Init creates
 * the tracer folder and opens the channel on the configured text file. The WriteLine overloads
 * forward text at the Note level unless a level is given, and Close removes the channel. Ribbon
 * calls Init and Close when tracing is enabled.
 */
using System;
using System.IO;
using Welvidor.BelviLix.Trace;

namespace RevitPOVPlugIn
{
	class BWOTrace
	{
		internal BWOTrace()
		{
		}

		// Our trace id
		private static readonly string m_traceId = "BWOT";
		internal static void Init()
		{
			// Create and initialize the trace object
			Directory.CreateDirectory(CPovSettings.localTracerFolder);
			// The folder must exist before this call, which is why CreateDirectory runs first;
			// CreateDirectory does nothing if the folder is already there.
			MTrace.Init(m_traceId, CPovSettings.POVTracerTXTFilePath, 0);
			MTrace.SetIndent(m_traceId, 2);
			MTrace.ShowLevel(m_traceId, 1);
			MTrace.ShowDate(m_traceId, 1);
			MTrace.ShowThreadID(m_traceId, 1);
			MTrace.ShowTime(m_traceId, 1);
			
		}

		internal static void Close()
		{
			// Remove the trace object
			MTrace.Close(m_traceId);
		}

		internal static void WriteLine(string msg)
		{
			WriteLine(MTrace.Note, msg);
		}

		internal static void WriteLine(string format, object[] args)
		{
			WriteLine(MTrace.Note, format, args);
		}

		internal static void WriteLine(Welvidor.BelviLix.Trace.MTraceLevel level, String msg)
		{
			if (msg == null) return;

			MTrace.WriteLine(m_traceId, level, msg);
		}

		internal static void WriteLine(Welvidor.BelviLix.Trace.MTraceLevel level, string format, object[] args)
		{
			if (format == null) return;

			// Only a null format is dropped here; string.Format still throws if the format refers
			// to more placeholders than args holds.
			MTrace.WriteLine(m_traceId, level, string.Format(format, args));
			
		}

		internal static string TraceId
		{
			get
			{
				return m_traceId;
			}
		}
	}
}
