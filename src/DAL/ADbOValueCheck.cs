/*
 * Tests a numeric field value against optional bounds; on a violation it returns an ADbOCheckError
 * with MinMaxOk cleared that refers back to this check, so its MinValue and MaxValue can be
 * reported.
 */
namespace TelteTo.DAL
{
    using System;

    public class ADbOValueCheck
    {
        private string field;
        private decimal? minValue;
        private decimal? maxValue;

        public decimal? MinValue => minValue;

        public decimal? MaxValue => maxValue;

        public ADbOValueCheck(string fld, decimal? min, decimal? max)
        {
            field = fld;
            minValue = min;
            maxValue = max;
        }

        public ADbOCheckError CheckFieldValue(object val)
        {
            if (val == null)
                return null;

            decimal decVal = Convert.ToDecimal(val);

            // A null bound makes its comparison false, so it never fails: with min 1 and no max, 0
            // fails and 1000 passes.
            if (decVal < minValue || decVal > maxValue)
            {
                ADbOCheckError cErr = new ADbOCheckError(field);
                cErr.MinMaxOk = false;
                cErr.MinMaxCheck = this;
                return cErr;
            }
            return null;
        }
    }
}
