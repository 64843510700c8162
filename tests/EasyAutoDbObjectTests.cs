/*
 * Tests the database round trip of mapped objects: inserting a new object, loading it by ID,
 * updating a loaded one, deleting and listing with filters. It also tests the rules Save enforces,
 * namely optimistic locking by version number and the unique check. Each test opens its own test
 * database and counts rows with TestDb.Count to see what Save and Delete really wrote. Save and
 * Delete accept either a connection or a transaction, and the transaction decides whether the
 * change stays.
 */
using System;
using System.Data;
using System.Linq;
using TelteTo.DAL;
using Xunit;

namespace TelteTo.Tests
{
    public class EasyAutoDbObjectTests
    {
        /// <summary>
        /// Builds an unloaded article with a preset ID, which Save inserts.
        /// </summary>
        private static Artikel Neu(long id, string name, int menge) => new Artikel { ID = id, Name = name, Menge = menge };

        [Fact]
        public void SaveInsertsRowAndGetLoadedObjectReadsEveryFieldType()
        {
            using (var con = TestDb.Open())
            {
                new Artikel
                {
                    // Lager exceeds the Int32 range (5000000000 > 2147483647), the time carries
                    // seconds and the byte array holds 255, so each column type must keep its full
                    // value.
                    ID = 7, Name = "Stift", Menge = 3, Lager = 5000000000L, Preis = 12.5m, Gewicht = 0.25,
                    Datum = new DateTime(2024, 2, 29, 14, 5, 9), Bild = new byte[] { 1, 2, 255 }
                }.Save(con);

                var a = EasyAutoDbObject.GetLoadedObject<Artikel>(con, 7);
                // Objects read from the table are marked Loaded, which later makes Save update
                // instead of insert.
                Assert.True(a.Loaded);
                Assert.Equal(7L, a.ID);
                Assert.Equal("Stift", a.Name);
                Assert.Equal(3, a.Menge);
                Assert.Equal(5000000000L, a.Lager);
                Assert.Equal(12.5m, a.Preis);
                Assert.Equal(0.25, a.Gewicht);
                Assert.Equal(new DateTime(2024, 2, 29, 14, 5, 9), a.Datum);
                Assert.Equal(new byte[] { 1, 2, 255 }, a.Bild);

                new RekursivArtikel { ID = 8, Name = "Mappe" }.Save(con);
                Assert.Equal("Mappe", EasyAutoDbObject.GetLoadedObject<RekursivArtikel>(con, 8).Name);
            }
        }

        [Fact]
        public void LoadOfMissingIdThrowsCouldNotLoad()
        {
            using (var con = TestDb.Open())
                Assert.Throws<AutomaticDatabaseObject.CouldNotLoadException>(() => EasyAutoDbObject.GetLoadedObject<Artikel>(con, 99));
        }

        [Fact]
        public void SaveInTransactionIsKeptOnCommitAndGoneOnRollback()
        {
            using (var con = TestDb.Open())
            {
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    Neu(1, "Heft", 1).Save(trans);
                    trans.Commit();
                }
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    Neu(2, "Block", 1).Save(trans);
                    // Rolling back discards the insert, so ID 2 cannot be loaded afterwards.
                    trans.Rollback();
                }

                Assert.Equal("Heft", EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1).Name);
                Assert.Throws<AutomaticDatabaseObject.CouldNotLoadException>(() => EasyAutoDbObject.GetLoadedObject<Artikel>(con, 2));
            }
        }

        [Fact]
        public void SaveOfLoadedObjectUpdatesItsRow()
        {
            using (var con = TestDb.Open())
            {
                Neu(1, "Heft", 1).Save(con);
                Neu(2, "Block", 2).Save(con);
                var a = EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1);
                a.Name = "Mappe";
                a.Menge = null;
                // Because a was loaded, Save updates row 1 in place and writes NULL for the
                // cleared Menge, so the row count stays at two and row 2 is untouched.
                a.Save(con);

                var b = EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1);
                Assert.Equal("Mappe", b.Name);
                Assert.Null(b.Menge);
                Assert.Equal("Block", EasyAutoDbObject.GetLoadedObject<Artikel>(con, 2).Name);
                Assert.Equal(2, TestDb.Count(con));
            }
        }

        [Fact]
        public void OptimisticLockingRefusesStaleVersion()
        {
            using (var con = TestDb.Open())
            {
                new VersionArtikel { ID = 1, Name = "Heft" }.Save(con);
                var first = EasyAutoDbObject.GetLoadedObject<VersionArtikel>(con, 1);
                var second = EasyAutoDbObject.GetLoadedObject<VersionArtikel>(con, 1);
                // A freshly inserted row starts at version 0.
                Assert.Equal(0, first.VersionsNummer);

                first.Name = "Erster";
                first.Save(con);
                second.Name = "Zweiter";
                // first raised the stored version to 1, so second, still holding 0, matches no row
                // and Save throws.
                var ex = Assert.Throws<AutomaticDbSaveException>(() => second.Save(con));

                // SaveCount 0 shows that no row changed, and the row keeps the values of first.
                Assert.Equal(0, ex.SaveCount);
                var now = EasyAutoDbObject.GetLoadedObject<VersionArtikel>(con, 1);
                Assert.Equal("Erster", now.Name);
                Assert.Equal(1, now.VersionsNummer);
            }
        }

        [Fact]
        public void DeleteRemovesExactlyOneRowAndThrowsWhenItIsGone()
        {
            using (var con = TestDb.Open())
            {
                Neu(1, "Heft", 1).Save(con);
                Neu(2, "Block", 1).Save(con);
                var a = EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1);
                a.Delete(con);
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    EasyAutoDbObject.GetLoadedObject<Artikel>(con, 2).Delete(trans);
                    trans.Commit();
                }

                Assert.Equal(0, TestDb.Count(con));
                // Deleting a row that is already gone throws because nothing was removed.
                Assert.Throws<Exception>(() => a.Delete(con));
            }
        }

        [Fact]
        public void GetListeFiltersWithParameterAndOrders()
        {
            using (var con = TestDb.Open())
            {
                Neu(1, "Heft", 5).Save(con);
                Neu(2, "Block", 1).Save(con);
                Neu(3, "Mappe", 9).Save(con);
                var where = new QueryParameter(DbType.Int32, "minMenge", 2);

                var liste = EasyAutoDbObject.GetListe<Artikel>(con, "WHERE Menge >= :minMenge", "ORDER BY Name DESC", where);
                // Only Menge 5 and 9 meet the filter, ordered by name descending, and the IDs and
                // the Loaded flag are filled from the rows.
                Assert.Equal(new[] { "Mappe", "Heft" }, liste.Select(x => x.Name));
                Assert.Equal(new long?[] { 3, 1 }, liste.Select(x => x.ID));
                Assert.True(liste.All(x => x.Loaded));

                // This variant takes no ORDER BY and returns objects with LogEnable off.
                var ohneLog = EasyAutoDbObject.GetListeWithoutLogging<Artikel>(con, "WHERE Menge < :minMenge", where);
                Assert.Equal("Block", ohneLog.Single().Name);
                Assert.False(ohneLog[0].LogEnable);

                var q = new DBQuery(con, "SELECT Name, Menge, Lager, Preis, Gewicht, Datum, Bild, ArtikelId FROM Artikel WHERE ArtikelId = 2");
                // A caller-built DBQuery with its own column list can stand in for the where and
                // order text.
                Assert.Equal("Block", EasyAutoDbObject.GetListe<Artikel>(con, q).Single().Name);
            }
        }

        [Fact]
        public void UniqueCheckComparesCaseInsensitivelyWithOtherRows()
        {
            using (var con = TestDb.Open())
            {
                Neu(1, "Heft", 1).Save(con);
                var same = EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1);
                same.SetCheckUnique("Name", true);
                // An object's own row does not count as a duplicate, so saving it again passes.
                same.Save(con);

                var other = Neu(2, "HEFT", 1);
                other.SetCheckUnique("Name", true);
                // HEFT clashes with Heft, so the comparison ignores case.
                var ex = Assert.Throws<AutomaticDbSaveException>(() => other.Save(con));
                var err = ex.CheckErrorList.Single();
                Assert.Equal("Name", err.Field);
                Assert.False(err.UniqueOk);

                other.SetCheckUnique("Name", false);
                other.Save(con);
                Assert.Equal(2, TestDb.Count(con));
            }
        }
    }
}
