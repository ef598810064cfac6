// The device host's commands, for Program and for tests that drive the app in-process:
//   AndroidHost.Device.Boot(dataDir, "1280x800", "Tablet");
//   AndroidHost.Device.Launch(null);            // the MainLauncher activity
//   string text = AndroidHost.Device.Execute("screen");
// Execute returns what was printed while the command ran (for "wait", while the device ran).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Messaging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using StandIn;

namespace AndroidHost
{
    public static class Device
    {
        /// <summary>How long a command may wait for the main thread before the host reports it blocked.</summary>
        private const int MainThreadTimeout = 30000;

        private static readonly object s_lock = new object();
        private static StringBuilder s_capture;

        /// <summary>Also write every printed line to the console (the console host does).</summary>
        public static bool Echo { get; set; }

        /// <summary>Echo the app's log lines ("log:") too; Execute always returns them.</summary>
        public static bool EchoLog { get; set; }

        public static AndroidDevice Current { get; private set; }

        /// <summary>
        /// Boots the device for the app (assembly XamarinTest) with the manifest next to this
        /// program. size is in pixels ("1280x800"); a Tablet has density 1, a Phone 2.
        /// </summary>
        public static void Boot(string dataDir, string size, string idiom, string language = "de")
        {
            string[] pixels = size.Split('x');
            DeviceOutput.Sink = Print;
            Current = AndroidDevice.Boot(dataDir, Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"),
                int.Parse(pixels[0]), int.Parse(pixels[1]), idiom == "Phone" ? 2f : 1f, idiom, language,
                new[] { Assembly.Load("XamarinTest") });
        }

        /// <summary>Starts the activity (null: the one with MainLauncher = true): OnCreate(null), OnResume().</summary>
        public static Android.App.Activity Launch(Type activity)
        {
            Android.App.Activity launched = Current.Looper.Run(() => Current.Launch(activity ?? Current.FindLauncherActivity()));
            OnMain(() => { });
            return launched;
        }

        /// <summary>Runs one command line and returns what was printed meanwhile.</summary>
        public static string Execute(string commandLine)
        {
            lock (s_lock)
            {
                s_capture = new StringBuilder();
            }
            try
            {
                Run(commandLine.Trim());
            }
            catch (TimeoutException)
            {
                Print("anr", "the main thread did not answer within " + MainThreadTimeout / 1000 + " s");
            }
            catch (Exception e)
            {
                Print("error", e.Message);
            }
            lock (s_lock)
            {
                string text = s_capture.ToString();
                s_capture = null;
                return text;
            }
        }

        private static void Run(string commandLine)
        {
            string[] words = commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            string rest = commandLine.Substring(words[0].Length).Trim();
            // The host checks the command on the main thread (a mistake is an "error:"), then posts
            // what the user does, so that what the app throws there is a crash, as on the device.
            switch (words[0])
            {
                case "screen":
                    OnMain(() => Screen.Capture().Lines.ForEach(l => Print(null, l)));
                    return;
                case "tap":
                {
                    Action tap = null;
                    OnMain(() => tap = Screen.Capture().Find(rest).TapAction());
                    Current.Looper.Post(tap);
                    break;
                }
                case "type":
                {
                    Action type = null;
                    OnMain(() => type = Screen.Capture().Find(words[1]).TypeAction(rest.Substring(words[1].Length).Trim()));
                    Current.Looper.Post(type);
                    break;
                }
                case "sign":
                {
                    Action sign = null;
                    OnMain(() => sign = Screen.Capture().Find(rest).SignAction());
                    Current.Looper.Post(sign);
                    break;
                }
                case "picture":
                {
                    byte[] png = null;
                    OnMain(() => png = Screen.Capture().Find(words[1]).Picture());
                    string file = Path.GetFullPath(rest.Substring(words[1].Length).Trim());
                    File.WriteAllBytes(file, png);
                    Print(null, "wrote " + file);
                    return;
                }
                case "answer":
                {
                    DeviceDialog dialog = DeviceDialogs.Top ?? throw new InvalidOperationException("no alert is open");
                    if (!dialog.Buttons.Contains(rest, StringComparer.OrdinalIgnoreCase))
                        throw new InvalidOperationException("the alert has no button " + rest);
                    Current.Looper.Post(() => dialog.Answer(rest));
                    break;
                }
                case "back":
                    Current.Looper.Post(Back);
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                    return;
                case "pause":
                    Current.Looper.Post(Current.Pause);
                    break;
                case "resume":
                    Current.Looper.Post(Current.Resume);
                    break;
                case "broadcast":
                {
                    Dictionary<string, string> extras = KeyValues(words.Skip(2));
                    extras.Remove("data", out string data);
                    Current.Looper.Post(() => Current.SendBroadcast(words[1], data, extras));
                    break;
                }
                case "push":
                    Push(KeyValues(words.Skip(1)));
                    break;
                case "notifications":
                {
                    IReadOnlyList<PostedNotification> list = Current.Notifications;
                    for (int i = 0; i < list.Count; i++)
                        Print(null, "[" + (i + 1) + "] " + list[i].Id + " " + list[i].Title + " – " + list[i].Text);
                    if (list.Count == 0)
                        Print(null, "(no notifications)");
                    return;
                }
                case "opennotification":
                {
                    IReadOnlyList<PostedNotification> list = Current.Notifications;
                    int n = int.Parse(words[1]);
                    if (n < 1 || n > list.Count)
                        throw new InvalidOperationException("no notification " + n);
                    PostedNotification notification = list[n - 1];
                    Current.Looper.Post(() => Current.OpenNotification(notification));
                    break;
                }
                default:
                    throw new InvalidOperationException("unknown command " + words[0]);
            }
            // The command, and what it posted to the main thread, runs before the command counts as done.
            OnMain(() => { });
        }

        /// <summary>The back key goes to the open alert, else the top popup, else the activity.</summary>
        private static void Back()
        {
            if (DeviceDialogs.Top != null)
            {
                DeviceDialogs.Top.Cancel();
                return;
            }
            IReadOnlyList<PopupPage> popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
                return;
            }
            Current.TopActivity?.OnBackPressed();
        }

        /// <summary>A data message, handed over on a worker thread as Firebase does.</summary>
        private static void Push(Dictionary<string, string> data)
        {
            Type type = Current.AppAssemblies.SelectMany(a => a.GetTypes())
                .First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            FirebaseMessagingService service = null;
            OnMain(() => service = (FirebaseMessagingService)(object)Current.GetService(type));
            Task delivery = Task.Run(() => service.OnMessageReceived(new RemoteMessage("host", data)));
            try
            {
                if (!delivery.Wait(MainThreadTimeout))
                    throw new TimeoutException();
            }
            catch (AggregateException e)
            {
                Current.Crash(e.InnerException);
            }
        }

        /// <summary>"k=v" words; a word without '=' continues the value before it ("text=Feuer Gruppe 1").</summary>
        private static Dictionary<string, string> KeyValues(IEnumerable<string> words)
        {
            var values = new Dictionary<string, string>();
            string key = null;
            foreach (string word in words)
            {
                string[] kv = word.Split('=', 2);
                if (kv.Length == 2)
                {
                    key = kv[0];
                    values[key] = kv[1];
                }
                else if (key != null)
                {
                    values[key] += " " + word;
                }
            }
            return values;
        }

        private static void OnMain(Action action)
        {
            Current.Looper.Run(action, MainThreadTimeout);
        }

        /// <summary>Every line the device prints comes here ("prefix: text", or a plain line).</summary>
        private static void Print(string prefix, string text)
        {
            string line = prefix == null ? text : prefix + ": " + text;
            lock (s_lock)
            {
                bool shown = EchoLog || prefix != "log";
                if (shown)
                    s_capture?.AppendLine(line);
                if (Echo && shown)
                    Console.WriteLine(line);
            }
        }
    }
}
