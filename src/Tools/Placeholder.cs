/*
 * Replaces a named marker in text with a value; DoAllReplacings applies several placeholders in
 * the order given, each one working on the text the previous one produced.
 */
namespace TelteTo.Tools
{
    /// <summary>
    /// Klasse die eine Platzhalterfunktion simmuliert
    /// </summary>
    public class Placeholder
    {
        public const string LINKE_KLAMMER = "[";

        public const string RECHTE_KLAMMER = "]";

        public const string DOUBLE_PROZENT = "%%";

        /// <summary>
        /// Gibt den Namen des Platzhalters wieder
        /// </summary>
        public string Name { get; set; }


        public string Value { get; set; }


        public Placeholder(string n, string v)
        {
            Name = n;
            Value = v;
        }

        public Placeholder()
        {
        }




        /// <summary>
        /// Führt die Ersetzungen durch
        /// </summary>
        /// <param name="inPut"></param>
        public string DoReplacing(string inPut)
        {
            if (string.IsNullOrEmpty(inPut))
                return inPut;

            string zString = inPut;

            // The longest form goes first: with Name X and Value v, "[%%X%%]" becomes "v", whereas
            // running the bare "%%X" form first would leave "[v%%]".
            zString = zString.Replace(LINKE_KLAMMER + DOUBLE_PROZENT + this.Name + DOUBLE_PROZENT + RECHTE_KLAMMER, this.Value);
            zString = zString.Replace(DOUBLE_PROZENT + this.Name + DOUBLE_PROZENT, this.Value);
            // The bare form also hits the start of longer names: with Name X, "%%XY" becomes "vY".
            zString = zString.Replace(DOUBLE_PROZENT + this.Name, this.Value);
            return zString;
        }



        public static string DoAllReplacings(string inPut, params Placeholder[] replacings)
        {
            if (string.IsNullOrEmpty(inPut))
                return inPut;

            string zString = inPut;
            // A value that itself contains a later placeholder's marker is replaced by that later
            // placeholder too.
            foreach (Placeholder placeholder in replacings)
            {
                zString = placeholder.DoReplacing(zString);
            }
            return zString;
        }
    }
}
