// Stand-in seam: what the simulated Android device shows or does is printed here, one line each
// with a prefix (the AndroidHost console program replaces Sink and DataDir).
using System;

namespace StandIn
{
    public static class DeviceOutput
    {
        /// <summary>Receives (prefix, text); prints to the console unless a host replaces it.</summary>
        public static Action<string, string> Sink = (prefix, text) => Console.WriteLine(prefix + ": " + text);

        /// <summary>The device's data folder (app-private files, settings, database).</summary>
        public static string DataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "androiddevice");

        public static void Print(string prefix, string text)
        {
            Sink?.Invoke(prefix, text);
        }
    }
}
