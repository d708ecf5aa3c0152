/*
 * Registers a receiver at runtime for the system time-tick broadcast, which arrives once a minute.
 * It starts a notification poll on every tick.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Media;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Forms;
using System.Threading.Tasks;
using Android.Util;
using Java.Text;

namespace RenteRo.Droid
{
    [BroadcastReceiver(Enabled = true,
                   Exported = true,
                   DirectBootAware = true)]

    [IntentFilter(new string[]
        {
                Intent.ActionTimeTick
        })]

    public class TimeBroadcastReceiver : BroadcastReceiver
    {
        public static TimeBroadcastReceiver _timeBroadcastReceiver = null;

        public static void Init()
        {
            if (_timeBroadcastReceiver == null)
            {
                _timeBroadcastReceiver = new TimeBroadcastReceiver();
                // Time ticks reach only receivers registered in code, not manifest filters. The
                // static field prevents a second registration in the same process.
                Android.App.Application.Context.RegisterReceiver(_timeBroadcastReceiver, new IntentFilter(Intent.ActionTimeTick));
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The poll runs off the main thread, and the task is not awaited.
            Task.Run(() => { new NotificationHandler(); });
        }
    }
}
