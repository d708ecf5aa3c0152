// Stand-in for the Android platform the head calls (Mono.Android, AndroidX, Firebase, Play services tasks, Material, Plugin.CurrentActivity): called members only, each doing its work on the text phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Screen = Xamarin.Forms.Platform.Android.TextScreen;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose() { }
    }

    public class Class : Object
    {
        internal Type Type;
        public static Class FromType(Type type) => new Class { Type = type };
    }

    class JString : Object
    {
        readonly string value;
        public JString(string value) { this.value = value; }
        public override string ToString() => value;
    }
}

namespace Java.Text { class Placeholder { } }
namespace Android.Graphics.Drawables { class Placeholder { } }

namespace Android.Runtime
{
    public interface IJavaObject { }
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }
}

namespace Android
{
    public class Resource { public class Id { public const int Content = 16908290; } }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute { public bool MainLauncher { get; set; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { public bool Exported { get; set; } public string Permission { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        // Android's default: the activity finishes and the phone goes back to its home screen.
        public virtual void OnBackPressed() => Finish();
        /// <summary>
        /// Gives a new empty View for any id here, where Android returns null when no view has that
        /// id.
        /// </summary>
        public Android.Views.View FindViewById(int id) => new Android.Views.View();
        /// <summary>
        /// Finishes only this activity here; Android also finishes the activities below it in the
        /// same task.
        /// </summary>
        public void FinishAffinity() => Finish();
        /// <summary>
        /// OnPause and OnStop run at once inside the call here, and no OnDestroy follows; on
        /// Android, finish only asks for the activity to close and the callbacks come later from
        /// the main loop.
        /// </summary>
        public void Finish() { OnPause(); OnStop(); Screen.Closed = true; Screen.Event("App closed"); }
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
    }

    public enum StartCommandResult { NotSticky = 2 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum AlarmType { RtcWakeup = 0 }

    public class AlarmManager : Java.Lang.Object
    {
        internal PendingIntent Repeating;
        /// <summary>
        /// Cancels only when given the very object last set, whereas Android cancels any alarm
        /// whose intent matches by action, data, type, class and categories.
        /// </summary>
        public void Cancel(PendingIntent operation) { if (Repeating == operation) Repeating = null; }
        /// <summary>
        /// Keeps a single alarm and ignores the type, start time and interval, so nothing fires by
        /// time; it runs only on the text phone's alarm command.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Repeating = operation;
    }

    [Flags] public enum PendingIntentFlags { Immutable = 67108864, UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// Each call makes a new object and ignores the request code and flags, unlike Android,
        /// which hands back the existing PendingIntent for a matching intent.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
    }

    public enum NotificationImportance { High = 4 }
    public enum NotificationVisibility { Public = 1 }
    [Flags] public enum NotificationDefaults { Vibrate = 2 }

    public class NotificationChannel : Java.Lang.Object
    {
        internal string Id;
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public void EnableLights(bool lights) { }
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        public static NotificationManager FromContext(Context context) => new NotificationManager();
        /// <summary>
        /// The id is ignored, so a second notice with the same id prints again instead of replacing
        /// the first as Android does, and the channel is never checked.
        /// </summary>
        public void Notify(int id, Notification notification) => Screen.Event($"Notification: {notification.Title} | {notification.Text}");
        public NotificationChannel GetNotificationChannel(string channelId) { lock (channels) return channels.TryGetValue(channelId, out var c) ? c : null; }
        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
    }
}

namespace Android.App.Job
{
    using Android.Content;

    public class JobParameters : Java.Lang.Object { }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) { }
        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }

    public enum NetworkType { Any = 1 }

    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        internal ComponentName Service;
        public class Builder : Java.Lang.Object
        {
            readonly JobInfo info;
            /// <summary>
            /// Persistence, network type and period are dropped; the job runs only on the job
            /// command.
            /// </summary>
            public Builder(int jobId, ComponentName jobService) { info = new JobInfo { Id = jobId, Service = jobService }; }
            public Builder SetPersisted(bool isPersisted) => this;
            public Builder SetRequiredNetworkType(NetworkType networkType) => this;
            public Builder SetPeriodic(long intervalMillis) => this;
            public JobInfo Build() => info;
        }
    }

    public class JobScheduler : Java.Lang.Object
    {
        internal readonly List<JobInfo> Jobs = new List<JobInfo>();
        public IList<JobInfo> AllPendingJobs => Jobs.ToList();
        public int Schedule(JobInfo job) { Jobs.RemoveAll(j => j.Id == job.Id); Jobs.Add(job); return 1; }
    }
}

namespace Android.Content
{
    using Android.App;

    public class ContentResolver : Java.Lang.Object { }
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm", VibratorService = "vibrator";
        internal static readonly AlarmManager Alarms = new AlarmManager();
        internal static readonly Android.App.Job.JobScheduler Jobs = new Android.App.Job.JobScheduler();
        internal static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        // The system opens what the intent asks for; on the text phone that is printed.
        public void StartActivity(Intent intent) => Screen.Event(intent.Action == Intent.ActionDial ? $"Dial: {intent.Data}" : $"View: {intent.Data}");

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            AlarmService => Alarms,
            "jobscheduler" => Jobs,
            VibratorService => new Android.OS.Vibrator(),
            _ => null
        };

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// Always returns null, where Android can return a sticky broadcast; receivers stay in the
        /// list for good.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (Receivers) Receivers.Add((receiver, filter)); return null; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public bool DirectBootAware { get; set; }
        public string Permission { get; set; }
    }

    [Flags] public enum ActivityFlags { ClearTop = 67108864, MultipleTask = 134217728, NewTask = 268435456, ClearTask = 32768 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";
        public const string ActionTimeTick = "android.intent.action.TIME_TICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal string Action;
        internal Android.Net.Uri Data;
        internal Type Class;

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The intent gets no action here, only the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Class = type; }
        /// <summary>
        /// Flags and categories are dropped here.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddCategory(string category) => this;
        public Intent SetClass(Context packageContext, Type type) { Class = type; return this; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal string Action;
        public IntentFilter(string action) { Action = action; }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal Type Class;
        public ComponentName(Context pkg, Java.Lang.Class cls) { Class = cls.Type; }
    }
}

namespace Android.Content.PM { public enum Permission { Denied = -1, Granted = 0 } }
namespace Android.Content.Res { public class Resources : Java.Lang.Object { public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics(); } }

namespace Android.Util
{
    /// <summary>
    /// Fixed at 1080 by 1920 pixels here, whatever the display.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object { public int HeightPixels => 1920; public int WidthPixels => 1080; }
    /// <summary>
    /// Returns 0 here, where Android returns the number of bytes written.
    /// </summary>
    public static class Log { public static int Debug(string tag, string msg) { Console.Error.WriteLine($"D/{tag}: {msg}"); return 0; } }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
    public interface IBinder { }
    public enum BuildVersionCodes { Lollipop = 21, O = 26 }
    public static class Build
    {
        /// <summary>
        /// Always "unknown" with no permission check, where Android can throw a SecurityException.
        /// </summary>
        public static string GetSerial() => "unknown";
        // The phone sets the API level (--api).
        public static class VERSION { public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)30; }
    }
    public class VibrationEffect : Java.Lang.Object
    {
        internal long Milliseconds;
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }
    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(VibrationEffect vibe) => Screen.Event($"Vibrate: {vibe.Milliseconds} ms");
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }
    public enum AudioUsageKind { Notification = 5 }
    public static class RingtoneManager { public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound"); }
    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System { public static Android.Net.Uri DefaultNotificationUri => Android.Net.Uri.Parse("content://settings/system/notification_sound"); }
        public static class Secure
        {
            public const string AndroidId = "android_id";
            // The device's id for this app: made on first use and kept in the app's folder.
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name, not just AndroidId, gets its own random value in a file of that name,
                // and the resolver is ignored; Android's settings give null for a name that is not
                // set.
                var file = global::System.IO.Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), name);
                if (!global::System.IO.File.Exists(file)) global::System.IO.File.WriteAllText(file, global::System.Guid.NewGuid().ToString("N").Substring(0, 16));
                return global::System.IO.File.ReadAllText(file);
            }
        }
    }
}

namespace Android.Views { public class View : Java.Lang.Object { } }

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public class Toast : Java.Lang.Object
    {
        string text; int ms;
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast { text = text, ms = duration == ToastLength.Long ? 3500 : 2000 };
        public void Show() => Screen.Message("Toast", text, ms);
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest { }
    public class WebChromeClient : Java.Lang.Object { }
    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public int MinimumFontSize { get; set; }
        public bool UseWideViewPort { get; set; }
    }
    public class WebView : Android.Views.View
    {
        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>
        /// The client is dropped, so its ShouldOverrideUrlLoading is never called here.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }
        public void SetWebChromeClient(WebChromeClient client) { }
        public void ClearCache(bool includeDiskFiles) => Screen.Event("WebView: cache cleared");
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal System.Threading.Tasks.Task<Java.Lang.Object> Result;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Runtime.CompilerServices.TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Result.GetAwaiter();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        // The registration token; the phone keeps it in the app's data folder, and `token` issues a new one.
        internal static string Token = Load();
        static string TokenFile => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "fcm_token");
        static string Load() { try { return System.IO.File.ReadAllText(TokenFile); } catch { return NewToken(); } }
        internal static string NewToken()
        {
            Token = "fcm-" + Guid.NewGuid().ToString("N");
            try { System.IO.File.WriteAllText(TokenFile, Token); } catch { }
            return Token;
        }
        /// <summary>
        /// The task is already complete with the current token and never fails, unlike Play
        /// services, which may wait on the network or fail.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task { Result = Task.FromResult<Java.Lang.Object>(new Java.Lang.JString(Token)) };
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        internal RemoteMessage(string from, Notification notification) { From = from; this.notification = notification; }
        public string From { get; }
        public Notification GetNotification() => notification;
        public class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        string text; int duration;
        /// <summary>
        /// The view is ignored and the duration is taken as milliseconds; the library's
        /// LENGTH_SHORT, LENGTH_LONG and LENGTH_INDEFINITE are -1, 0 and -2, so with them the
        /// message has expired before the screen is next drawn.
        /// </summary>
        public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar { text = text, duration = duration };
        public void Show() => Screen.Message("Snackbar", text, duration);
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            /// <summary>
            /// The channel id is ignored, so a notice shows even when no channel was created.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetChannelId(string channelId) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetPriority(int priority) => this;
            public Notification Build() => n;
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> intents = new List<Intent>();
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddNextIntent(Intent nextIntent) { intents.Add(nextIntent); return this; }
        /// <summary>
        /// Only the last intent is kept, while Android's pending intent starts the whole stack.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent { Intent = intents.LastOrDefault() };
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Every permission reads as granted here.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) => Android.Content.PM.Permission.Granted;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
        void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();
        public Android.App.Activity Activity { get; set; }
        public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => Activity = activity;
    }
}
