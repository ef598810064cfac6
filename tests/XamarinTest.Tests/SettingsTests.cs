/*
 * Exercises the settings page, the licence list, help mode, project removal, the always-polling
 * switch and the new-project page through m_app.Do commands. Results are read from the screen
 * text, from Iras.Instance, Settings and project UserSettings, from settings.json under
 * m_app.DataDir, and from StandIn.DeviceDialogs.Top for dialogs. Most tests leave the pages they
 * open with back, OK or Abbrechen, and those that need a box start their own with StartBox.
 */
using System.IO;
using System.Linq;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;

namespace XamarinTest.Tests
{
    /// <summary>App settings, licences, help mode and deleting a project.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        private readonly AppFixture m_app;

        public SettingsTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void AppSettingIsStoredAndReachesTheAppAndLicencesAreListed()
        {
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "ic_action_settings.png"));
            // Capturing the current value lets the test pass whichever way ShowFAT starts, and the
            // second tap restores it.
            bool before = Iras.Instance.ShowFAT;
            string screen = m_app.Do("screen");
            Assert.StartsWith("page: SettingsPage", screen);
            // The number is taken from the screen read once and used for both taps on the switch.
            m_app.Do("tap " + m_app.NumberAfter(screen, "label \"FAT als Standardebene\""));
            Assert.Equal(!before, Iras.Instance.ShowFAT);
            Assert.Equal(!before, Settings.ShowFAT);
            // Only the key name must appear in settings.json; its stored value is not checked
            // here.
            Assert.Contains("ShowFAT", File.ReadAllText(Path.Combine(m_app.DataDir, "settings.json")));
            m_app.Do("tap " + m_app.NumberAfter(screen, "label \"FAT als Standardebene\""));
            Assert.Equal(before, Iras.Instance.ShowFAT);

            m_app.Do("tap Lizenzen");
            screen = m_app.Do("screen");
            Assert.Contains("Xamarin.Forms", screen);
            Assert.Contains("MIT", screen);
            // Two backs: one leaves the licence list, one leaves the settings page.
            m_app.Do("back");
            m_app.Do("back");
            Assert.StartsWith("page: IRASMainPage", m_app.Do("screen"));
        }

        /// <summary>Help overlays show as boxes.</summary>
        private static int Boxes(string screen)
        {
            // Each match of "] box" counts one, so a screen text with three such lines gives 3.
            return System.Text.RegularExpressions.Regex.Matches(screen, @"\] box").Count;
        }

        [Fact]
        public void HelpModeSpeaksTheInlineTextAndEndsAfterOneExplanation()
        {
            int boxes = Boxes(m_app.Do("screen"));
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "help.png"));
            string screen = m_app.Do("screen");
            // Help mode must add boxes; after OK the count must drop back to the starting number,
            // so one explanation ends help mode.
            Assert.True(Boxes(screen) > boxes);
            Assert.Contains("speak: Bietet diverse Einstellungen", m_app.Do("tap " + m_app.NumberAfter(screen, "image ic_action_settings.png")));
            Assert.StartsWith("popup: HelpPopup", m_app.Do("screen"));
            m_app.Do("tap OK");
            Assert.Equal(boxes, Boxes(m_app.Do("screen")));

            // Help mode is entered again to check a second target, the version text, which also
            // opens HelpPopup.
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "help.png"));
            m_app.Do("tap " + m_app.NumberAfter(m_app.Do("screen"), "IRAS basic² Version"));
            Assert.StartsWith("popup: HelpPopup", m_app.Do("screen"));
            m_app.Do("tap OK");
        }

        [Fact]
        public void DeletingAProjectRemovesIt()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "settings.png"));
            m_app.Do("tap Projekt löschen");
            m_app.Do("answer Ja");
            // Project returns null for the URL once the project is gone, and the app must be back
            // on the main page.
            m_app.WaitFor(() => ConnectionTests.Project(box.ServerUrl) == null && m_app.Do("screen").StartsWith("page: IRASMainPage"), 5);
            Assert.Null(ConnectionTests.Project(box.ServerUrl));
            Assert.StartsWith("page: IRASMainPage", m_app.Do("screen"));

            // Removing a project other than the selected one leaves the selection where it is.
            using var wbBox = m_app.StartBox(wartungsbox: true);
            // After this add the wait expects three projects; children[1] is read below, so at
            // least two must be of type WartungsBoxProj.
            ConnectionTests.AddProject(m_app, wbBox.ServerUrl, "admin", "admin", boxType: "IRAS Wartungsbox");
            m_app.WaitFor(() => Iras.Instance.GetProjects().Count == 3);
            var children = Iras.Instance.GetProjects().Where(p => p.ProjectType == IrasProject.ProjectType_e.WartungsBoxProj).ToList();
            // The second child is selected and the first one removed, so the selection must stay
            // on the second.
            m_app.Select(children[1]);
            m_app.WaitFor(() => Iras.Instance.ActiveProject == children[1], 5);
            // RemoveProject runs on the device looper and its task is discarded; the wait that
            // follows checks that removal finished.
            AndroidHost.Device.Current.Looper.Run(() => { _ = Iras.Instance.RemoveProject(children[0]); });
            m_app.WaitFor(() => !Iras.Instance.GetProjects().Contains(children[0]), 5);
            Assert.Same(children[1], Iras.Instance.ActiveProject);
        }

        [Fact]
        public void AlwaysPollingWarnsWhenSwitchedButNotWhenItsSettingsAreReopened()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "settings.png"));
            // The switch number is kept for the switch-on check after the settings page is
            // reopened.
            int allwaysPoll = m_app.NumberAfter(m_app.Do("screen"), "label \"Bei geöffneter App immer pollen\"");
            // Switching it on must show the warning, which the next line answers.
            Assert.Contains("ständig abgefragt", m_app.Do("tap " + allwaysPoll));
            m_app.Do("answer OK");
            m_app.Do("tap Speichern");
            // Saving brings up a second dialog, waited for up to 10 and answered with OK.
            m_app.WaitFor(() => StandIn.DeviceDialogs.Top != null, 10);
            m_app.Do("answer OK");
            // Done only when the main page is back and the project's UserSettings hold
            // AllwaysPolling.
            m_app.WaitFor(() => m_app.Do("screen").StartsWith("page: IRASMainPage") && ConnectionTests.Project(box.ServerUrl).UserSettings.AllwaysPolling, 10);

            // The tap output and the wait output are joined, so an alert printed during either one
            // is caught.
            string opened = m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "settings.png")) + m_app.Do("wait 1");
            Assert.DoesNotContain("alert:", opened);
            Assert.Null(StandIn.DeviceDialogs.Top);
            Assert.Contains("[" + allwaysPoll + "] switch on", m_app.Do("screen"));
            m_app.Do("tap Abbrechen");
        }

        [Fact]
        public void NewProjectPageTakesTheAddressOfADiscoveredBox()
        {
            // Starts with no projects; beacon: true makes the box one the new-project page can
            // find.
            m_app.RemoveAllProjects();
            using var box = m_app.StartBox(beacon: true);
            m_app.Do("tap Projekt hinzufügen");
            m_app.Do("tap IRAS ServerBox");
            m_app.WaitFor(() => StandIn.DeviceDialogs.Top != null, 15);
            // The found box's address must appear in the dialog, and answering Ja must put it into
            // the entry.
            Assert.Contains("127.0.0.1", StandIn.DeviceDialogs.Top.Message);
            m_app.Do("answer Ja");
            Assert.Contains("entry \"127.0.0.1\"", m_app.Do("screen"));
            m_app.Do("back");
        }

        [Fact]
        public void OpenInBrowserTakesTheTypedServerAndOpensNothingWithoutOne()
        {
            m_app.Do("tap Projekt hinzufügen");
            m_app.Do("tap IRAS ServerBox");
            // With no server typed, the button must print neither a crash nor an open.
            string printed = m_app.Do("tap Projekt im Browser öffnen");
            Assert.DoesNotContain("crash:", printed);
            Assert.DoesNotContain("open:", printed);
            m_app.Do("type " + m_app.Number(m_app.Do("screen"), "^entry", 0) + " example.org");
            Assert.Contains("open: http://example.org", m_app.Do("tap Projekt im Browser öffnen"));
            m_app.Do("back");
        }
    }
}
