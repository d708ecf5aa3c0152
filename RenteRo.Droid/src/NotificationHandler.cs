/*
 * Builds and posts Android notifications in one of two ways. It either posts one given title and
 * text, or fetches the user's notifications from the server. The parameterless constructor starts
 * an async fetch whose callback posts one notification per returned item. The other constructor
 * posts a single notification synchronously. Both routes go through SendNotify, which on Android 8
 * and later also makes sure the shared channel exists.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using RenteRo.Views.Notification.Models;

namespace RenteRo.Droid
{
    public class NotificationHandler
    {
        /// <summary>
        /// Returns before the request finishes, because DefautAction is async void.
        /// </summary>
        public NotificationHandler()
        {
            DefautAction();
        }

        public NotificationHandler(Context context, string title, string text, int NOTIFICATION_ID, int importance)
        {
            SendNotify(context, title, text, NOTIFICATION_ID, importance);
        }

        private async void DefautAction()
        {
            try {
                // Skips polling when there is no current API or it is the default one. Any
                // exception is swallowed so that it cannot escape the async void method.
                if (API.Current != null && !API.Current.IsDefault)
                    await HTTP.REQUEST<List<NotificationModel>>("Model", new { name = "User.Notifications" }, _responseResult, cash: false);
            }
            catch {}
        }

        private void SendNotify(Context context, string title, string text, int NOTIFICATION_ID, int importance)
        {
            // Every notification uses the channel id LFS. On Android 8 and later, sound and
            // importance come from that channel rather than from the builder.
            var channelId = "LFS";
            using var notificationManager = NotificationManager.FromContext(context);
            var resultIntent = new Intent(context, typeof(MainActivity));
            // ClearTask with NewTask makes a tap start MainActivity as the root of a fresh task.
            resultIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.ClearTop);

            PendingIntent ActivityIntent = PendingIntent.GetActivity(
                context,
                0,
                resultIntent,
                PendingIntentFlags.UpdateCurrent);

            var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(context);
            stackBuilder.AddNextIntent(resultIntent);
            // Request code 0 with Immutable gives every notification the same tap intent, which
            // opens MainActivity.
            var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.Immutable);
            Android.App.Notification notif;
            // Before Android 8, vibration, sound and priority are set on each notification,
            // because channels do not exist there.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O) {
                notif = new NotificationCompat.Builder(context, channelId)
                        .SetContentTitle(title)
                        .SetContentText(text)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Mipmap.icon)
                        .SetDefaults((int)NotificationDefaults.Vibrate)
                        .SetContentIntent(resultPendingIntent)
                        .SetSound(Android.Provider.Settings.System.DefaultNotificationUri)
                        .SetPriority(importance)
                        .Build();
            } else {
                notif = new NotificationCompat.Builder(context, channelId)
                        .SetChannelId(channelId)
                        .SetContentTitle(title)
                        .SetContentText(text)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Mipmap.icon)
                        .SetContentIntent(resultPendingIntent)
                        .SetPriority(importance)
                        .Build();
            }

            // The channel must exist before Notify, or the notification would have no channel to
            // post to.
            var notificationChannel = _createNotificationChanel(context, channelId, notificationManager);

            // Notify replaces any notification already shown under the same id.
            notificationManager.Notify(NOTIFICATION_ID, notif);
            // Releases the managed wrappers. The channel is null below Android 8.
            notificationChannel?.Dispose();
            notif?.Dispose();
        }

        private NotificationChannel _createNotificationChanel(Context context,string channelID, NotificationManager notificationManager)
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
                return null;

            // An existing channel is reused unchanged. Android fixes sound and importance after a
            // channel is first created.
            var notificationChannel = notificationManager.GetNotificationChannel(channelID);
            if (notificationChannel == null)
            {
                notificationChannel = new NotificationChannel(channelID, "LFS", NotificationImportance.High);
                notificationChannel.EnableLights(true);
                notificationChannel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification),
                    (new AudioAttributes.Builder()).SetUsage(AudioUsageKind.Notification).Build());
                notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
            return notificationChannel;
        }


        private void _responseResult(List<NotificationModel> items, bool cash, string key)
        {
            // A null list posts nothing.
            if (items == null) return;
            foreach (NotificationModel item in items) {
                // The body is the title, a space, then at most the first 70 characters of the
                // text. For example, title "Rent" with 100-character text gives "Rent " plus 70
                // characters. Office becomes the notification title, and Id becomes the
                // notification id, so items with the same Id replace each other.
                string text = $"{item.Title} {new string(item.Text.Take(70).ToArray())}";
                SendNotify(global::Android.App.Application.Context, item.Office, text, (int)item.Id, item.Importance);
            }
        }
    }

}
