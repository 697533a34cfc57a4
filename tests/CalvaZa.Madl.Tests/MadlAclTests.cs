using System;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlAclTests
    {
        public MadlAclTests()
        {
            StandIn.Start();
        }

        [Fact]
        public void AclIsSavedLoadedByIdAndByServerDatabaseGroupAndDeleted()
        {
            // The apostrophe in DatabaseCode must survive the save and both loads intact, and the
            // five grants are all different so a swapped column would show.
            MadlAcl acl = new MadlAcl(0) { ServerID = 7, DatabaseCode = "D'1", PrivilegeGroupID = 3, MaxDownloadPerDay = 20, MaxDownloadPerHour = 5, GK = 4, NB = 3, MM = 2, JiM = 1, JM = 0 };
            Assert.True(acl.Update());
            Assert.True(acl.ID > 0);

            // Loading by ID and loading by server, database and group must both return the same
            // row and leave ErrorInfo null.
            foreach (MadlAcl loaded in new[] { new MadlAcl(acl.ID), new MadlAcl(7, "D'1", 3) })
            {
                Assert.Null(loaded.ErrorInfo);
                Assert.Equal((acl.ID, 7, "D'1", 3, 20, 5), (loaded.ID, loaded.ServerID, loaded.DatabaseCode, loaded.PrivilegeGroupID, loaded.MaxDownloadPerDay, loaded.MaxDownloadPerHour));
                Assert.Equal((4, 3, 2, 1, 0), (loaded.GK, loaded.NB, loaded.MM, loaded.JiM, loaded.JM));
            }

            acl.MaxDownloadPerDay = 9;
            // Update must return true through this helper, and the next line confirms the new
            // daily limit was stored.
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(acl.Update));
            Assert.Equal(9, new MadlAcl(acl.ID).MaxDownloadPerDay);

            Assert.True(acl.Delete());
            MadlAcl missing = new MadlAcl(acl.ID);
            // After Delete, loading by ID sets ErrorInfo and leaves the defaults ID 0, GK 1 and NB
            // 0, so level 0 may view metadata and level 1 may not.
            Assert.NotNull(missing.ErrorInfo);
            Assert.Equal((0, 1, 0), (missing.ID, missing.GK, missing.NB));
            Assert.True(missing.CheckRight4ViewMetadata(0));
            Assert.False(missing.CheckRight4ViewMetadata(1));
            Assert.NotNull(new MadlAcl(7, "none", 3).ErrorInfo);
        }

        static void LogDownloadAt(int userId, string ip, DateTime time)
        {
            StandIn.Run("MADL", "INSERT INTO MADL_Log_Download(ServerID,DatabaseCode,UserID,RecTitle,ClientIp,ClientIp_B,ClientIp_C,[Time],Mdoi) VALUES(1,'D',@user,'t',@ip,'','',@time,'')",
                "@user", userId, "@ip", ip, "@time", time);
        }

        [Fact]
        public void DownloadLimitsCountTheLastHourAndDayByUserAndByIp()
        {
            MadlAcl acl = new MadlAcl(0) { MaxDownloadPerHour = 1, MaxDownloadPerDay = 2 };
            // Rows three hours and two days old must not break either limit; the two fresh writes
            // below then break the hour limit of 1 and the day limit of 2.
            for (int i = 0; i < 2; i++) LogDownloadAt(901, "10.9.0.1", DateTime.Now.AddHours(-3));
            LogDownloadAt(901, "10.9.0.1", DateTime.Now.AddDays(-2));
            Assert.True(acl.IsInofHourLimit(901));
            Assert.True(acl.IsInofHourLimit("10.9.0.1"));
            Assert.True(acl.IsInofDayLimit(901));
            Assert.True(acl.IsInofDayLimit("10.9.0.1"));

            for (int i = 0; i < 2; i++) new MadlLogDownload(0) { UserID = 901, ClientIp = "10.9.0.1" }.Write();
            Assert.False(acl.IsInofHourLimit(901));
            Assert.False(acl.IsInofHourLimit("10.9.0.1"));
            Assert.False(acl.IsInofDayLimit(901));
            Assert.False(acl.IsInofDayLimit("10.9.0.1"));
            // Counting is per user, so user 902, who has no rows, stays within the hour limit.
            Assert.True(acl.IsInofHourLimit(902));

            // With its limits left at their defaults, a fresh MadlAcl(0) reports in-limit even for
            // a user and an IP that already have several downloads.
            MadlAcl unlimited = new MadlAcl(0);
            Assert.True(unlimited.IsInofHourLimit(901));
            Assert.True(unlimited.IsInofDayLimit("10.9.0.1"));
        }
    }
}
