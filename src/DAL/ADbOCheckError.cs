/*
 * Records the outcome of validating one field as five pass flags, keeping the failing format
 * example or range check for messages. ADbOFormatCheck and ADbOValueCheck return an instance with
 * one flag cleared when a value fails, and null when it passes. Cumulate folds such results for
 * one field into a single record. That record's OK holds only while every flag is still true.
 */
namespace TelteTo.DAL
{
    using System;

    public class ADbOCheckError
    {
        /// <summary>
        /// All flags start true, so a new instance means passed until a check clears one.
        /// </summary>
        public ADbOCheckError(string field)
        {
            Field = field;
            RequiredOk = true;
            FormatOk = true;
            UniqueOk = true;
            MinMaxOk = true;
            CustomOk = true;
        }

        public bool RequiredOk { get; set; }

        public bool FormatOk { get; set; }

        public bool UniqueOk { get; set; }

        public bool MinMaxOk { get; set; }

        public ADbOValueCheck MinMaxCheck { get; set; }

        public bool CustomOk { get; set; }

        public string FormatExample { get; set; }

        public string Field { get; set; }

        public string ResourceKey { get; set; }

        public string Msg { get; set; }

        /// <summary>
        /// ResourceKey, Msg and the detail properties do not affect this result.
        /// </summary>
        public bool OK => RequiredOk && FormatOk && UniqueOk && MinMaxOk && CustomOk;

        public void Cumulate(ADbOCheckError other)
        {
            // Merges the result of another check on the same field into this one; other fields
            // throw. null is the "no error" result of a check and changes nothing.
            if (other == null)
                return;
            if (other.Field != Field)
                throw new Exception("Different Fields cannot cumulate!");

            // Custom, Required and Unique failures only accumulate: once false they stay false,
            // and repeats are allowed.
            if (!other.CustomOk)
                CustomOk = false;

            if (!other.FormatOk)
            {
                // A second format failure throws rather than replacing the stored FormatExample.
                if (!FormatOk)
                    throw new Exception("Format already false!");

                FormatOk = false;
                FormatExample = other.FormatExample;
            }

            if (!other.MinMaxOk)
            {
                // Likewise a second range failure throws rather than replacing MinMaxCheck.
                if (!MinMaxOk)
                    throw new Exception("MinMaxOk already false!");

                MinMaxOk = false;
                MinMaxCheck = other.MinMaxCheck;
            }

            if (!other.RequiredOk)
                RequiredOk = false;

            if (!other.UniqueOk)
                UniqueOk = false;
        }

        public override string ToString()
        {
            string zInfo = "ADbOCheckError - Feld: " + Field;
            zInfo += "; RequiredOk: " + RequiredOk.ToString();
            zInfo += "; FormatOk: " + FormatOk.ToString();
            zInfo += "; UniqueOk: " + UniqueOk.ToString();
            zInfo += "; MinMaxOk: " + MinMaxOk.ToString();
            zInfo += "; CustomOk: " + CustomOk.ToString();
            return zInfo;
        }
    }
}
