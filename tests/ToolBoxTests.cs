/*
 * Exercises ToolBox helpers: SQLite connections handled through ref parameters, string, list and
 * dictionary helpers, MAC and IPv4 formats, timestamps and SQL date literals, time windows around
 * now, random values and drop-down DataSets built from ZusatzTexte. The connections use an
 * in-memory database, so nothing is written to disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class ToolBoxTests
    {
        [Fact]
        public void ConnectTestReconnectAndDisconnect()
        {
            const string cs = "Data Source=:memory:";
            SqliteConnection con = null;
            Assert.True(ToolBox.ConnectDB(cs, ref con));
            Assert.Equal(ConnectionState.Open, con.State);
            var first = con;
            Assert.True(ToolBox.TestDbConnection(cs, ref con));
            Assert.Same(first, con);

            first.Close();
            // With the third argument false, a closed connection is only reported as false and is
            // not replaced.
            Assert.False(ToolBox.TestDbConnection(cs, ref con, false));
            Assert.Same(first, con);
            // By default the check reconnects and puts a new open connection into the ref
            // variable.
            Assert.True(ToolBox.TestDbConnection(cs, ref con));
            Assert.NotSame(first, con);
            Assert.Equal(ConnectionState.Open, con.State);

            ToolBox.DisconnectDbConnection(ref con);
            Assert.Null(con);
        }

        [Fact]
        public void ConnectDBFailureGivesFalseAndNoConnection()
        {
            SqliteConnection con = null;
            // The folder does not exist, so opening fails; the method returns false and leaves the
            // variable null.
            Assert.False(ToolBox.ConnectDB("Data Source=/nicht/da/x.db", ref con));
            Assert.Null(con);
        }
        [Fact]
        public void StringAndListHelpers()
        {
            Assert.Equal("abc", ToolBox.ShortenString("abcdef", 3));
            Assert.Equal("ab", ToolBox.ShortenString("ab", 3));
            Assert.Null(ToolBox.ShortenString(null, 3));
            // The second argument is the replacement and the third the text searched for, and only
            // the first match changes: the first minus becomes plus and the second stays.
            Assert.Equal("a+b-c", ToolBox.ReplaceText("a-b-c", "+", "-"));
            Assert.Equal("abc", ToolBox.ReplaceText("abc", "+", "-"));
            Assert.True(ToolBox.IsDataNull(DBNull.Value));
            Assert.True(ToolBox.IsDataNull(null));
            Assert.False(ToolBox.IsDataNull(0));

            List<object> up = ToolBox.ConvertList<string, object>(new List<string> { "a" });
            Assert.Equal(new object[] { "a" }, up);
            Assert.Equal(new[] { "a" }, ToolBox.ConvertListUpcast<object, string>(up));
            // Each object is cast to string, so a list holding an int throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => ToolBox.ConvertListUpcast<object, string>(new List<object> { 1 }));

            var into = new Dictionary<string, int> { { "a", 1 } };
            ToolBox.CopyDictionaryToDictionary(new Dictionary<string, int> { { "b", 2 } }, into);
            Assert.Equal(2, into["b"]);
            // A key the target already holds throws ArgumentException instead of being
            // overwritten.
            Assert.Throws<ArgumentException>(() => ToolBox.CopyDictionaryToDictionary(new Dictionary<string, int> { { "a", 3 } }, into));

            var longer = new List<int> { 1, 2, 3 };
            // Items of the shorter list that are missing from the longer one are appended to the
            // longer one, which is then returned: 3 is already there, so only 4 is added.
            Assert.Same(longer, ToolBox.MergeList(longer, new List<int> { 3, 4 }));
            Assert.Equal(new[] { 1, 2, 3, 4 }, longer);
            var second = new List<int> { 5 };
            // With equal lengths, the result holds the second list's item first and then the first
            // list's.
            Assert.Equal(new[] { 5, 6 }, ToolBox.MergeList(new List<int> { 6 }, second));
        }

        [Fact]
        public void MacAndIpv4Formats()
        {
            // The twelve hex digits are upper-cased and grouped in pairs with colons, and colons
            // already present are ignored.
            Assert.Equal("00:1A:2B:3C:4D:5E", ToolBox.FormatMacAdress("001a2b3c4d5e"));
            Assert.Equal("00:1A:2B:3C:4D:5E", ToolBox.FormatMacAdress("00:1a:2b3c4d5e"));

            // Each octet is padded to three digits and the four are joined: 192, 168, 001 and 020
            // give 192168001020.
            Assert.Equal(192168001020L, ToolBox.ConvertIpv4ToNumber("192.168.1.20"));
            Assert.Equal("192.168.1.20", ToolBox.ConvertNumberToIpv4(192168001020L));
            Assert.Equal("10.0.0.1", ToolBox.ConvertNumberToIpv4(ToolBox.ConvertIpv4ToNumber("10.0.0.1")));
            Assert.Throws<Exception>(() => ToolBox.ConvertIpv4ToNumber("1.2.3"));
            Assert.Throws<Exception>(() => ToolBox.ConvertNumberToIpv4(-1));
        }

        [Fact]
        public void DatesAndTimestamps()
        {
            // The result counts seconds since the Unix epoch, so one day later gives 86400.
            Assert.Equal(86400L, ToolBox.GetTimestamp(new DateTime(1970, 1, 2)));
            // date -u -d @1709251200: 2024-03-01 00:00:00
            Assert.Equal(new DateTime(2024, 3, 1), ToolBox.GetDateFromTimestamp(1709251200));
            // February ends on the 29th in a leap year and on the 28th otherwise.
            Assert.Equal(new DateTime(2024, 2, 29), ToolBox.GetLastDayInMonth(2024, 2));
            Assert.Equal(new DateTime(2023, 2, 28), ToolBox.GetLastDayInMonth(2023, 2));

            // Two ISO dates separated by a slash give start and end, while a single date throws.
            ToolBox.ParseDatumVonBisString("2024-03-01/2024-03-31", out DateTime von, out DateTime bis);
            Assert.Equal(new DateTime(2024, 3, 1), von);
            Assert.Equal(new DateTime(2024, 3, 31), bis);
            Assert.Throws<Exception>(() => ToolBox.ParseDatumVonBisString("2024-03-01", out von, out bis));

            var dt = new DateTime(2024, 3, 1, 14, 5, 9);
            // The Oracle literal is padded with spaces and uses a date-only format unless the flag
            // asks for 24-hour time.
            Assert.Equal(" to_date('01.03.2024','DD.MM.YYYY') ", ToolBox.GetOracleDateString(dt));
            Assert.Equal(" to_date('01.03.2024 14:05:09','DD.MM.YYYY HH24:MI:SS') ", ToolBox.GetOracleDateString(dt, true));
            Assert.Equal("'2024-03-01'", ToolBox.GetMySqlDateString(dt));
        }

        [Fact]
        public void NowInTimeFrameBeforeAndAfter()
        {
            // Times of day seconds away from now; only a run within a minute of midnight could cross the date.
            string soon = DateTime.Now.AddSeconds(30).ToString("HH:mm:ss");
            string past = DateTime.Now.AddSeconds(-30).ToString("HH:mm:ss");
            Assert.True(ToolBox.IsNowInTimeFrame(" , " + soon, 1));
            // The third flag admits times still ahead within the window and the fourth admits
            // times just passed; a time five minutes ago lies outside a window of 1.
            Assert.False(ToolBox.IsNowInTimeFrame(soon, 1, false, true));
            Assert.True(ToolBox.IsNowInTimeFrame(past, 1, false, true));
            Assert.False(ToolBox.IsNowInTimeFrame(past, 1, true, false));
            Assert.False(ToolBox.IsNowInTimeFrame(DateTime.Now.AddMinutes(-5).ToString("HH:mm:ss"), 1));
            // One unreadable entry makes the whole check false, even though a later entry would
            // match.
            Assert.False(ToolBox.IsNowInTimeFrame("kaputt," + soon, 1));
        }

        [Fact]
        public void RandomStringsAndNumbersStayInTheirRange()
        {
            string s = ToolBox.GetRandomString(200);
            Assert.Equal(200, s.Length);
            Assert.True(s.All(c => c >= 'a' && c <= 'z'));
            // More than ten distinct letters among 200 is a loose check that the output varies.
            Assert.True(s.Distinct().Count() > 10);

            string ab = ToolBox.GetRandomString(200, "ab");
            Assert.Equal(new[] { 'a', 'b' }, ab.Distinct().OrderBy(c => c));

            var numbers = Enumerable.Range(0, 200).Select(i => ToolBox.GetRandomNumber(2)).ToList();
            Assert.True(numbers.All(n => n >= 0 && n <= 99));
            Assert.True(numbers.Distinct().Count() > 10);
            // The argument is the number of digits, so 2 gives 0 to 99 and 0 gives 0.
            Assert.Equal(0, ToolBox.GetRandomNumber(0));
        }

        [Fact]
        public void DropDownDataSetsHoldZusatzTexte()
        {
            var texte = new List<ToolBox.ZusatzTexte> { new ToolBox.ZusatzTexte(1L, "Eins"), null, new ToolBox.ZusatzTexte(2L, "Zwei") };
            // Null entries are skipped, and the key column takes the type of the keys, here long.
            DataTable t = ToolBox.GetDDLpreparedDataSet(texte, "Id", "Text").Tables[0];
            Assert.Equal(typeof(long), t.Columns["Id"].DataType);
            Assert.Equal(new object[] { 1L, "Eins", 2L, "Zwei" }, t.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            // This overload takes the key type explicitly and adds a DateTime column that stays
            // DBNull.
            DataTable mitAblauf = ToolBox.GetDdlPreparedDataSet(new ToolBox.ZusatzTexte("k", "Text"), typeof(string), "K", "V", "Bis").Tables[0];
            Assert.Equal(typeof(DateTime), mitAblauf.Columns["Bis"].DataType);
            Assert.Equal(new object[] { "k", "Text", DBNull.Value }, mitAblauf.Rows[0].ItemArray);

            var eins = new ToolBox.ZusatzTexte(1L, "Eins");
            Assert.True(eins.Equals(new ToolBox.ZusatzTexte(1L, "Eins")));
            Assert.False(eins.Equals(new ToolBox.ZusatzTexte(1L, "One")));
            Assert.Equal(eins.GetHashCode(), new ToolBox.ZusatzTexte(1L, "Eins").GetHashCode());
            // CompareTo looks at the key only, while Equals and GetHashCode take the text into
            // account as well.
            Assert.Equal(0, eins.CompareTo(new ToolBox.ZusatzTexte(1L, "Zwei")));
            Assert.True(eins.CompareTo(new ToolBox.ZusatzTexte(2L, "Zwei")) < 0);
            // Equals given anything other than a ZusatzTexte throws a plain Exception instead of
            // returning false.
            Assert.Throws<Exception>(() => eins.Equals("Eins"));
        }
    }
}
