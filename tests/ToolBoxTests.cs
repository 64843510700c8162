using System.Data;
using Mono.Data.Sqlite;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    public class ToolBoxTests
    {
        [Fact]
        public void ConnectTestReconnectAndDisconnect()
        {
            const string cs = "Data Source=:memory:";
            SqliteConnection con = null;
            Assert.True(ToolBox.ConnectDB(cs, ref con));
            Assert.Equal(ConnectionState.Open, con.State);
            var first = con;
            Assert.True(ToolBox.TestDbConnection(cs, ref con));
            Assert.Same(first, con);

            first.Close();
            Assert.False(ToolBox.TestDbConnection(cs, ref con, false));
            Assert.Same(first, con);
            Assert.True(ToolBox.TestDbConnection(cs, ref con));
            Assert.NotSame(first, con);
            Assert.Equal(ConnectionState.Open, con.State);

            ToolBox.DisconnectDbConnection(ref con);
            Assert.Null(con);
        }

        [Fact]
        public void ConnectDBFailureGivesFalseAndNoConnection()
        {
            SqliteConnection con = null;
            Assert.False(ToolBox.ConnectDB("Data Source=/nicht/da/x.db", ref con));
            Assert.Null(con);
        }
    }
}
