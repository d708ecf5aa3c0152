/*
 * Full-page web browser with pull-to-refresh that reloads the given source. Navigating and
 * Navigated events are passed to the caller's callbacks together with this page.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace RenteRo.Views.Common
{
    public class WebBrowserPage : ContentPage
    {
        public WebBrowserPage(string source, Action<WebBrowserPage, WebNavigatingEventArgs> navigatingCallback, Action<WebBrowserPage, WebNavigatedEventArgs> navigatedCallback)
        {
            this.StyleSetter();

            WebBrowserPage page = this;
            RefreshView refreshView = new RefreshView();

            WebView webView = new WebView();
            StackLayout stack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

            stack.Children.Add(webView);

            refreshView.Content = stack;

            // This is the only place the WebView's Source is assigned, so content loads when a
            // refresh is raised.
            refreshView.Refreshing += (sen, ev) =>
            {
                webView.Source = source;
            };

            Task.Factory.StartNew(() =>
            {
                // Blocks a thread-pool thread for 3000 ms, then clears the spinner on the main
                // thread, so it stops even if Navigated never fires.
                System.Threading.Thread.Sleep(3000);

                Device.BeginInvokeOnMainThread(() => { refreshView.IsRefreshing = false; });
            });

            webView.VerticalOptions = LayoutOptions.FillAndExpand;

            webView.Navigating += (sen, ev) => { navigatingCallback.Invoke(page, ev); };
            webView.Navigated += (sen, ev) =>
            {
                Device.BeginInvokeOnMainThread(() => { refreshView.IsRefreshing = false; });
                    navigatedCallback.Invoke(page, ev);
            };

            base.Content = refreshView;

            // The page starts in the refreshing state, with the spinner shown until Navigated or
            // the three-second task clears it.
            refreshView.IsRefreshing = true;
        }
    }
}
