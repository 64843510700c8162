/*
 * Static helpers for password hashing, reversible string encryption, hex and Base64 digests,
 * hash-protected query strings, certificate signatures and short-lived time keys. Stored password
 * hashes are self-describing "iterations|salt|hash" strings. HashPasswordRfc2898 writes them, and
 * CheckHashPasswordRfc2898 splits them with SplitHashedPasswordRfc2898 and derives them again.
 * EncryptString and DecryptString round-trip only because both derive the same key from KEY and
 * set the same IV. HashUrlParameter pairs with CheckHashedParameter over a shared secret, GetKey
 * pairs with CheckKey over the UTC clock, and IsValidHash checks a token followed by a timestamp.
 */
using System;
using System.Collections.Specialized;

using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace TelteTo.Tools
{
    public static class Crypt
    {
        /// <summary>
        /// EncryptString and DecryptString both derive their TripleDES key from this passphrase, so
        /// changing it makes every previously encrypted string undecryptable.
        /// </summary>
        private const string KEY = "ENCRYPTION_KEY_PLACEHOLDER";


        /// <summary>
        /// Separates iteration count, salt and hash in stored password strings;
        /// SplitHashedPasswordRfc2898 cuts at the first two occurrences, so a salt must not contain
        /// this character or the stored string no longer verifies.
        /// </summary>
        public const string HASHPASSWORD_RFC2898_DELIMITER = "|";

        /// <summary>
        /// Führt eine Password-Hashing nach der Rfc2898 - Funktion mit der übergebenen Iterationsanzahl aus. 
        /// </summary>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <param name="iterationCount"></param>
        /// <returns>Der zurückgegebene String enthält in der Form "Iterationanzahl * Salt * HashPW; Die Teile sind durch "|" getrennt</returns>
        public static string HashPasswordRfc2898(string password, string salt, int iterationCount)
        {
            // The salt is kept as text in the result and encoded as UTF-8 here, so a later check
            // re-encodes the same salt to the same bytes.
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt);  

            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, saltBytes))
            {
                pbkdf2.IterationCount = iterationCount;
                // 20 output bytes become a 28-character Base64 string in the result.
                byte[] hash = pbkdf2.GetBytes(20); // 20 bytes für sha1 sonst 72 Bytes lang ist.

                // Example: iterationCount 1000 and salt "abc" give "1000|abc|" followed by the 28
                // Base64 characters of the derived bytes.
                return iterationCount + HASHPASSWORD_RFC2898_DELIMITER + salt + HASHPASSWORD_RFC2898_DELIMITER + Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Prüft ob die Rfc2898 - Funktion von password mit den in completeHash enthaltenen iterationCount + salt identisch dem Inputparameter completeHash ist.
        /// </summary>
        /// <param name="password"></param>
        /// <param name="completeHash">Format: iterationCount + HASHPASSWORD_RFC2898_DELIMITER + salt + HASHPASSWORD_RFC2898_DELIMITER + hash)</param>
        /// <returns></returns>
        public static bool CheckHashPasswordRfc2898(string password, string completeHash)
        {
            // Null or empty input returns false before any parsing, so SplitHashedPasswordRfc2898
            // never sees a null string from here.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(completeHash))
                return false;

            int iterationCount;
            string salt;

            // A null hash part means a delimiter was missing; a non-numeric iteration count does
            // not return false but throws from int.Parse inside the split.
            if (string.IsNullOrEmpty(SplitHashedPasswordRfc2898(completeHash, out iterationCount, out salt)))
                return false;


            // Re-hashing with the stored salt and count rebuilds the full "count|salt|hash"
            // string, so one string comparison checks all three parts at once.
            string newHash = HashPasswordRfc2898(password, salt, iterationCount);
            
            return (newHash == completeHash);
        }

        /// <summary>
        /// Trennt den completeHash mit dem Format:
        /// string: iterationCount + HASHPASSWORD_RFC2898_DELIMITER + salt + HASHPASSWORD_RFC2898_DELIMITER + hash)
        /// an dem Pipe-Zeichen |
        /// </summary>
        /// <returns>Enthält den Hashteil, der Rest wird in iterationCount und salt zurückgegeben</returns>
        public static string SplitHashedPasswordRfc2898(string completeHash, out int iterationCount, out string salt)
        {
            // The out values are set first so every early return leaves them defined as 0 and
            // null.
            iterationCount = 0;
            salt = null;
            
            int pipeIndex = completeHash.IndexOf(HASHPASSWORD_RFC2898_DELIMITER, StringComparison.Ordinal);
            // A result of 0 means the string starts with the delimiter and has no iteration count,
            // so it is rejected like a missing delimiter.
            if (pipeIndex <= 0)
                return null;

            string iterations = completeHash.Remove(pipeIndex);
            // int.Parse throws a FormatException for a non-numeric prefix and an OverflowException
            // for numbers beyond the int range.
            iterationCount = int.Parse(iterations);

            // The search starts after the first delimiter, so any hit is above 0 and the test only
            // catches a missing second delimiter.
            int pipeIndex2 = completeHash.IndexOf(HASHPASSWORD_RFC2898_DELIMITER, pipeIndex + 1, StringComparison.Ordinal);
            if (pipeIndex2 <= 0)
                return null;

            // Example: "1000|abc|XYZ=" has delimiters at 4 and 8, so the salt is Substring(5, 3) =
            // "abc" and the returned hash is "XYZ=".
            salt = completeHash.Substring(pipeIndex + 1, pipeIndex2 - pipeIndex - 1);

            // Everything after the second delimiter is the hash; it is returned even when empty,
            // which the caller then treats like a failed split.
            return completeHash.Substring(pipeIndex2 + 1);  // hash
        }

        /// <summary>
        /// Diese Routine wird für das Ver- und Entschluesseln von Strings benutzt
        /// </summary>
        /// <param name="sourceString">string, der verschluesselt werden soll</param>
        /// <returns>BASE64-Darstellung des Strings</returns>
        public static string EncryptString(string sourceString)
        {
            using (var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                // DecryptString sets the identical IV; the two methods only round-trip while IV
                // and key derivation stay the same on both sides.
                tripleDesCryptoServiceProvider.IV = new byte[8];
                using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(KEY, new byte[0]))
                {
                    // Derives a 128-bit, 16-byte key, which TripleDES accepts as a two-part key.
                    // The derivation is deterministic for KEY, so encryption and decryption get
                    // the same key.
                    tripleDesCryptoServiceProvider.Key = passwordDeriveBytes.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
                    // The capacity is only a starting size; the stream grows as the encrypted
                    // bytes are written.
                    using (MemoryStream memoryStream = new MemoryStream(sourceString.Length * 2))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, tripleDesCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            var plainBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);
                            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                            // FlushFinalBlock pads and writes the last block, so the ciphertext is
                            // a multiple of 8 bytes; a 5-byte UTF-8 input yields 8 bytes and a
                            // 12-character Base64 result.
                            cryptoStream.FlushFinalBlock();

                            var buffer = new byte[memoryStream.Length];
                            memoryStream.Position = 0;
                            // Reading from position 0 copies the whole ciphertext; a shorter read
                            // throws instead of returning truncated data.
                            int i = memoryStream.Read(buffer, 0, (int) memoryStream.Length);

                            if (i != memoryStream.Length)
                                throw new Exception(string.Format("EncryptString: read ({0}) ist unterschidlich zur Länge ms.Length ({1})!", i, memoryStream.Length));

                            // Closed only after the buffer has been copied, because closing the
                            // CryptoStream also closes the MemoryStream it writes into.
                            cryptoStream.Close();

                            return Convert.ToBase64String(buffer);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Diese Routine wird fuer das Ver- und Entschluesseln von Strings benutzt
        /// </summary>
        /// <param name="encryptedString">string, der entschluesselt werden soll</param>
        /// <returns>entschluesselter Ursprungsstring</returns>
        public static string DecryptString(string encryptedString)
        {
            using (var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tripleDesCryptoServiceProvider.IV = new byte[8];
                using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(KEY, new byte[0]))
                {
                    tripleDesCryptoServiceProvider.Key = passwordDeriveBytes.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
                    // Invalid Base64 throws a FormatException here, before any decryption.
                    var buffer = Convert.FromBase64String(encryptedString);

                    // The Base64 text is always longer than the decrypted bytes, so its length is
                    // enough as starting capacity.
                    using (MemoryStream memoryStream = new MemoryStream(encryptedString.Length))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, tripleDesCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Write))
                        {                           
                            cryptoStream.Write(buffer, 0, buffer.Length);
                            // FlushFinalBlock strips the padding; data not made by EncryptString
                            // with the same key usually fails here with a CryptographicException.
                            cryptoStream.FlushFinalBlock();

                            var buffer2 = new byte[memoryStream.Length];
                            memoryStream.Position = 0;
                            int numBytes = memoryStream.Read(buffer2, 0, (int) memoryStream.Length);

                            if (numBytes != memoryStream.Length)
                                throw new Exception(string.Format("DecryptString: read ({0}) ist unterschidlich zur Länge ms.Length ({1})!", numBytes, memoryStream.Length));

                            cryptoStream.Close();

                            // Decoded as UTF-8, matching the encoding EncryptString used for the
                            // plaintext.
                            return System.Text.Encoding.UTF8.GetString(buffer2);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Erzeugt den MD5 - Hash fuer den uebergebenen String
        /// </summary>
        /// <param name="str">string, aus dem die MD%Summe erzeugt werden soll</param>
        /// <returns>MD5-Summe des uebergebenen Strings</returns>
        public static string HashString(string str)
        {
            using (System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                // Each character becomes one byte by its code, so characters up to U+00FF hash as
                // single bytes and any higher character makes Convert.ToByte throw an
                // OverflowException.
                char[] pwd = str.ToCharArray();
                var b = new byte[pwd.Length];
                for (int i = 0; i < pwd.Length; i++)
                {
                    b[i] = System.Convert.ToByte(pwd[i]);
                }
                var bs = x.ComputeHash(b);
                string n = "";
                foreach (byte b1 in bs)
                {
                    // Each byte becomes two hex digits, so 0x0A turns into "0a" and the result is
                    // always 32 lowercase characters.
                    n = n + System.Convert.ToString(b1, 16).PadLeft(2, '0');
                }
                return n.ToLower();
            }
        }


        /// <summary>
        /// Erstellt eine 256Bit lange Checksumme aus einem mitgelieferten FileStream
        /// </summary>
        /// <param name="stream">FileStream, welcher die zu hashende Datei enthält</param>
        /// <returns>Checksumme für die übergebene Datei</returns>
        public static string CreateFileChecksum(Stream stream)
        {
            using (SHA256Managed sha = new SHA256Managed())
            {
                byte[] sha256HashData = sha.ComputeHash(stream);
                // BitConverter writes uppercase pairs joined by dashes; removing the dashes leaves
                // 64 uppercase hex characters. The hash covers the stream from its current
                // position to the end.
                string hash =  System.BitConverter.ToString(sha256HashData).Replace("-", string.Empty);
                return hash;
            }
        }

        /// <summary>
        /// Erstellt eine 256Bit lange Checksumme aus einem mitgelieferten Byte-Array
        /// </summary>
        /// <param name="file">Byte-Array der Datei</param>
        /// <returns>Checksumme für die übergebene Datei</returns>
        public static string CreateFileChecksum(Byte[] file)
        {
            using (SHA256Managed sha = new SHA256Managed())
            {
                // Produces the same 64-character format as the Stream overload, so both give equal
                // strings for equal content.
                byte[] sha256HashData = sha.ComputeHash(file);
                string hash = System.BitConverter.ToString(sha256HashData).Replace("-", string.Empty);
                return hash;
            }
        }

        /// <summary>
        /// Erstellt einen SHA1 - Hash des übergebenen Strings
        /// </summary>
        /// <param name="inPut">der zu erstellende String</param>
        /// <returns>Hashstring</returns>
        public static string CreateSHA1Hash(string inPut)
        {
            // Unlike HashString, null or empty input throws here instead of hashing.
            if (string.IsNullOrEmpty(inPut))
                throw new Exception("Inputstring ist leer!");

            // The same one-byte-per-character mapping as in HashString, so any character above
            // U+00FF throws an OverflowException.
            char[] pwd = inPut.ToCharArray();
            var b = new byte[pwd.Length];
            for (int i = 0; i < pwd.Length; i++)
            {
                b[i] = System.Convert.ToByte(pwd[i]);
            }

            using (SHA1 sha1 = SHA1.Create())
            {
                var sha1SrcData = sha1.ComputeHash(b);
                string n = "";
                foreach (byte b1 in sha1SrcData)
                {
                    string x = System.Convert.ToString(b1, 16);
                    x = x.PadLeft(2, '0');
                    n = n + x;
                }
                // Upper-cased to 40 hex characters, unlike the lowercase output of HashString.
                n = n.ToUpper();
                return n;
            }
        }


        /// <summary>
        /// Erstellt einen SHA256-Hash mit der Base64-Hashed-Basis
        /// </summary>
        /// <param name="text">Text der zu Hashen ist</param>
        /// <param name="salt">Zeichenfolge um den Hash anzureichern</param>
        /// <returns>SHA256-Hashed-String</returns>
        public static string CreateSHA256Hash(string text, string salt)
        {
            // The salt is simply appended, so ("ab", "c") and ("a", "bc") give the same hash. A
            // null text or salt counts as empty in the concatenation.
            var bytes = Encoding.UTF8.GetBytes(text+salt);
            return CreateSHA256Hash(bytes);
        }


        /// <summary>
        /// Erstellt einen SHA256-Hash mit der Base64-Hashed-Basis
        /// </summary>
        /// <param name="bytesToHash">Bytes die zu Hashen sind</param>
        /// <returns>SHA256-Hashed-String</returns>
        public static string CreateSHA256Hash(byte[] bytesToHash)
        {
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                var hash = sha256.ComputeHash(bytesToHash);
                sha256.Clear();
                // 32 hash bytes become a 44-character Base64 string.
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Erstellt einen SHA512-Hash mit der Base64-Hashed-Basis
        /// </summary>
        /// <param name="text">Text der zu Hashen ist</param>
        /// <param name="salt">Zeichenfolge um den Hash anzureichern</param>
        /// <returns>SHA512-Hashed-String</returns>
        public static string CreateSHA512Hash(string text, string salt)
        {
            // Same appending as the SHA256 variant; the 64 hash bytes become an 88-character
            // Base64 string.
            var bytes = Encoding.UTF8.GetBytes(text + salt);
            return CreateSHA512Hash(bytes);
        }


        /// <summary>
        /// Erstellt einen SHA512-Hash mit der Base64-Hashed-Basis
        /// </summary>
        /// <param name="bytesToHash">Bytes die zu Hashen sind</param>
        /// <returns>SHA512-Hashed-String</returns>
            public static string CreateSHA512Hash(byte[] bytesToHash)
        {
            using (SHA512Managed sha512 = new SHA512Managed())
            {
                var hash = sha512.ComputeHash(bytesToHash);
                sha512.Clear();
                return Convert.ToBase64String(hash);
            }
        }


        /// <summary>
        /// Erstellt einen String für die Übergabe parameter
        /// </summary>
        /// <param name="parameter">URL-Parameter</param>
        /// <param name="secret">geheimer String der an die Parameter gehangen wird</param>
        /// <returns>der erstellte QueryString</returns>
        public static string HashUrlParameter(NameValueCollection parameter, string secret)
        {
            string queryString = "";
            string hashBaseString = "";

            // Keys are processed in the collection's order, and the hash depends on that order, so
            // the checking side must see the parameters in the same order.
            foreach (string key in parameter.Keys)
            {
                if (!string.IsNullOrEmpty(queryString))
                {
                    queryString += "&";
                    hashBaseString += "&";
                }
                // Values are URL-encoded only in the query string, while the hash base keeps the
                // raw values. CheckHashedParameter decodes before hashing, so both sides hash the
                // same raw text.
                queryString += key + "=" + System.Web.HttpUtility.UrlEncode(parameter[key]);
                // WICHTIG hashBaseString wird NICHT url-encoded !!! 
                hashBaseString += key + "=" + parameter[key];
            }

            // Example: a=1 and b="x y" give the query "a=1&b=x+y" and the hash base "a=1&b=x y".
            // The hash is taken over the UTF-8 bytes of that base with the secret appended.
            string hash = Crypt.CreateSHA256Hash(hashBaseString, secret);
            // The hash is always added last under the key "hash". Base64 may contain '+', '/' and
            // '=', so it is URL-encoded too.
            queryString += "&" + "hash" + "=" + System.Web.HttpUtility.UrlEncode(hash);

            return queryString;
        }


        /// <summary>
        /// prüft ob der hash - Parameter in Ordnung ist
        /// </summary>
        /// <param name="originalQuerystring"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public static bool CheckHashedParameter(NameValueCollection originalQuerystring, string secret)
        {
            // The check relies on the collection's ToString yielding its key=value query text in
            // parameter order; that text is decoded and then cut at the hash parameter.
            string queryString = originalQuerystring.ToString();
            queryString = System.Net.WebUtility.UrlDecode(queryString);
            // Only the first "&hash" counts and everything after it is dropped, so the hash must
            // come last and cannot be the only parameter; without it the check returns false.
            int hashIndex = queryString.IndexOf("&hash", StringComparison.Ordinal);
            if (hashIndex < 0)
                return false;
            queryString = queryString.Remove(hashIndex);

            // The indexer yields the received hash value, which must equal the freshly computed
            // Base64 string exactly.
            string extHash = originalQuerystring["hash"];

            // Hashes the decoded parameter text with the secret appended, mirroring how
            // HashUrlParameter built its hash base.
            var intHash = Crypt.CreateSHA256Hash(queryString, secret);

            if (intHash == extHash)
                return true;

            // Only a mismatch is logged, together with the received hash.
            Log.Info("CheckHashedParameter - HashDif, extHash: " + extHash);

            return false;
        }

        /// <summary>
        /// Erstellt eine 32Byte lange Checksumme aus einem mitgelieferten Byte-Array
        /// </summary>
        /// <param name="file">Byte-Array der Datei</param>
        /// <returns>Checksumme für die übergebene Datei</returns>
        public static string CreateMd5FileChecksum(Byte[] file)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] md5HashData = md5.ComputeHash(file);
                // Gives 32 uppercase hex characters, while HashString gives lowercase for the same
                // MD5 bytes.
                string hash = System.BitConverter.ToString(md5HashData).Replace("-", string.Empty);
                return hash;
            }
        }


        /// <summary>
        /// signiert die Daten mit dem PrivateKey des Lieferanten
        /// </summary>
        /// <param name="certificateSerialNr"></param>
        /// <param name="originalBytes"></param>
        /// <returns></returns>
        public static string SignData(byte[] originalBytes, string certificateSerialNr)
        {
            // Defaults to the TrustedPeople store of the local machine.
            return SignData(originalBytes, certificateSerialNr, StoreName.TrustedPeople, StoreLocation.LocalMachine); 
        }
        

        /// <summary>
        /// signiert die Daten mit dem PrivateKey des Lieferanten
        /// </summary>
        /// <param name="certificateSerialNr"></param>
        /// <param name="originalBytes"></param>
        /// <param name="certStoreName"></param>
        /// <param name="certStoreLocation"></param>
        /// <returns></returns>
        public static string SignData(byte[] originalBytes, string certificateSerialNr, StoreName certStoreName, StoreLocation certStoreLocation)
        {
            // Only certificates that pass validation are searched, and the first match is used;
            // with no match the indexer throws instead of returning null.
            using (var certificate = GetCertificates(certStoreName, certStoreLocation, X509FindType.FindBySerialNumber, certificateSerialNr)[0])
            {
                 // The private key must be an RSACryptoServiceProvider for the cast to work; the
                 // signature is over a SHA-1 digest, which VerifyData expects.
                 using (var key = (RSACryptoServiceProvider)certificate.PrivateKey)
                 {
                     byte[] signedBytes = key.SignData(originalBytes, new SHA1CryptoServiceProvider());
                     string signature = Convert.ToBase64String(signedBytes);
                     return signature;
                 }
            }
        }

        /// <summary>
        /// Checks a Base64 signature made by SignData against the public key of a certificate
        /// loaded from a file; a mismatch returns false, while invalid Base64 throws.
        /// </summary>
        public static bool VerifyData(byte[] originalBytes, string signature, string publicKeyFile)
        {
            byte[] signedBytes = Convert.FromBase64String(signature);

            using (var cert = new X509Certificate2(publicKeyFile))
            {
                using (RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key)
                {
                    bool validSignature = rsa.VerifyData(originalBytes, new SHA1CryptoServiceProvider(), signedBytes);
                    return validSignature;
                }
            }
        }

        /// <summary>
        /// Uses local time via DateTime.Now, and GetCertificates also requires the certificates to
        /// pass validation.
        /// </summary>
        public static X509Certificate2Collection GetCertificatesValidToday(StoreName storeName, StoreLocation storeLocation)
        {
            return GetCertificates(storeName, storeLocation, X509FindType.FindByTimeValid, DateTime.Now);
        }

        /// <summary>
        /// Sucht die Zertifikate anhand der üpbergebenen Parameter
        /// </summary>
        /// <param name="storeName"></param>
        /// <param name="storeLocation"></param>
        /// <param name="findType"></param>
        /// <param name="findVal"></param>
        /// <returns></returns>
        public static X509Certificate2Collection GetCertificates(StoreName storeName, StoreLocation storeLocation, X509FindType findType, object findVal)
        {
            X509Store store = null;

            X509Certificate2Collection foundCertificates;

            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                // The found collection stays usable after the store is closed in the finally
                // block, which runs even when Open or Find throws.
                foundCertificates = store.Certificates.Find(findType, findVal, true);
            }
            finally
            {
                store?.Close();
            }
            return foundCertificates;
        }

        /// <summary>
        /// Hash des übergebenen TimeStamps 
        /// </summary>
        /// <returns></returns>
        public static string GetKey(DateTime dateTime)
        {
            return CreateKey(dateTime);
        }

        /// <summary>
        /// Hash des UTC TimeStamps
        /// </summary>
        /// <returns></returns>
        public static string GetKey()
        {
            return CreateKey(DateTime.UtcNow);
        }

        private static string CreateKey(DateTime dt)
        {
            // Built only from hour, minute and day of month, with no month or year, so the same
            // key recurs every month. HashString turns it into 32 lowercase hex characters. Both
            // sides must use the same clock, and GetKey() uses UTC.
            string key = "xdt" + dt.Hour + "3F" + dt.Minute + "O" + dt.Day;
            string hash = HashString(key);
            return hash;
        }

        /// <summary>
        /// Prüft den Hash des gültigen UTC-Zeitstempels von 2 Minuten vor bis 3 Minuten nach der aktuellen Minute
        /// </summary>
        /// <param name="hash">der Hash</param>
        /// <returns></returns>
        public static bool CheckKey(string hash)
        {
            // The window starts two minutes before now. Seconds play no part, because keys change
            // only with the minute.
            DateTime dt = DateTime.UtcNow;
            dt = dt.AddMinutes(-2);

            // Six minutes are tried, offsets 0 to 5 from the start, so at 10:30 UTC the keys for
            // 10:28 through 10:33 are accepted.
            for (int i = 0; i <= 5; i++)
            {
                if (hash == GetKey(dt.AddMinutes(i)))
                    return true;
            }

            return false;
        }

        /// <returns>returns true when the hash is valid false in all other cases.</returns>
        public static bool IsValidHash(out string token, string tokenSecret, string tokenVal, string hashVal)
        {
            // Defaults to a validity of 30 seconds.
            return IsValidHash(out token, tokenSecret, tokenVal, hashVal, 30);
        }


        /// <returns>returns true when the hash is valid false in all other cases.</returns>
        public static bool IsValidHash(out string token, string tokenSecret, string tokenVal, string hashVal, int secondsValid)
        {
            // tokenVal must have at least 32 characters, since a shorter one makes Substring
            // throw. The first 32 characters are the token and the rest is the timestamp.
            token = tokenVal.Substring(0, 32);

            string timestamp = tokenVal.Substring(32, tokenVal.Length - 32);
            // The timestamp is checked before any hashing, so an expired or non-numeric timestamp
            // returns false without touching the secret.
            if (!IsValidTimestamp(timestamp, secondsValid))
            {
                Log.Info("Crypt.IsValidHash - Timestamp passt nicht!");
                return false;
            }

            string tokenToHash = token + timestamp;
            // An empty secret throws rather than returning false.
            if (string.IsNullOrEmpty(tokenSecret))
                throw new Exception("TokenSecret leer!");

            string stringToHash = tokenToHash + tokenSecret;
            // The secret is appended here and again as the salt inside CreateSHA512Hash, so the
            // hashed text is token, timestamp, secret, secret. The result is compared as a Base64
            // string.
            string hash = Crypt.CreateSHA512Hash(stringToHash, tokenSecret);

            if (hash == hashVal)
                return true;

            Log.Error("Crypt.IsValidHash - Hash nicht passend: url=" + hashVal);
            return false;
        }


        private static bool IsValidTimestamp(string timestamp, long seconds)
        {
            // A timestamp that is not a whole number fails validation instead of throwing.
            if (!long.TryParse(timestamp, out var deserializedTimestamp))
                return false;

            DateTime utnow = DateTime.UtcNow;
            // The current time comes from ToolBox.GetTimestamp, and the incoming timestamp must
            // use the same unit for the comparison to make sense.
            var unixTimestamp = ToolBox.GetTimestamp(utnow);

            // Only an upper bound is checked, so a timestamp later than now always passes.
            // Example: timestamp 1000 with 30 seconds is accepted while the current value is at
            // most 1030.
            var maxAlllowedTime = deserializedTimestamp + seconds;

            if (unixTimestamp <= maxAlllowedTime)
                return true;

            Log.Debug($"Crypt.IsValidTimestamp - now: {unixTimestamp}; maxtime: {maxAlllowedTime}; returning false");

            return false;
        }

    }
}
