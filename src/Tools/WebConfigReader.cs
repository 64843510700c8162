using System;
using System.IO;

namespace TelteTo.Tools
{
    /// <summary>
    /// Diese Klasse liest Werte aus einem vom Benutzer zu übergebenden web.config.
    ///
    /// Läuft ein Low-Trust-SSA ohne AssemblyResolver in Dotnet2.0 - kann in diesem nicht auf http-runtime-Einstellungen zugegriffen werden!
    /// </summary>
    public class WebConfigReader
    {
        private string[] fileLines;

        public WebConfigReader(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new Exception("Es muss ein config File übergeben werden!");

            if (!File.Exists(fileName))
                throw new Exception("Der config File: '" + fileName + "' existiert nicht!");

            // The file is read once here; later changes to it are not seen.
            fileLines = File.ReadAllLines(fileName);
        }

        /// <summary>
        /// Liest den Wert der zu einer übergebenen Key-Zeichenkette im appSetting-Element steht.
        /// </summary>
        /// <param name="key"> <add key="XXXX" value=""></param>
        public string GetValue(string key)
        {
            if (fileLines == null)
                throw new Exception("Kein Dateiinhalt!");

            foreach (var line in fileLines)
            {
                // Plain text match, case-sensitive: the first line containing key="..." wins, in
                // any element, and the value attribute must be on that same line in double quotes.
                // A missing key, or a value attribute missing from that line, gives "".
                if (line.IndexOf("key=\"" + key + "\"") >= 0)
                {
                    return ReadValueFromLine(line);
                }
            }
            return "";
        }

        /// <summary>
        /// liest aus einer ersten Appsetting-Ziele den Value-Attributwert aus.
        /// </summary>
        /// <param name="line"></param>
        private static string ReadValueFromLine(string line)
        {
            string resultVal = "";
            // Takes the first value="..." on the line without decoding, so entities such as &amp;
            // come back as written.
            int valPos = line.IndexOf("value=\"");
            if (valPos < 0)
                return resultVal;
            valPos += "value=\"".Length;
            int valEndPos = line.IndexOf("\"", valPos);
            resultVal = line.Substring(valPos, valEndPos - valPos);
            return resultVal;
        }
    }
}
