/*
 * Checks that ObjectCopier copies every public property of one object into another of the same
 * type. Simple values are copied directly, while nested objects and arrays become new instances
 * with copied contents. Null properties of the source leave the target's values alone.
 * IsSimpleType decides which types count as simple values.
 */
using System;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class ObjectCopierTests
    {
        public class Adresse
        {
            public string Ort { get; set; }
        }

        public class Kunde
        {
            public string Name { get; set; }
            public int? Alter { get; set; }
            public DateTime Seit { get; set; }
            public DayOfWeek Ruhetag { get; set; }
            public DayOfWeek? Liefertag { get; set; }
            public Adresse Wohnort { get; set; }
            public Adresse[] Lieferorte { get; set; }
        }

        [Fact]
        public void CopiesPublicPropertiesNestedObjectsAndArraysDeep()
        {
            var src = new Kunde
            {
                Name = "Anna", Alter = 40, Seit = new DateTime(2020, 1, 2), Ruhetag = DayOfWeek.Friday, Liefertag = DayOfWeek.Monday, Wohnort = new Adresse { Ort = "Graz" },
                Lieferorte = new[] { new Adresse { Ort = "Wien" }, new Adresse { Ort = "Linz" } }
            };
            var dest = new Kunde();
            ObjectCopier.CopyObjValues(src, dest);

            Assert.Equal("Anna", dest.Name);
            Assert.Equal(40, dest.Alter);
            Assert.Equal(new DateTime(2020, 1, 2), dest.Seit);
            Assert.Equal(DayOfWeek.Friday, dest.Ruhetag);
            Assert.Equal(DayOfWeek.Monday, dest.Liefertag);
            // NotSame proves the nested address is a new object and not the source's reference.
            Assert.NotSame(src.Wohnort, dest.Wohnort);
            Assert.Equal("Graz", dest.Wohnort.Ort);
            Assert.NotSame(src.Lieferorte, dest.Lieferorte);
            // Array elements are copied one by one as well, so both the array and each of its
            // entries are new objects.
            Assert.NotSame(src.Lieferorte[1], dest.Lieferorte[1]);
            Assert.Equal(new[] { "Wien", "Linz" }, Array.ConvertAll(dest.Lieferorte, a => a.Ort));

            var keep = new Kunde { Wohnort = new Adresse { Ort = "Graz" } };
            // The empty source has a null Wohnort, and the target keeps its own address instead of
            // being set to null.
            ObjectCopier.CopyObjValues(new Kunde(), keep);
            Assert.Equal("Graz", keep.Wohnort.Ort);
        }

        [Fact]
        public void SimpleTypesAreKnownByName()
        {
            Assert.True(ObjectCopier.IsSimpleType(typeof(int?)));
            Assert.True(ObjectCopier.IsSimpleType(typeof(string)));
            Assert.True(ObjectCopier.IsSimpleType(typeof(byte[])));
            Assert.False(ObjectCopier.IsSimpleType(typeof(Adresse)));
            // float is not among the simple types, although int?, string and byte[] are.
            Assert.False(ObjectCopier.IsSimpleType(typeof(float)));
        }
    }
}
