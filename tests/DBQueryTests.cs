/*
 * Tests DBQuery, the wrapper that binds named parameters, runs a reader and reads columns by name
 * or position, and that also renders a statement with its values filled in. Parameters are set
 * before ExecuteReader, and Read must come before any getter; without a reader the getters only
 * log. The Oracle-only helper is checked to fail softly on the test database.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using TelteTo.DAL;
using Xunit;

namespace TelteTo.Tests
{
    public class DBQueryTests
    {
        [Fact]
        public void SelectWithParameterReadsRowThroughWrapper()
        {
            using (var con = TestDb.Open())
            {
                var q = new DBQuery(con, "SELECT 42 AS num, :name AS name");
                q.SetParamAsString("name", "Anna");
                q.ExecuteReader();
                Assert.True(q.Read());
                // A bare integer literal comes back as a 64-bit value, hence GetInt64.
                Assert.Equal(42L, q.GetInt64("num"));
                Assert.Equal("Anna", q.GetString("name"));
                q.Close();
            }
        }

        [Fact]
        public void TypedParametersComeBackThroughTypedAndNullableGetters()
        {
            using (var con = TestDb.Open())
            {
                var q = new DBQuery(con, "SELECT :s AS s, :dec AS dec, :tag AS tag, :zeit AS zeit, :b AS b, " +
                                         ":dbl AS dbl, :i16 AS i16, :i32 AS i32, :i64 AS i64, :leer AS leer");
                q.SetParamAsString("s", "x");
                q.SetParamAsDecimal("dec", 12.5m);
                q.SetParamAsDate("tag", new DateTime(2024, 2, 29));
                q.SetParamAsDateTime("zeit", new DateTime(2024, 3, 1, 14, 5, 9));
                q.SetParamAsBoolean("b", true);
                q.SetParamAsDouble("dbl", 1.25);
                q.SetParamAsInt16("i16", 7);
                q.SetParamAsInt32("i32", 8);
                q.SetParam(DbType.Int64, "i64", 9L);
                // Setting s again through the list replaces the earlier value rather than adding a
                // parameter, so the count stays at ten and s reads back as Heft.
                q.SetParameterFromListe(new QueryParameter(DbType.String, "s", "Heft"), new QueryParameter(DbType.Int32, "leer", null));

                Assert.Equal(10, q.Parameters.Count);
                // ParameterListe writes one "name: value [DbType / Direction]" line per parameter,
                // with a null value as empty.
                Assert.StartsWith("s: Heft [String / Input]\r\ndec: 12.5 [Decimal / Input]\r\n", q.ParameterListe);
                Assert.EndsWith("leer:  [Int32 / Input]\r\n", q.ParameterListe);

                q.ExecuteReader();
                Assert.True(q.Read());
                Assert.Equal("Heft", q.GetString("s"));
                Assert.Equal(12.5m, q.GetDecimal("dec"));
                Assert.Equal(new DateTime(2024, 2, 29), q.GetDateTime("tag"));
                // Ordinals follow the select list: 3 is zeit, 4 is b, 5 is dbl, 7 is i32, 8 is i64
                // and 9 is leer.
                Assert.Equal(new DateTime(2024, 3, 1, 14, 5, 9), q.GetDateTime(3));
                Assert.True(q.GetBoolean("b"));
                Assert.Equal(1.25, q.GetDouble(5));
                Assert.Equal(7, q.GetInt16("i16"));
                Assert.Equal(8, q.GetInt32(7));
                Assert.Equal(9L, q.GetInt64("i64"));

                // A NULL column reads as null through GetString and through the nullable getters.
                Assert.Null(q.GetString("leer"));
                Assert.Null(q.GetIntNullable("leer"));
                Assert.Null(q.GetDoubleNullable(9));
                Assert.Equal(9L, q.GetLongNullable(8));
                Assert.Equal(12.5m, q.GetDecimalNullable("dec"));
                Assert.Equal(true, q.GetBoolNullable(4));
                Assert.Equal(new DateTime(2024, 3, 1, 14, 5, 9), q.GetDatetimeNullable("zeit"));
                Assert.Equal(8, q.GetIntNullable("i32"));

                // Field names are matched regardless of case.
                Assert.True(q.FieldExists("DEC"));
                Assert.False(q.FieldExists("nix"));
                q.Close();
            }
        }

        [Fact]
        public void GetSQLStatementFillsInValuesLongestNameFirst()
        {
            using (var con = TestDb.Open())
            {
                var q = new DBQuery(con, "SELECT * FROM Artikel WHERE ArtikelId = :id OR Lager = :idx AND Name = :name " +
                                         "AND Datum > :tag AND Datum < :zeit AND Menge = :leer AND Bild = :ok");
                q.SetParamAsInt64("id", 1);
                // idx starts with id, so replacing :id first would turn :idx into 1x, which is why
                // the longer name must be filled in first.
                q.SetParamAsInt64("idx", 22);
                q.SetParamAsString("name", "Heft");
                q.SetParamAsDate("tag", new DateTime(2024, 2, 29));
                q.SetParamAsDateTime("zeit", new DateTime(2024, 3, 1, 14, 5, 9));
                q.SetParamAsInt32("leer", null);
                q.SetParamAsBoolean("ok", true);

                const string expected = "SELECT * FROM Artikel WHERE ArtikelId = 1 OR Lager = 22 AND Name = 'Heft' " +
                    "AND Datum > TO_DATE('29.02.2024', 'dd.mm.yyyy') AND Datum < TO_DATE('01.03.2024 14:05:09', " +
                    "'dd.mm.yyyy hh24:mi:ss') AND Menge = NULL AND Bild = 1";
                // Strings are quoted, dates become TO_DATE calls in day-month-year form, null
                // becomes NULL and true becomes 1, and CurrentStatement then holds the same text.
                Assert.Equal(expected, q.GetSQLStatement());
                Assert.Equal(expected, q.CurrentStatement);
            }
        }

        [Fact]
        public void WithoutReaderGettersLogAndReturnNeutralValueButReadThrows()
        {
            using (var con = TestDb.Open())
            using (var log = new LogCapture())
            {
                var q = new DBQuery(con, "SELECT 1 AS a");
                // Without ExecuteReader each getter logs an error and returns 0, null or the
                // default DateTime, and GetLongNullable also gives 0, not null.
                Assert.Equal(0, q.GetInt32("a"));
                Assert.Null(q.GetString(0));
                Assert.Equal(new DateTime(), q.GetDateTime("a"));
                Assert.Equal(0L, q.GetLongNullable("a"));
                Assert.Contains("ERROR: Getxxx, Kein Reader", log.Text);
                // Read, unlike the getters, throws.
                Assert.Throws<Exception>(() => q.Read());
            }
        }

        [Fact]
        public void SetOracleConnectionInfoOnOtherDatabaseLogsAndReturns()
        {
            using (var con = TestDb.Open())
            using (var log = new LogCapture())
            {
                // On a connection that is not Oracle, both overloads log an error and return
                // without throwing.
                DBQuery.SetOracleConnectionInfo(con, "Aktion");
                DBQuery.SetOracleConnectionInfo(con, "Modul", "Aktion");
                Assert.Equal(2, Regex.Matches(log.Text, "ERROR: DBQuery.SetOracleConnectionInfo").Count);
            }
        }
    }
}
