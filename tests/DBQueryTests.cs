using System.Data;
using Mono.Data.Sqlite;
using TelteTo.DAL;
using Xunit;

namespace TelteTo.Tests
{
    public class DBQueryTests
    {
        [Fact]
        public void SelectWithParameterReadsRowThroughWrapper()
        {
            using (var con = new SqliteConnection("Data Source=:memory:"))
            {
                con.Open();
                var q = new DBQuery(con, "SELECT 42 AS num, :name AS name");
                q.SetParamAsString("name", "Anna");
                q.ExecuteReader();
                Assert.True(q.Read());
                Assert.Equal(42L, q.GetInt64("num"));
                Assert.Equal("Anna", q.GetString("name"));
                q.Close();
            }
        }
    }
}
