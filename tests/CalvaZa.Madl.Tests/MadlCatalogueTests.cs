using System;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlCatalogueTests
    {
        public MadlCatalogueTests()
        {
            StandIn.Start();
        }

        [Fact]
        public void ServerListsItsCatalogueDatabasesByCode()
        {
            // The result is a VB Collection keyed by database code, so items are looked up by code
            // string and cast back to MadlDatabase.
            Microsoft.VisualBasic.Collection databases = new MadlServer(StandIn.ServerId).GetCollection4Database();

            Assert.Equal(2, databases.Count);
            Assert.Equal("Poems", ((MadlDatabase)databases["CAT1"]).DatabaseTitle);
            Assert.Equal("Maps", ((MadlDatabase)databases["CAT2"]).DatabaseTitle);
        }

        [Fact]
        public void DatabaseSummaryReadsEntrySizeRecordsAndMetadata()
        {
            MadlDatabase poems = new MadlDatabase(StandIn.ServerId, "CAT1");
            Assert.Equal("", poems.ErrorInfo);
            Assert.Equal((StandIn.ServerId, "CAT1", "Poems", "literature", "Classical poems", true), (poems.ServerID, poems.DatabaseCode, poems.DatabaseTitle, poems.DatabaseType, poems.DatabaseDescription, poems.Open));
            // TotalSize must be a long because 2500001000 is above the int maximum of 2147483647.
            Assert.Equal((2500001000L, 3), (poems.TotalSize, poems.RecordNumber));
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><fields><Title>Poems</Title><Subject>poetry &amp; song</Subject></fields>", poems.DbInfo);

            MadlDatabase maps = new MadlDatabase(StandIn.ServerId, "CAT2");
            // CAT2 reads back with the empty values: not open, zero size and records, and an empty
            // DbInfo.
            Assert.Equal((false, 0L, 0, ""), (maps.Open, maps.TotalSize, maps.RecordNumber, maps.DbInfo));

            // A missing database code and a missing server give different error texts, so a caller
            // can tell which lookup failed.
            Assert.Equal("无法获取数据库信息！", new MadlDatabase(StandIn.ServerId, "NONE").ErrorInfo);
            Assert.Equal("无法获取MALD服务器信息！", new MadlDatabase(99999, "CAT1").ErrorInfo);
        }

        [Fact]
        public void ClassificationEntryIsReadBySysid()
        {
            MadlClsProfile entry = new MadlClsProfile(StandIn.ServerId, "CAT1", 1);
            Assert.Null(entry.ErrorInfo);
            Assert.Equal((1, "Literature", (byte)2, "I2*", false), (entry.SYSID, entry.CLS_Name, entry.CLS_Type, entry.CLS_Expression, entry.CLS_AheadMatch));

            MadlClsProfile missing = new MadlClsProfile(StandIn.ServerId, "CAT1", 42);
            // A missing SYSID leaves SYSID at 0 and sets the error text, while a found entry
            // leaves ErrorInfo null rather than the empty string that MadlDatabase and MadlField
            // use.
            Assert.Equal((0, "读取记录信息失败！"), (missing.SYSID, missing.ErrorInfo));
        }

        [Fact]
        public void FieldIsReadByNameAndBySysid()
        {
            MadlField byName = new MadlField(StandIn.ServerId, "CAT1", "DC_Fulltext");
            Assert.Equal("", byName.ErrorInfo);
            Assert.Equal((2, "description_information", "description", "fulltext", "Full text", 1, 200, true, false, 2),
                (byName.SYSID, byName.NewProperty, byName.Element1, byName.Qualifier, byName.Caption, byName.DataType, byName.DataLength, byName.NullEnable, byName.Required, byName.SortNumber));

            MadlField bySysid = new MadlField(StandIn.ServerId, "CAT1", 1);
            Assert.Equal(("", "DC_Title", "DC_Title", true), (bySysid.ErrorInfo, bySysid.Field, bySysid.Caption, bySysid.Required));

            // Both MadlField constructors give the same error text for a missing name or SYSID.
            Assert.Equal("读取字段详细信息失败！", new MadlField(StandIn.ServerId, "CAT1", "none").ErrorInfo);
            Assert.Equal("读取字段详细信息失败！", new MadlField(StandIn.ServerId, "CAT1", 42).ErrorInfo);
        }

        [Fact]
        public void MultiValueLinksAreEncodedAndSpaced()
        {
            MadlMvField values = new MadlMvField(StandIn.ServerId, "CAT1", 1, 3, "list.aspx?v=");
            // The link target is URL-encoded (space as +, & as %26, < as %3c) and the link text is
            // HTML-encoded; links are joined by two non-breaking spaces, with none after the last
            // link.
            Assert.Equal("<a href='list.aspx?v=war+%26+peace' target='_blank'>war &amp; peace</a>"
                + "&nbsp;&nbsp;<a href='list.aspx?v=%3cb%3e%22x%22' target='_blank'>&lt;b&gt;&quot;x&quot;</a>", values.ValueLink);

            // Changing either number to one that has no values leaves ValueLink null rather than
            // empty.
            Assert.Null(new MadlMvField(StandIn.ServerId, "CAT1", 2, 3, "list.aspx?v=").ValueLink);
            Assert.Null(new MadlMvField(StandIn.ServerId, "CAT1", 1, 9, "list.aspx?v=").ValueLink);
        }
    }
}
