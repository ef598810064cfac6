/*
 * Drives the app through AppFixture's text commands to check what happens to box events when the
 * app is not in the foreground. A push sent while the app is paused shows a notification, and
 * tapping it makes the pushed project active. A boot broadcast in a separate device run polls and
 * reports the new event. A re-login after a locale change does not notify the known events again.
 * Each test starts its own box, adds a project with ConnectionTests.AddProject and waits for
 * GreenOn. App-wide state that a test changes (paused, locale) is put back in finally, because
 * every class in the "App" collection shares one AppFixture.
 */
using System.Linq;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;

namespace XamarinTest.Tests
{
    /// <summary>Push messages, their notifications and the tap that opens the project.</summary>
    [Collection("App")]
    public class BackgroundTests
    {
        private readonly AppFixture m_app;

        public BackgroundTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void PushInTheBackgroundNotifiesAndItsTapOpensTheProject()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            // Both pushes below carry this value as BoxIdentifier, so the project must already
            // have one.
            string mac = project.UserSettings.BoxIdentifier;
            Assert.False(string.IsNullOrEmpty(mac));

            // In the foreground with the project connected, the poll shows the event: no push notification.
            Assert.DoesNotContain("Gruppe 7 Brand", m_app.Do("push BoxIdentifier=" + mac + " EventID=1 messageDisplayText=Gruppe_7_Brand"));

            // The resume in finally runs even when an assertion fails, so the next test in the
            // shared fixture does not start paused.
            m_app.Do("pause");
            try
            {
                Assert.Contains("Gruppe_7_Brand", m_app.Do("push BoxIdentifier=" + mac + " EventID=1 messageDisplayText=Gruppe_7_Brand"));
                var shade = m_app.Do("notifications").Split('\n').ToList();
                // FindIndex is zero-based and gives -1 when no line matches, so adding 1 yields
                // the one-based number passed to opennotification, or 0 when the notification is
                // missing. For example, a match on the third line gives n = 3.
                int n = shade.FindIndex(l => l.Contains("Gruppe_7_Brand")) + 1;
                Assert.True(n > 0);
                m_app.Do("opennotification " + n);
                // Waits up to 5 seconds for the tap to switch the active project. Assert.Same then
                // requires the very same project instance.
                m_app.WaitFor(() => Iras.Instance.ActiveProject == project, 5);
                Assert.Same(project, Iras.Instance.ActiveProject);
            }
            finally
            {
                m_app.Do("resume");
            }
        }

        [Fact]
        public void BootWithoutTheScreenPollsAndNotifiesTheEvent()
        {
            using var box = m_app.StartBox();
            // Both RunDevice calls use this directory, so the project saved by the first run is
            // there for the boot run.
            string data = System.IO.Path.Combine(m_app.DataDir, "boot");
            // First start: a project that is always polled ("Immer abfragen"), added as the user does.
            AppFixture.RunDevice(data, "XamarinTest.Droid.MainActivity", "tap Projekt hinzufügen\ntap IRAS ServerBox\ntype 4 " + box.ServerUrl
                + "\ntype 5 admin\ntype 6 admin\ntap 18\nanswer OK\ntap Speichern\nwait 3\n");
            // The alarm is raised after the first run has ended, so it is new to the boot run.
            box.Console("alarm 1 12 3");

            // The "none" activity opens no screen, so only the boot broadcast can cause the poll
            // and the notification text.
            string output = AppFixture.RunDevice(data, "none", "broadcast android.intent.action.BOOT_COMPLETED\nwait 10\n");
            Assert.Contains("neue Ereignisse eingetroffen", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void AReconnectDoesNotNotifyTheKnownEventsAgain()
        {
            var boxOutput = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The box's output callback fills the queue while the test counts LOGIN lines in it.
            using var box = m_app.StartBox(output: boxOutput.Enqueue);
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            string printed = "";
            // At most 40 waits of 0.5 seconds, about 20 seconds in all, stopping once the
            // notification text has been printed.
            for (int i = 0; i < 40 && !printed.Contains("neue Ereignisse eingetroffen"); i++)
                printed += m_app.Do("wait 0.5");
            Assert.Contains("neue Ereignisse eingetroffen", printed);

            // The language change logs in again.
            try
            {
                printed = m_app.Do("broadcast android.intent.action.LOCALE_CHANGED locale=en");
                // The first LOGIN came from adding the project, so a second one shows the locale
                // change logged in again.
                printed += m_app.WaitFor(() => boxOutput.Count(l => l.StartsWith("LOGIN")) >= 2);
                printed += m_app.Do("wait 3");
                // After 3 more seconds there must still be exactly two logins, not a repeated
                // series.
                Assert.Equal(2, boxOutput.Count(l => l.StartsWith("LOGIN")));
                Assert.DoesNotContain(printed.Split('\n'), l => l.StartsWith("notification:") && l.Contains(project.ProjectName));
            }
            finally
            {
                // The other tests tap German texts such as "Projekt hinzufügen", so the locale
                // must go back to German.
                m_app.Do("broadcast android.intent.action.LOCALE_CHANGED locale=de");
            }
        }
    }
}
