/*
 * Holds a history entry's detail data from JSON and builds its barcode block. BarcodeImage wraps a
 * cached image and a "zoom" label in a white, red-bordered frame, makes the image open a popup on
 * tap, and swaps the frame's content for a spinner if loading fails.
 */
using FFImageLoading.Forms;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Common.Static;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenteRo.Views.NTA.History.Models
{
    [JsonObject]
    public class DetailModel
    {
        public long Id { get; set; }
        public string Type { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string BarcodeIMG { get; set; }
        public Dictionary<string, string> BarcodeIMGProperties { get; set; }
        public List<TextItemImage> TextItemsPrimary { get; set; }
        public Dictionary<string, object> SysVar { get; set; }

        public Frame BarcodeImage()
        {
            // Null means no barcode section: an empty, null or whitespace-only BarcodeIMG yields
            // no frame.
            if (string.IsNullOrWhiteSpace(BarcodeIMG))
                return null;

            var frame = new Frame()
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Colors.Red,
                HasShadow = false,
            };

            var img = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(30, 3),
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                HeightRequest = 100,
                Source = BarcodeIMG,
            };
            // Called after the initializer, so anything it sets from BarcodeIMGProperties is
            // applied on top of the defaults above.
            img.PropertySet(BarcodeIMGProperties);

            var zoom = new Label()
            {
                Text = "zoom",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            var stack = new StackLayout { Children = { img, zoom } };
            // The popup gets the same BarcodeIMG string that is used as the image source.
            img.TapEventAddOrReplace(async () => await Methods.ImagePopup(BarcodeIMG, null));

            frame.Content = stack;


            #region
            // On load failure the whole stack, label included, is replaced by a running indicator;
            // the change is posted to the main thread because it alters the visible layout.
            img.Error += (sen, ev) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    frame.Content = new ActivityIndicator()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 30),
                        IsRunning = true
                    };
                });
            };
            #endregion

            return frame;
        }
    }
}
