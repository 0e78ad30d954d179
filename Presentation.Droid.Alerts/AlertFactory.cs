using System;
using Android.App;
using Android.Content;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Presentation.Droid.Alerts
{
    public static class AlertFactory
    {
        /// <summary>
        /// An alert with a button for each text given (a null text leaves that button out); a button
        /// runs its action, if any, and closes the alert. The caller shows it.
        /// </summary>
        public static Dialog GetAlert(Context context, string title, string message, string positiveButtonText = null,
            string neutralButtonText = null, string negativeButtonText = null, Action onPositive = null, Action onNeutral = null,
            Action onNegative = null)
        {
            var builder = new AlertDialog.Builder(context).SetTitle(title).SetMessage(message);
            if (positiveButtonText != null)
            {
                builder.SetPositiveButton(positiveButtonText, (s, e) => onPositive?.Invoke());
            }

            if (neutralButtonText != null)
            {
                builder.SetNeutralButton(neutralButtonText, (s, e) => onNeutral?.Invoke());
            }

            if (negativeButtonText != null)
            {
                builder.SetNegativeButton(negativeButtonText, (s, e) => onNegative?.Invoke());
            }

            return builder.Create();
        }
    }
}
