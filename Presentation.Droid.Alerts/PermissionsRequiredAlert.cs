/*
 * Shows an alert saying a permission is required, and lets the user jump to this app's system
 * details screen, where permissions can be granted.
 */
using System;

namespace Presentation.Droid.Alerts
{
	public static class PermissionsRequiredAlert
	{
		public static void ShowPermissionRequiredAlert(Android.Content.Context context, string alertTitle, string alertText, string settingsButtonText, string cancelButtonText)
		{
			var alertWithButton = AlertFactory.GetAlert(context, alertTitle, alertText, settingsButtonText, cancelButtonText, null, () => LaunchAppSettings(context), null, null);
			alertWithButton.Show();
		}

		private static void LaunchAppSettings(Android.Content.Context context)
        {
			// The package scheme plus this app's package name tells the details-settings screen
			// which app to open.
			Android.Net.Uri uri = Android.Net.Uri.FromParts("package", context.PackageName, null);
			Android.Content.Intent intent = new Android.Content.Intent();
			intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
			intent.SetData(uri);
			context.StartActivity(intent);
		}
	}
}
