/*
 * Shows a popup banner with an optional image and text, tracked through the static Instance. A
 * positive timeout closes it after that many milliseconds; otherwise a tap closes it and then
 * opens the redirect link, if one was given.
 */
using RenteRo.Views.Common.Models;
using System;

using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerPage : PopupPage
    {
        /// <summary>
        /// Set to the newest banner on construction and reset to null before any close, even when
        /// an older banner closes.
        /// </summary>
        public static BannerPage Instance { get; private set; }
        private string Redirect { get; set; }

        public BannerPage(string img, string text, int timeout, string redirect)
        {
            Instance = this;
            Redirect = redirect;
            InitializeComponent();
            image.IsVisible = !string.IsNullOrWhiteSpace(img);
            image.Source = img;
            label.IsVisible = !string.IsNullOrWhiteSpace(text);
            label.Text = text;
            // A timed banner gets no tap handler, so its redirect is never opened.
            if (timeout > 0)
            {
                var timer = new System.Timers.Timer(timeout);
                timer.Elapsed += async (sen, ev) =>
                {
                    timer.Stop();
                    Instance = null;
                    await this.CloseAsync();
                };
                timer.Start();
            }
            else stack.TapEventAddOrReplace(() => ClickBanner(Content, null));
        }
        private async void ClickBanner(object sender, EventArgs e)
        {
            Instance = null;
            await this.CloseAsync();
            if (string.IsNullOrWhiteSpace(Redirect)) return;
            await Methods.RedirectURL(Redirect);
        }
    }
}
