/*
 * Tests that publish fields, templets and profiles survive a save, reload, change and delete
 * through the site database that StandIn sets up. Each record is built with ID 0, saved with
 * Update, and then reloaded by the ID that the save gave it. Changes are saved through
 * StandIn.SavesTwiceOnOnePooledConnection, so a save that keeps its connection open fails the
 * test. Deletion is checked by reloading, which must give ID 0 or a set ErrorInfo instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class MadlPublishTests
    {
        /// <summary>
        /// StandIn.Start has an empty body, but calling it runs StandIn's static constructor, so
        /// the database exists before any test uses it.
        /// </summary>
        public MadlPublishTests()
        {
            StandIn.Start();
        }

        [Fact]
        public void PublishFieldIsSavedLoadedAndDeleted()
        {
            // ID 0 marks an unsaved record; the test relies on Update to fill field.ID for the
            // reloads below.
            MadlPublishField field = new MadlPublishField(0) { ProfileID = 99, FieldTitle = "Title", PublishType = 2, FieldIndex = 4 };
            Assert.True(field.Update());

            MadlPublishField loaded = new MadlPublishField(field.ID);
            // A tuple compares all five stored values in one assertion, so any column that fails
            // to round-trip fails the test.
            Assert.Equal((field.ID, 99, "Title", 2, 4), (loaded.ID, loaded.ProfileID, loaded.FieldTitle, loaded.PublishType, loaded.FieldIndex));
            loaded.FieldIndex = 1;
            // The second save updates a row that already exists, and it can only get a connection
            // if the first save gave its pooled connection back.
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(loaded.Update));
            Assert.Equal(1, new MadlPublishField(field.ID).FieldIndex);

            Assert.True(loaded.Delete());
            // Loading a deleted ID does not throw: the record comes back with ID 0 and an error
            // message.
            MadlPublishField missing = new MadlPublishField(field.ID);
            Assert.Equal(0, missing.ID);
            Assert.NotNull(missing.ErrorInfo);
        }

        [Fact]
        public void PublishTempletKeepsItsThumbBytesOrNone()
        {
            byte[] thumb = { 0x89, 0x50, 0x4E, 0x47, 0x00, 0xFF };
            MadlPublishTemplet templet = new MadlPublishTemplet(0) { Title = "Card", Description = "d", PubPage = "oai.aspx", Thumb = thumb };
            Assert.True(templet.Update());

            MadlPublishTemplet loaded = new MadlPublishTemplet(templet.ID);
            Assert.Equal(("Card", "d", "oai.aspx"), (loaded.Title, loaded.Description, loaded.PubPage));
            Assert.Equal(thumb, loaded.Thumb);

            // Clearing the thumb must store no bytes; checking ErrorInfo first shows the null
            // comes from a successful load and not from a failed one.
            loaded.Thumb = null;
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(loaded.Update));
            MadlPublishTemplet cleared = new MadlPublishTemplet(templet.ID);
            Assert.Null(cleared.ErrorInfo);
            Assert.Null(cleared.Thumb);

            Assert.True(cleared.Delete());
            Assert.Equal(0, new MadlPublishTemplet(templet.ID).ID);

            // A PubPage that was never set comes back as an empty string, not null.
            MadlPublishTemplet plain = new MadlPublishTemplet(0) { Title = "Plain" };
            Assert.True(plain.Update());
            Assert.Equal("", new MadlPublishTemplet(plain.ID).PubPage);
        }

        static void AddField(int profileId, string title, int type, int index)
        {
            Assert.True(new MadlPublishField(0) { ProfileID = profileId, FieldTitle = title, PublishType = type, FieldIndex = index }.Update());
        }

        /// <summary>
        /// The Visual Basic Collection enumerates as object, so the foreach casts each item to
        /// MadlPublishField.
        /// </summary>
        static string[] Titles(Microsoft.VisualBasic.Collection fields)
        {
            List<string> titles = new List<string>();
            foreach (MadlPublishField field in fields) titles.Add(field.FieldTitle);
            return titles.ToArray();
        }

        [Fact]
        public void PublishProfileIsSavedAndLoadedWithItsFields()
        {
            MadlPublishProfile profile = new MadlPublishProfile { ServerID = StandIn.ServerId, DatabaseCode = "CAT1", TempletID = 3, SortIndex = 2 };
            profile.ExtreInfo[MadlPublishProfile.extreInfo_objFilePath_match] = "^(.*)$";
            // A 5000-character value ending in markup characters checks that long extra info and
            // its special characters are kept exactly.
            profile.ExtreInfo[MadlPublishProfile.extreInfo_objFilePath_replacement] = new string('x', 5000) + "<&>";
            Assert.True(StandIn.SavesTwiceOnOnePooledConnection(profile.Update));
            Assert.True(profile.ID > 0);
            // Subject (index 2) is added before Title (index 1), so the expected order Title,
            // Subject shows that query fields are sorted by FieldIndex, not by insert order;
            // PublishType 0, 1 and 2 place fields in QueryFields, SummerFields and DetailFields.
            AddField(profile.ID, "Subject", 0, 2);
            AddField(profile.ID, "Title", 0, 1);
            AddField(profile.ID, "Abstract", 1, 1);
            AddField(profile.ID, "Creator", 2, 1);

            // Loading by ID and loading by server and database code must give the same profile.
            foreach (MadlPublishProfile loaded in new[] { new MadlPublishProfile(profile.ID), new MadlPublishProfile(StandIn.ServerId, "CAT1") })
            {
                Assert.Equal((profile.ID, StandIn.ServerId, "CAT1", 3, 2), (loaded.ID, loaded.ServerID, loaded.DatabaseCode, loaded.TempletID, loaded.SortIndex));
                // These names match the DC_Title and DC_Fulltext rows that StandIn puts in CAT1's
                // structure table.
                Assert.Equal(("DC_Title", "DC_Fulltext"), (loaded.TiteField, loaded.FulltextField));
                Assert.Equal(profile.ExtreInfo, loaded.ExtreInfo);
                Assert.Equal(new[] { "Title", "Subject" }, Titles(loaded.QueryFields));
                Assert.Equal(new[] { "Abstract" }, Titles(loaded.SummerFields));
                Assert.Equal(new[] { "Creator" }, Titles(loaded.DetailFields));
            }

            MadlPublishProfile reloaded = new MadlPublishProfile(profile.ID);
            // ClearFields empties the loaded list and also the stored fields, since a fresh load
            // finds no detail fields.
            Assert.True(reloaded.ClearFields());
            Assert.Empty(reloaded.QueryFields);
            Assert.Empty(Titles(new MadlPublishProfile(profile.ID).DetailFields));

            Assert.True(reloaded.Delete());
            Assert.NotNull(new MadlPublishProfile(profile.ID).ErrorInfo);
        }
    }
}
