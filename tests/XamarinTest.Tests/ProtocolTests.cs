/*
 * Checks in the shared "App" collection how Json.ConvertAndValidate sorts replies into valid and
 * invalid, and how a project's IsConnected and GreenOn flags follow its box going away and coming
 * back on the same port.
 */
using ServerBoxStandIn;
using Xunit;
using ZenteRen;
using ZenteRen.Api;

namespace XamarinTest.Tests
{
    /// <summary>The rules the event engine rests on: which replies count, and a lost box.</summary>
    [Collection("App")]
    public class ProtocolTests
    {
        private readonly AppFixture m_app;

        public ProtocolTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void RepliesWithoutDataCountAsFailures()
        {
            // Empty, null, plain error text, an empty array, a timeout message and cut-off JSON
            // must each leave valid false; the converted value is ignored.
            foreach (string reply in new[] { "", null, "No read rights", "[]", "Timeout (8500 ms)", "{\"ServerConnection\":" })
            {
                Json.ConvertAndValidate<JsonAPIRequestData>(reply, out bool valid);
                Assert.False(valid, "reply: " + reply);
            }

            // An event text that mentions a timeout is data.
            var data = Json.ConvertAndValidate<JsonAPIRequestData>("{\"ServerConnection\":1,\"isNewEventAndPresentCheck\":{\"isNewEvent\":[{\"id\":7,\"name\":\"Timeout Lüftung\"}]}}", out bool ok);
            Assert.True(ok);
            Assert.Equal(1, data.ServerConnection);
            Assert.Equal("Timeout Lüftung", data.isNewEventAndPresentCheck.isNewEvent[0].name);
        }

        [Fact]
        public void LostBoxTurnsTheLampOffAndTheAppLogsInAgainWhenItIsBack()
        {
            var box = m_app.StartBox();
            // The port is read before Stop so the second host listens where the project already
            // points.
            int port = box.Port;
            var project = ConnectionTests.AddProject(m_app, box.ServerUrl, "admin", "admin");
            m_app.WaitFor(() => project.GreenOn);
            box.Stop();
            // This wait and the reconnect wait pass 40 to WaitFor, more than any other wait in
            // these tests.
            m_app.WaitFor(() => !project.IsConnected, 40);
            Assert.False(project.IsConnected);

            using var again = ServerBoxHost.Start(port);
            m_app.WaitFor(() => project.IsConnected && project.GreenOn, 40);
            Assert.True(project.GreenOn);
        }
    }
}
