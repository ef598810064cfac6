/*
 * Covers two tabs of a connected project. The history tab lists an alarm and a fault raised at the
 * box console and exports them as CSV, which shows up in the share output. On the pollution tab, a
 * refresh fills the detector list and the API's pollution text.
 */
using ServerBoxStandIn;
using Xunit;

namespace XamarinTest.Tests
{
    /// <summary>The history tab with its export, and the detector pollution readout.</summary>
    [Collection("App")]
    public class HistoryTests
    {
        private readonly AppFixture m_app;

        public HistoryTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void HistoryListsThePanelsEventsAndExportsThemAsCsv()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            box.Console("fault 1 2 1");
            m_app.Do("tap Historie");
            // The fault is raised second, so the test waits for it. The console arguments map to
            // the list text, e.g. "fault 1 2 1" to "Störung Gruppe 2/1" and "alarm 1 12 3" to
            // "Brand Gruppe 12/3".
            m_app.WaitFor(() => m_app.Do("screen").Contains("Störung Gruppe 2/1"));
            string screen = m_app.Do("screen");
            Assert.Contains("Brand Gruppe 12/3", screen);
            Assert.Contains("Störung Gruppe 2/1", screen);

            m_app.Do("tap " + m_app.Number(screen, "export.png"));
            m_app.Do("answer CSV CSV-Tabelle");
            // A condition that is never true makes WaitFor collect three seconds of output for the
            // share line.
            string printed = m_app.WaitFor(() => false, 3);
            Assert.Matches(@"share: .*\(text/csv\) .*Historie_.*\.csv", printed);
        }

        [Fact]
        public void PollutionRefreshReadsTheDetectors()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap Verschmutzung");
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "refresh.png"));
            // The list is empty until the refresh answer arrives, so the test waits up to 10
            // seconds for it to fill.
            m_app.WaitFor(() => !m_app.Do("screen").Contains("list (0 items)"), 10);
            Assert.DoesNotContain("list (0 items)", m_app.Do("screen"));
            Assert.False(string.IsNullOrEmpty(project.Api.DetectorPollutionSateText));
        }
    }
}
