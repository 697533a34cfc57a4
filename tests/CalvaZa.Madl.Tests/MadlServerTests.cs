using System;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlServerTests
    {
        public MadlServerTests()
        {
            StandIn.Start();
        }

        [Fact]
        public void ServerIsInsertedLoadedChangedAndDeleted()
        {
            // The apostrophe in the alias checks that quotes in values are stored and read back
            // unchanged.
            MadlServer server = new MadlServer(0) { ServerAlias = "O'Brien", ServerName = "127.0.0.1,1433", Account = "sa", Password = "pw", ValidateMode = 1 };
            Assert.True(server.Update());
            Assert.True(server.ID > 0);

            MadlServer loaded = new MadlServer(server.ID);
            Assert.Equal(("O'Brien", "127.0.0.1,1433", "sa", "pw", 1), (loaded.ServerAlias, loaded.ServerName, loaded.Account, loaded.Password, loaded.ValidateMode));

            loaded.ServerAlias = "renamed";
            loaded.ValidateMode = 0;
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(loaded.Update));
            MadlServer changed = new MadlServer(server.ID);
            Assert.Equal(("renamed", 0), (changed.ServerAlias, changed.ValidateMode));

            Assert.True(changed.Delete());
            Assert.Equal(0, new MadlServer(server.ID).ID);
        }

        [Fact]
        public void ValidateOpensTheServerWithItsAccount()
        {
            MadlServer server = StandIn.Server(StandIn.Password);
            // With ValidateMode 1 the connection targets the MDLS catalogue with the stored user
            // ID and password.
            Assert.Equal("Data Source=127.0.0.1," + StandIn.Port + ";Initial Catalog=MDLS;User ID=madl;Password=Madl-pw1", server.Connection);
            Assert.True(server.Validate());

            MadlServer wrong = StandIn.Server("wrong");
            Assert.False(wrong.Validate());
            // A failed Validate returns false and keeps the server's login error text in
            // ErrorInfo.
            Assert.Contains("Login failed for user 'madl'", wrong.ErrorInfo);

            wrong.ValidateMode = 0;
            Assert.Equal("Data Source=127.0.0.1," + StandIn.Port + ";Initial Catalog=MDLS;Integrated Security=True", wrong.Connection);
        }
    }
}
