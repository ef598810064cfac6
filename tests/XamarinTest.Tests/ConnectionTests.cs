/*
 * Checks the connection to a box from adding a project through the screens to the project's state
 * flags (GreenOn, RedOn, LoginIncorrect, Api.IsTrustFailure), plus the maintenance box case.
 * AddProject is also used by the other test classes. It removes all projects, fills the add
 * dialog, answers the alerts that follow the save, and returns the project looked up by its server
 * URL through Project. Each test starts its own box with the options it needs (https, wartungsbox)
 * and waits on the flags rather than on fixed delays.
 */
using System.Linq;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;

namespace XamarinTest.Tests
{
    /// <summary>The ServerBox connection from the app start: settings page → IrasProject → ServerBoxApi → RequestEvents.</summary>
    [Collection("App")]
    public class ConnectionTests
    {
        private readonly AppFixture m_app;

        public ConnectionTests(AppFixture app)
        {
            m_app = app;
        }

        /// <summary>
        /// Returns the first project whose saved ServerUrl equals serverUrl exactly, or null when
        /// there is none.
        /// </summary>
        internal static IrasProject Project(string serverUrl)
        {
            return Iras.Instance.GetProjects().FirstOrDefault(p => p.UserSettings.ServerUrl == serverUrl);
        }

        /// <summary>Adds a project the way the user does: drawer "+", box type, fields, save; back on the main page.</summary>
        internal static IrasProject AddProject(AppFixture app, string serverUrl, string user, string password, bool https = false, bool acceptUnknown = false, int waitSeconds = 20, string boxType = "IRAS ServerBox")
        {
            // With every project removed first, the URL lookup at the end can only find the
            // project added here.
            app.RemoveAllProjects();
            // A dialog left open by an earlier test would otherwise swallow the taps below.
            StandIn.DeviceDialogs.Top?.Cancel();
            app.Do("tap Projekt hinzufügen");
            app.Do("tap " + boxType);
            // The screen is read once. Entries 0, 1 and 2 are taken in screen order as URL, user
            // and password, and switches 0 and 1 as HTTPS and accepting unknown certificates.
            string screen = app.Do("screen");
            app.Do("type " + app.Number(screen, "^entry", 0) + " " + serverUrl);
            app.Do("type " + app.Number(screen, "^entry", 1) + " " + user);
            app.Do("type " + app.Number(screen, "^entry", 2) + " " + password);
            if (https)
                app.Do("tap " + app.Number(screen, "^switch", 0));
            if (acceptUnknown)
            {
                app.Do("tap " + app.Number(screen, "^switch", 1));
                // Turning on acceptance of unknown certificates raises a confirmation that needs
                // OK.
                app.Do("answer OK");
            }
            app.Do("tap Speichern");
            // "Projekt gespeichert", then the wait for the push registration (or a login alert).
            for (int round = 0; round < 3; round++)
            {
                // Each round waits until either an alert is up or the project exists with no popup
                // left. An open alert is answered with its first button and the wait repeats, up
                // to three rounds, so a save message followed by a login alert both get dismissed.
                app.WaitFor(() => StandIn.DeviceDialogs.Top != null || (Project(serverUrl) != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0), waitSeconds);
                if (StandIn.DeviceDialogs.Top == null)
                    break;
                app.Do("answer " + StandIn.DeviceDialogs.Top.Buttons.First());
            }
            // A popup still open after the rounds is closed through its Abbrechen element.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                app.Do("tap " + app.Number(app.Do("screen"), "Abbrechen"));
            app.WaitFor(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0, 5);
            // When the save leaves the settings page showing, back returns to the main page, where
            // the callers' taps expect to be.
            if (app.Do("screen").StartsWith("page: ProjectSettingsPage"))
                app.Do("back");
            // May be null if the save did not create a project, which is why callers assert
            // NotNull.
            return Project(serverUrl);
        }

        [Fact]
        public void SavedProjectLogsInAndShowsTheBoxLayers()
        {
            using var box = m_app.StartBox();
            var project = AddProject(m_app, box.ServerUrl, "admin", "admin");
            Assert.NotNull(project);
            m_app.WaitFor(() => project.GreenOn);
            Assert.True(project.IsConnected);
            Assert.False(project.RedOn);
            Assert.Contains("Brand", m_app.Do("screen"));
        }

        [Fact]
        public void AlarmAtThePanelReachesTheEventsAndANotification()
        {
            using var box = m_app.StartBox();
            var project = AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            // WaitFor's printed output is kept so the notification line can be searched later.
            // Group 12, detector 3 are those of the console command "alarm 1 12 3".
            string printed = m_app.WaitFor(() => project.Api.GetCurrentEvents().Values.SelectMany(l => l).Any(e => e.Gruppe == 12 && e.Melder == 3));
            Assert.Contains(project.Api.GetCurrentEvents().Values.SelectMany(l => l), e => e.Gruppe == 12 && e.Melder == 3);
            m_app.WaitFor(() => project.RedOn);
            Assert.True(project.RedOn);
            // One more second of output catches a notification printed after RedOn turned on.
            printed += m_app.Do("wait 1");
            Assert.Contains("notification:", printed);
        }

        [Fact]
        public void WrongPasswordShowsLoginIncorrect()
        {
            using var box = m_app.StartBox();
            // The project is still saved with the wrong password, so it can be found and its flags
            // checked.
            var project = AddProject(m_app, box.ServerUrl, "admin", "falsch");
            Assert.NotNull(project);
            m_app.WaitFor(() => project.LoginIncorrect);
            Assert.True(project.LoginIncorrect);
            Assert.False(project.IsConnected);
            // No box features without a login, so the status bar shows no FoxTag icon.
            Assert.DoesNotContain("foxtag", m_app.Do("screen"));
        }

        [Fact]
        public void SelfSignedHttpsConnectsOnlyWithTheSwitch()
        {
            using var refused = m_app.StartBox(https: true);
            // waitSeconds 5 shortens AddProject's wait for this project.
            var strict = AddProject(m_app, refused.ServerUrl, "admin", "admin", https: true, waitSeconds: 5);
            // Without the switch the self-signed certificate is refused, which the API reports
            // through IsTrustFailure.
            m_app.WaitFor(() => strict.Api.IsTrustFailure, 10);
            Assert.False(strict.IsConnected);

            // A second box for the lenient project. AddProject removes the strict project before
            // adding this one.
            using var accepted = m_app.StartBox(https: true);
            var lenient = AddProject(m_app, accepted.ServerUrl, "admin", "admin", https: true, acceptUnknown: true);
            m_app.WaitFor(() => lenient.GreenOn);
            Assert.True(lenient.IsConnected);
        }

        [Fact]
        public void MaintenanceBoxBringsItsProjectsUnderIt()
        {
            using var box = m_app.StartBox(wartungsbox: true);
            var wb = AddProject(m_app, box.ServerUrl, "admin", "admin", boxType: "IRAS Wartungsbox");
            // The maintenance box's own project plus the two it brings make three.
            m_app.WaitFor(() => Iras.Instance.GetProjects().Count == 3);
            var children = Iras.Instance.GetProjects().Where(p => p.ProjectType == IrasProject.ProjectType_e.WartungsBoxProj).ToList();
            Assert.Equal(2, children.Count);
            // Every child points back to the box through PartentUniqueID.
            Assert.All(children, c => Assert.Equal(wb.UserSettings.UniqueID, c.UserSettings.PartentUniqueID));

            // A tap on the selected box opens it (the first selects it): its projects follow it in the drawer.
            for (int tap = 0; tap < 2 && !m_app.Do("screen").Contains("list (3 items)"); tap++)
                m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "^item"));
            string drawer = m_app.Do("screen");
            Assert.Contains("list (3 items)", drawer);
            // The box label must come before both child labels, so the children are listed under
            // it. For example, indexes 40, 90 and 130 pass, while a child at 20 fails.
            int box_ = drawer.IndexOf("WB Stand-in");
            Assert.True(box_ >= 0 && box_ < drawer.IndexOf("label \"" + children[0].UserSettings.ProjectName + "\""), drawer);
            Assert.True(box_ < drawer.IndexOf("label \"" + children[1].UserSettings.ProjectName + "\""));
        }
    }
}
