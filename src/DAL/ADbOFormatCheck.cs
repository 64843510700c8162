/*
 * Tests one field's value, as text, against a regular expression; a mismatch returns an
 * ADbOCheckError with FormatOk cleared and the stored example, while null or a match returns null.
 */
namespace TelteTo.DAL
{
    using System.Text.RegularExpressions;

    public class ADbOFormatCheck
    {
        private string field;
        private string regEx;
        private string example;

        public ADbOFormatCheck(string fld, string rEx, string expl)
        {
            field = fld;
            regEx = rEx;
            example = expl;
        }

        public ADbOCheckError CheckFieldValue(object val)
        {
            if (val == null)
                return null;

            string sVal;
            if (val is string)
                sVal = (string)val;
            else
                sVal = val.ToString();

            // IsMatch succeeds on a match anywhere in the text unless the pattern is anchored with
            // ^ and $.
            if (!Regex.IsMatch(sVal, regEx))
            {
                ADbOCheckError cErr = new ADbOCheckError(field);
                cErr.FormatOk = false;
                cErr.FormatExample = example;
                return cErr;
            }
            return null;
        }
    }
}
