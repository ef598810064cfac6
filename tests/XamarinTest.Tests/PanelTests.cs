/*
 * Opens the two panel replicas from their NavBar icons and checks their lamps and keys against the
 * box. The FAT test waits for the alarm lamp after a console alarm, reads the four LCD lines, and
 * presses the second lower key, whose command shows up in the box output. The FBF test selects the
 * project, opens the panel and presses the key under its label, then waits for the box to switch
 * the lamp on. Keys are found by scanning the screen text line by line and extracting the
 * bracketed element number.
 */
using System.Linq;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;
using ZenteRen.Api;

namespace XamarinTest.Tests
{
    /// <summary>The FAT and FBF replicas opened from their NavBar icons.</summary>
    [Collection("App")]
    public class PanelTests
    {
        private readonly AppFixture m_app;

        public PanelTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void FatShowsTheFireWithItsAlarmLampAndSilencesTheBuzzer()
        {
            var boxOutput = new System.Collections.Concurrent.ConcurrentQueue<string>();
            using var box = m_app.StartBox(output: boxOutput.Enqueue);
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            m_app.WaitFor(() => project.RedOn);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "fat.png"));
            // The tap only opens the page, so the test waits until the model's alarm lamp leaves
            // Off.
            m_app.WaitFor(() => project.FatModel.GetLedState(FatModel.FatLed.Alarm) != LedState_e.Off, 5);

            Assert.Contains("Feuerwehr-Anzeigetableau", m_app.Do("screen"));
            Assert.NotEqual(LedState_e.Off, project.FatModel.GetLedState(FatModel.FatLed.Alarm));
            Assert.Equal(LedState_e.Off, project.FatModel.GetLedState(FatModel.FatLed.Stoerung));
            // The four LCD lines are joined so the group number can be found in any of them.
            string lcd = project.FatModel.Zeile1 + project.FatModel.Zeile2 + project.FatModel.Zeile3 + project.FatModel.Zeile4;
            Assert.Contains("12", lcd);

            // The lower key pair: "Weitere Meldungen", "Summer ab" (the user may write on the FAT).
            string screen = m_app.Do("screen");
            // Starting at the fat_bot.png line, the first two round buttons are the lower key
            // pair, and the second one is "Summer ab".
            var keys = screen.Split('\n').SkipWhile(l => !l.Contains("fat_bot.png")).Where(l => l.Contains("] image button_round")).Take(2).ToList();
            // The element number sits in brackets at the start of the line, e.g. "[57] image
            // button_round" gives 57.
            m_app.Do("tap " + System.Text.RegularExpressions.Regex.Match(keys[1], @"\[(\d+)\]").Groups[1].Value);
            m_app.Do("answer Ja");
            // The queue is checked for the exact line "FAT Summer ab".
            m_app.WaitFor(() => boxOutput.Contains("FAT Summer ab"), 5);
            Assert.Contains("FAT Summer ab", boxOutput);
        }

        [Fact]
        public void FbfKeyPressSwitchesItsLampOnAtTheBox()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            // The project is selected first so the fbf icon opens its panel.
            m_app.Select(project);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "fbf.png"));
            m_app.WaitFor(() => project.FbfModel.Config != null, 5);
            m_app.Do("wait 2"); // the next poll reports the open panel to the box
            Assert.Equal(LedState_e.Off, project.FbfModel.GetLedState(FBFCellID_e.AkustischeSignaleAb));

            string screen = m_app.Do("screen");
            var lines = screen.Split('\n').ToList();
            int label = lines.FindIndex(l => l.Contains("label \"Akustische Signale ab\""));
            // The key belonging to the label is the first round button at or after the label's
            // line.
            string key = lines.Skip(label).First(l => l.Contains("] image button_round"));
            m_app.Do("tap " + System.Text.RegularExpressions.Regex.Match(key, @"\[(\d+)\]").Groups[1].Value);
            m_app.Do("answer Ja");
            // The lamp turns on only once the box has processed the key, so the test waits up to
            // 10 seconds.
            m_app.WaitFor(() => project.FbfModel.GetLedState(FBFCellID_e.AkustischeSignaleAb) == LedState_e.On, 10);
            Assert.Equal(LedState_e.On, project.FbfModel.GetLedState(FBFCellID_e.AkustischeSignaleAb));
        }
    }
}
