////##Abschnitt: using
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;



namespace TelteTo.Tools
{
    //////////////////////////////////////////////////////////////////////////////////////////////////
    ////##Abschnitt: interner Code
    public static class FileTool
    {
        /// <summary>
        /// Default replacement for forbidden characters, also placed between the date and time
        /// parts.
        /// </summary>
        private const string DEFAULT_REPLACE = "_";
        
        
        public static string GetFilenameUsableDate()
        {
            return GetFilenameUsableDate(false);
        }
        
        public static string GetFilenameUsableDate(bool alsoTime)
        {
            return GetFilenameUsableDate("", "", alsoTime);
        }

        public static string GetFilenameUsableDate(string trennZeichenDatum, string trennZeichenZeit, bool alsoTime)
        {
            // Uses local time from DateTime.Now.
            return GetFilenameUsableDate(DateTime.Now, trennZeichenDatum, trennZeichenZeit, alsoTime);
        }
        
        public static string GetFilenameUsableDate(DateTime dateTime, string trennZeichenDatum, string trennZeichenZeit, bool alsoTime)
        {
            string s = "";

            s = s + dateTime.Year + trennZeichenDatum;
            s = s + dateTime.Month.ToString().PadLeft(2, '0') + trennZeichenDatum;
            // Month, day and the time parts are padded to two digits and the year is written as
            // is; separators "-" and "." with alsoTime give yyyy-MM-dd_HH.mm.ss, and empty
            // separators give yyyyMMdd_HHmmss.
            s = s + dateTime.Day.ToString().PadLeft(2, '0');
           
            if (alsoTime)
            {
                s = s + DEFAULT_REPLACE;
                s = s + dateTime.Hour.ToString().PadLeft(2, '0') + trennZeichenZeit;
                s = s + dateTime.Minute.ToString().PadLeft(2, '0') + trennZeichenZeit;
                s = s + dateTime.Second.ToString().PadLeft(2, '0');              
            }
            return s;
        }
        
        /// <summary>
        /// Macht einen String Compatibel zu Verzeichnisnamen/Dateinamen in Windows
        /// </summary>
        /// <param name="s">Der zu reinigende String</param>
        /// <returns>Gereinigter String</returns>
        public static string MakeValidFilename(string s)
        {
            // -1 means no truncation.
            return MakeValidFilename(s, -1);
        }

        /// <summary>
        /// Macht einen String Compatibel zu Verzeichnisnamen/Dateinamen in Windows
        /// </summary>
        /// <param name="s">Der zu reinigende String</param>
        /// <param name="maxLenght">Maximale Länge des Ext.Strings</param>
        /// <returns>Gereinigter String als Gesamtstring</returns>
        public static string MakeValidFilename(string s, int maxLenght)
        {
            return MakeValidFilename(s, maxLenght, DEFAULT_REPLACE);
        }

        
        /// <summary>
        /// Macht einen String Compatibel zu Verzeichnisnamen/Dateinamen in Windows 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="maxLenght"></param>
        /// <param name="replaceForSpecialChars"></param>
        /// <returns></returns>
        public static string MakeValidFilename(string s, int maxLenght, string replaceForSpecialChars)
        {
            string temp = s;
            // A null input throws here. The listed characters are each replaced by the replacement
            // text, which may be longer than one character.
            temp = temp.Replace("\\", replaceForSpecialChars);
            temp = temp.Replace("/", replaceForSpecialChars);
            temp = temp.Replace(":", replaceForSpecialChars);
            temp = temp.Replace("*", replaceForSpecialChars);
            temp = temp.Replace("?", replaceForSpecialChars);
            temp = temp.Replace("\"", replaceForSpecialChars);
            temp = temp.Replace("<", replaceForSpecialChars);
            temp = temp.Replace(">", replaceForSpecialChars);
            temp = temp.Replace("|", replaceForSpecialChars);
            temp = temp.Replace("'", replaceForSpecialChars);
            temp = temp.Replace("!", replaceForSpecialChars);

            // German umlauts become their base letter and ß a single s.
            temp = temp.Replace("ß", "s");
            temp = temp.Replace("ä", "a");
            temp = temp.Replace("ö", "o");
            temp = temp.Replace("ü", "u");
            temp = temp.Replace("Ä", "A");
            temp = temp.Replace("Ö", "O");
            temp = temp.Replace("Ü", "U");


            // Truncation comes after replacement, so "a:b" with "__" becomes "a__b" and is cut to
            // "a__" at length 3; zero or less means no limit.
            if (maxLenght > 0 && temp.Length > maxLenght)
                temp = temp.Substring(0, maxLenght);

            return temp;
        }


        /// <summary>
        /// Macht einen String Compatibel zu Verzeichnisnamen/Dateinamen in Windows 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="maxLenght"></param>
        /// <param name="replaceForUnallowedChars">Zeichensetzung, die alle Zeichen ersetzt, die nicht dem regulären Ausdruck entspriechen</param>
        /// <param name="regExpAllowedChars">reguläerer Ausdruck, der die ZEichen definert, die ohne ersetzen übernommen werden, z.B.: "[a-zA-Z0-9_\s\-]"</param>
        /// <returns></returns>
        public static string MakeValidFilenameExtended(string s, int maxLenght, string replaceForUnallowedChars, string regExpAllowedChars)
        {
            string output = "";
            var temp = s;

            for (int i = 0; i < temp.Length; i++)
            {
                char c = temp[i];
                // Each character is tested on its own, and IsMatch is not anchored. With
                // "[a-zA-Z0-9_\s\-]" and "_", "a b!" becomes "a b_". A pattern that matches the
                // empty string accepts every character.
                if (Regex.IsMatch(c.ToString(), regExpAllowedChars))
                    output += c.ToString();
                else
                    output += replaceForUnallowedChars;

            }

            if (maxLenght > 0 && output.Length > maxLenght)
                 output = output.Substring(0, maxLenght);

            return output;
        }



        public static void DeleteFilesOlderThan(string folder, int olderThanDays)
        {
           System.IO.DirectoryInfo diDestination = new DirectoryInfo(folder);
        
           foreach (var file in diDestination.GetFiles())
           {
               // Only files directly in the folder are checked, against midnight today. With 0
               // days every file created before today is deleted, and a failed delete throws and
               // ends the loop.
               if (file.CreationTime.AddDays(olderThanDays) < DateTime.Today)
               {
                   System.IO.File.Delete(file.FullName);

                   Log.Debug($"DeleteFilesOlderThan, File '{file.Name}', from {file.CreationTime} deleted.");
               }
           }

        }
      

        /// <summary>
        /// return the path of the calling application without filename
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationFolder()
        {
            // CodeBase is a file URI; its directory part is turned back into a local path by
            // Uri.LocalPath, and a null directory throws.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            
            if (path == null)
                throw new Exception("appFolder == null !");

            Uri uriPath = new Uri(path);
            path = uriPath.LocalPath;
            return path;
        }



    }
}
