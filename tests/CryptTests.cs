/*
 * Tests the hashing, keyed-URL and certificate helpers of Crypt against fixed expected values and
 * against signatures made with openssl. Hash formats are pinned exactly, so a change in encoding,
 * letter case or separator shows up as a mismatch. The certificate test relies on TestCertificate
 * to place a fresh key pair in the user store and in Mono's trust folder for the span of one test,
 * and to remove it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which keeps two tests from changing the
    /// shared user certificate store at once.
    /// </summary>
    [Collection("Mono-Zertifikate")]
    public class CryptTests
    {
        private static readonly byte[] Abc = Encoding.ASCII.GetBytes("abc");

        [Fact]
        public void PasswordHashChecksAndSplits()
        {
            // PBKDF2-HMAC-SHA1 of "geheim" with salt "salzsalz", 1000 rounds, 20 bytes (Python hashlib)
            const string expected = "1000|salzsalz|/o//85ggSCJl5wHLwjk3DkjNNjj=";
            // The stored form is the round count, the salt and the Base64 hash joined by vertical
            // bars.
            Assert.Equal(expected, Crypt.HashPasswordRfc2898("geheim", "salzsalz", 1000));
            Assert.True(Crypt.CheckHashPasswordRfc2898("geheim", expected));
            Assert.False(Crypt.CheckHashPasswordRfc2898("Geheim", expected));
            // Checking is case-sensitive, and an empty password or a string without separators
            // gives false rather than an exception.
            Assert.False(Crypt.CheckHashPasswordRfc2898("", expected));
            Assert.False(Crypt.CheckHashPasswordRfc2898("geheim", "1000salzsalz"));

            Assert.Equal("/o//85ggSCJl5wHLwjk3DkjNNjj=", Crypt.SplitHashedPasswordRfc2898(expected, out int count, out string salt));
            Assert.Equal(1000, count);
            Assert.Equal("salzsalz", salt);
            // With no hash part after the second bar, splitting returns null.
            Assert.Null(Crypt.SplitHashedPasswordRfc2898("1000|salzsalz", out count, out salt));
        }

        [Fact]
        public void DigestsMatchKnownValues()
        {
            // MD5 and SHA-1 come back as hex, lowercase from HashString and uppercase from
            // CreateSHA1Hash, while the two-part SHA-256 and SHA-512 helpers return Base64.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypt.HashString("abc"));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Crypt.CreateSHA1Hash("abc"));
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", Crypt.CreateSHA256Hash("ab", "c"));
            Assert.Equal("3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==",
                Crypt.CreateSHA512Hash("ab", "c"));
            const string sha256 = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
            Assert.Equal(sha256, Crypt.CreateFileChecksum(new MemoryStream(Abc)));
            // The stream and byte-array overloads must agree, and both give uppercase hex.
            Assert.Equal(sha256, Crypt.CreateFileChecksum(Abc));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Crypt.CreateMd5FileChecksum(Abc));
            // Empty input to CreateSHA1Hash throws.
            Assert.Throws<Exception>(() => Crypt.CreateSHA1Hash(""));
        }

        [Fact]
        public void HashedUrlParametersCheckUntilAValueChanges()
        {
            var parameter = new System.Collections.Specialized.NameValueCollection { { "a", "1 2" }, { "b", "x&y" } };
            // base64 SHA-256 of "a=1 2&b=x&ygeheim" (openssl), URL-encoded
            string query = Crypt.HashUrlParameter(parameter, "geheim");
            // Values are URL-encoded in the query, a space as + and an ampersand as %26, and the
            // hash is appended as the last parameter.
            Assert.Equal("a=1+2&b=x%26y&hash=BRehxGnqoP96fKtEmcdmgn%2fHfGFJW%2bFhVRgpQxNbE1U%3d", query);

            Assert.True(Crypt.CheckHashedParameter(HttpUtility.ParseQueryString(query), "geheim"));
            Assert.False(Crypt.CheckHashedParameter(HttpUtility.ParseQueryString(query.Replace("a=1", "a=3")), "geheim"));
            // A changed value or a missing hash parameter both make the check fail.
            Assert.False(Crypt.CheckHashedParameter(HttpUtility.ParseQueryString("a=1"), "geheim"));
        }

        [Fact]
        public void TimeKeysAndTokenHashes()
        {
            // MD5 of "xdt143F5O1"
            Assert.Equal("61d1ff8d7ead7bb78abbf76dffdb5466", Crypt.GetKey(new DateTime(2024, 3, 1, 14, 5, 0)));
            // A key made now is accepted, and one made ten minutes earlier is refused.
            Assert.True(Crypt.CheckKey(Crypt.GetKey()));
            Assert.False(Crypt.CheckKey(Crypt.GetKey(DateTime.UtcNow.AddMinutes(-10))));

            string token = new string('t', 32);
            string now = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            string hash;
            using (var sha = SHA512.Create())
                hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(token + now + "geheim" + "geheim")));

            // On success the 32-character token is handed back through the out parameter, with the
            // timestamp split off.
            Assert.True(Crypt.IsValidHash(out string read, "geheim", token + now, hash));
            Assert.Equal(token, read);
            // Base64 comparison is case-sensitive, a timestamp 31 seconds old is refused, and an
            // empty shared value throws.
            Assert.False(Crypt.IsValidHash(out read, "geheim", token + now, hash.ToLower()));
            Assert.False(Crypt.IsValidHash(out read, "geheim", token + (long.Parse(now) - 31), hash));
            Assert.Throws<Exception>(() => Crypt.IsValidHash(out read, "", token + now, hash));
        }

        [Fact]
        public void CertificateFromStoreSignsAndFileVerifies()
        {
            using (var cert = new TestCertificate())
            {
                string signature = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(cert.Dir, "abc.sig")));
                // The signature openssl made with the private key must verify against the DER
                // certificate file and fail for altered data.
                Assert.True(Crypt.VerifyData(Abc, signature, cert.CerFile));
                Assert.False(Crypt.VerifyData(Encoding.ASCII.GetBytes("abd"), signature, cert.CerFile));

                var found = Crypt.GetCertificates(StoreName.My, StoreLocation.CurrentUser, X509FindType.FindBySerialNumber, cert.Serial);
                Assert.Equal(cert.Serial, found.Cast<X509Certificate2>().Single().SerialNumber);
                Assert.Contains(Crypt.GetCertificatesValidToday(StoreName.My, StoreLocation.CurrentUser).Cast<X509Certificate2>(),
                    c => c.SerialNumber == cert.Serial);
                // RSA signatures with PKCS#1 v1.5 padding are deterministic, so signing through
                // the store must give Base64 identical to the openssl signature.
                Assert.Equal(signature, Crypt.SignData(Abc, cert.Serial, StoreName.My, StoreLocation.CurrentUser));
            }
        }
    }

    /// <summary>
    /// A self-signed certificate that openssl makes, with its key in Mono's CurrentUser store My and
    /// trusted through Mono's new-certs/Trust folder, where a certificate lies under its OpenSSL
    /// subject hash; without that trust Find(..., validOnly: true) finds nothing.
    /// </summary>
    public sealed class TestCertificate : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temporary folder, named with a GUID without hyphens.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "telteto-" + Guid.NewGuid().ToString("N"));
        public readonly string Serial;
        private readonly string trustFile;

        public string CerFile => Path.Combine(Dir, "test.cer");

        public TestCertificate()
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "abc.txt"), "abc");
            // -nodes leaves the key unencrypted so later openssl steps need no passphrase, -days 2
            // keeps the certificate valid today, and the GUID in the subject name gives each run
            // its own subject.
            Tool.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=TelteTo-" + Guid.NewGuid().ToString("N") +
                                " -keyout key.pem -out cert.pem", Dir);
            Tool.Run("openssl", "x509 -outform der -in cert.pem -out test.cer", Dir);
            // The PFX bundles key and certificate for certmgr's key import, and -legacy writes it
            // with the older PKCS#12 algorithms.
            Tool.Run("openssl", "pkcs12 -export -legacy -inkey key.pem -in cert.pem -out test.pfx -passout pass:test", Dir);
            // Signs the file holding abc with SHA-1, giving the signature that the test reads
            // back.
            Tool.Run("openssl", "dgst -sha1 -sign key.pem -out abc.sig abc.txt", Dir);
            Tool.Run("certmgr", "-add -c My test.cer", Dir);
            Tool.Run("certmgr", "-importKey -c -p test My test.pfx", Dir);
            // The subject hash names the trust file, with .0 appended as in OpenSSL's hashed
            // certificate folders.
            string hash = Tool.Run("openssl", "x509 -hash -noout -in cert.pem", Dir).Trim();
            trustFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust", hash + ".0");
            Directory.CreateDirectory(Path.GetDirectoryName(trustFile));
            File.Copy(Path.Combine(Dir, "cert.pem"), trustFile, true);
            Serial = new X509Certificate2(CerFile).SerialNumber;
        }

        public void Dispose()
        {
            File.Delete(trustFile);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The store entry is removed before the folder is deleted, because the certificate to
            // remove is read from the DER file inside that folder.
            store.Remove(new X509Certificate2(CerFile));
            store.Close();
            Directory.Delete(Dir, true);
        }
    }
}
