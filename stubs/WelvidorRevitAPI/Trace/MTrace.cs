// Replacement for the maker's helper library (Welvidor.BelviLix.Trace), written from the add-in's calls.
using System;
using System.Collections.Generic;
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
    /// Text-file traces kept by id. Init opens (appending) the file of an id; WriteLine adds one
    /// line per message line, prefixed by the switched-on columns (date, time, thread id, level)
    /// and by the current indent of the writing thread. Calls naming an id that is not open do
    /// nothing.
    /// </summary>
    public static class MTrace
    {
        /// <summary>The default level of BWOTrace.WriteLine.</summary>
        public static readonly MTraceLevel Note = MTraceLevel.Note;

        private sealed class TraceFile
        {
            public string Path;
            public StreamWriter Writer;
            public int IndentWidth;
            public bool ShowLevel, ShowDate, ShowThreadID, ShowTime;
            // Nesting depth of MTraceFunc scopes, per managed thread.
            public readonly Dictionary<int, int> Depth = new Dictionary<int, int>();
        }

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, TraceFile> s_traces = new Dictionary<string, TraceFile>(StringComparer.Ordinal);
        // Ids in the order they were initialised; the last one is the default trace.
        private static readonly List<string> s_order = new List<string>();

        /// <summary>
        /// Opens or creates the trace file of <paramref name="traceId"/>, appending to it. An id
        /// already open is closed first. Returns false when the file cannot be opened.
        /// </summary>
        public static bool Init(string traceId, string filePath, int flags)
        {
            if (traceId == null || string.IsNullOrEmpty(filePath)) return false;
            lock (s_lock)
            {
                CloseLocked(traceId);
                StreamWriter writer;
                try
                {
                    string dir = System.IO.Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    var stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                                           || ex is ArgumentException || ex is NotSupportedException
                                           || ex is System.Security.SecurityException)
                {
                    return false;
                }
                s_traces[traceId] = new TraceFile { Path = filePath, Writer = writer };
                s_order.Add(traceId);
                return true;
            }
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
            if (traceId == null) return;
            lock (s_lock)
            {
                TraceFile t;
                if (!s_traces.TryGetValue(traceId, out t)) return;
                Write(t, level, msg);
            }
        }

        /// <summary>Writes <paramref name="msg"/> as a note to the last initialised trace still open.</summary>
        public static void WriteLine(string msg)
        {
            lock (s_lock)
            {
                string id = DefaultId;
                if (id != null) Write(s_traces[id], MTraceLevel.Note, msg);
            }
        }

        /// <summary>Flushes and closes the trace file of the id.</summary>
        public static void Close(string traceId)
        {
            if (traceId == null) return;
            lock (s_lock)
            {
                CloseLocked(traceId);
            }
        }

        // ---- used by MTraceFunc ----

        /// <summary>The last initialised id that is still open, or null.</summary>
        internal static string DefaultId
        {
            get
            {
                lock (s_lock)
                {
                    return s_order.Count > 0 ? s_order[s_order.Count - 1] : null;
                }
            }
        }

        internal static bool IsOpen(string traceId)
        {
            if (traceId == null) return false;
            lock (s_lock) { return s_traces.ContainsKey(traceId); }
        }

        /// <summary>Changes the indent depth of the calling thread by <paramref name="delta"/>.</summary>
        internal static void ChangeDepth(string traceId, int delta)
        {
            if (traceId == null) return;
            lock (s_lock)
            {
                TraceFile t;
                if (!s_traces.TryGetValue(traceId, out t)) return;
                int thread = Thread.CurrentThread.ManagedThreadId;
                int depth;
                t.Depth.TryGetValue(thread, out depth);
                depth = Math.Max(0, depth + delta);
                if (depth == 0) t.Depth.Remove(thread); else t.Depth[thread] = depth;
            }
        }

        // ---- private ----

        private static void Configure(string traceId, Action<TraceFile> set)
        {
            if (traceId == null) return;
            lock (s_lock)
            {
                TraceFile t;
                if (s_traces.TryGetValue(traceId, out t)) set(t);
            }
        }

        private static void CloseLocked(string traceId)
        {
            TraceFile t;
            if (!s_traces.TryGetValue(traceId, out t)) return;
            s_traces.Remove(traceId);
            s_order.RemoveAll(id => id == traceId);
            try
            {
                t.Writer.Flush();
                t.Writer.Dispose();
            }
            catch (IOException) { }
        }

        private static void Write(TraceFile t, MTraceLevel level, string msg)
        {
            DateTime now = DateTime.Now;
            var prefix = new StringBuilder();
            if (t.ShowDate) prefix.Append(now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append(' ');
            if (t.ShowTime) prefix.Append(now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ');
            int thread = Thread.CurrentThread.ManagedThreadId;
            if (t.ShowThreadID) prefix.Append('[').Append(thread.ToString(CultureInfo.InvariantCulture).PadLeft(4)).Append("] ");
            if (t.ShowLevel) prefix.Append(level.ToString().PadRight(9)).Append(' ');
            int depth;
            t.Depth.TryGetValue(thread, out depth);
            prefix.Append(' ', depth * t.IndentWidth);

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
