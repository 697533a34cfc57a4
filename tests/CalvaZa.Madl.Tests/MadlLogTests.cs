/*
 * Writes download, query and view log entries through the MADL log classes, then reloads each one
 * by the highest ID for its user and compares every field. ClientIp_C and ClientIp_B hold the
 * first three and the first two parts of an IPv4 address, and both stay empty for IPv6.
 */
using System;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlLogTests
    {
        public MadlLogTests()
        {
            StandIn.Start();
        }

        static int LastId(string table, int userId)
        {
            // MAX(ID) finds the row just written only while no later row has the same user id, so
            // each test uses its own user id.
            return (int)StandIn.Run("MADL", "SELECT MAX(ID) FROM " + table + " WHERE UserID=@user", "@user", userId);
        }

        static void AssertRecent(DateTime time)
        {
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void DownloadLogIsWrittenAndReadBack()
        {
            MadlLogDownload log = new MadlLogDownload(0) { ServerID = 2, DatabaseCode = "D1", UserID = 811, RecTitle = "Poems", ClientIp = "10.1.2.3", Mdoi = "m/1", Time = new DateTime(2000, 1, 1) };
            Assert.Equal(("10.1.2", "10.1"), (log.ClientIp_C, log.ClientIp_B));
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(log.Write));

            MadlLogDownload loaded = new MadlLogDownload(LastId("MADL_Log_Download", 811));
            Assert.Equal((2, "D1", 811, "Poems", "10.1.2.3", "10.1.2", "10.1", "m/1"),
                (loaded.ServerID, loaded.DatabaseCode, loaded.UserID, loaded.RecTitle, loaded.ClientIp, loaded.ClientIp_C, loaded.ClientIp_B, loaded.Mdoi));
            // Time was set to a date long past above, yet the loaded value is recent, so Write
            // stores the current time and not the property.
            AssertRecent(loaded.Time);

            MadlLogDownload ipv6 = new MadlLogDownload(0) { UserID = 811, ClientIp = "::1" };
            Assert.True(ipv6.Write());
            // An IPv6 address is stored whole, while both prefixes stay empty.
            Assert.Equal(("::1", "", ""), (new MadlLogDownload(LastId("MADL_Log_Download", 811)).ClientIp, ipv6.ClientIp_C, ipv6.ClientIp_B));
        }

        [Fact]
        public void QueryLogIsWrittenAndReadBack()
        {
            MadlLogQuery log = new MadlLogQuery(0) { ServerID = 2, DatabaseCode = "D1", UserID = 812, QueryWord = "title='x'", ClientIp = "192.168.7.9" };
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(log.Write));

            MadlLogQuery loaded = new MadlLogQuery(LastId("MADL_Log_Query", 812));
            Assert.Equal((2, "D1", 812, "title='x'", "192.168.7.9", "192.168.7", "192.168"),
                (loaded.ServerID, loaded.DatabaseCode, loaded.UserID, loaded.QueryWord, loaded.ClientIp, loaded.ClientIp_C, loaded.ClientIp_B));
            // No Time was set on the query log, and it still reads back as the current time.
            AssertRecent(loaded.Time);

            MadlLogQuery ipv6 = new MadlLogQuery(0) { ClientIp = "fe80::1" };
            Assert.Equal(("", ""), (ipv6.ClientIp_C, ipv6.ClientIp_B));
        }

        [Fact]
        public void ViewLogIsWrittenAndReadBack()
        {
            // The non-ASCII title checks that Unicode text survives the write and the read.
            MadlLogView log = new MadlLogView(0) { ServerID = 3, DatabaseCode = "D2", UserID = 813, RecTitle = "诗经", ClientIp = "172.16.0.5", Mdoi = "m/2" };
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(log.Write));

            MadlLogView loaded = new MadlLogView(LastId("MADL_Log_View", 813));
            Assert.Equal((3, "D2", 813, "诗经", "172.16.0.5", "172.16.0", "172.16", "m/2"),
                (loaded.ServerID, loaded.DatabaseCode, loaded.UserID, loaded.RecTitle, loaded.ClientIp, loaded.ClientIp_C, loaded.ClientIp_B, loaded.Mdoi));
            AssertRecent(loaded.Time);

            MadlLogView ipv6 = new MadlLogView(0) { ClientIp = "::1" };
            Assert.Equal(("", ""), (ipv6.ClientIp_C, ipv6.ClientIp_B));
        }
    }
}
