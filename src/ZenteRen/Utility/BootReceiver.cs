/*
 * Starts the background service after the device finishes booting, but only when the Autostart
 * setting is on. The numbered console lines mark which branch was reached.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using ZenteRen.BackgroundService;
using System;

namespace ZenteRen.Utility
{
    /// <summary>
    /// Receiver zum Starten des Hintergrunddienstes nach dem Systemstart
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new string[] { Intent.ActionBootCompleted }, Categories = new string[] { Intent.CategoryDefault })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 1");
            // The action is checked again here, so any other broadcast that reaches the receiver
            // does nothing.
            if (intent.Action != null && intent.Action == Intent.ActionBootCompleted)
            {
                IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 2");
                if (XamarinTest.Settings.Autostart)
                {
                    IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 3");
                    Intent background = new Intent(context, typeof(IrasBackgroundService));

                    IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 4");
                    // From Android 8.0 (API 26) a service started while the app is in the
                    // background must be started as a foreground service; older versions use
                    // StartService.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 5");
                        context.StartForegroundService(background);
                    }
                    else
                    {
                        IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine("OnReceiveBootReceiver 6");
                        context.StartService(background);
                    }
                }
            }
        }
    }
}
