/*
 * Writes small PDF files to temporary paths and checks that Readonline detects a linearized
 * document and builds its viewer settings text only in that case.
 */
using System;
using System.IO;
using CalvaZa.Madl;
using Xunit;

namespace CalvaZa.Madl.Tests
{
    public class ReadonlineTests
    {
        /// <summary>
        /// The given head is followed by a catalogue object and an end-of-file marker, so each file
        /// differs only in its head.
        /// </summary>
        static string WritePdf(string head)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, head + "\n1 0 obj\n<< /Type /Catalog >>\nendobj\n%%EOF\n");
            return path;
        }

        [Fact]
        public void LinearizedPdfGivesTheViewerSettings()
        {
            // The first object holds a Linearized dictionary, which is what makes the file count
            // as linearized.
            string path = WritePdf("%PDF-1.4\n1 0 obj\n<< /Linearized 1 /L 1234 /N 2 >>\nendobj");
            Readonline reader = new Readonline("a.pdf", path, "/files/a.pdf", 3);

            Assert.True(reader.DocLinearized);
            // The settings begin with a [TARGET] section, and every line ends with CRLF.
            Assert.StartsWith("[TARGET]\r\nA1=12\r\nA2=30676A6D6674", reader.CaaContent);
            foreach (string line in new[] { "B1=3", "B2=676975", "C1=3", "C2=676975", "D1=30", "D2=4775713B3030", "jumpto=3", "DOCTYPE=PDF" })
                Assert.Contains("\r\n" + line, reader.CaaContent);
        }

        [Fact]
        public void PlainPdfIsNotForFastViewing()
        {
            Readonline reader = new Readonline("b.pdf", WritePdf("%PDF-1.4"), "/files/b.pdf", 1);

            Assert.False(reader.DocLinearized);
            // A file that is not linearized gets no settings text at all, not an empty string.
            Assert.Null(reader.CaaContent);
        }
    }
}
