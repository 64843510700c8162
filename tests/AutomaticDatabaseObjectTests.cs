/*
 * Tests the per-object checks and the value helpers of the mapped objects: required, format and
 * range checks that block Save, the per-field error indexer, cloning and restoring, field-by-field
 * comparison and the text dump. Geprueft gives every check case one article whose single bad field
 * decides the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using TelteTo.DAL;
using Xunit;

namespace TelteTo.Tests
{
    public class AutomaticDatabaseObjectTests
    {
        private static Artikel Geprueft(string name, int? menge)
        {
            var a = new Artikel { ID = 1, Name = name, Menge = menge };
            a.SetCheckRequired("Name", true);
            a.AddFormatCheck("Name", "^[A-Z][a-z]+$", "Heft");
            a.AddValueCheck("Menge", 1, 10);
            return a;
        }

        /// <summary>
        /// Asserts that the failing Save wrote no row, so the checks run before anything reaches
        /// the table, and that exactly one error was collected.
        /// </summary>
        private static ADbOCheckError SaveFails(Artikel a)
        {
            using (var con = TestDb.Open())
            {
                var ex = Assert.Throws<AutomaticDbSaveException>(() => a.Save(con));
                Assert.Equal(0, TestDb.Count(con));
                return ex.CheckErrorList.Single();
            }
        }

        [Fact]
        public void ChecksStopSaveAndNameFieldAndFlag()
        {
            // An empty string counts as a missing required value.
            var required = SaveFails(Geprueft("", 5));
            Assert.Equal("Name", required.Field);
            Assert.False(required.RequiredOk);

            // The pattern demands an upper-case first letter, so the lower-case name fails.
            var format = SaveFails(Geprueft("heft", 5));
            Assert.Equal("Name", format.Field);
            Assert.False(format.FormatOk);
            Assert.Equal("Heft", format.FormatExample);

            var range = SaveFails(Geprueft("Heft", 11));
            Assert.Equal("Menge", range.Field);
            Assert.False(range.MinMaxOk);
            // The range bound comes back as the decimal 10.
            Assert.Equal(10m, range.MinMaxCheck.MaxValue);
        }

        [Fact]
        public void GoodValuesPassChecksAndSave()
        {
            using (var con = TestDb.Open())
            {
                // 10 is the inclusive upper bound, so this value passes and is stored.
                Geprueft("Heft", 10).Save(con);
                Assert.Equal(10, EasyAutoDbObject.GetLoadedObject<Artikel>(con, 1).Menge);
            }
        }

        [Fact]
        public void RemovedChecksNoLongerApply()
        {
            var a = Geprueft(null, 0);
            a.SetCheckRequired("Name", false);
            a.RemoveValueCheck("Menge");
            // The format check stays, yet a null name passes it, so no error is left once the
            // required and range checks are gone.
            Assert.Empty(a.Check(null));
        }

        [Fact]
        public void DataErrorInfoIndexerIsNullForGoodFieldAndTextForBadOne()
        {
            var a = Geprueft("Heft", 0);
            Assert.Null(a["Name"]);
            // The indexer yields null for a field whose checks pass and otherwise a text naming
            // the failed flag, while Error stays null here.
            Assert.Contains("MinMaxOk: False", a["Menge"]);
            Assert.Null(a.Error);
        }

        [Fact]
        public void CloneRestoreAndCopyCarryFieldsIdAndLoaded()
        {
            var a = new Artikel { ID = 4, Name = "Heft", Menge = 2, Loaded = true };

            var clone = a.CloneMe<Artikel>();
            Assert.Equal(4L, clone.ID);
            Assert.Equal("Heft", clone.Name);
            Assert.True(clone.Loaded);

            a.Name = "Block";
            a.ID = 5;
            // RestoreMe also brings back the ID, here from 5 to 4.
            a.RestoreMe(clone);
            Assert.Equal("Heft", a.Name);
            Assert.Equal(4L, a.ID);

            var copy = new Artikel();
            AutomaticDatabaseObject.CopyValues(a, copy);
            Assert.Equal(2, copy.Menge);
            Assert.Equal(4L, copy.ID);
        }

        [Fact]
        public void IsDifferentReportsEachDifferingFieldAndSkipsIgnored()
        {
            var a = new Artikel { Name = "Heft", Menge = 2, Gewicht = 1.5 };
            var b = new Artikel { Name = "Block", Menge = null, Gewicht = 1.5 };
            var reported = new List<string>();

            Assert.True(a.IsDifferent(b, (f, s, d) => reported.Add(f + ":" + s + ">" + d)));
            // The callback gets the field name, the own value and the other value, with null shown
            // as empty, and the equal Gewicht is not reported.
            Assert.Equal(new[] { "Name:Heft>Block", "Menge:2>" }, reported);

            reported.Clear();
            // Ignored field names match regardless of case, so name skips Name.
            Assert.True(b.IsDifferent(a, (f, s, d) => reported.Add(f), "name"));
            Assert.Equal(new[] { "Menge" }, reported);

            Assert.False(a.IsDifferent(a.CloneMe<Artikel>(), null));
            Assert.False(a.IsDifferent(b, null, "name", "menge"));
        }

        [Fact]
        public void GetAllValuesAsStringListsEveryField()
        {
            var a = new Artikel { Name = "Heft", Menge = 2 };
            var nl = System.Environment.NewLine;
            // Each mapped field appears as "Field: value" on its own line in this fixed order,
            // with null as empty, and ID is not listed.
            Assert.Equal("Name: Heft" + nl + "Menge: 2" + nl + "Lager: " + nl + "Preis: " + nl + "Gewicht: " + nl +
                         "Datum: " + nl + "Bild: " + nl, a.GetAllValuesAsString());
        }
    }
}
