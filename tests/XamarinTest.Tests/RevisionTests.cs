using ServerBoxStandIn;
using Xunit;
using ZenteRen;

namespace XamarinTest.Tests
{
    /// <summary>A maintenance round from the Revision tab: start, the tested event, stop, the archive.</summary>
    [Collection("App")]
    public class RevisionTests
    {
        private readonly AppFixture m_app;

        public RevisionTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void NewRoundRecordsTheTestedDetectorAndLandsInTheArchive()
        {
            using var box = ServerBoxHost.Start(0);
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap Revision");
            m_app.Do("tap Neue Wartung");
            m_app.Do("answer Ja");
            m_app.WaitFor(() => project.Api.GetRevisionState() == RevisionState.Running);
            Assert.Contains("Wartung läuft", m_app.Do("screen"));

            box.Console("alarm 1 12 3");
            m_app.WaitFor(() => m_app.Do("screen").Contains("1-12/3"));
            string screen = m_app.Do("screen");
            Assert.Contains("1-12/3", screen);

            m_app.Do("tap " + m_app.Number(screen, "stop.png"));
            m_app.Do("answer Ja");
            m_app.WaitFor(() => project.Api.GetRevisionState() == RevisionState.Finished);
            Assert.Equal(RevisionState.Finished, project.Api.GetRevisionState());

            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "arrowhead_left.png"));
            m_app.WaitFor(() => project.Api.ObservableRevisionHistoryElements.Collection.Count > 0, 5);
            Assert.Single(project.Api.ObservableRevisionHistoryElements.Collection);
            Assert.Contains("Neue Wartung", m_app.Do("screen"));
        }
    }
}
