/*
 * Checks a document generated asynchronously on a box started with asyncDocs. The test starts a
 * maintenance round, exports it as CSV, then follows the NavBar badge, the download's share output
 * and the deletion. Api.GenDocsCount is the count each step waits on.
 */
using Xunit;

namespace XamarinTest.Tests
{
    /// <summary>A document generated on the box: the NavBar badge, download and delete.</summary>
    [Collection("App")]
    public class DocumentsTests
    {
        private readonly AppFixture m_app;

        public DocumentsTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void ExportGeneratedOnTheBoxIsBadgedDownloadedAndDeleted()
        {
            using var box = m_app.StartBox(asyncDocs: true);
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap Revision");
            m_app.Do("tap Neue Wartung");
            m_app.Do("answer Ja");
            m_app.WaitFor(() => m_app.Do("screen").Contains("export.png"));
            // LastNumber takes the last element matching export.png on the current screen.
            m_app.Do("tap " + m_app.LastNumber(m_app.Do("screen"), "export.png"));
            m_app.Do("answer CSV Revisionsprotokoll (CSV)");
            m_app.WaitFor(() => project.Api.GenDocsCount == 1);
            // The badge shows the one generated document as a label "1".
            Assert.Contains("label \"1\"", m_app.Do("screen"));

            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "document_map_down.png"));
            m_app.WaitFor(() => m_app.Do("screen").Contains("Revision_"), 5);
            // WaitFor with a condition that is never true simply collects two more seconds of
            // output after the tap, and the share line is looked for in it.
            string printed = m_app.Do("tap " + m_app.LastNumber(m_app.Do("screen"), "download.png")) + m_app.WaitFor(() => false, 2);
            Assert.Matches(@"share: .*\(text/csv\) .*Revision_.*\.csv", printed);

            m_app.Do("tap " + m_app.LastNumber(m_app.Do("screen"), "trash_can.png"));
            m_app.Do("answer Löschen");
            // The deletion counts only once the API's document count is back to 0 and the list no
            // longer shows the file.
            m_app.WaitFor(() => project.Api.GenDocsCount == 0, 5);
            Assert.Equal(0, project.Api.GenDocsCount);
            Assert.DoesNotContain("Revision_", m_app.Do("screen"));
        }
    }
}
