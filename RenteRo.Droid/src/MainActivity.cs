/*
 * Android launcher activity that starts the shared Xamarin.Forms app. It initializes Forms, the
 * popup plugin and the current-activity plugin, registers the device service and loads App. After
 * that it starts background notification scheduling.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace RenteRo.Droid
{
    [Activity(MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            DependencyService.Register<IDEVICE, _DEVICE>();
            LoadApplication(new App());
            // Lollipop (API 21) and later use the job-based notifier, and older versions fall back
            // to the alarm receiver.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) NotificationJob.Init();
            else AlarmNotifyReceiver.Init();
            TimeBroadcastReceiver.Init();
        }

        public override void OnBackPressed() => Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
    }
}
