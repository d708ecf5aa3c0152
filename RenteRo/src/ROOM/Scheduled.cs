/*
 * Builds a tabbed weekly schedule for one department, with one tab per weekday, and loads each tab
 * from the server on first show and again every time it appears. Tabs are created in the
 * constructor on iOS and on the first Appearing event on Android. Each tab keeps its weekday
 * number as BindingContext, and _UpdateDay sends that number with the department Id in a
 * "ROOM.GetWeekDay" request. The response goes to _render, which builds or clears a
 * pull-to-refresh layout and adds one card per item through _renderItem. Cards open an InfoPage
 * from the photo or the details link, and some carry a reservation button that finds the next date
 * and books after the user confirms.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Common.Static;
using RenteRo.Views.NTA.Models;
using RenteRo.Views.ROOM.Models;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RenteRo.Views.ROOM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scheduled : TabbedPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for WeekDictionary, created on first access.
        /// </summary>
        private Dictionary<int, string> __WeekDictionary;
        /// <summary>
        /// The department whose schedule is shown; its Id is sent with every day request.
        /// </summary>
        DepartamentModel departamentModel { get; set; }
        /// <summary>
        /// Maps DayOfWeek numbers (Sunday is 0) to short tab titles. Tabs are added in the order
        /// these keys are enumerated, so Monday is listed first and Sunday last.
        /// </summary>
        private Dictionary<int, string> WeekDictionary => __WeekDictionary ??= new Dictionary<int, string>()
        {
            { 1, "Пн"},
            { 2, "Вт"},
            { 3, "Ср"},
            { 4, "Чт"},
            { 5, "Пт"},
            { 6, "Сб"},
            { 0, "Вс"},
        };

        public Scheduled(DepartamentModel departamentModel)
        {
            // This must be set before any tab loads, because _UpdateDay reads departamentModel.Id.
            this.departamentModel = departamentModel;
            BindingContext = this;
            this.ToolButtonHome();
            this.StyleSetter();
            // On iOS the tabs are built at once. On Android they wait for Appearing, and on later
            // appearances the same handler reloads the selected tab. Other platforms add no tabs
            // here.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _TabbetAddPages(this, null);
                    break;

                case Device.Android:
                    this.Appearing += _TabbetAddPages;
                    break;
            }
        }

        /// <summary>
        /// Creates the tabs on the first call; on later calls it only reloads the day that is
        /// currently shown.
        /// </summary>
        private void _TabbetAddPages(object sender, EventArgs e)
        {
            // Tabs already exist, so the visible one is refreshed instead of adding a second set.
            if (this.Children.Count > 0)
            {
                if (CurrentPage is null)
                    return;
                _UpdateDay(CurrentPage as ContentPage);
                return;
            }
            var day = DateTime.Now;
            foreach (int key in WeekDictionary.Keys)
            {
                // DayOfWeek casts to 0–6 with Sunday as 0, matching the keys. For example, on a
                // Wednesday it is 3, so the "Ср" tab becomes current.
                var isCurrent = (int)day.DayOfWeek == key;
                // The key is kept as BindingContext so that _UpdateDay knows which weekday to
                // request for this tab.
                ContentPage page = new ContentPage()
                {
                    Title = WeekDictionary[key],
                    BindingContext = key
                };
                // Every time a tab is shown, its schedule is requested again, so switching tabs
                // reloads the data.
                page.Appearing += (object sen, EventArgs ev) => _UpdateDay(sen as ContentPage);

                this.Children.Add(page);
                if (isCurrent)
                {
                    CurrentPage = page;
                }
            }
        }
        /// <summary>
        /// Being async void, callers do not wait for it, and the data reaches the tab later through
        /// the _render callback. A non-null string returned by the request is shown as a long
        /// toast.
        /// </summary>
        private async void _UpdateDay(ContentPage page)
        {
            if (page == null)
            {
                return;
            }
            // A tab with no content is loading for the first time. The spinner also tells _render
            // to replace it with the full layout rather than clear an existing one.
            if (page.Content == null)
                page.Content = new ActivityIndicator() { IsRunning = true, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            // The weekday comes from the BindingContext set in _TabbetAddPages. If it is missing
            // or does not parse as an int, loading stops and the spinner stays.
            if (page.BindingContext == null || !int.TryParse(page.BindingContext.ToString(), out int day))
                return;

            IsBusy = true;
            string result = null;
            // The callback gets the parsed WeekDay as its first argument and renders into the tab
            // that made the request, which the closure keeps even if the user switches tabs
            // meanwhile.
            result = await HTTP.REQUEST<ScheduledModel.WeekDay>("Model"
                                                        , new { T = "ROOM.GetWeekDay", W = day, I = departamentModel.Id }
                                                        , (x, y, z) => _render(x, page)
                                                        , true);
            IsBusy = false;
            if (result != null)
            {
                DEVICE.ToastLong(result, this);
            }
        }

        /// <summary>
        /// The first render swaps the spinner for RefreshView &gt; ScrollView &gt; StackLayout.
        /// Later renders keep that layout and only clear the StackLayout's children, so the
        /// structure is never nested twice.
        /// </summary>
        private void _render(ScheduledModel.WeekDay model, ContentPage contentPage)
        {
            if (contentPage.Content is ActivityIndicator)
            {
                var pullToRefresh = new RefreshView()
                {
                    IsEnabled = true
                };
                // The command starts a reload and clears the refresh indicator at once without
                // waiting, because _UpdateDay is async void. The list is replaced when the
                // response arrives.
                pullToRefresh.Command = new Command(() =>
                {
                    _UpdateDay(contentPage);
                    pullToRefresh.IsRefreshing = false;
                });
                ScrollView scrollView = new ScrollView();
                StackLayout stackLayout = new StackLayout()
                {
                    Margin = new Thickness(3),
                    Padding = new Thickness(0),
                    BindingContext = model,
                    
                };
                pullToRefresh.Content = scrollView;
                contentPage.Content = pullToRefresh;
                scrollView.Content = stackLayout;

            }
            else
            {
                (((contentPage.Content as RefreshView).Content as ScrollView).Content as StackLayout).Children.Clear();
            }

            // Items are shown in TimeBegin order whatever order the server returns. An empty list
            // leaves the tab blank.
            var items = model.Items.OrderBy(x => x.TimeBegin);
            foreach (var item in items)
            {
                // The layout is looked up again on each pass because the branch above may have
                // just created it.
                _renderItem(((contentPage.Content as RefreshView).Content as ScrollView).Content as StackLayout, item);
            }
        }

        /// <summary>
        /// Builds one card. Column 0 is auto-sized for the photo and column 1 takes the remaining
        /// width. Row 0 holds the photo and the time, room, service and price; row 1 holds the
        /// employee and description text; row 2 holds the reservation control.
        /// </summary>
        private void _renderItem(StackLayout parent, ScheduledModel.WeekDay.Item item)
        {
            var frame = new Frame()
            {
                CornerRadius = 1f
            };
            frame.Padding = new Thickness(3, 10);
            frame.HasShadow = false;

            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // The third row is 80 high when a reservation control can go there, and a 20-high gap
            // otherwise.
            grid.RowDefinitions.Add(new RowDefinition() { Height = item.ReservEnabled ? 80 : 20 });

            var img = Image(item);
            img.Margin = new Thickness(5);
            grid.Children.Add(img, 0, 0);
            // The photo covers rows 0 and 1 of column 0.
            Grid.SetRowSpan(img, 2);

            StackLayout stackLayoutDescription = new StackLayout()
            {
                Margin = 0
            };
            grid.Children.Add(stackLayoutDescription, 1, 0);

            stackLayoutDescription.Children.Add(new Label()
            {
                Text = $"{item.TimeBegin.ToShortString()} - {item.TimeEnd.ToShortString()}",
                FontFamily = "digital.ttf#digital",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            });
            stackLayoutDescription.Children.Add(new Label() { Text = item.RoomName ?? "", FontAttributes = FontAttributes.Bold });
            // Nomenclature must be non-null here; only its Name and PriceString fall back to an
            // empty string.
            stackLayoutDescription.Children.Add(new Label() { Text = item.Nomenclature.Name ?? "", TextColor = Color.Black });
            stackLayoutDescription.Children.Add(new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                            new Label(){ Text = "Стоимость:" },
                            new Label(){ Text = item.Nomenclature.PriceString ?? "", TextColor = Color.Black, FontAttributes = FontAttributes.Bold }
                            }
            });
            StackLayout stackLayout = new StackLayout()
            {
                Margin = 0
            };
            grid.Children.Add(stackLayout, 0, 1);
            // Employee must be non-null; only FIO falls back to an empty string.
            stackLayout.Children.Add(new Label() { Text = item.Employee.FIO ?? "", Margin = new Thickness(0, 10, 0, 0), TextColor = Color.Black });
            // The break limits this to the first description entry, styled by its own Properties.
            // A null collection adds nothing.
            foreach (var o in item.Nomenclature.DescriptionFull ?? new ObservableCollection<TextItem>())
            {
                stackLayout.Children.Add(new Label()
                {
                    Text = o.Value ?? "",
                    FontFamily = "Arial",
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 12
                }.PropertySet(o.Properties));
                break;
            }
            // The item's free-text description is added only when it contains non-whitespace text.
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                stackLayout.Children.Add(new Label()
                {
                    Text = item.Description ?? "",
                    TextColor = Color.Black
                });
            }

            // The "подробнее..." link uses a 30-wide icon column and an auto text column in one
            // 36-high row.
            var linkGrid = new Grid();
            linkGrid.RowDefinitions.Add(new RowDefinition() { Height = 36 });

            var ICON = new Image()
            {
                Source = "link_icon.png",
                WidthRequest = 26,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 3, 0, 0),

            };
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Absolute) });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Auto) });
            linkGrid.Children.Add(ICON, 0, 0);
            linkGrid.Children.Add(new Label()
            {
                Text = "подробнее...",
                FontAttributes = FontAttributes.None,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Colors.Blue
            }, 1, 0);
            // Tapping the link spins the icon and then opens the service details modally. Unlike
            // the photo tap, this path does not check Methods.TapTimeout.
            linkGrid.TapEventAddOrReplace(async () =>
            {
                await ICON.AnimationRotate();
                IPopupInfo instance = new NTAModel();
                instance.Type = item.Nomenclature.Type;
                instance.IMG = item.Nomenclature.IMG;
                instance.Title = item.Nomenclature.Name;
                instance.Id = item.Nomenclature.Id;
                instance.Rating = item.Rating;
                // The details list is rebuilt on each tap. The name is always added; the price is
                // added only when it is positive.
                instance.DescriptionFull = new ObservableCollection<TextItem>();
                instance.DescriptionFull.Add(new TextItem() { Name = "Наименование", Value = item.Nomenclature.Name });
                if (item.Nomenclature.Price > 0)
                {
                    instance.DescriptionFull.Add(new TextItem() { Name = "PRICE", Value = item.Nomenclature.Price.F(2) });

                }
                // Any property change on the popup model copies its latest rating onto the item
                // and raises the item rating's notification. The card's RatingInfoView is bound to
                // item.Rating and updates from it.
                instance.PropertyChanged += (object sen, PropertyChangedEventArgs ev) =>
                {
                    item.Rating.Last = instance.Rating.Last;
                    item.Rating.OnPropertyChanged(nameof(item.Rating.Last));

                    OnPropertyChanged(nameof(this._renderItem));
                };
                await Navigation.PushModalAsync(new NavigationPage(new InfoPage(instance)), true);
            });
            stackLayout.Children.Add(linkGrid);


            // An optional extra label whose text and look come entirely from server-supplied
            // properties.
            if (item.LimitDescriptionLabelProperty != null)
            {
                stackLayout.Children.Add(new Label().PropertySet(item.LimitDescriptionLabelProperty));
            }

            stackLayout.Children.Add(new RatingInfoView() { BindingContext = item.Rating });

            // The text block spans both columns of row 1.
            Grid.SetColumnSpan(stackLayout, 2);

            // When reservations are enabled, row 2 gets the add button if IsReserv has no value.
            // Otherwise it gets a server-styled label that opens ButtonLabelRedirect. With
            // ReservEnabled false, row 2 stays empty.
            if (item.ReservEnabled)
            {
                if (!item.IsReserv.HasValue)
                {
                    var IMG = ButtonAddReserv(item);
                    grid.Children.Add(IMG, 0, 2);
                    Grid.SetColumnSpan(IMG, 2);
                }
                else
                {
                    var labelIsReserv = new Label();
                    labelIsReserv.PropertySet(item.ButtonLabelProperties);
                    labelIsReserv.TapEventAddOrReplace(async () =>
                    {
                        await labelIsReserv.AnimationScale();
                        await Methods.RedirectURL(item.ButtonLabelRedirect);
                    });
                    grid.Children.Add(labelIsReserv, 0, 2);
                    Grid.SetColumnSpan(labelIsReserv, 2);
                }
            }
            frame.Content = grid;
            parent.Children.Add(frame);

            parent.Children.Add(new SeparatorView());

            // Asks the parent to lay out again once the card and separator are added.
            parent.ForceLayout();
        }

        /// <summary>
        /// Builds the 100×100 employee photo, downsampled to view size. Tapping it opens details
        /// for both the employee and the service.
        /// </summary>
        private CachedImage Image(ScheduledModel.WeekDay.Item item)
        {
            var cachedImage = new CachedImage();
            cachedImage.HorizontalOptions = LayoutOptions.Center;
            cachedImage.VerticalOptions = LayoutOptions.Start;
            cachedImage.Aspect = Aspect.AspectFit;
            cachedImage.HeightRequest = 100;
            cachedImage.WidthRequest = 100;
            cachedImage.DownsampleToViewSize = true;
            cachedImage.Source = item.Employee.IMG;
            cachedImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // When Methods.TapTimeout() returns true, the tap is ignored.
                    if (Methods.TapTimeout())
                    {
                        return;
                    }
                    await cachedImage.AnimationScale();
                    IPopupInfo instance = new NTAModel();
                    instance.Type = item.Employee.Type;
                    instance.IMG = item.Employee.IMG;
                    instance.Title = item.Employee.FIO;
                    instance.Id = item.Employee.Id;
                    instance.Rating = item.Rating;
                    instance.DescriptionFull = new ObservableCollection<TextItem>();
                    // Entries go in this order: specialist name, the employee's entries, service
                    // name, price when positive, then the service's entries.
                    instance.DescriptionFull.Add(new TextItem() { Name = "Специалист", Value = item.Employee.FIO });
                    // Employee.DescriptionFull is enumerated with no null fallback, so it must be
                    // non-null here, unlike Nomenclature.DescriptionFull below.
                    foreach (var x in item.Employee.DescriptionFull)
                    {
                        instance.DescriptionFull.Add(x);
                    }

                    instance.DescriptionFull.Add(new TextItem() { Name = "Наименование", Value = item.Nomenclature.Name });
                    if (item.Nomenclature.Price > 0)
                    {
                        instance.DescriptionFull.Add(new TextItem() { Name = "PRICE", Value = item.Nomenclature.Price.F(2) });

                    }
                    foreach (var x in item.Nomenclature.DescriptionFull ?? new ObservableCollection<TextItem>())
                    {
                        instance.DescriptionFull.Add(x);
                    }

                    // Copies the popup's latest rating back onto the item so that views bound to
                    // item.Rating refresh.
                    instance.PropertyChanged += (object sen, PropertyChangedEventArgs ev) =>
                    {
                        item.Rating.Last = instance.Rating.Last;
                        item.Rating.OnPropertyChanged(nameof(item.Rating.Last));

                        OnPropertyChanged(nameof(Image));
                    };
                    await Navigation.PushModalAsync(new NavigationPage(new InfoPage(instance)), true);
                }),
                NumberOfTapsRequired = 1,
            });
            cachedImage.Transformations.Add(new CornersTransformation(1, CornerTransformType.AllRounded));
            return cachedImage;
        }

        /// <summary>
        /// Builds the reservation button, whose tap makes two server round trips. The first finds
        /// the next date for RoomScheduleId; after the user confirms, the second books that date.
        /// </summary>
        private Image ButtonAddReserv(ScheduledModel.WeekDay.Item item)
        {
            var image = new Image();
            image.HorizontalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            image.Aspect = Aspect.AspectFit;
            image.WidthRequest = 50;
            image.HeightRequest = 50;
            image.Source = item.ButtonImage;
            image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (Methods.TapTimeout())
                    {
                        return;
                    }
                    await image.AnimationRotate();
                    string result = null;
                    DateTime? date = null;
                    object request = new { T = "ROOM.FindNextDate", I = item.RoomScheduleId };
                    IsBusy = true;
                    // The button is disabled during the lookup so that repeated taps cannot start
                    // another one. UI changes are posted to the main thread.
                    Device.BeginInvokeOnMainThread(() => image.IsEnabled = false);
                    result = await HTTP.REQUEST<ResultResponse>("Model", request, async (x, y, z) =>
                    {
                        // The date is read inside the callback. If the response has a nonzero
                        // Error and a description, that description is shown.
                        date = await x.ResultAsync<DateTime?>(CurrentPage);
                        if (x.Error != 0 && !string.IsNullOrWhiteSpace(x.Description))
                        {
                            Methods.ErrorAction(x.Description, CurrentPage);
                        }
                    }, false);
                    IsBusy = false;
                    Device.BeginInvokeOnMainThread(() => image.IsEnabled = true);
                    // A non-null result is a message from the request itself; it is shown and the
                    // flow stops.
                    if (result != null)
                    {
                        Methods.ErrorAction(result, CurrentPage);
                        return;
                    }
                    // Without a date there is nothing to book, so the user is told and the flow
                    // ends.
                    if (!date.HasValue)
                    {
                        Methods.ErrorAction("Дата записи не определена!", CurrentPage);
                        return;
                    }
                    // The user must confirm the proposed date; answering "НЕТ" ends the flow
                    // without booking.
                    if (!await Application.Current.MainPage.DisplayAlert("Предварительная запись", $"Ближайшая дата {date.Value.ToShortDateString()} Продолжить?", "ДА", "НЕТ"))
                    {
                        return;
                    }
                    // The booking request sends the date in SQL format and the whole item
                    // serialized to JSON.
                    request = new { T = "ROOM.AddReservation", D = date.Value.SQLFormat(), J = JsonConvert.SerializeObject(item) };
                    IsBusy = true;
                    Device.BeginInvokeOnMainThread(() => image.IsEnabled = false);
                    result = await HTTP.REQUEST<ResultResponse>("Model", request, (x, y, z) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // After booking, the button stays disabled unless the response's Error
                            // equals 1, so a finished booking cannot be sent again from this card.
                            image.IsEnabled = x.Error == 1;
                            await x.ResultAsync(CurrentPage);
                        });
                    }, false);
                    IsBusy = false;
                    if (result != null)
                    {
                        Methods.ErrorAction(result, CurrentPage);
                        // If the request itself fails, the button is enabled again so the user can
                        // retry.
                        Device.BeginInvokeOnMainThread(() => image.IsEnabled = true);
                    }
                }),
                NumberOfTapsRequired = 1,
            });
            return image;
        }

        /// <summary>
        /// When the new value equals the stored one, it returns false and neither onChanged nor the
        /// notification runs. Otherwise it stores the value, runs onChanged, raises PropertyChanged
        /// for the caller's name and returns true.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
