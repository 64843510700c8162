/*
 * Looks up the password's SHA-1 hash in the haveibeenpwned table over the given connection and
 * returns true when no row matches, meaning the password is not listed; the query is closed
 * whenever it was created.
 */
using TelteTo.DAL;

namespace TelteTo.Tools
{
    using System.Data;

    public static class PasswordSecurityCheck
    {
        public static bool CheckPwned(IDbConnection con, string password)
        {

            DBQuery q = null;
            try
            {
                var pwKey = Crypt.CreateSHA1Hash(password);
                q = new DBQuery(con, "SELECT p.sha_key FROM haveibeenpwned p WHERE p.sha_key = :pwKey");

                q.SetParamAsString("pwKey", pwKey);

                q.ExecuteReader();
                return !q.Read();
            }
            finally
            {
                q?.Close();
            }
        }
    }
}
