/*
 * Tests the main screen of a connected project with events raised at the box console. One test
 * opens the fire tab and checks that operating a group is not offered without the licence, then
 * sends the command directly through the API. Others cover the overview search and control-group
 * switch, the idle countdown restarting on an element tap, and the route card shown and printed at
 * the box. AlarmModel's SelectedEvent, CurrentTab and CurrentMapPreviewImage are the states the
 * tests wait on, and the idle timer the test shortens is put back in finally.
 */
using System.Linq;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;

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
        public async System.Threading.Tasks.Task GroupAlarmShowsInTheFireTabAndOperateStaysBehindTheLicence()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            // The alarming project comes to the front by itself (its switch "in den Vordergrund" is on).
            box.Console("alarm 1 12 0");
            m_app.WaitFor(() => m_app.Do("screen").Contains("Brand (1)"));

            m_app.Do("tap Brand (1)");
            // Tapping the fire tab selects its event, which the steps below read.
            m_app.WaitFor(() => project.AlarmModel.SelectedEvent != null, 5);
            string screen = m_app.Do("screen");
            Assert.Contains("Lager Keller", screen);
            // The box refuses the "Bed" licence: no finger icon for the group.
            Assert.False(project.AlarmModel.BedienungMoeglich);
            Assert.DoesNotContain("finger.png", screen);

            // Behind the check, the finger's "Abschalten" as its handler sends it.
            var group = new System.Collections.Generic.Dictionary<string, string> { { "BMZ", "01" }, { "Group", "00000012" }, { "Detector", "00" }, { "Type", string.Format("{0:X4}", (ushort)project.AlarmModel.SelectedEvent.Typ) } };
            // Calling the API directly bypasses BedienungMoeglich, so the box still carries out
            // the disablement.
            Assert.True(await project.Api.ExecuteCommand("C01", "01", group));
            // The box's event log confirms the disablement for panel 1, group 12.
            Assert.Contains("Abschaltung BMZ 1 Gruppe 12", box.Console("events"));
        }

        [Fact]
        public void OverviewSearchSelectsTheHitAndTheSwitchShowsControlGroups()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "Übersicht"));
            m_app.WaitFor(() => m_app.Do("screen").Contains("Lager Keller"));
            string screen = m_app.Do("screen");
            // The entry found last on the screen takes the search word. The screen was read before
            // typing, so its element numbers are reused for the search tap.
            m_app.Do("type " + m_app.LastNumber(screen, "^entry") + " Lager");
            m_app.Do("tap " + m_app.Number(screen, "search.png"));
            m_app.WaitFor(() => project.AlarmModel.SelectedEvent != null, 5);
            // Gruppe is unsigned, hence 12u. The search for "Lager" selected the event of group
            // 12.
            Assert.Equal(12u, project.AlarmModel.SelectedEvent.Gruppe);

            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "OverviewSwitch1.png"));
            m_app.WaitFor(() => m_app.Do("screen").Contains("Steuergruppe Lüftung"), 5);
            // With the switch on, the control group is listed and the area element is gone.
            screen = m_app.Do("screen");
            Assert.Contains("Steuergruppe Lüftung", screen);
            Assert.DoesNotContain("area \"Lager Keller\"", screen);
            m_app.Do("tap " + m_app.Number(screen, "OverviewSwitch2.png"));
        }

        [Fact]
        public void TappingAnOverviewElementRestartsTheIdleCountdown()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            m_app.WaitFor(() => m_app.Do("screen").Contains("Brand Gruppe 12/3") && m_app.Do("screen").Contains("Übersicht (4)"));
            // An idle time of 6 set against the waits below: the check comes more than 6 seconds
            // after the tab was chosen, but only about 4 after the element tap.
            Iras.Instance.IdleTimer = 6;
            try
            {
                m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "Übersicht"));
                m_app.WaitFor(() => m_app.Do("screen").Contains("area \"Lager Keller\""), 3);
                m_app.Do("wait 2");
                m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "area \"Lager Keller\""));
                // Past the idle time since the tab was chosen, within it since the element was tapped.
                m_app.Do("wait 4");
                Assert.Equal(Constants.LAYER_OVERVIEW, project.AlarmModel.CurrentTab);
            }
            finally
            {
                // Puts back the configured idle time so later tests are not sent away from their
                // tab.
                Iras.Instance.IdleTimer = Settings.IdleTimer;
            }
        }

        [Fact]
        public void RouteCardOfTheEventIsShownAndPrintedAtTheBox()
        {
            var boxOutput = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using var box = m_app.StartBox(output: boxOutput.Enqueue);
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            // The route card image is loaded with the selected event, so the test waits for both.
            m_app.WaitFor(() => project.AlarmModel.SelectedEvent != null && project.AlarmModel.CurrentMapPreviewImage != null);
            // The card's bytes must decode as an image larger than 100 by 100 pixels.
            var card = SkiaSharp.SKBitmap.Decode(project.AlarmModel.CurrentMapPreviewImage);
            Assert.True(card.Width > 100 && card.Height > 100);

            m_app.Do("tap Brand (1)");
            m_app.WaitFor(() => m_app.Do("screen").Contains("printer.png"), 5);
            m_app.Do("tap " + m_app.LastNumber(m_app.Do("screen"), "printer.png"));
            m_app.Do("answer Ja");
            // The box prints each print job as a line starting with "PRINT ", which must name
            // group 12.
            m_app.WaitFor(() => boxOutput.Any(l => l.StartsWith("PRINT ")), 5);
            Assert.Contains(boxOutput, l => l.StartsWith("PRINT ") && l.Contains("Gruppe 12"));
        }
    }
}
