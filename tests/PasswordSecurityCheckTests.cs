/*
 * Loads the table script that lies beside the test assembly, stores one upper-case SHA-1 hex key,
 * and expects CheckPwned to give false for the matching password and true for one differing only
 * in case.
 */
using System;
using System.IO;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class PasswordSecurityCheckTests
    {
        [Fact]
        public void CheckPwnedIsFalseForStoredHashAndTrueForOthers()
        {
            using (var con = TestDb.Open())
            {
                TestDb.Execute(con, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "haveibeenpwned.sql")));
                // sha1sum of "passwort", upper case
                TestDb.Execute(con, "INSERT INTO haveibeenpwned (sha_key) VALUES ('2E2B6533A81BC15430CF65DE46DC097EEB5BA70C')");

                Assert.False(PasswordSecurityCheck.CheckPwned(con, "passwort"));
                Assert.True(PasswordSecurityCheck.CheckPwned(con, "Passwort"));
            }
        }
    }
}
