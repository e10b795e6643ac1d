// Replacement for the maker's helper library (Welvidor.BelviLix.Trace), written from the add-in's calls.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Welvidor.BelviLix.Trace
{
    /// <summary>Level of a trace line; written into the line when the level column is on.</summary>
    public enum MTraceLevel
    {
        Note = 0,
        Error = 1,
        Exception = 2,
    }

    /// <summary>
    /// One text-file trace under an id. Init opens (appending) the file; WriteLine adds one line
    /// per message line, prefixed by the switched-on columns (date, time, thread id, level) and by
    /// the current indent. Calls naming an id that is not open do nothing.
    /// </summary>
    public static class MTrace
    {
        /// <summary>The default level of BWOTrace.WriteLine.</summary>
        public static readonly MTraceLevel Note = MTraceLevel.Note;

        private sealed class TraceFile
        {
            public string Id;
            public StreamWriter Writer;
            public int IndentWidth;
            public bool ShowLevel, ShowDate, ShowThreadID, ShowTime;
        }

        // The open trace, or null.
        private static TraceFile s_current;

        /// <summary>Nesting depth of MTraceFunc scopes in the open trace.</summary>
        internal static int Depth;

        /// <summary>
        /// Opens or creates the trace file of <paramref name="traceId"/>, appending to it, in place
        /// of the trace open before. Returns false when the file cannot be opened.
        /// </summary>
        public static bool Init(string traceId, string filePath, int flags)
        {
            if (s_current != null) Close(s_current.Id);
            StreamWriter writer;
            try
            {
                var stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                                       || ex is ArgumentException || ex is NotSupportedException
                                       || ex is System.Security.SecurityException)
            {
                return false;
            }
            s_current = new TraceFile { Id = traceId, Writer = writer };
            Depth = 0;
            return true;
        }

        /// <summary>Sets how many spaces one nesting level indents.</summary>
        public static void SetIndent(string traceId, int width)
        {
            Configure(traceId, t => t.IndentWidth = Math.Max(0, width));
        }

        public static void ShowLevel(string traceId, int on) { Configure(traceId, t => t.ShowLevel = on != 0); }
        public static void ShowDate(string traceId, int on) { Configure(traceId, t => t.ShowDate = on != 0); }
        public static void ShowThreadID(string traceId, int on) { Configure(traceId, t => t.ShowThreadID = on != 0); }
        public static void ShowTime(string traceId, int on) { Configure(traceId, t => t.ShowTime = on != 0); }

        /// <summary>Writes <paramref name="msg"/> to the trace of <paramref name="traceId"/>.</summary>
        public static void WriteLine(string traceId, MTraceLevel level, string msg)
        {
            TraceFile t = Find(traceId);
            if (t != null) Write(t, level, msg);
        }

        /// <summary>Writes <paramref name="msg"/> as a note to the open trace.</summary>
        public static void WriteLine(string msg)
        {
            if (s_current != null) Write(s_current, MTraceLevel.Note, msg);
        }

        /// <summary>Flushes and closes the trace file of the id.</summary>
        public static void Close(string traceId)
        {
            TraceFile t = Find(traceId);
            if (t == null) return;
            s_current = null;
            try
            {
                t.Writer.Dispose();
            }
            catch (IOException) { }
        }

        // ---- used by MTraceFunc ----

        /// <summary>The id of the open trace, or null.</summary>
        internal static string DefaultId => s_current?.Id;

        internal static bool IsOpen(string traceId)
        {
            return Find(traceId) != null;
        }

        // ---- private ----

        /// <summary>The open trace when it has the id, else null.</summary>
        private static TraceFile Find(string traceId)
        {
            return s_current != null && s_current.Id == traceId ? s_current : null;
        }

        private static void Configure(string traceId, Action<TraceFile> set)
        {
            TraceFile t = Find(traceId);
            if (t != null) set(t);
        }

        private static void Write(TraceFile t, MTraceLevel level, string msg)
        {
            DateTime now = DateTime.Now;
            var prefix = new StringBuilder();
            if (t.ShowDate) prefix.Append(now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append(' ');
            if (t.ShowTime) prefix.Append(now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ');
            if (t.ShowThreadID) prefix.Append('[').Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadLeft(4)).Append("] ");
            if (t.ShowLevel) prefix.Append(level.ToString().PadRight(9)).Append(' ');
            prefix.Append(' ', Depth * t.IndentWidth);

            string head = prefix.ToString();
            string[] lines = (msg ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            try
            {
                foreach (string line in lines)
                {
                    t.Writer.WriteLine(head + line);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
