using Android.Content;
using Android.App;
using ZenteRen.BackgroundService;
using System;

namespace ZenteRen.Utility
{
	/// <summary>
	/// Braodcast receiver to receive 'package replace' event
	/// </summary>
	[BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionPackageReplaced }, Priority = -1000, DataScheme = "package")]
	public class MyEventReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			// This broadcast arrives for every updated package. Comparing the package name with
			// this app's name restarts the service only after this app itself was updated.
			if (Intent.ActionPackageReplaced.Equals(intent.Action) && intent.Data.SchemeSpecificPart.Equals(context.PackageName))
			{
				// Application was updated
				context.StartService(new Intent(context, typeof(IrasBackgroundService)));
			}
		}
	}
}
