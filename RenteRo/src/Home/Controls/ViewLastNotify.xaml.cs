/*
 * Fetches recent notices from the "HomePage.LastNotification" route and rebuilds the panel's stack
 * with one card for each notice the user has not hidden. Update stores the page that hosts the
 * dialog, then hands the list to _render. _render builds each card off the main thread and queues
 * every change to the visible stack onto it. Hiding a card saves an "IsRead" record through the
 * repository, and each later rebuild checks that record so the card stays hidden. Update must run
 * before any close icon is tapped, because the confirmation dialog is shown on the stored page.
 */
using static RenteRo.DATABASE;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewLastNotify : ContentView
    {
        public ViewLastNotify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by Update; the close-icon handler shows its confirmation dialog on this page.
        /// </summary>
        Page ParentPage { get; set; }

        public async void Update(Page parentPage)
        {
            ParentPage = parentPage;

            var Route = new Tuple<string>("HomePage.LastNotification");

            await HTTP.REQUEST<List<Views.Notification.Models.NotificationModel>>("Model", Route, _render);                       
        }

        /// <summary>
        /// The clear is queued to the main thread before any card is queued, so the panel is
        /// emptied first and the new cards then appear in list order.
        /// </summary>
        private async void _render(List<Views.Notification.Models.NotificationModel> items, bool cache, string key)
        {
            Device.BeginInvokeOnMainThread(() => {
                stack.Children.Clear();
            });


            foreach (var i in items)
            {
                // A non-null result means the user has hidden this notice before.
                var readRecord = await AdvancedParameters.Context.Repository.GetItemAsync(i, "IsRead");

                // A card is built when no hide record exists.
                if (readRecord == null)
                {
                    var frame = new Frame()
                    {
                        HasShadow = true,
                        Margin = new Thickness(5, 2),
                        CornerRadius = 5,
                        Padding = new Thickness(5, 5),
                    };

                    // Server-supplied property sets are applied after the defaults above, so they
                    // can override them.
                    frame.PropertySet(i.FrameProperties);

                    var title = new Label()
                    {
                        Text = i.Title,
                        FontAttributes = FontAttributes.Bold,
                    };

                    title.PropertySet(i.TitleProperties);

                    var content = new Label()
                    {
                        Text = i.Text,
                        TextColor = Color.Black,
                        FontFamily = "Arial",
                        FontAttributes = FontAttributes.Italic
                    };

                    content.PropertySet(i.TextProperties);

                    var stackContainer = new StackLayout() { Spacing = 3, Padding = 0, Margin = 0 };

                    var grid = new Grid() { Margin = 0, Padding = 0 };

                    // One row and three columns: 30 for the icon, the remaining width for the
                    // date, and 14 for the close icon.
                    grid.RowDefinitions.Add(new RowDefinition() );
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 30 });
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 14 });

                    // A notice with a blank Icon falls back to bell.png.
                    grid.Children.Add(new Image() { Source = string.IsNullOrWhiteSpace(i.Icon) ? "bell.png" : i.Icon, WidthRequest = 24, Aspect = Aspect.AspectFit }, 0, 0);
                    grid.Children.Add(new Label() { Margin = new Thickness(5, 0, 0, 0), Text = i.DateCreate.ToShortDateString() + " " + i.DateCreate.ToShortTimeString(), FontSize = 10, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.Gray, FontFamily = "Arial", FontAttributes = FontAttributes.Italic }, 1, 0);

                    var close = new Image() { Source = "close.png", WidthRequest = 14, Aspect = Aspect.AspectFit };

                    // On confirmation the card is hidden at once, and an "IsRead" record stamped
                    // with the current time is saved so the next _render skips this notice.
                    close.TapEventAddOrReplace(async () =>
                    {                     

                        if (await ParentPage.DisplayAlert("", "скрыть уведомление", "ДА", "НЕТ"))
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                frame.IsVisible = false;
                            });


                            if (i != null)
                                await AdvancedParameters.Context.Repository.SaveItemAsync(new AdvancedParameters(i, "IsRead") { DateTimeValue = DateTime.Now });
                        }
                    });

                    grid.Children.Add(close, 2, 0);

                    stackContainer.Children.Add(grid);
                    stackContainer.Children.Add(title);
                    stackContainer.Children.Add(content);

                    // The image and the link row are added only when the notice supplies them; the
                    // link label is told whether an image comes before it.
                    if (!string.IsNullOrWhiteSpace(i.IMG))
                    {
                        var img = Common.Methods.CachedImage(680, i.IMG);

                        img.HorizontalOptions = LayoutOptions.Center;
                        img.VerticalOptions = LayoutOptions.Start;

                        img.Aspect = Aspect.AspectFit;


                        img.PropertySet();

                        img.MinimumWidthRequest = 680;

                        img.HorizontalOptions = LayoutOptions.Center;
                        img.VerticalOptions = LayoutOptions.Start;



                        img.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () =>
                        {

                            // Taps that arrive while TapTimeout reports true are ignored.
                            if (Common.Methods.TapTimeout())
                                return;

                            await i.RedirectURL();


                        }) });

                        stackContainer.Children.Add(img);
                    }

                    if (i.IsRedirect)
                    {
                        stackContainer.Children.Add(i.RedirectUrlLabel(!string.IsNullOrWhiteSpace(i.IMG)));
                    }

                    frame.Content = stackContainer;

                    Device.BeginInvokeOnMainThread(() => {
                        stack.Children.Add(frame);
                    });
                }
            }
        }
    }
}
