/*
 * Checks how MadlAcl turns an access level into view-metadata, read-online and download rights
 * through its per-level grant values. It also checks the fallback for levels outside 0 to 4 and
 * the names returned for levels 0 to 5.
 */
using System;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlAclRightsTests
    {
        [Fact]
        public void EachRightHasItsGrantThresholdPerLevel()
        {
            // GK..JM hold the grants 0..4, so level n carries grant n: 3 reads online, 4 downloads.
            MadlAcl acl = new MadlAcl(0) { GK = 0, NB = 1, MM = 2, JiM = 3, JM = 4 };

            // Level 0 carries grant 0, so every right is denied there.
            Assert.Equal(new[] { false, true, true, true, true }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, acl.CheckRight4ViewMetadata));
            Assert.Equal(new[] { false, false, false, true, true }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, acl.CheckRight4ReadOnline));
            Assert.Equal(new[] { false, false, false, false, true }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, acl.CheckRight4Download));

            // An unknown level falls back to the public grant.
            acl.GK = 4;
            Assert.True(acl.CheckRight4Download(9));
            // A fresh MadlAcl(0) sends level -1 to a default grant that allows viewing but is
            // below the read-online threshold of 3, so it is 1 or 2.
            Assert.False(new MadlAcl(0).CheckRight4ReadOnline(-1));
            Assert.True(new MadlAcl(0).CheckRight4ViewMetadata(-1));

            // Level 5 is outside 0 to 4 and gets the last, fallback name.
            Assert.Equal(new[] { "公开", "内部", "秘密", "机密", "绝密", "未知" }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5 }, acl.GetSecurityLevelName));
        }
    }
}
