using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Mono.Data.Sqlite;
using TelteTo.DAL;

namespace TelteTo.Tests
{
    /// <summary>The tests' own table row: one field of each type that the data layer maps.</summary>
    public class Artikel : EasyAutoDbObject
    {
        public string Name;
        public int? Menge;
        public long? Lager;
        public decimal? Preis;
        public double? Gewicht;
        public DateTime? Datum;
        public byte[] Bild;

        public override string GetTablename() => "Artikel";
        public override string GetParameterPrefix() => ":";
        public override List<string> GetFieldsToIgnore() => new List<string>();
    }

    /// <summary>The same row with optimistic locking on the column Version.</summary>
    public class VersionArtikel : Artikel
    {
        protected override string GetOptimisticLockingColumnName() => "Version";
        protected override bool IncrementVersionnumberOnUpdate() => true;
    }

    /// <summary>The same row with its fields collected type by type through the base types.</summary>
    public class RekursivArtikel : Artikel
    {
        protected override BindingFlags GetBindingflagsForFields(out bool recurse)
        {
            recurse = true;
            return BindingFlags.Public | BindingFlags.Instance;
        }
    }

    public static class TestDb
    {
        /// <summary>An in-memory SQLite database holding the empty table Artikel.</summary>
        public static SqliteConnection Open()
        {
            var con = new SqliteConnection("Data Source=:memory:");
            con.Open();
            Execute(con, "CREATE TABLE Artikel (ArtikelId INTEGER PRIMARY KEY, Name TEXT, Menge INTEGER, Lager INTEGER, " +
                         "Preis NUMERIC, Gewicht REAL, Datum DATETIME, Bild BLOB, Version INTEGER DEFAULT 0)");
            return con;
        }

        public static void Execute(SqliteConnection con, string sql)
        {
            using (var cmd = new SqliteCommand(sql, con))
                cmd.ExecuteNonQuery();
        }

        public static long Count(SqliteConnection con)
        {
            using (var cmd = new SqliteCommand("SELECT COUNT(*) FROM Artikel", con))
                return (long)cmd.ExecuteScalar();
        }
    }

    public static class Tool
    {
        /// <summary>Runs a program of the machine and gives its output; a failing exit code throws.</summary>
        public static string Run(string file, string args, string dir = null)
        {
            var info = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = dir ?? Environment.CurrentDirectory
            };
            using (var p = Process.Start(info))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(file + " " + args + ": " + err.Result);
                return output;
            }
        }
    }

    /// <summary>Collects what Log writes through Trace while it is alive.</summary>
    public sealed class LogCapture : TraceListener
    {
        private readonly StringBuilder text = new StringBuilder();

        public LogCapture() { Trace.Listeners.Add(this); }

        public string Text { get { lock (text) return text.ToString(); } }

        public override void Write(string message) { lock (text) text.Append(message); }

        public override void WriteLine(string message) { lock (text) text.AppendLine(message); }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
