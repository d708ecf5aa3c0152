/*
 * Shows a scrolling list of text-content sections for the ID given to the constructor, fetched
 * through HTTP.REQUEST and rendered into one vertical StackLayout. Render builds the view tree
 * once and calls Update, which shows a spinner and requests the next page; the page number comes
 * from how many item blocks are already shown. The response callback runs _renderItems on the main
 * thread, which renders each item as a group row or a content block and then re-attaches Scrolled.
 * Scrolled detaches itself near the bottom and calls Update for more. refresh and pull-to-refresh
 * clear the shown items, the image list and the scroll mark, then load again.
 */
using RenteRo.Views.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.TextContent
{
    public partial class TextContentPage : ContentPage
    {
        /// <summary>
        /// Holds every rendered item block plus the loading indicator. Pagination counts its
        /// StackLayout children, so any other StackLayout added here would shift the requested
        /// page.
        /// </summary>
        StackLayout STACK;
        ScrollView SCROLL;
        /// <summary>
        /// Scroll threshold that last triggered a load. Scrolled will not load again at the same
        /// threshold, and refresh sets it back to 0.
        /// </summary>
        double scrollingSpace;
        RefreshView refreshView { get; set; }
        /// <summary>
        /// Sent as the second request value. When it is null, the constructor titles the page
        /// "Разделы".
        /// </summary>
        long? ID { get; set; }
        void refresh()
        {
            // Detach first so a scroll event during the reload cannot start a second Update;
            // _renderItems attaches the handler again once items arrive.
            SCROLL.Scrolled -= Scrolled;
            scrollingSpace = 0;
            STACK.Children.Clear();
            // The carousel list must start empty, or it would keep images from the previous load.
            imgArr.Clear();
            Update();
        }
        /// <summary>
        /// Distinct image URLs in the order first shown. The list is shared by every image's
        /// carousel tap, so the carousel pages through all images loaded so far.
        /// </summary>
        List<string> imgArr = new List<string>();// массив картинок в разделе текста
        public TextContentPage(long? id = null)
        {
            this.ID = id;
            this.StyleSetter();
            this.ToolButtonHome();
            this.ToolButtonRefresh(() => refresh()).Text = "Обновить";
            Render();
            // A titled parent in the response later overwrites this.
            Title = id != null ? string.Empty : "Разделы";
        }
        void Render()
        {
            STACK = new StackLayout()
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };
            SCROLL = new ScrollView
            {
                Content = STACK,
            };

            refreshView = new RefreshView
            {
                Command = new Command(x =>
                {
                    // refresh only starts the async Update, so the pull spinner is hidden at once
                    // and the ActivityIndicator shows the progress instead.
                    refresh();
                    refreshView.IsRefreshing = false;
                }),
                Content = SCROLL
            };
            Content = refreshView;
            Update();
        }
        async void Update()
        {
            // Reuse an indicator that is already present so repeated scroll loads do not stack
            // spinners.
            var indicator = (STACK.Children).Where(x => x is ActivityIndicator).FirstOrDefault();
            if (indicator == null)
            {
                indicator = new ActivityIndicator() { IsRunning = true, HorizontalOptions = LayoutOptions.CenterAndExpand };
                STACK.Children.Add(indicator);
            }
            IsBusy = true;
            string error = null;
            // Only item blocks are StackLayouts; the indicator is an ActivityIndicator and is not
            // counted. For example, with 20 blocks shown, Pagenation runs on 20.
            int pagenation = (STACK.Children.Where(x => x is StackLayout)).Count().Pagenation();
            Tuple<string, long?, int> request = new Tuple<string, long?, int>("TextContent.Get", this.ID, pagenation);
            error = await HTTP.REQUEST<Models.ResponceModel>("Model", request, (x, y, z) =>
            {
                // The callback touches views, so rendering is posted to the main thread.
                Device.BeginInvokeOnMainThread(() => _renderItems(x, y, z));
            }, true);
            // This runs after the request whether or not the callback fired, so the spinner is
            // also cleared when an error comes back.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                refreshView.IsRefreshing = false;
                _removeActivityIndicator();
            });
            if (error != null)
                error.ToastLong(this);
        }
        void _removeActivityIndicator()
        {
            var indicator = (STACK.Children).Where(x => x is ActivityIndicator).FirstOrDefault();
            if (indicator != null)
                STACK.Children.Remove(indicator);
        }
        void _renderItems(Models.ResponceModel responceModel, bool cache, string key)
        {
            // The indicator is hidden as soon as data arrives, which can be before the request
            // await in Update finishes.
            Device.BeginInvokeOnMainThread(() =>// закрыть индикатор
            {
                IsBusy = false;
                refreshView.IsRefreshing = false;
                _removeActivityIndicator();
            });
            // формирование страницы
            StackLayout RenderPage(Models.ResponceModel.TextContentModel model)
            {
                StackLayout sl = new StackLayout
                {
                    Padding = new Thickness(5, 10)
                };
                // Each item is matched by its lowercased Name against the ItemType member names;
                // names that match none are skipped.
                foreach (var i in model.Items)
                {
                    switch (i.Name.ToLower())
                    {
                        case nameof(Models.ResponceModel.TextContentModel.ItemType.title):
                            var titleView = new Label { Text = i.Value, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(3, 5), FontAttributes = FontAttributes.Bold }.PropertySet(i.Properties);
                            if (!string.IsNullOrWhiteSpace(i.RedirectUrl))// если есть адрес для перехода
                                titleView.TapEventAddOrReplace(async () =>
                                {
                                    // A tap does nothing while Value is blank, even though it
                                    // navigates to RedirectUrl.
                                    if (string.IsNullOrWhiteSpace(i.Value)) return;
                                    await i.RedirectUrl.RedirectURL();
                                });
                            sl.Children.Add(titleView);
                            break;
                        case nameof(Models.ResponceModel.TextContentModel.ItemType.text):
                            var textView = new Label { Text = i.Value, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Italic, Margin = new Thickness(3, 5) }.PropertySet(i.Properties);
                            if (!string.IsNullOrWhiteSpace(i.RedirectUrl))// если есть адрес для перехода
                                textView.TapEventAddOrReplace(async () =>
                                {
                                    if (string.IsNullOrWhiteSpace(i.Value)) return;
                                    await i.RedirectUrl.RedirectURL();
                                });
                            sl.Children.Add(textView);
                            break;
                        case nameof(Models.ResponceModel.TextContentModel.ItemType.img):
                            // The same 680 width is also set as the minimum width below.
                            var img = Methods.CachedImage(680, i.Value, false);
                            img.HorizontalOptions = LayoutOptions.Center; img.VerticalOptions = LayoutOptions.Start; img.Aspect = Aspect.AspectFit;
                            img.PropertySet(i.Properties);
                            img.MinimumWidthRequest = 680;
                            // Repeated URLs are added once, so the carousel shows each image a
                            // single time.
                            if (!imgArr.Contains(i.Value)) imgArr.Add(i.Value);
                            img.HorizontalOptions = LayoutOptions.Center; img.VerticalOptions = LayoutOptions.Start;
                            if (!string.IsNullOrWhiteSpace(i.RedirectUrl))// если есть адрес для перехода
                                img.TapEventAddOrReplace(async () =>
                                {
                                    if (string.IsNullOrWhiteSpace(i.Value)) return;
                                    await i.RedirectUrl.RedirectURL();
                                });
                            else// если нет адреса для перехода, ссылка на саму картинку
                                img.TapEventAddOrReplace(async () =>
                                {
                                    if (string.IsNullOrWhiteSpace(i.Value)) return;
                                    // Opens the carousel over every collected image, starting at
                                    // this one.
                                    await Navigation.PushModalAsync(new ImageCarouselPage(imgArr, i.Value));
                                });
                            sl.Children.Add(img);
                            break;
                        case nameof(Models.ResponceModel.TextContentModel.ItemType.url):
                            if (i.Value.StartsWith("@http"))
                            {
                                var webView = new WebView() { Source = i.Value.Remove(0, 1), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, MinimumHeightRequest = 300, Margin = new Thickness(3, 5) };
                                sl.Children.Add(webView);
                            }
                            else
                            {
                                var urlView = i.Value.UrlLabelBuilder(true, i.Properties);
                                urlView.HorizontalOptions = LayoutOptions.Start; urlView.Margin = new Thickness(3, 5);
                                sl.Children.Add(urlView);
                            }
                            break;
                        default:
                            break;
                    }

                }
                sl.Children.Add(new Common.Controls.SeparatorView() { Margin = new Thickness(5) });
                // The finished block and its model go to AddReplaceItem rather than straight into
                // STACK.Children.
                STACK.AddReplaceItem(sl, model);
                return sl;
            }
            // Группа
            StackLayout RenderGroup(Models.ResponceModel.TextContentModel model)
            {
                var stackLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5, 0),
                    Margin = 0,
                    Spacing = 0,
                };
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = 0,
                    Padding = new Thickness(0, 5)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Auto) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Auto) });
                // These lookups compare Name exactly, while RenderPage lowercases it first.
                var titleItem = model.Items.FirstOrDefault(x => x.Name == nameof(Models.ResponceModel.TextContentModel.ItemType.title));
                var textItem = model.Items.FirstOrDefault(x => x.Name == nameof(Models.ResponceModel.TextContentModel.ItemType.text));
                var imgItem = model.Items.FirstOrDefault(x => x.Name == nameof(Models.ResponceModel.TextContentModel.ItemType.img));
                // The section Icon is used when there is no img item or its value is blank.
                var imgUrl = string.IsNullOrWhiteSpace(imgItem?.Value) ? model.Icon : imgItem?.Value;
                var image = Methods.CachedImage(58, imgUrl, false);
                image.HorizontalOptions = LayoutOptions.Start; image.VerticalOptions = LayoutOptions.Start; image.WidthRequest = 58; image.PropertySet(imgItem?.Properties);
                grid.Children.Add(image, 0, 0);
                // The image fills both rows at the left, with the title and the text stacked to
                // its right.
                Grid.SetRowSpan(image, 2);
                grid.Children.Add(new Label { Text = titleItem?.Value, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Black }.PropertySet(titleItem?.Properties), 1, 0);
                grid.Children.Add(new Label { Text = textItem?.Value, HorizontalOptions = LayoutOptions.StartAndExpand, FontAttributes = FontAttributes.Italic }.PropertySet(textItem?.Properties), 1, 1);
                var detailView = new RenteRo.Views.Common.Controls.DetailLinkView();
                detailView.Tap += (sen, ev) => nav();
                grid.Children.Add(detailView, 1, 2);
                // Both the detail link and a tap on the whole row run this: highlight this row in
                // STACK, rotate the image, then navigate.
                async void nav()
                {
                    STACK.ChildrenSelectedToggle(stackLayout, Color.FromHex("#f5f5f5"), Color.White);// переключить выделенное
                    await image.AnimationRotate();
                    // For example, Id 15 yields "@15".
                    await $"@{model.Id}".RedirectURL();
                }
                stackLayout.TapEventAddOrReplace(nav);
                stackLayout.Children.Add(grid);
                stackLayout.Children.Add(new Common.Controls.SeparatorView() { Margin = new Thickness(5, 0) });
                STACK.AddReplaceItem(stackLayout, model);
                return stackLayout;
            }
            // Only a response that carries a Parent renames the page.
            if (responceModel.Parent != null) Title = responceModel.Parent.Name;
            responceModel.Items.ToList<Common.Models.IItem>().SetKey(key);
            // Only non-cache data removes shown blocks that are missing from the response for this
            // key; cached data leaves existing blocks in place.
            if (!cache)
                STACK.ChildrenRemoveNotExists(responceModel.Items.ToList<Common.Models.IItem>(), key);
            // The return values are not used; each block is placed by AddReplaceItem inside
            // RenderGroup or RenderPage.
            foreach (var i in responceModel.Items)
            {
                if (i.IsGroup)
                    RenderGroup(i);
                else
                    RenderPage(i);
            }
            // Remove before add so the handler is never attached twice when several responses
            // render.
            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled;
        }
        void Scrolled(object sender, ScrolledEventArgs e)
        {
            var s = sender as ScrollView;
            // For example, with content height 2000 and view height 800, the threshold is 1190,
            // and a load starts once ScrollY passes 1190.
            double scrolling = s.ContentSize.Height - s.Height - 10;
            if (scrolling < e.ScrollY && scrollingSpace != scrolling)// если прокручен конец и не совпадает с прошлым
            {
                scrollingSpace = scrolling;
                // The handler stays detached until the next render attaches it again, so one load
                // runs at a time.
                s.Scrolled -= Scrolled;
                Update();
            }
        }
    }
}
