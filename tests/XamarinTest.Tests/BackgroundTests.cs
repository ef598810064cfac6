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
            string mac = project.UserSettings.BoxIdentifier;
            Assert.False(string.IsNullOrEmpty(mac));

            // In the foreground with the project connected, the poll shows the event: no push notification.
            Assert.DoesNotContain("Gruppe 7 Brand", m_app.Do("push BoxIdentifier=" + mac + " EventID=1 messageDisplayText=Gruppe_7_Brand"));

            m_app.Do("pause");
            try
            {
                Assert.Contains("Gruppe_7_Brand", m_app.Do("push BoxIdentifier=" + mac + " EventID=1 messageDisplayText=Gruppe_7_Brand"));
                var shade = m_app.Do("notifications").Split('\n').ToList();
                int n = shade.FindIndex(l => l.Contains("Gruppe_7_Brand")) + 1;
                Assert.True(n > 0);
                m_app.Do("opennotification " + n);
                m_app.WaitFor(() => Iras.Instance.ActiveProject == project, 5);
                Assert.Same(project, Iras.Instance.ActiveProject);
            }
            finally
            {
                m_app.Do("resume");
            }
        }
    }
}
