using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ServerBoxStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XamarinTest.Tests
{
    /// <summary>
    /// One device for the whole run: the app keeps its state in singletons (Iras.Instance, the
    /// database), as on a phone. Each test starts its own ServerBox stand-in.
    /// </summary>
    public sealed class AppFixture
    {
        public string DataDir { get; }

        public AppFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "xamarintest-" + Guid.NewGuid().ToString("N"));
            AndroidHost.Device.Boot(DataDir, "1280x800", "Tablet");
            AndroidHost.Device.Launch(null);
        }

        private int m_boxes;

        /// <summary>A ServerBox stand-in with an identifier of its own, as every real box has (the app keys its caches and notifications by it).</summary>
        public ServerBoxInstance StartBox(bool https = false, bool beacon = false, bool asyncDocs = false, bool wartungsbox = false, System.Action<string> output = null)
        {
            string panel = Path.Combine(DataDir, "panel" + (++m_boxes) + ".json");
            string original = Path.Combine(Path.GetDirectoryName(typeof(ServerBoxHost).Assembly.Location), "panel.json");
            string text = File.ReadAllText(original).Replace("0011223344AA", "00112233" + m_boxes.ToString("X4"));
            if (asyncDocs)
                text = text.Replace("\"AsyncDocGeneration\": false", "\"AsyncDocGeneration\": true");
            File.WriteAllText(panel, text);
            return ServerBoxHost.Start(0, https: https, wartungsbox: wartungsbox, panelFile: panel, beacon: beacon, output: output);
        }

        /// <summary>The device stand-in started as its own program, as the README starts it; returns what it printed.</summary>
        public static string RunDevice(string dataDir, string activity, string input)
        {
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string arg in new[] { typeof(AndroidHost.Device).Assembly.Location, "--activity", activity, "--data", dataDir })
                start.ArgumentList.Add(arg);
            using var device = System.Diagnostics.Process.Start(start);
            device.StandardInput.Write(input + "quit\n");
            device.StandardInput.Close();
            string output = device.StandardOutput.ReadToEnd();
            Assert.True(device.WaitForExit(60000));
            return output;
        }

        public string Do(string command)
        {
            return AndroidHost.Device.Execute(command);
        }

        /// <summary>Waits up to the given seconds until the condition holds; returns what the device printed.</summary>
        public string WaitFor(Func<bool> condition, int seconds = 20)
        {
            string printed = "";
            for (int i = 0; i < seconds * 2 && !condition(); i++)
                printed += Do("wait 0.5");
            return printed;
        }

        /// <summary>Each test starts with no project, as the program's own removal leaves it.</summary>
        internal void RemoveAllProjects()
        {
            foreach (var project in ZenteRen.Iras.Instance.GetProjects().ToList())
                AndroidHost.Device.Current.Looper.Run(() => { _ = ZenteRen.Iras.Instance.RemoveProject(project); });
            WaitFor(() => ZenteRen.Iras.Instance.GetProjects().Count == 0, 10);
        }

        /// <summary>Brings the project to the front as a tap on its notification does.</summary>
        internal void Select(ZenteRen.IrasProject project)
        {
            AndroidHost.Device.Current.Looper.Run(() => IRASMainPage.Instance.SelectedProjectChanged(project));
            Do("wait 1");
        }

        /// <summary>The number the screen gives the first interactive element whose line matches.</summary>
        public int Number(string screen, string pattern, int skip = 0)
        {
            var hits = Numbers(screen, pattern);
            Assert.True(hits.Count > skip, "no element /" + pattern + "/ on the screen:\n" + screen);
            return hits[skip];
        }

        /// <summary>The number of the last interactive element whose line matches (the content lies after the navigation).</summary>
        public int LastNumber(string screen, string pattern)
        {
            return Number(screen, pattern, Math.Max(0, Numbers(screen, pattern).Count - 1));
        }

        private static System.Collections.Generic.List<int> Numbers(string screen, string pattern)
        {
            return screen.Split('\n').Select(l => Regex.Match(l, @"^\s*\[(\d+)\]\s+(.*)$"))
                .Where(m => m.Success && Regex.IsMatch(m.Groups[2].Value, pattern)).Select(m => int.Parse(m.Groups[1].Value)).ToList();
        }

        /// <summary>The number of the first interactive element after the line that matches (a help overlay, a switch under its label).</summary>
        public int NumberAfter(string screen, string pattern)
        {
            var lines = screen.Split('\n').ToList();
            int at = lines.FindIndex(l => Regex.IsMatch(l, pattern));
            Assert.True(at >= 0, "no line /" + pattern + "/ on the screen:\n" + screen);
            var m = lines.Skip(at + 1).Select(l => Regex.Match(l, @"^\s*\[(\d+)\]")).First(x => x.Success);
            return int.Parse(m.Groups[1].Value);
        }

    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
