/*
 * Handles Firebase Cloud Messaging events. A message with a notification payload is shown at once
 * as a local notification, and a refreshed token is passed on to FCM.UpdateDeviceToken.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;

namespace RenteRo.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);
            var notification = message.GetNotification();
            // Data-only messages have no notification part and are ignored.
            if (notification == null) return;
            // The fixed id 2 makes each new push replace the previous one.
            new NotificationHandler(global::Android.App.Application.Context, notification.Title, notification.Body, 2, (int)NotificationImportance.High);
        }

        public override void OnNewToken(string s)
        {
            FCM.UpdateDeviceToken();
        }
    }

}
