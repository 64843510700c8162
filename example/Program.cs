/*
 * Creates a fresh database file and builds the Kunde table. It then runs the object mapper through
 * insert, list, load-and-update and delete, printing the rows after each stage, and ends by
 * exporting the remaining rows as CSV. Everything goes through one open connection, and the table
 * must exist before the first Save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Mono.Data.Sqlite;
using TelteTo.DAL;
using TelteTo.Tools;

namespace TelteTo.Example
{
    /// <summary>Eine Zeile der Tabelle Kunde; die Spalte KundeId nimmt die ID auf.</summary>
    public class Kunde : EasyAutoDbObject
    {
        public string Name;
        public long? Punkte;

        public override string GetTablename() => "Kunde";
        /// <summary>
        /// Named parameters in the generated statements use the colon form, as in :name.
        /// </summary>
        public override string GetParameterPrefix() => ":";
        public override List<string> GetFieldsToIgnore() => new List<string>();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            string file = args.Length > 0 ? args[0] : "example.db";
            // An existing file is removed first, because CREATE TABLE without IF NOT EXISTS fails
            // on a table that is already there.
            if (System.IO.File.Exists(file)) System.IO.File.Delete(file);

            using (var con = new SqliteConnection("Data Source=" + file))
            {
                con.Open();
                new DBQuery(con, "CREATE TABLE Kunde (KundeId INTEGER PRIMARY KEY, Name TEXT, Punkte INTEGER)").ExecuteNonQuery();

                // Save inserts a new object that has a preset ID, while a loaded object is updated
                // instead, as at the Save below.
                new Kunde { ID = 1, Name = "Anna", Punkte = 10 }.Save(con);
                new Kunde { ID = 2, Name = "Bernd", Punkte = 20 }.Save(con);
                Print("Gespeichert", EasyAutoDbObject.GetListe<Kunde>(con, "", "ORDER BY KundeId"));

                var anna = EasyAutoDbObject.GetLoadedObject<Kunde>(con, 1);
                anna.Punkte = 15;
                anna.Save(con);
                EasyAutoDbObject.GetLoadedObject<Kunde>(con, 2).Delete(con);
                Print("Geändert und gelöscht", EasyAutoDbObject.GetListe<Kunde>(con, "", "ORDER BY KundeId"));

                // The first argument is the quote placed around each value and the second is the
                // separator between values.
                var csv = new CsvExport("\"", ";").GetCsvBytesFromSelect(con, "SELECT * FROM Kunde ORDER BY KundeId");
                Console.WriteLine("CSV:");
                Console.Write(Encoding.Default.GetString(csv));
            }
        }

        private static void Print(string title, List<Kunde> kunden)
        {
            Console.WriteLine(title + ":");
            foreach (var k in kunden)
                Console.WriteLine($"  {k.ID}: {k.Name}, {k.Punkte}");
        }
    }
}
