// Stand-in for Xamarin.Forms' Android platform part (Xamarin.Forms.Platform.Android): Forms.Init and its platform services, FormsAppCompatActivity, WebViewRenderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Plugin.CurrentActivity;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        // True while an animation runs (the ticker sends frames); when the last one ended.
        public static volatile bool Animating;
        public static DateTime AnimationEnd;
        // Call on the main thread: its SynchronizationContext becomes the one Device.BeginInvokeOnMainThread posts to.
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices(SynchronizationContext.Current, Thread.CurrentThread);
            Device.Info = new PhoneInfo();
            // The idiom is always Phone here. Xamarin.Forms picks phone or tablet from the
            // device's screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            TextScreen.Listen();
        }

        class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// Screen sizes and the scaling factor are fixed numbers here. Xamarin.Forms reads them
            /// from the device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// System resources are an empty dictionary here, without the device styles
            /// Xamarin.Forms supplies.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties, kept in the app's files folder.
        class Deserializer : IDeserializer
        {
            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");
            static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(Guid) });

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> result = null;
                try { using (var s = File.OpenRead(FilePath)) result = (IDictionary<string, object>)Serializer.ReadObject(s); } catch { }
                return Task.FromResult(result);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var s = File.Create(FilePath)) Serializer.WriteObject(s, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        class PlatformServices : IPlatformServices
        {
            readonly SynchronizationContext main;
            readonly Thread mainThread;
            public PlatformServices(SynchronizationContext main, Thread mainThread) { this.main = main; this.mainThread = mainThread; }

            public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always Light here. Xamarin.Forms reads the system's night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);
            public Ticker CreateTicker() => new PhoneTicker(this);
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            /// <summary>
            /// Every named color gives Color.Default here. Xamarin.Forms looks up the Android
            /// system color.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();
            /// <summary>
            /// A URI is only logged here. Xamarin.Forms starts an Android intent to open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => TextScreen.Event($"View: {uri}");
            public void QuitApplication() => CrossCurrentActivity.Current.Activity?.Finish();
            /// <summary>
            /// Every view measures 40 by 20 here, whatever the constraints. Xamarin.Forms measures
            /// the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 20));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
                _ => 14
            };

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }

            // Animation frames every 16 ms on the main thread.
            class PhoneTicker : Ticker
            {
                readonly PlatformServices services;
                Timer timer;
                public PhoneTicker(PlatformServices services) { this.services = services; }
                protected override void EnableTimer() { Animating = true; timer = new Timer(_ => services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16); }
                protected override void DisableTimer() { timer?.Dispose(); timer = null; AnimationEnd = DateTime.Now; Animating = false; }
            }
        }

        class Storage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started, paused;

        /// <summary>
        /// OnCreate is empty here. In Xamarin.Forms it sets up the activity's platform and layout.
        /// </summary>
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) { }

        public void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            this.application = application;
            TextScreen.Activity = this;
        }

        protected override void OnStart() { if (!started) { started = true; application?.SendStart(); } }
        protected override void OnResume() { if (paused) { paused = false; application?.SendResume(); } TextScreen.Sync(); }
        protected override void OnPause() { paused = true; application?.SendSleep(); }

        // An open side menu closes; else the top modal page, else the main page, handles back (NavigationPage pops, FlyoutPage closes its menu); unhandled, Android's default runs.
        public override void OnBackPressed()
        {
            var menu = TextScreen.OpenMenu();
            if (menu != null) { TextScreen.CloseMenu(menu); return; }
            var navigation = application?.MainPage?.Navigation;
            var modal = navigation?.ModalStack.LastOrDefault();
            if (modal != null) { if (!modal.SendBackButtonPressed()) navigation.PopModalAsync(); return; }
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer
    {
        public WebViewRenderer(global::Android.Content.Context context) { }
        public global::Android.Webkit.WebView Control { get; } = new global::Android.Webkit.WebView();
        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        // A WebView that comes on screen gets its renderer once: the one the app exports, else this one.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewRenderer> renderers = new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewRenderer>();
        internal static void Attach(WebView view)
        {
            if (renderers.TryGetValue(view, out _)) return;
            var type = Registrar.Registered.GetHandlerTypeForObject(view);
            var renderer = type != null && typeof(WebViewRenderer).IsAssignableFrom(type) ? (WebViewRenderer)Activator.CreateInstance(type, (global::Android.Content.Context)TextScreen.Activity) : new WebViewRenderer(TextScreen.Activity);
            renderers.Add(view, renderer);
            renderer.OnElementChanged(new ElementChangedEventArgs<WebView>(null, view));
        }
    }
}
