/*
 * Declares a started service that cannot be bound. Its start command queues a task that returns at
 * once, and asks not to be restarted if the process is killed.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace RenteRo.Droid
{
    [Service]
    public class PeriodicService : Service
    {
        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Task.Factory.StartNew(() => {
                return;
            });
            return StartCommandResult.NotSticky;
        }
    }
}
