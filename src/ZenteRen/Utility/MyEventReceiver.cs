using Android.Content;
using Android.App;
using Android.OS;
using ZenteRen.BackgroundService;
using System;

namespace ZenteRen.Utility
{
	/// <summary>
	/// Braodcast receiver to receive 'package replace' event. From Android 8.0 on only the
	/// explicit MY_PACKAGE_REPLACED (sent to the updated app alone) reaches a declared receiver.
	/// </summary>
	[BroadcastReceiver]
    [IntentFilter(new[] { "android.intent.action.MY_PACKAGE_REPLACED" })]
	public class MyEventReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if ("android.intent.action.MY_PACKAGE_REPLACED".Equals(intent.Action))
			{
				// Application was updated. From Android 8.0 on a service started from the
				// background must be a foreground service (see BootReceiver).
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					context.StartForegroundService(new Intent(context, typeof(IrasBackgroundService)));
				}
				else
				{
					context.StartService(new Intent(context, typeof(IrasBackgroundService)));
				}
			}
		}
	}
}
