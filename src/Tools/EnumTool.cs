/*
 * Tests flag bits of boxed enum values by converting both values to int and masking them.
 * FlagContains needs all bits of the second value to be set in the first, and FlagContainsOneOf
 * returns true at the first listed value that FlagContains accepts.
 */
using System;

namespace TelteTo.Tools
{
    public static class EnumTool
    {
        /// <summary>
        /// prüft, ob innerhalb eines Flags mind. ein bit des anderen Flags gesetzt ist
        /// simuliert [Flags] Containskompatibilität mit allen .net - Frameworkbauweisen
        /// </summary>
        /// <param name="en1"></param>
        /// <param name="enList"></param>
        /// <returns></returns>
        public static bool FlagContainsOneOf(Enum en1, params Enum[] enList)
        {
            foreach (Enum enVal in enList)
            {
                if (FlagContains(en1, enVal))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// prüft, ob innerhalb eines Flags die bits eines anderen Flags gesetzt sind
        /// simuliert [Flags] Containskompatibilität mit allen .net - Frameworkbauweisen
        /// </summary>
        /// <param name="en1"></param>
        /// <param name="en2"></param>
        /// <returns></returns>
        public static bool FlagContains(Enum en1, Enum en2)
        {

            // Both values must be of exactly the same enum type; otherwise an exception names the
            // two types.
            if (en1.GetType() != en2.GetType())
                throw new Exception("Kann '" + en1.GetType()?.ToString() + "' nicht mit '" + en2.GetType()?.ToString() + "' vergleichen!");

            // Example: 6 & 2 equals 2, so it is contained, while 6 & 1 is 0. A zero en2 is always
            // contained, and values outside the int range make Convert.ToInt32 throw.
            return ((Convert.ToInt32(en1) & Convert.ToInt32(en2)) == Convert.ToInt32(en2));
        }

    }
}
