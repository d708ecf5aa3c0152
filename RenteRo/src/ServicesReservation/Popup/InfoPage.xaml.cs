/*
 * Builds a modal information page from an IPopupInfo object, which serves as both the data binding
 * and the source of its title, text and image. The constructor adds five tappable rating faces, an
 * optional card button when an order item exists, and label pairs for each description entry. It
 * also sets up the main image and the link view. Tapping a face sends the rating to the server,
 * stores the returned Rating on the instance and closes the page. Tapping the main image opens a
 * carousel over the link view's image buffer.
 */
using FFImageLoading.Transformations;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.TextContent;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        /// <summary>
        /// SetRate reads Id, Rating.Rel and Type from this object and replaces its Rating, while
        /// OnTapImage reads IMG.
        /// </summary>
        readonly IPopupInfo Instance;
        public InfoPage(IPopupInfo instance)
        {
            Title = instance.Title;
            BindingContext = instance;
            Instance = instance;
            this.StyleSetter();
            InitializeComponent();
            this.ToolButtonModalPageBack().Priority = 1;

            // The store card button is added for every type except "Contragents".
            if (instance.Type != "Contragents")
            {
                this.ToolButtonStoreCard(null);
            }
            for (var i = 1; i < 6; i++)
            {
                // A C# for-loop has a single variable shared by every lambda, so without this copy
                // each tap would pass 6 instead of 1 to 5.
                int _i = i;
                Image image = new Image()
                {                  
                    Source = $"smile{i}.png",
                    WidthRequest = 40,
                    Margin = 1
                };
                image.TapEventAddOrReplace(async () =>
                {
                    // The image spins a full turn in 300 ms, and RotationY is reset to 0 so the
                    // next tap spins again.
                    await image.RotateYTo(360, 300, null);
                    image.RotationY = 0;
                    SetRate(_i);
                });
                stackLayout_RateButtons.Children.Add(image);
            }

            if (instance.OrderItem != null)
            {
                cardAddButtonView.IsVisible = true;
                cardAddButtonView.Model = instance.OrderItem;
                cardAddButtonView.ParentPage = this;
            }

            foreach (TextItem item in instance.DescriptionFull)
            {
                DescriptionFullSetter(stackLayout_TextItems, item);
            }
            cachedImage_General.IsVisible = !string.IsNullOrWhiteSpace(Instance.IMG);
            infoPageLinkView.Instance = instance;
            infoPageLinkView.ParentPage = this;

            // The buffer is only seeded when IMG is non-blank, which OnTapImage relies on.
            if (!string.IsNullOrWhiteSpace(Instance.IMG)) infoPageLinkView.ImageLinkBuffer = new List<string> { Instance.IMG };
            infoPageLinkView.Update();
        }
        /// <summary>
        /// Adds a bold name label and an italic value label, applying item.Properties to both. An
        /// empty Name adds only the value label, and an empty Value centres the name label on its
        /// own.
        /// </summary>
        public static void DescriptionFullSetter(StackLayout stack, TextItem item)
        {
            Label label = new Label()
            {
                Text = item.Name,
                FontAttributes = FontAttributes.Bold
            }.PropertySet(item.Properties);
            if (!string.IsNullOrEmpty(item.Name))
            {
                if (string.IsNullOrEmpty(item.Value))
                {
                    label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }
                stack.Children.Add(label);
            }
            if (!string.IsNullOrEmpty(item.Value))
            {
                Label subNameLabel = new Label()
                {
                    Text = item.Value,
                    FontAttributes = FontAttributes.Italic
                };
                // For "PRICE" the name label is already in the stack and is only hidden, leaving a
                // large, centred, unwrapped value.
                if (item.Name == "PRICE")
                {
                    label.IsVisible = false;

                    subNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    subNameLabel.LineBreakMode = LineBreakMode.NoWrap;
                    subNameLabel.FontSize = 25;
                    subNameLabel.FontAttributes = FontAttributes.Italic;
                }
                subNameLabel.PropertySet(item.Properties);
                stack.Children.Add(subNameLabel);
            }
        }
        /// <summary>
        /// Hides the faces and shows the spinner during the request, then restores them on the main
        /// thread. The page closes after both errors and success, and errors are reported first.
        /// </summary>
        async void SetRate(int rate)
        {
            string error = null;

            var model = new { Method = "Controls.CardInfo.Rating", rate, Instance.Id, Instance.Rating.Rel, Instance.Type };
            stackLayout_RateButtons.IsVisible = false;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;

            stackLayout_RateButtons.IsVisible = false;

            error = await HTTP.REQUEST<Rating>("Model", model, (x, y, z) =>
            {
                Instance.Rating = x;
            }, false);
         
            Device.BeginInvokeOnMainThread(() =>
            {
                stackLayout_RateButtons.IsVisible = true;
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
            });

            if (error != null)
            {
                Common.Methods.ErrorAction(error, this);

                await Navigation.PopModalAsync();
                return;
            }
            DEVICE.ToastLong("Ваша оценка принята!");
            await Navigation.PopModalAsync();
        }
        async void OnTapImage(object sender, EventArgs e)
        {
            // Returns early on a rapid repeat tap, an empty buffer or a blank IMG.
            if (Common.Methods.TapTimeout()) return;
            if (infoPageLinkView.ImageLinkBuffer.Count() == 0) return;
            if (string.IsNullOrWhiteSpace(Instance.IMG)) return;
            await Navigation.PushModalAsync(new ImageCarouselPage(infoPageLinkView.ImageLinkBuffer, Instance.IMG));

        }
    }
}
