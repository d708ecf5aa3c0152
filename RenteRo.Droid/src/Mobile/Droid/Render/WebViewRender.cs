/*
 * Replaces the default Android renderer for every Forms WebView. It attaches a custom
 * WebViewClient, and once both a native control and a new element exist it adds a chrome client.
 * It also clears the cache and enables JavaScript, DOM storage and windows opened by script.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(Mobile.Droid.Render.WebViewRender))]

namespace Mobile.Droid.Render
{
    public class WebViewRender : WebViewRenderer
    {
        public WebViewRender(Context conn) : base(conn)
        { }
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            Control.SetWebViewClient(new CustomWebViewClient());
            if (Control != null && e.NewElement != null)
            {
                SetupControlSettings();
            }
        }

        private void SetupControlSettings()
        {
            Control.SetWebChromeClient(new Android.Webkit.WebChromeClient());

            Control.ClearCache(true);
            Control.Settings.JavaScriptEnabled = true;
            Control.Settings.DomStorageEnabled = true;
            Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            Control.Settings.MinimumFontSize = 0;
            // Wide viewport is turned on only below Lollipop, and newer versions keep the platform
            // default.
            if(Android.OS.Build.VERSION.SdkInt<Android.OS.BuildVersionCodes.Lollipop) Control.Settings.UseWideViewPort = true;
            
        }
    }

    public class CustomWebViewClient : Android.Webkit.WebViewClient
    {
        /// <summary>
        /// Defers to the base decision, so the WebView keeps loading the requested URL itself
        /// instead of handing it off.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
        {
            return base.ShouldOverrideUrlLoading(view, request);
        }
    }
}
