/*
 * Tests the field check results: how ADbOCheckError merges several failures for one field, and how
 * range and regex checks judge a single value. Each check returns null for a passing value and
 * otherwise an error object naming the field.
 */
using System;
using TelteTo.DAL;
using Xunit;

namespace TelteTo.Tests
{
    public class ADbOCheckTests
    {
        [Fact]
        public void CumulateMergesFailuresAndIgnoresNull()
        {
            var err = new ADbOCheckError("Menge");
            // A null result, which is what a passing check returns, merges as nothing, so OK stays
            // true.
            err.Cumulate(null);
            Assert.True(err.OK);

            var range = new ADbOValueCheck("Menge", 1, 2);
            err.Cumulate(range.CheckFieldValue(3));
            err.Cumulate(new ADbOCheckError("Menge") { RequiredOk = false, UniqueOk = false, CustomOk = false });

            Assert.False(err.MinMaxOk);
            // A range failure carries the check that raised it, so its bounds can be shown.
            Assert.Same(range, err.MinMaxCheck);
            Assert.False(err.RequiredOk);
            Assert.False(err.UniqueOk);
            Assert.False(err.CustomOk);
            Assert.True(err.FormatOk);
            Assert.False(err.OK);
        }

        [Fact]
        public void CumulateThrowsForOtherFieldAndSecondFormatOrRangeFailure()
        {
            var err = new ADbOCheckError("Name");
            Assert.Throws<Exception>(() => err.Cumulate(new ADbOCheckError("Menge")));

            var format = new ADbOCheckError("Name") { FormatOk = false };
            err.Cumulate(format);
            // A field holds at most one format failure and one range failure, and merging a second
            // one of either kind throws.
            Assert.Throws<Exception>(() => err.Cumulate(format));

            var range = new ADbOCheckError("Name") { MinMaxOk = false };
            err.Cumulate(range);
            Assert.Throws<Exception>(() => err.Cumulate(range));
        }

        [Fact]
        public void ValueCheckBoundsAreInclusiveAndNullBoundIsOpen()
        {
            var check = new ADbOValueCheck("Menge", 1, 10);
            Assert.Null(check.CheckFieldValue(1));
            Assert.Null(check.CheckFieldValue(10L));
            Assert.Null(check.CheckFieldValue(null));
            // Both bounds are inclusive, so 1 and 10 pass while 0 and 10.5 fail, and int, long,
            // double and decimal values are all compared.
            Assert.False(check.CheckFieldValue(0).MinMaxOk);
            Assert.False(check.CheckFieldValue(10.5).MinMaxOk);

            var open = new ADbOValueCheck("Menge", 1, null);
            Assert.Null(open.CheckFieldValue(1000000));
            Assert.False(open.CheckFieldValue(0.5m).MinMaxOk);
            // Non-numeric text does not give a range failure but a FormatException.
            Assert.Throws<FormatException>(() => open.CheckFieldValue("viel"));
        }

        [Fact]
        public void FormatCheckMatchesTextOfValue()
        {
            var check = new ADbOFormatCheck("Menge", "^[0-9]+$", "42");
            Assert.Null(check.CheckFieldValue(null));
            Assert.Null(check.CheckFieldValue(17));
            var err = check.CheckFieldValue("17a");
            Assert.Equal("Menge", err.Field);
            Assert.False(err.FormatOk);
            Assert.Equal("42", err.FormatExample);

            // Without ^ and $ the pattern only has to match somewhere in the text, so a1 passes.
            Assert.Null(new ADbOFormatCheck("Menge", "[0-9]+", "42").CheckFieldValue("a1"));
        }
    }
}
