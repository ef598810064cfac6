using System.Linq;
using ServerBoxStandIn;
using Xunit;

namespace XamarinTest.Tests
{
    /// <summary>The main screen on the device: the fire tab, the event text, operating a group.</summary>
    [Collection("App")]
    public class MainScreenTests
    {
        private readonly AppFixture m_app;

        public MainScreenTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void GroupAlarmShowsInTheFireTabAndOperateDisablesTheGroup()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            // The alarming project comes to the front by itself (its switch "in den Vordergrund" is on).
            box.Console("alarm 1 12 0");
            m_app.WaitFor(() => m_app.Do("screen").Contains("Brand (1)"));

            m_app.Do("tap Brand (1)");
            m_app.Do("wait 1");
            string screen = m_app.Do("screen");
            Assert.Contains("Lager Keller", screen);

            m_app.Do("tap " + m_app.Number(screen, "finger.png"));
            Assert.Equal("Bedienen", StandIn.DeviceDialogs.Top?.Title);
            m_app.Do("answer Abschalten");
            m_app.WaitFor(() => StandIn.DeviceDialogs.Top != null, 10);
            Assert.Contains("Befehl gesendet", StandIn.DeviceDialogs.Top.Message);
            m_app.Do("answer OK");
            Assert.Contains("Abschaltung BMZ 1 Gruppe 12", box.Console("events"));
        }
    }
}
