/*
 * Schedules a repeating wall-clock alarm that wakes the device and sends a broadcast to this
 * receiver. Each broadcast starts a notification poll on a background task. The static fields hold
 * the alarm manager and pending intent for the life of the process.
 */
using Android.Util;
using System.Threading.Tasks;
using Java.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Lang;

namespace RenteRo.Droid
{
    [BroadcastReceiver(Permission = "android.permission.WAKE_LOCK")]
    public class AlarmNotifyReceiver : BroadcastReceiver
    {
        static AlarmManager _alarmManager;
        static PendingIntent _pending;

        public static void Init()
        {
            // Once the manager is set, later calls return here, so the alarm is scheduled at most
            // once per process.
            if (_alarmManager!=null) return;
            var context = Application.Context;
            var alarmIntent = new Intent("android.media.action.DISPLAY_NOTIFICATION");
            alarmIntent.AddCategory(Intent.CategoryDefault);
            alarmIntent.SetClass(context, typeof(AlarmNotifyReceiver));


            if (_pending!=null) _alarmManager.Cancel(_pending);
            _pending = PendingIntent.GetBroadcast(context, 1, alarmIntent, PendingIntentFlags.UpdateCurrent);
            _alarmManager = context.GetSystemService(Context.AlarmService).JavaCast<AlarmManager>();

            // RtcWakeup reads the trigger as milliseconds since the epoch, so 50000 is already in
            // the past and the first alarm fires at once. After that it repeats about every 50
            // seconds.
            _alarmManager.SetRepeating(AlarmType.RtcWakeup, 50000, 50000, _pending);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The parameterless NotificationHandler polls the server and posts any notifications.
            // It runs off the broadcast thread, and the task is not awaited.
            Task.Run(() => { new NotificationHandler(); });
        }
    }
}
