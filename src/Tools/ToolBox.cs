/*
 * Gathers static helpers: shortening and replacing text, converting and merging lists, formatting
 * MAC and IPv4 strings, Unix-style seconds, random strings and numbers from a cryptographic
 * generator, SQL date literals, DataSets for drop-down lists, and database connection handling.
 * ZusatzTexte is the key and text pair that fills those DataSets. The connection helpers work on a
 * connection passed by ref. TestDbConnection runs a trivial query and, on failure, calls
 * ConnectDB, which disposes any existing connection through DisconnectDbConnection before opening
 * a new one. ConnectDB on failure and DisconnectDbConnection both set the variable to default.
 */
using TelteTo.DAL;

namespace TelteTo.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Security.Cryptography;

    public class ToolBox
    {
        /// <summary>
        /// Equality requires both an equal Key, by object.Equals, and an equal Val; the hash is
        /// built from the same two parts.
        /// </summary>
        public class ZusatzTexte : IComparable<ZusatzTexte>, IEqualityComparer<ZusatzTexte>
        {
            public object Key;
            public string Val;

            public ZusatzTexte(object k, string v)
            {
                Key = k;
                Val = v;
            }

            public static implicit operator List<ZusatzTexte>(ZusatzTexte x)
            {
                List<ZusatzTexte> l = new List<ZusatzTexte>();
                l.Add(x);
                return l;
            }

            /// <summary>
            /// Equal keys give 0 whatever Val holds; otherwise ordinal Val order decides, so
            /// (1,"a") against (1,"b") gives 0, (1,"a") against (2,"b") is negative, and different
            /// keys with equal Val also give 0.
            /// </summary>
            public int CompareTo(ZusatzTexte other)
            {
                if (object.Equals(Key, other.Key))
                    return 0;
                if (Val != other.Val)
                    return string.Compare(Val, other.Val, StringComparison.Ordinal);
                return 0;
            }

            public bool Equals(ZusatzTexte x, ZusatzTexte y)
            {
                return y != null && x != null && object.Equals(x.Key, y.Key) && x.Val == y.Val;
            }

            /// <summary>
            /// null or any other type throws instead of returning false; List.Contains, as used by
            /// MergeList, reaches this method.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is ZusatzTexte))
                    throw new Exception("Kann nur mit ZUSATZTEXTE vergleichen werden!");

                return Equals(this, (ZusatzTexte) obj);
            }

            public int GetHashCode(ZusatzTexte obj)
            {
                // Key text and Val are joined before hashing, so (12,"3") and (1,"23") share the
                // hash of "123" yet are not equal.
                return (obj.Key?.ToString() + obj.Val).GetHashCode();
            }

            public override int GetHashCode()
            {
                return GetHashCode(this);
            }
        }


        public static string ShortenString(string input, int length)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // A length at or above the string length returns it unchanged; "abcdef" with 3 gives
            // "abc", and a negative length makes Remove throw.
            if (input.Length <= length)
                return input;

            return input.Remove(length);
        }

        /// <summary>
        /// "Castet" eine Liste mit Unterklassen in eine Liste mit Oberklassen
        /// </summary>
        public static List<B> ConvertList<A, B>(List<A> inPut) where A : B
        {
            List<B> zL = new List<B>();
            foreach (A o in inPut)
            {
                zL.Add(o);
            }
            return zL;
        }

        /// <summary>
        /// "Castet" eine Liste mit Oberklassen in eine Liste mit Unterklasse
        /// </summary>
        public static List<B> ConvertListUpcast<A, B>(List<A> inPut) where B : A
        {
            List<B> zL = new List<B>();
            foreach (A o in inPut)
            {
                // An element that is not a B throws InvalidCastException and the partly built list
                // is dropped.
                zL.Add((B)o);
            }
            return zL;
        }


        public static void CopyDictionaryToDictionary<K, V>(Dictionary<K, V> src, Dictionary<K, V> addTo)
        {
            foreach (K key in src.Keys)
            {
                // Dictionary.Add throws on a key already in addTo, leaving the entries copied
                // before it in place.
                addTo.Add(key, src[key]);
            }
        }

        /// <summary>
        /// Setzt im MAC Adresse Doppelpunkte in FestIP - Antragsformular;
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string FormatMacAdress(string input)
        {
            string zString = input.ToUpper();

            // Only inputs shorter than 17 characters, the length of six colon-separated pairs, are
            // changed; "aabbccddeeff" becomes "AA:BB:CC:DD:EE:FF" as colons go in at index 2, 5,
            // 8, 11 and 14 while the string grows and the loop bound grows with it.
            if (zString.Length < 17)
            {
                for (int i = 2; i < zString.Length; i += 3)
                {
                    if (zString[i] != ':')
                        zString = zString.Insert(i, ":");
                }
            }

            return zString;
        }

        /// <summary>
        /// Unspecified kind, and DateTime subtraction ignores kind, so a local time yields seconds
        /// by its local clock reading, not UTC.
        /// </summary>
        private static readonly DateTime timeStampStart = new DateTime(1970, 1, 1);

        public static long GetTimestamp(DateTime date)
        {
            // The cast truncates fractions toward zero; one day after the start gives 86400, and
            // earlier dates give negative values.
            return (long)date.Subtract(timeStampStart).TotalSeconds;
        }

        public static DateTime GetDateFromTimestamp(long ts)
        {
            DateTime date = timeStampStart;

            date = date.AddSeconds(ts);
            return date;
        }

        public static DateTime GetLastDayInMonth(int year, int month)
        {
            return new DateTime(year, month, DateTime.DaysInMonth(year, month));
        }

        /// <summary>
        /// Erstellt einen Zufallsstring
        /// </summary>
        public static string GetRandomString(int length)
        {
            string zString = "";
            for (int i = 0; i < length; i++)
            {
                // Each character is drawn separately from 26 values, giving only lowercase a to z;
                // a length of 0 or less returns an empty string.
                int next = GetSecureRandomNumber(26);
                char c = (char)('a' + next);
                zString = zString + c;
            }
            return zString;
        }

        public static string GetRandomString(int length, string characterSet)
        {
            var characters = characterSet.ToCharArray();
            var result = new char[length];
            var randomSrc = new byte[length * 8];
            var gen = new RNGCryptoServiceProvider();
            gen.GetBytes(randomSrc);

            for (int i = 0; i < length; i++)
            {
                var rand = BitConverter.ToUInt64(randomSrc, i * 8);
                // Each output character takes 8 random bytes as a UInt64 reduced modulo the set
                // size; with the set "ab" an even value gives 'a'. An empty set makes the modulo
                // divide by zero and throw.
                result[i] = characters[rand % (uint)characters.Length];
            }
            return new string(result);
        }

        public static int GetRandomNumber(int length)
        {
            // length 3 gives a maximum of 1000, so results run from 0 to 999 and may have fewer
            // digits than length, with no zero padding; length 0 always returns 0.
            int max = (int)Math.Pow(10, length);
            int next = GetSecureRandomNumber(max);

            return next;
        }

        private static int GetSecureRandomNumber(int max)
        {
            if (max <= 1)
                return 0;
            var bytes = new byte[8];
            using (var gen = RandomNumberGenerator.Create())
                gen.GetBytes(bytes);
            // Eight random bytes read as a UInt64 are reduced modulo max, which lands in 0 to
            // max-1 and so fits an int.
            return (int)(BitConverter.ToUInt64(bytes, 0) % (ulong)max);
        }

        public static long ConvertIpv4ToNumber(string ipAdress)
        {
            string[] blocks = ipAdress.Split('.');
            if (blocks.Length != 4)
                throw new Exception(ipAdress + " - ist keine gültige IP-Adresse!");

            string sResult = "";
            for (int i = 0; i < 4; i++)
            {
                // The number is the decimal digits of the octets, each padded to three, not the
                // 32-bit value: octets 1, 2, 3 and 4 give "001002003004", parsed to 1002003004.
                // Octets are not range checked, and non-digits make long.Parse throw.
                sResult = sResult + blocks[i].PadLeft(3, '0');
            }

            long num = long.Parse(sResult);

            return num;
        }

        public static string ConvertNumberToIpv4(long ipAsNumber)
        {
            string zParam = ipAsNumber.ToString();

            if (zParam.Length > 12 || ipAsNumber < 0)
                throw new Exception(ipAsNumber.ToString() + " - ist keine gültige IP-Adresse!");

            // Reverses ConvertIpv4ToNumber: 1002003004 is padded to "001002003004", cut into 001,
            // 002, 003 and 004, and each block loses its leading zeros, giving 1.2.3.4.
            zParam = zParam.PadLeft(12, '0');
            string[] mBlocks = new string[4];

            mBlocks[3] = zParam.Substring(9);
            mBlocks[2] = zParam.Substring(6, 3);
            mBlocks[1] = zParam.Substring(3, 3);
            mBlocks[0] = zParam.Remove(3);
            zParam = GetTrimmedIpBlock(mBlocks[0]) +
                     "." + GetTrimmedIpBlock(mBlocks[1]) +
                     "." + GetTrimmedIpBlock(mBlocks[2]) +
                     "." + GetTrimmedIpBlock(mBlocks[3]);

            return zParam;
        }

        /// <summary>
        /// Entfernt die führenden Nullen aus einem IP Block.
        /// Sollten sich keine Ziffern, ausser Nullen im Block befinden
        /// wird 0 zurückgegeben.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static string GetTrimmedIpBlock(string p)
        {
            string zString = p.TrimStart('0');
            // A block of only zeros trims to empty, so "000" yields "0".
            if (string.IsNullOrEmpty(zString))
                return "0";
            return zString;
        }

        public static void ParseDatumVonBisString(string input, out DateTime von, out DateTime bis)
        {
            try
            {
                if (!input.Contains("/"))
                    throw new Exception("Kein Datumsternner zwischen von und Bis erkannt '/'-erwartet!");

                // Only the first two '/'-separated parts are used, so neither date may contain '/'
                // itself; both parse with the current culture, and any failure is logged and
                // rethrown.
                string v = input.Split('/')[0];
                string b = input.Split('/')[1];
                von = DateTime.Parse(v);
                bis = DateTime.Parse(b);
            }
            catch (Exception e)
            {
                Log.Error("ParseDatumVonBisString - input: " + input, e);
                throw;
            }
        }

        /// <summary>
        /// IsNowInTimeFrame ( timeList, frameMinutes , true, true);
        /// </summary>
        /// <param name="timeList"></param>
        /// <param name="frameMinutes"></param>
        /// <returns></returns>
        public static bool IsNowInTimeFrame(string timeList, int frameMinutes)
        {
            return IsNowInTimeFrame(timeList, frameMinutes, true, true);
        }

        /// <summary>
        /// Prüft, ob ein Timestamp (Datetime)  innerhalb einer gewissen Zeitspanne liegt.
        /// </summary>
        /// <param name="timeList"> kommaseperierte Liste mit Uhrzeiten</param>
        /// <param name="frameMinutes"> Anzahl der Minuten Differenz zischen Now und in der Liste vorhandener Uhrzeit </param>
        /// <returns></returns>
        public static bool IsNowInTimeFrame(string timeList, int frameMinutes, bool before, bool after)
        {
            bool foundMatchingTimeFrame = false;
            try
            {
                // Each time is anchored on today's date, written and parsed back with the current
                // culture, so matches never cross midnight: with 23:55 listed, 00:02 is about 1433
                // minutes away.
                string sToday = DateTime.Today.ToShortDateString();
                string[] times = timeList.Split(',');
                foreach (string time in times)
                {
                    var zTime = time.Trim();
                    if (string.IsNullOrEmpty(zTime))
                    {
                        continue;
                    }

                    DateTime eventDate = DateTime.Parse(sToday + " " + zTime);
                    // Positive means now is after the listed time: with a 10-minute frame and
                    // 12:00 listed, 12:05 gives 5 and needs after, 11:55 gives -5 and needs
                    // before. A difference of exactly 0 satisfies neither test.
                    double diff = (DateTime.Now - eventDate).TotalMinutes;
                    if (Math.Abs(diff) <= frameMinutes)
                    {
                        if ((diff < 0 && before) || (diff > 0 && after))
                        {
                            foundMatchingTimeFrame = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An unparsable entry ends the scan with false, even if a later entry would have
                // matched.
                foundMatchingTimeFrame = false;
                Log.Error("ToolBox.IsNowInTimeFrame", e);
            }

            return foundMatchingTimeFrame;
        }

        /// <summary>
        /// Hilfsfunktion die ein Dataset erstellt, das für ein ComboBox-Sammelfeld
        /// (DDLGroup) genutzt werden kann; mit SubEntry
        /// </summary>
        public static DataSet GetDdlPreparedDataSet(Type keyType, string keyColName, string valColName,
            string expiryDateColName = null)
        {
            DataSet zDS = new DataSet();
            zDS.Tables.Add();
            // The key column gets keyType, or long when keyType is null; the value column keeps
            // DataColumn's default type, string, and the optional expiry column is DateTime.
            zDS.Tables[0].Columns.Add(keyColName);
            if (keyType != null)
                zDS.Tables[0].Columns[keyColName].DataType = keyType;
            else
                zDS.Tables[0].Columns[keyColName].DataType = typeof(long);
            zDS.Tables[0].Columns.Add(valColName);
            if (!string.IsNullOrEmpty(expiryDateColName))
            {
                zDS.Tables[0].Columns.Add(expiryDateColName);
                zDS.Tables[0].Columns[expiryDateColName].DataType = typeof(DateTime);
            }
            return zDS;
        }


        /// <summary>
        /// Hilfsfunktion die ein Dataset erstellt, das für ein ComboBox-Sammelfeld
        /// (DDLGroup) genutzt werden kann.
        /// </summary>
        public static DataSet GetDdlPreparedDataSet(List<ZusatzTexte> zusatzTexte,
            Type keyType, string keyColName, string valColName, string expiryDateColName = null)
        {
            var zDs = GetDdlPreparedDataSet(keyType, keyColName, valColName, expiryDateColName);
            foreach (ZusatzTexte zt in zusatzTexte)
            {
                if (zt == null)
                    continue;
                // Only key and text are set, so any expiry column stays DBNull; a key that cannot
                // be stored in the key column's type throws.
                zDs.Tables[0].Rows.Add(new object[] { zt.Key, zt.Val });
            }
            return zDs;
        }

        /// <summary>
        /// Hilfsfunktion die ein Dataset erstellt, das für ein ComboBox-Sammelfeld
        /// (DDLGroup) genutzt werden kann.
        /// </summary>
        public static DataSet GetDDLpreparedDataSet(List<ZusatzTexte> zusatzTexte,
            string keyColName, string valColName)
        {
            var ds = GetDdlPreparedDataSet(zusatzTexte, null, keyColName, valColName);
            return ds;
        }

        public static List<T> MergeList<T>(List<T> list1, List<T> list2)
        {
            // Items missing from the longer list are appended to it, and that list itself is
            // changed and returned; on equal counts list2 is extended. With [1,2,3] and [3,4],
            // list1 becomes [1,2,3,4]; duplicates already there stay.
            if (list1.Count > list2.Count)
            {
                foreach (T t in list2)
                {
                    if (!list1.Contains(t))
                        list1.Add(t);
                }
                return list1;
            }
            foreach (T t in list1)
            {
                if (!list2.Contains(t))
                    list2.Add(t);
            }
            return list2;
        }

        public static string ReplaceText(string original, string replace, string stringToReplace)
        {
            var i = original.IndexOf(stringToReplace, StringComparison.Ordinal);

            if (i >= 0)
            {
                // Only the first occurrence is replaced, since the prefix ending with that match
                // holds no other; "a-b-c" with "-" replaced by "+" gives "a+b-c". The new text is
                // the second argument.
                string purePositionInfo = original.Substring(0, i + stringToReplace.Length);
                string positionRest = original.Substring(i + stringToReplace.Length);
                purePositionInfo = purePositionInfo.Replace(stringToReplace, replace);

                return purePositionInfo + positionRest;
            }

            return original;
        }

        /// <summary>
        /// Gibt True wenn data null oder DbNull ist
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsDataNull(object data)
        {
            return (data == null || data == DBNull.Value);
        }

        public static string GetOracleDateString(DateTime date)
        {
            return GetOracleDateString(date, false);
        }

        public static string GetOracleDateString(DateTime date, bool time)
        {
            string zString;
            // Fields are formatted from their numbers, not a culture pattern, and matched by the
            // format mask; the surrounding spaces let the literal be spliced into SQL text. A time
            // of 9:07:03 becomes 09:07:03.
            if (time)
                zString = " to_date('" + date.Day.ToString("00") + "." + date.Month.ToString("00") + "." +
                          date.Year.ToString("0000") + " " +
                          date.Hour.ToString("00") + ":" + date.Minute.ToString("00") + ":" + date.Second.ToString("00")
                          +
                          "','DD.MM.YYYY HH24:MI:SS') ";
            else
                zString = " to_date('" + date.Day.ToString("00") + "." + date.Month.ToString("00") + "." +
                          date.Year.ToString("0000") + "','DD.MM.YYYY') ";
            return zString;
        }

        public static string GetMySqlDateString(DateTime date)
        {
            string zString = "'" + date.Year.ToString("0000") + "-" + date.Month.ToString("00") + "-" +
                             date.Day.ToString("00")
                             + "'";
            return zString;
        }


        /// <summary>
        /// Funktion zum Verbinden zur DB
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connectionString"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        public static bool ConnectDB<T>(string connectionString, ref T con) where T : IDbConnection
        {
            // Any existing connection is closed and disposed first, so it is gone even if the new
            // one fails to open.
            if (con != null)
                DisconnectDbConnection(ref con);
            try
            {
                var tCon = typeof(T);
                var constr = tCon.GetConstructor(new Type[] { });
                if (constr == null)
                    throw new Exception("ConnectDB - Keine ConstructorInfo für: " + tCon.FullName);
                con = (T)constr.Invoke(new object[] { });
                con.ConnectionString = connectionString;
                con.Open();
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Fehler beim verbinden zur DB", e);
                // Every failure, in construction, connection string or Open, is logged and leaves
                // con at default with false returned.
                con = default(T);
                return false;
            }
        }



        /// <summary>
        /// Testet, ob eine Verbindung zur DB noch steht;
        ///
        /// sollte keine Verbindung - Versucht automatisch ein Neuaufbau
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        public static bool TestDbConnection<T>(string connectionString, ref T con, bool tryReconnect = true) where T : IDbConnection
        {
            IDataReader rdr = null;
            IDbCommand cmd = null;
            try
            {
                try
                {
                    if (con == null)
                        throw new Exception("Connection is null!");

                    var zTestCommand = "select 14+10";
                    Type t = typeof(T);
                    // The check uses the type argument's name, so a call made with T as
                    // IDbConnection sends the query without "from dual".
                    if (t.Name.Contains("OracleConnection"))
                        zTestCommand += " from dual";

                    cmd = con.CreateCommand();
                    cmd.CommandText = zTestCommand;
                    rdr = cmd.ExecuteReader();
                    rdr.Read();
                }
                catch (Exception e)
                {
                    // A null connection or a failing query both land here; with reconnect allowed,
                    // a successful ConnectDB returns true without running the test query again.
                    if (!tryReconnect)
                    {
                        Log.Warning("TestDbConnection - keine Verbindung", e);
                        return false;
                    }

                    Log.Warning("TestDbConnection - keine Verbindung, versuche reconnect", e);
                    if (!ConnectDB(connectionString, ref con))
                    {
                        Log.Error("Keine Verbindung zur DB", e);
                        return false;
                    }
                }
            }
            finally
            {
                rdr?.Close();
                cmd?.Dispose();
            }

            return true;
        }


        /// <summary>
        /// Disconnected die DB Connection
        /// </summary>
        /// <param name="con"></param>
        public static void DisconnectDbConnection<T>(ref T con) where T : IDbConnection
        {
            if (con == null)
                return;
            try
            {
                con.Close();
                con.Dispose();
            }
            catch (Exception e)
            {
                // Close or Dispose errors are only logged; con is reset to default either way.
                Log.Warning("DisconnectDbConnection, Fehler: " + e.Message + "\nStack: " + e.StackTrace);
            }

            con = default(T);
        }
    }
}
