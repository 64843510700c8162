/*
 * Tests small helpers, one class each: flag checks on enums, a short waiter, placeholder
 * replacement, a UTF-8 string writer, reading settings from a config file and the log prefix of
 * ComUser.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class EnumToolTests
    {
        [Flags]
        private enum Rechte { Lesen = 1, Schreiben = 2, Loeschen = 4 }

        [Fact]
        public void FlagsContainAllOrOneOf()
        {
            Assert.True(EnumTool.FlagContains(Rechte.Lesen | Rechte.Schreiben, Rechte.Schreiben));
            // FlagContains needs every bit of the second value to be set in the first;
            // FlagContainsOneOf is satisfied by any one of the listed values.
            Assert.False(EnumTool.FlagContains(Rechte.Lesen, Rechte.Lesen | Rechte.Schreiben));
            Assert.True(EnumTool.FlagContainsOneOf(Rechte.Lesen, Rechte.Loeschen, Rechte.Lesen));
            Assert.False(EnumTool.FlagContainsOneOf(Rechte.Lesen, Rechte.Schreiben, Rechte.Loeschen));
            // Mixing two enum types is expected to throw a plain Exception.
            Assert.Throws<Exception>(() => EnumTool.FlagContains(Rechte.Lesen, FileAccess.Read));
        }
    }

    public class ExactShorttimeWaiterTests
    {
        [Fact]
        public void WaitsAtLeastTheTimeAsked()
        {
            var waiter = new ExactShorttimeWaiter();
            foreach (int ms in new[] { 20, 60, 520 })
            {
                var watch = Stopwatch.StartNew();
                waiter.WaitShortTime(ms);
                // Only a lower bound is checked, and on failure the message shows both asked and
                // waited time.
                Assert.True(watch.ElapsedMilliseconds >= ms, ms + " ms asked, " + watch.ElapsedMilliseconds + " waited");
            }
        }
    }

    public class PlaceholderTests
    {
        [Fact]
        public void AllThreeFormsAreReplacedAndListsApplyInOrder()
        {
            Assert.Equal("Anna, Anna, Anna!", new Placeholder("Name", "Anna").DoReplacing("[%%Name%%], %%Name%%, %%Name!"));
            // Placeholders apply in list order: A first turns the text into "%%B %%B", and B then
            // turns both into x.
            Assert.Equal("x x", Placeholder.DoAllReplacings("%%A %%B", new Placeholder("A", "%%B"), new Placeholder("B", "x")));
            Assert.Equal("", Placeholder.DoAllReplacings("", new Placeholder("A", "x")));
        }
    }

    public class Utf8StringWriterTests
    {
        [Fact]
        public void XmlWrittenThroughItDeclaresUtf8()
        {
            var sw = new Utf8StringWriter();
            using (var xw = XmlWriter.Create(sw))
                xw.WriteElementString("a", "ä");
            // A plain StringWriter reports UTF-16, which the XmlWriter would write into its
            // declaration; this writer makes it declare utf-8 instead.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><a>ä</a>", sw.ToString());
        }
    }

    public class WebConfigReaderTests
    {
        [Fact]
        public void ReadsValueOfKeyAndEmptyForMissingKey()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "<appSettings>", "  <add key=\"Modus\" value=\"Test &amp; mehr\" />", "  <add key=\"Sprache\"", "    value=\"de\" />", "</appSettings>" });
                var reader = new WebConfigReader(file);
                // The value comes back as written, with entities left undecoded, and keys are
                // matched case-sensitively.
                Assert.Equal("Test &amp; mehr", reader.GetValue("Modus"));
                Assert.Equal("", reader.GetValue("modus"));
                // A key whose value stands on the following line yields an empty string.
                Assert.Equal("", reader.GetValue("Sprache"));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Throws<Exception>(() => new WebConfigReader(""));
            // The file was deleted in the finally block, so this constructs on a path that no
            // longer exists; both this and an empty path must throw.
            Assert.Throws<Exception>(() => new WebConfigReader(file));
        }
    }

    public class ComUserTests
    {
        private class Benutzer : ComUser
        {
            private readonly string mandant;
            private readonly string shop;

            public Benutzer(object id, string mandant, string shop)
            {
                UserId = id;
                this.mandant = mandant;
                this.shop = shop;
            }

            public override string UserKennung => "kuh";
            public override string UserMandant => mandant;
            public override string UserShopInfo => shop;
        }

        [Fact]
        public void LogStringNamesMandantIdKennungAndShop()
        {
            Assert.Equal("[M1/7/kuh] ", new Benutzer(7, "M1", "").GetUserLogString());
            // A null id drops out together with its slash, a null mandant leaves an empty place,
            // and the shop is added after a slash only when not empty.
            Assert.Equal("[/kuh/Laden] ", new Benutzer(null, null, "Laden").GetUserLogString());
        }
    }
}
