using System.Linq;
using System.Threading.Tasks;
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
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap Revision");
            m_app.Do("tap Neue Wartung");
            m_app.Do("answer Ja");
            // The condition needs both the API's Running state and the screen text, so the
            // assertion below reads a screen that already shows the round.
            m_app.WaitFor(() => project.Api.GetRevisionState() == RevisionState.Running && m_app.Do("screen").Contains("Wartung läuft"));
            Assert.Contains("Wartung läuft", m_app.Do("screen"));

            // The console arguments 1 12 3 are expected back on the screen as "1-12/3".
            box.Console("alarm 1 12 3");
            m_app.WaitFor(() => m_app.Do("screen").Contains("1-12/3"));
            string screen = m_app.Do("screen");
            Assert.Contains("1-12/3", screen);

            // The tap targets the number that Number returns for stop.png in the current screen
            // text.
            m_app.Do("tap " + m_app.Number(screen, "stop.png"));
            m_app.Do("answer Ja");
            m_app.WaitFor(() => project.Api.GetRevisionState() == RevisionState.Finished);
            Assert.Equal(RevisionState.Finished, project.Api.GetRevisionState());

            // After going back, the archive must hold exactly one entry, and the screen must name
            // it "Neue Wartung".
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "arrowhead_left.png"));
            m_app.WaitFor(() => project.Api.ObservableRevisionHistoryElements.Collection.Count > 0, 5);
            Assert.Single(project.Api.ObservableRevisionHistoryElements.Collection);
            Assert.Contains("Neue Wartung", m_app.Do("screen"));
        }

        /// <summary>Starts a new round from the archive; returns the project.</summary>
        private IrasProject StartRound(ServerBoxInstance box)
        {
            // The final wait also needs white_list.png on screen, which ChecklistKeepsWhatWasSaved
            // taps right after.
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            m_app.Do("tap Revision");
            m_app.Do("tap Neue Wartung");
            m_app.Do("answer Ja");
            m_app.WaitFor(() => project.Api.GetRevisionState() == RevisionState.Running && m_app.Do("screen").Contains("white_list.png"));
            return project;
        }

        [Fact]
        public void FoxTagSendMarksTheItemsAlreadyListed()
        {
            using var box = m_app.StartBox();
            StartRound(box);
            box.Console("alarm 1 12 3");
            // Matching the full label text finds the item's own entry rather than any other
            // occurrence of the address.
            m_app.WaitFor(() => m_app.Do("screen").Contains("label \"1-12/3\""));
            // The status bar shows a FoxTag icon of its own; the item's icons follow its address.
            // While the list reloads, the item is briefly gone.
            System.Func<string> item = () => { string s = m_app.Do("screen"); int at = s.IndexOf("label \"1-12/3\""); return at < 0 ? "" : s.Substring(at); };
            Assert.DoesNotContain("foxtag_check.png", item());
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "foxtag.png"));
            m_app.Do("answer Ja");
            // The wait also needs "busy" gone from the screen, so the checks below see a finished
            // send.
            m_app.WaitFor(() => item().Contains("foxtag_check.png") && !m_app.Do("screen").Contains("busy"), 10);
            Assert.Contains("foxtag_check.png", item());
            // The send is over: the button leaves busy and offers a resend.
            Assert.DoesNotContain("busy", m_app.Do("screen"));
            // A second tap on the FoxTag button must return text asking to send again; the next
            // line answers it with Abbrechen.
            Assert.Contains("erneut zu Foxtag", m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "foxtag.png")));
            m_app.Do("answer Abbrechen");
        }

        [Fact]
        public void ChecklistKeepsWhatWasSaved()
        {
            using var box = m_app.StartBox();
            StartRound(box);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "white_list.png"));
            m_app.WaitFor(() => m_app.Do("screen").StartsWith("page: PrueflistenPage"), 5);
            string screen = m_app.Do("screen");
            // The screen captured before typing is reused for the diskette tap, so both numbers
            // come from one dump.
            m_app.Do("type " + m_app.Number(screen, "^editor", 0) + " Melder verschmutzt");
            m_app.Do("tap " + m_app.Number(screen, "diskette.png"));
            // Saving returns to IRASMainPage; opening the list again then shows whether the text
            // was kept.
            m_app.WaitFor(() => m_app.Do("screen").StartsWith("page: IRASMainPage"), 5);

            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "white_list.png"));
            m_app.WaitFor(() => m_app.Do("screen").Contains("Melder verschmutzt"), 5);
            // Requires the text inside an editor element, not just anywhere on the page.
            Assert.Contains("editor \"Melder verschmutzt\"", m_app.Do("screen"));
            // Leaves the checklist page again.
            m_app.Do("back");
        }

        [Fact]
        public async Task NoteOnAGroupIsStoredAndMarked()
        {
            using var box = m_app.StartBox();
            var project = StartRound(box);
            m_app.WaitFor(() => m_app.Do("screen").Contains("label \"Eingangshalle EG\""), 5);
            string screen = m_app.Do("screen");
            // The group is opened by tapping the number that follows its label in the screen text.
            m_app.Do("tap " + m_app.NumberAfter(screen, "label \"Eingangshalle EG\""));
            m_app.WaitFor(() => m_app.Do("screen").Contains("label \"Notiz\""), 5);
            m_app.Do("wait 2"); // the editor loads the stored note first
            screen = m_app.Do("screen");
            m_app.Do("type " + m_app.NumberAfter(screen, "label \"Notiz\"") + " Melder fehlt");
            m_app.Do("tap " + m_app.Number(screen, "diskette.png"));
            // WaitFor takes a synchronous condition, so each poll blocks on Result; the note is
            // expected under gruppe 1 with the typed text.
            m_app.WaitFor(() => project.Api.GetNotesRequest(project.Api.RevisionPollID).Result.Any(n => n.gruppe == 1 && n.text == "Melder fehlt"), 10);
            // Fetches the notes once more for the assertion after the wait has seen them.
            var notes = await project.Api.GetNotesRequest(project.Api.RevisionPollID);
            Assert.Contains(notes, n => n.gruppe == 1 && n.text == "Melder fehlt");

            // The overview marks the group with the note icon at its next refresh.
            m_app.WaitFor(() => m_app.Do("screen").Contains("ic_action_about_dark.png"), 20);
            Assert.Contains("ic_action_about_dark.png", m_app.Do("screen"));
        }

        [Fact]
        public void TestModeIsLockedByTheLicence()
        {
            // wartungsbox: true starts the box variant that this test's licence checks rely on.
            using var box = m_app.StartBox(wartungsbox: true);
            StartRound(box);
            m_app.WaitFor(() => m_app.Do("screen").Contains("label \"Eingangshalle EG\""), 5);
            string screen = m_app.Do("screen");
            // The box refuses the "Bed" write right: no range test, and the group's test-mode switch takes no input.
            Assert.DoesNotContain("operatormulti.png", screen);
            m_app.Do("tap " + m_app.NumberAfter(screen, "label \"Eingangshalle EG\""));
            m_app.WaitFor(() => m_app.Do("screen").Contains("label \"Testbetrieb der Gruppe\""), 5);
            m_app.Do("wait 2"); // the editor applies the licence once the stored note is loaded
            // The test-mode switch is the editor's last one.
            Assert.Contains("is disabled", m_app.Do("tap " + m_app.LastNumber(m_app.Do("screen"), "^switch")));
        }
    }
}
