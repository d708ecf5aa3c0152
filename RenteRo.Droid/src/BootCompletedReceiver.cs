/*
 * Reschedules the alarm-based notification polling after a reboot on devices older than API 21. It
 * also implements IDEVICE, which gives shared code access to Android features: the push token and
 * device id, storage, toasts and snackbars, external browser and dialer intents, vibration, screen
 * size and closing the app. Most members use the application context, while the snackbar and close
 * operations act on the current activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms;

namespace RenteRo.Droid
{
    /// <summary>
    /// The filter covers normal boot, direct-boot (locked) completion and vendor quick-boot
    /// actions.
    /// </summary>
    [BroadcastReceiver(Enabled = true,
                   Exported = true,
                   DirectBootAware = true)]

    [IntentFilter(new string[]
        {
                    Intent.ActionBootCompleted,
                    Intent.ActionLockedBootCompleted,
                    "android.intent.action.QUICKBOOT_POWERON",
                    "com.htc.intent.action.QUICKBOOT_POWERON"
        })]

    public class BootCompletedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Alarms are cleared on reboot, so below API 21 the alarm must be rescheduled here. On
            // newer versions nothing happens here, because the job scheduled by NotificationJob is
            // persisted.
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                AlarmNotifyReceiver.Init();
            }
        }
    }

    public class _DEVICE : IDEVICE
    {
        public async System.Threading.Tasks.Task<string> FirebaseInstanceId_Instance_Token()
        {
            try
            {
                // Any exception from the token request is swallowed and reported as null, the same
                // result as a missing token.
                var token = await Firebase.Messaging.FirebaseMessaging.Instance.GetToken();

                if (token != null) return token.ToString();
                else return null;
            }
            catch
            {
                return null;
            }
        }

        public string UUID() => Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

        /// <summary>
        /// On Xamarin.Android, SpecialFolder.Personal maps to the app's private files directory.
        /// </summary>
        public string AppFolderPath()
            => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public void ToastLong(string message)
            => Android.Widget.Toast.MakeText(Android.App.Application.Context, message, Android.Widget.ToastLength.Long).Show();

        /// <summary>
        /// Needs a current activity from the CurrentActivity plugin. The snackbar is anchored to
        /// that activity's content root view, and duration goes straight to Snackbar.Make.
        /// </summary>
        public void SnackBar(string message, int duration)
            => Google.Android.Material.Snackbar.Snackbar.Make(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content), message, duration).Show();

        public void WebBrowserLaunch(string uri)
        {
            Android.Net.Uri webpage = Android.Net.Uri.Parse(uri);

            Intent call = new Intent(Intent.ActionView, webpage);
            // NewTask is needed because the activity is started from the application context, not
            // from an activity.
            call.SetFlags(ActivityFlags.NewTask | ActivityFlags.MultipleTask);
            Android.App.Application.Context.StartActivity(call);
        }

        public void DialPhoneNumber(string phone)
        {
            // ActionDial opens the dialer with the number filled in but does not place the call.
            Intent call = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phone));
            call.SetFlags(ActivityFlags.NewTask | ActivityFlags.MultipleTask);
            Android.App.Application.Context.StartActivity(call);
        }

        public void Vibrator(long period)
        {
            // Returns silently when VIBRATE is not granted. Period is in milliseconds, and
            // amplitude 1 is the lowest nonzero level on the 1–255 scale.
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, "android.permission.VIBRATE") != Permission.Granted)
                return;
            var vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService);
            vibrator.Vibrate(VibrationEffect.CreateOneShot(period, 1));
        }

        public int ScreenHeight => Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels;
        public int ScreenWidth => Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels;

        /// <summary>
        /// FinishAffinity closes the current activity and those below it in its task. With no
        /// current activity, nothing happens.
        /// </summary>
        public void CloseApplication()
            => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.FinishAffinity();
    }
}
