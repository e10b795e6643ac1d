// Replacement for the maker's helper library (Welvidor.BelviLix.Trace), written from the add-in's calls.
using System;
using System.Reflection;

namespace Welvidor.BelviLix.Trace
{
    /// <summary>
    /// Function-scope trace: writes "-> Type.Method" when made and "<- Type.Method" when disposed,
    /// and indents the lines written in between by one level. Does nothing when the trace is not
    /// open.
    /// </summary>
    public sealed class MTraceFunc : IDisposable
    {
        private readonly string m_traceId;
        private readonly string m_name;
        private bool m_open;

        /// <summary>Traces the scope in the trace of <paramref name="traceId"/>.</summary>
        public MTraceFunc(string traceId, MethodBase method)
        {
            m_traceId = traceId;
            m_name = method.DeclaringType.Name + "." + method.Name;
            if (!MTrace.IsOpen(m_traceId)) return;
            MTrace.WriteLine(m_traceId, MTraceLevel.Note, "-> " + m_name);
            MTrace.Depth++;
            m_open = true;
        }

        /// <summary>Traces the scope in the open trace.</summary>
        public MTraceFunc(MethodBase method)
            : this(MTrace.DefaultId, method)
        {
        }

        public void Dispose()
        {
            if (!m_open) return;
            m_open = false;
            MTrace.Depth = Math.Max(0, MTrace.Depth - 1);
            MTrace.WriteLine(m_traceId, MTraceLevel.Note, "<- " + m_name);
        }
    }
}
