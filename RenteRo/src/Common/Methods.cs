/*
 * Shared static helpers for the Forms pages: alerts and confirmations run on the main thread, tap
 * debouncing, image builders and a link router. The router turns a link string into a JSON
 * redirect, a phone call, an in-app page push or a browser launch. UrlLabelBuilder makes a
 * tappable label whose tap goes through TapTimeout, an animation and then RedirectURL. RedirectURL
 * hands strings that start with a brace to RedirectJsonUrl.GetTask. The debounce flag and the
 * key-press timer are static, so all callers in the app share one state.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FFImageLoading.Transformations;
using RenteRo.Views.Common.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace RenteRo.Views.Common
{
    public class Methods
    {
        #region Errors
        /// <summary>
        /// Shows the alert only where it can be seen. With no page it goes to the main page.
        /// Otherwise the page gets it only if it is the current tab of a TabbedPage at the top of
        /// the root NavigationPage (and IsModal() is false), or if it is itself the top of that
        /// NavigationPage. Any other page gets no alert at all.
        /// </summary>
        public static void ErrorAction(string message, Page page)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            if (page == null)
            {
                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Уведомление", message, "ОK"));
                return;
            }
            if (!page.IsModal() && Application.Current.MainPage is NavigationPage && (Application.Current.MainPage as NavigationPage).CurrentPage is TabbedPage && ((Application.Current.MainPage as NavigationPage).CurrentPage as TabbedPage).CurrentPage == page)
            {
                Device.BeginInvokeOnMainThread(async () => await page.DisplayAlert("Уведомление", message, "ОK"));
                return;
            }
            if (Application.Current.MainPage is NavigationPage && (Application.Current.MainPage as NavigationPage).CurrentPage == page)
            {
                Device.BeginInvokeOnMainThread(async () => await page.DisplayAlert("Уведомление", message, "ОK"));
                return;
            }
            return;
        }
        public static void ErrorAction(string message) { ErrorAction(message, null); }

        /// <summary>
        /// Shows an OK/Cancel alert on the main page and passes the choice to callBack. A blank
        /// message returns without calling callBack, so a caller waiting on the answer never gets
        /// one.
        /// </summary>
        public static void Confirm(string message, Action<bool> callBack)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var res = await Application.Current.MainPage.DisplayAlert("Уведомление", message, "ОK", "Cancel");
                callBack(res);
            });
        }
        #endregion

        #region Views
        /// <summary>
        /// A null page falls back to the main page. The callback runs only for a non-blank choice
        /// other than the literal text Cancel, so dismissing the sheet never invokes it.
        /// </summary>
        public static void DisplayActionSheet(Page page, string title, string cancel, string destruction, Action<string> callback, params string[] buttons)
        {
            if (page == null) page = Application.Current.MainPage;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // iOS needs a cancel button here, so a null cancel becomes Cancel, which the check
                // below then filters out of the result.
                if (Device.RuntimePlatform == Device.iOS && cancel == null) cancel = "Cancel";
                var action = await page.DisplayActionSheet(title, cancel, destruction, buttons);
                if (string.IsNullOrWhiteSpace(action) || action == "Cancel") return;
                callback.Invoke(action);
            });
        }
        #endregion

        #region Tap
        /// <summary>
        /// True while a 500 ms debounce window is open. It is shared by every caller of TapTimeout.
        /// </summary>
        private static bool _TapTimeout;
        private static System.Timers.Timer _TimerKeyPress;

        /// <summary>
        /// The first call opens a 500 ms window and returns false. Any call inside the window
        /// returns true, so the caller can ignore that tap. Example: taps at 0 ms and 200 ms give
        /// false and true, and a tap at 600 ms gives false again.
        /// </summary>
        public static bool TapTimeout()
        {
            if (_TapTimeout) return true;
            _TapTimeout = true;
            Task.Factory.StartNew(() => { Thread.Sleep(500); _TapTimeout = false; });
            return false;
        }
        /// <summary>
        /// Each call drops the previous timer and starts a new 1000 ms one. The action therefore
        /// runs on the main thread only after a full second with no further call. Example: calls at
        /// 0 ms and 700 ms lead to a single run near 1700 ms.
        /// </summary>
        public static void TimerKeyPress(Action action)
        {
            if (_TimerKeyPress != null)
            {
                _TimerKeyPress.Close();
                _TimerKeyPress.Dispose();
            }
            _TimerKeyPress = new System.Timers.Timer(1000);
            _TimerKeyPress.Start();
            _TimerKeyPress.Elapsed += (sen, ev) =>
            {
                Device.BeginInvokeOnMainThread(action);
                // The timer closes itself after the first Elapsed, so one pause produces one run
                // of the action.
                _TimerKeyPress.Close();
            };
        }
        #endregion

        public static async Task<string> RedirectURL(string url)
        {
            #region Проверка ссылок
            if (string.IsNullOrWhiteSpace(url)) return url;
            url = url.Trim();
            // A string starting with a brace is read as a RedirectJsonUrl and its task is awaited.
            // Any parse or handler exception is swallowed and the trimmed string is returned.
            if (url.StartsWith("{"))
            {
                try
                {
                    var task = JsonConvert.DeserializeObject<RedirectJsonUrl>(url).GetTask();
                    if (task != null) await task;
                    return url;
                }
                catch (Exception) { return url; }
            }
            //связка телефон
            url = url.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            // Only the last space-separated word is checked, so a caption in front of a phone
            // number does not stop the dial.
            if (url.StartsWith("+7") || url.StartsWith("8"))
            {
                DEVICE.DialPhoneNumber(url);
                return url;
            }
            //@
            if (url.StartsWith("@"))
            {
                string prefix = "@store"; //for store item
                // "@store" is tested before the bare "@", so store links never reach the
                // text-content branch. An id that fails to parse becomes 0, which the push helpers
                // ignore.
                if (url.StartsWith(prefix)) { long.TryParse(url.Replace(prefix, string.Empty), out long id); PushPriceItemPage(id); return url; }
                prefix = "@";             //for text content
                if (url.StartsWith(prefix)) { long.TryParse(url.Replace(prefix, string.Empty), out long id); PushTextContentPage(id); return url; }
            }
            //link
            if (url.ToUpper().StartsWith("HTTP://") || url.ToUpper().StartsWith("HTTPS://")) DependencyService.Get<IDEVICE>().WebBrowserLaunch(url);

            #endregion
            return await Task.Factory.StartNew(() => url);
        }
        #region Кэширование
        /// <summary>
        /// Fixed-size image fitted inside width by height and downsampled to that view size. When
        /// isround is set, every corner is cut by 5.
        /// </summary>
        public static FFImageLoading.Forms.CachedImage CachedImage(int height, int width, string source, bool isround)
        {
            var result = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = height,
                WidthRequest = width,
                DownsampleToViewSize = true,
                Source = source,
            };
            if (isround) result.Transformations.Add(new CornersTransformation(5, CornerTransformType.AllCut));
            return result;
        }
        /// <summary>
        /// Variant that sets only a minimum width and keeps the full decoded resolution, with no
        /// downsampling.
        /// </summary>
        public static FFImageLoading.Forms.CachedImage CachedImage(int minwidth, string source, bool isround = false)
        {
            var result = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFit,
                MinimumWidthRequest = minwidth,
                DownsampleToViewSize = false,
                Source = source,
            };
            if (isround) result.Transformations.Add(new CornersTransformation(5, CornerTransformType.AllCut));
            return result;
        }
        #endregion


        /// <summary>
        /// Rounds loaded down to a multiple of the detail view's PageTakesQuantity. Example: 47
        /// loaded with a page size of 20 gives 47 / 20 = 2, and 2 × 20 = 40. If the detail page,
        /// its view model or its item is null, or the page size is below 10, loaded is returned
        /// unchanged, which also keeps a zero divisor out of the division.
        /// </summary>
        public static int Pagenation(int loaded)
        {
            var detail = Home.Detail.Ref;
            if (detail == null) return loaded;
            if (detail.viewModel == null) return loaded;
            if (detail.viewModel.Item == null) return loaded;
            if (detail.viewModel.Item.PageTakesQuantity < 10) return loaded;
            var count = detail.viewModel.Item.PageTakesQuantity;
            return loaded / count * count;
        }
        public static View UrlLabelBuilder(string source, bool icon_visible, Dictionary<string, string> properties)
        {
            var url = string.Empty;
            var label_text = "подробнее...";
            if (string.IsNullOrWhiteSpace(source)) source = string.Empty;
            source = source.Trim();

            var label = new Label
            {
                FontAttributes = FontAttributes.None,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Static.Colors.Blue
            };
            label.PropertySet(properties);
            var words = source.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1)
            {
                label.Text = words.Take(words.Length - 1).Aggregate((x, y) => x + " " + y);
                url = words.LastOrDefault();
            }
            else
            {
                label.Text = label_text;
                url = words.FirstOrDefault();
            }
            Image ICON = null;
            var result = new Grid();
            result.RowDefinitions.Add(new RowDefinition { Height = 36 });
            if (icon_visible)
            {
                var icon = new Image
                {
                    Source = "link_icon.png",
                    WidthRequest = 26,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 3, 0, 0),
                };
                ICON = icon;
                result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
                result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
                result.Children.Add(icon, 0, 0);
                result.Children.Add(label, 1, 0);
            }
            else
            {
                result.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
                result.Children.Add(label, 0, 0);
            }
            // An empty source yields no link, and then no tap handler is attached, so the grid is
            // plain text.
            if (!string.IsNullOrWhiteSpace(url))
            {
                result.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // Debounced so a double tap opens the target only once. The icon rotates
                        // (or, without an icon, the label scales) before the redirect runs.
                        if (TapTimeout()) return;
                        if (ICON != null) await ICON.AnimationRotate();
                        else await label.AnimationScale();
                        await RedirectURL(url);
                    }),
                    NumberOfTapsRequired = 1,
                });
            }
            return result;
        }
        /// <summary>
        /// Runs fire-and-forget: it swings the image to 60° and then to -60° over 500 ms each, then
        /// settles it at 0° with a bounce over 1.5 s.
        /// </summary>
        public static async void PointerAnimation(Image image)
        {
            await image.RotateYTo(60, 500);
            await image.RotateYTo(-60, 500);
            await image.RotateYTo(0, 1500, Easing.BounceOut);
        }

        /// <summary>
        /// A leading "uri:" is stripped from the source. The image is set to fill and centered, any
        /// given properties are applied, and it is pushed inside a bare PopupPage with animation.
        /// The method returns the push task.
        /// </summary>
        public static Task ImagePopup(string source = null, Dictionary<string, string> properties = null)
        {
            if (source != null && source.StartsWith("uri:")) source = source.Remove(0, 4);
            var ICON = CachedImage(100, source,false);
            ICON.Aspect = Aspect.AspectFill;
            ICON.HorizontalOptions = LayoutOptions.Center;
            ICON.VerticalOptions = LayoutOptions.Center;
            ICON.PropertySet(properties);
            return PopupNavigation.Instance.PushAsync(new PopupPage() { Content = ICON }, true);
        }


        /// <summary>
        /// An id of 0, including one from an unparsed @ link, is ignored. Nothing is pushed unless
        /// the main page is a NavigationPage. Because the method is async void, callers cannot
        /// await it.
        /// </summary>
        internal static async void PushPriceItemPage(long id)
        {
            if (id == 0) return;
            if (Application.Current.MainPage is NavigationPage)
                await (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new Store.PriceItemPage(id), true);
        }
        internal static async void PushTextContentPage(long id)
        {
            if (id == 0) return;
            if (Application.Current.MainPage is NavigationPage)
                await (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new TextContent.TextContentPage(id), true);
        }
    }
}
