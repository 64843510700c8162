namespace TelteTo
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Gemeinsame Protokollierung der Bibliothek. Jede Meldung wird als eine Zeile an
    /// System.Diagnostics.Trace gegeben; das aufrufende Programm bestimmt über seine
    /// TraceListener, wohin sie geht.
    /// </summary>
    public static class Log
    {
        public static void Debug(string msg) => Write("DEBUG", msg, null);

        public static void Info(string msg) => Write("INFO", msg, null);

        public static void Warning(string msg) => Write("WARNING", msg, null);

        public static void Warning(string msg, Exception ex) => Write("WARNING", msg, ex);

        public static void Error(string msg) => Write("ERROR", msg, null);

        public static void Error(string msg, Exception ex) => Write("ERROR", msg, ex);

        private static void Write(string level, string msg, Exception ex)
        {
            string line = level + ": " + msg;
            if (ex != null)
                line += " - " + ex;
            Trace.WriteLine(line);
        }
    }
}
