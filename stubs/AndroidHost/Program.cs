// The Android device stand-in: runs the app on a simulated device and takes the user's input.
//
//   dotnet run --project stubs/AndroidHost -- [--data DIR] [--size 1280x800] [--idiom Tablet|Phone]
//                                             [--lang de] [--activity CLASS] [--log]
//
// --data: the device's data folder (external storage, app files); --size: the screen in pixels
// (density 1 for a Tablet, 2 for a Phone); --lang: the system language; --activity: the activity
// to start instead of the one with MainLauncher = true ("none": no screen, e.g. to broadcast
// BOOT_COMPLETED); --log: show the app's log lines too.
// Commands, one a line on standard input:
//   screen                      the top page, popup or alert; interactive elements numbered [N]
//   tap N|TEXT                  tap element N, or the first whose text is TEXT
//   type N TEXT                 put TEXT into entry/editor N (then Completed), or a slider/date value
//   sign N                      draw a stroke on signature pad N
//   picture N FILE              write the last drawing of view N as a PNG file
//   answer BUTTON               press a button of the open alert or action sheet
//   back                        the back key
//   wait SECONDS                let the device run
//   pause | resume              the app goes to the background / comes back
//   broadcast ACTION [k=v…]     send a broadcast (key data= sets the intent's data, e.g. package:NAME)
//                               (LOCALE_CHANGED with locale=en first sets the system language)
//   push k=v…                   a push data message to the app's Firebase messaging service
//   notifications               list the notifications in the shade
//   opennotification N          tap notification N of that list
//   quit
// What the device shows or does is printed one line each with a prefix: activity:, service:,
// notification:, sound:, alert:, speak:, open:, share:, broadcast:, permission:, log:, crash:.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "androiddevice");
            string size = "1280x800";
            string idiom = "Tablet";
            string language = "de";
            string activity = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--log")
                {
                    Device.EchoLog = true;
                    continue;
                }
                string option = args[i];
                string value = ++i < args.Length ? args[i] : null;
                switch (option)
                {
                    case "--data": data = value; break;
                    case "--size": size = value; break;
                    case "--idiom": idiom = value; break;
                    case "--lang": language = value; break;
                    case "--activity": activity = value; break;
                    default:
                        Console.Error.WriteLine("unknown option " + option);
                        return 2;
                }
            }

            Device.Echo = true;
            Device.Boot(data, size, idiom, language);
            try
            {
                if (activity != "none")
                    Device.Launch(activity == null ? null : Device.Current.FindType(activity));
            }
            catch (Exception e)
            {
                Console.WriteLine("crash: " + e);
            }
            Console.Out.Flush();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Device.Execute(line);
                Console.Out.Flush();
            }
            // App threads (poll loops, timers) must not keep the process alive.
            Environment.Exit(0);
            return 0;
        }
    }
}
