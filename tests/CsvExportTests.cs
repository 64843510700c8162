/*
 * Tests CsvExport writing a DataTable or a query result to a file, a stream or a byte array. The
 * tests cover the chosen quote and separator, title line, head line, encoding, line break and
 * per-value formatting. Tabelle supplies two rows, the second with a DB null, to show how missing
 * values are written.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using TelteTo.DAL;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class CsvExportTests
    {
        private static DataTable Tabelle()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Menge", typeof(int));
            dt.Rows.Add("Heft", 2);
            dt.Rows.Add("Block", DBNull.Value);
            return dt;
        }

        [Fact]
        public void FileIsWrittenNewThenAppended()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The title Export comes first, then the quoted head line and rows, with a DB null
                // written as an empty quoted value.
                CsvExport.WriteCsvFileFromDataTable(file, Tabelle(), true, false, "\"", ";", "Export", "");
                // An empty quote string writes bare values, and with the head line off only the
                // rows follow what is already in the file.
                new CsvExport("", "|") { CreateHeadLine = false }.WriteCsvFileFromDataTable(file, Tabelle(), true);

                var nl = Environment.NewLine;
                Assert.Equal("Export" + nl + "\"Name\";\"Menge\"" + nl + "\"Heft\";\"2\"" + nl + "\"Block\";\"\"" + nl +
                             "Heft|2" + nl + "Block|" + nl, File.ReadAllText(file));
                // Writing to /dev/full fails for lack of space, and that IOException has to reach
                // the caller.
                Assert.Throws<IOException>(() => CsvExport.WriteCsvFileFromDataTable("/dev/full", Tabelle(), true, false, "\"", ";"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StreamAndBytesUseCharactersEncodingAndValueToString()
        {
            // UTF-8 without a byte order mark keeps the bytes comparable to the expected text.
            var export = new CsvExport("\"", ";") { EncodingToUse = new UTF8Encoding(false), NewLineString = "\r\n" };
            export.SetZeichen("'", ",");
            // ValueToString receives the column name and the raw value for each cell, so a DB null
            // can be shown by its column.
            export.ValueToString = (col, val) => val is DBNull ? col + "?" : val.ToString();
            const string expected = "'Name','Menge'\r\n'Heft','2'\r\n'Block','Menge?'\r\n";

            var stream = new MemoryStream();
            export.WriteCsvStreamFromDataTable(stream, Tabelle());
            Assert.Equal(expected, Encoding.UTF8.GetString(stream.ToArray()));
            Assert.Equal("Titel\r\n" + expected, Encoding.UTF8.GetString(export.GetCsvBytesFromDatatable(Tabelle(), "Titel")));

            var dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Rows.Add("O'Brien, Pat");
            export.CreateHeadLine = false;
            // A quote inside a value is doubled, and the separator inside a quoted value stays as
            // text.
            Assert.Equal("'O''Brien, Pat'\r\n", Encoding.UTF8.GetString(export.GetCsvBytesFromDatatable(dt)));
        }

        [Fact]
        public void SelectWithParameterGivesCsvBytesAndNoDataThrows()
        {
            using (var con = TestDb.Open())
            {
                new Artikel { ID = 1, Name = "Heft", Menge = 2 }.Save(con);
                new Artikel { ID = 2, Name = "Block", Menge = 7 }.Save(con);
                var export = new CsvExport("", ";") { EncodingToUse = new UTF8Encoding(false), NewLineString = "\n" };
                var param = new QueryParameter(DbType.Int32, "min", 5);

                byte[] csv = export.GetCsvBytesFromSelect(con, "SELECT Name, Menge FROM Artikel WHERE Menge >= :min", param);
                Assert.Equal("Name;Menge\nBlock;7\n", Encoding.UTF8.GetString(csv));

                // An empty result throws by default, and with ThrowOnNoData off only the head line
                // is returned.
                var ex = Assert.Throws<Exception>(() => export.GetCsvBytesFromSelect(con, "SELECT Name FROM Artikel WHERE Menge > 9"));
                Assert.Equal("keine Daten gefunden!", ex.Message);
                export.ThrowOnNoData = false;
                Assert.Equal("Name\n", Encoding.UTF8.GetString(export.GetCsvBytesFromSelect(con, "SELECT Name FROM Artikel WHERE Menge > 9")));
            }
        }
    }
}
