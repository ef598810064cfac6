using System;
using System.IO;
using System.Threading.Tasks;
using NoRA.Model;
using ServerBoxStandIn;
using Xunit;
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon.ServerBox;

namespace XamarinTest.Tests
{
    /// <summary>The panel's operations: the licence gate, and what the sender does behind it.</summary>
    [Collection("App")]
    public class NoraTests
    {
        private readonly AppFixture m_app;

        public NoraTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void PanelIconShowsTheFireOnTheDisplayAndWartungClosesIt()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Console("alarm 1 12 3");
            m_app.WaitFor(() => project.RedOn);
            m_app.Do("tap " + m_app.Number(m_app.Do("screen"), "nora.png"));
            m_app.WaitFor(() => m_app.Do("screen").Contains("Lager Keller"), 5);
            string screen = m_app.Do("screen");
            Assert.StartsWith("page: MainPage", screen);
            Assert.Contains("Brand: GRUPPEN: 1; EREIGNISSE: 1", screen);
            Assert.Contains("Brand 12/3 Lager Keller Heizraum", screen);

            m_app.Do("tap " + m_app.Number(screen, "Wartung"));
            m_app.WaitFor(() => m_app.Do("screen").StartsWith("page: IRASMainPage"), 5);
            Assert.StartsWith("page: IRASMainPage", m_app.Do("screen"));
        }

        [Fact]
        public void DisplayLabelFitsItsFontToALineCountFromABindingAndTakesBlankText()
        {
            var label = new XFControls.AutoSizeLabel { Text = "Hello" };
            label.Layout(new Xamarin.Forms.Rectangle(0, 0, 200, 60));
            double oneLine = label.PreferredFontSize;
            // A binding or style sets the property, not the CLR setter.
            label.SetValue(XFControls.AutoSizeLabel.LineCountProperty, 2);
            Assert.True(label.PreferredFontSize < oneLine);
            label.Text = "\r\n";
            Assert.True(double.IsNaN(label.PreferredFontSize));
        }

        [Fact]
        public async Task OperationsStayLockedWithoutLicenceAndTheSenderSwitchesEachGroupOfTheRange()
        {
            using var box = m_app.StartBox();
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);

            // The box refuses the NF3x/5x write right: the panel offers no operation.
            Assert.False(new NotifierBmzModel(project.Api).BedienungMoeglich);

            // Behind the gate: one disablement per group of the range 1..2.
            var bedienung = new Bedienung { Befehl = Bedienung.Command.BEF_ABSCHALTEN };
            bedienung.Bereich.From = new EreignisObject(1, 1, 0, DeviceType.DEV_GRUPPE);
            bedienung.Bereich.To = new EreignisObject(1, 2, 0, DeviceType.DEV_GRUPPE);
            Assert.True(await new BedienungSender(project.Api).Send(bedienung));
            string events = box.Console("events");
            Assert.Contains("Gruppe 1 ", events + " ");
            Assert.Contains("Gruppe 2 ", events + " ");

            // A group the panel lacks is refused.
            bedienung.Bereich.From = bedienung.Bereich.To = new EreignisObject(1, 55, 0, DeviceType.DEV_GRUPPE);
            Assert.False(await new BedienungSender(project.Api).Send(bedienung));
        }

        [Fact]
        public void PanelAppStartsOnItsActivityAndConnectsAProjectAddedOnItsPage()
        {
            using var box = m_app.StartBox();
            // The panel app is its own program: the device stand-in started as the README starts it.
            string data = Path.Combine(m_app.DataDir, "nora");
            string output = AppFixture.RunDevice(data, "NoRA.Droid.NoraActivity", "tap Hinzufügen\nwait 1\ntype 3 " + box.ServerUrl + "\ntype 4 admin\ntype 5 admin\ntap OK\nwait 6\nscreen\n");

            Assert.Contains("activity: NoraActivity created", output);
            string page = output.Substring(output.LastIndexOf("page: MainPage"));
            Assert.Contains("label \"Verbunden\"", page);
            // The selected project's overview was loaded (and cached): the panel's group and detector lists.
            using var db = new SQLite.SQLiteConnection(Path.Combine(data, "data", "sylelia.iras.basic", "files", "Irasdb.db3"));
            Assert.True(db.ExecuteScalar<int>("SELECT COUNT(*) FROM OverviewElements") > 0);
        }
    }
}
