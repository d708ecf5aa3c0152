/*
 * Home page that loads one office model through HTTP.REQUEST and spreads it over several XAML
 * stacks and child controls. _update requests the office under the "HomePage.Detail" key. _render
 * stores it on the view model, rebuilds the head and footer links and tells the child controls to
 * update. It then starts two more requests of its own, for accordion links and sub-menu links. For
 * data not marked as cache, VersionUpdate may offer an app update, throttled by a timestamp in the
 * AdvancedParameters table. Changes to children are queued with Device.BeginInvokeOnMainThread.
 */
using RenteRo.Views.Common;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;

namespace RenteRo.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detail : ContentPage
    {
        public Model viewModel { get; private set; }
        /// <summary>
        /// Set in the constructor, so it always points at the most recently built Detail page.
        /// </summary>
        public static Detail Ref { get; private set; }
        public Detail()
        {
            Ref = this;
            BindingContext = viewModel = new Model();
            // The refresh command swaps in a whole new Model and carries the command itself
            // across. Without that, pull-to-refresh would stop working after the first reload.
            viewModel.LoadItemsCommand = new Command(() => {
                BindingContext = viewModel = new Model { LoadItemsCommand = viewModel.LoadItemsCommand };
                _update();
            });
            this.StyleSetter();
            InitializeComponent();
            // Loading starts as soon as the page is built, not on Appearing.
            _update();
        }
        async void _update()
        {
            IsBusy = true;
            string error = null;
            Tuple<string> options = new Tuple<string>("HomePage.Detail");
            // A null result means success. _render receives the office together with a flag saying
            // whether it came from cache.
            error = await HTTP.REQUEST<Model.Office>("Model", options, _render, true);
            if (error != null)
            {
                Methods.ErrorAction(error, this);
            }
            // The refresh spinner is stopped whether or not the request failed.
            Device.BeginInvokeOnMainThread(() => {
                refreshView.IsRefreshing = false;
            });
            IsBusy = false;
            viewModel.IsBusy = false;
        }
        private void _render(Model.Office office, bool cache, string key)
        {
            viewModel.Item = office;
            viewModel.OnPropertyChanged("Item");
            links_Render(office);
            // Each HorizontalScrollView placed directly in stack_wraper reloads itself with this
            // page as its parent.
            foreach (var item in stack_wraper.Children.Where(x => x is HorizontalScroll.Controls.HorizontalScrollView))
            {
                ((HorizontalScroll.Controls.HorizontalScrollView)item).Update(this);
            }
            homeUnivesalStackView.Update(this);
            lastNotify.Update(this);
            // The percent chart is only refreshed when the office enables it.
            if (viewModel.Item.PercentChartIsEnabled)
            {
                viewPercentChartContainer.Update();
            }

            // These three calls are not awaited, so the accordion and sub-menu requests run on
            // their own and may finish after _render returns.
            accordion_Render();
            viewQuestionnaire.Update();
            LinksRenderAsync();
            // The update prompt runs only for data not flagged as cache, so an offline or cached
            // render never shows it.
            Device.BeginInvokeOnMainThread(() => {
                depositControlView.IsVisible = office.DepositControl;
                if (!cache)
                {
                    VersionUpdate(office);
                }

            });
            // The deposit control is refreshed only when enabled, matching the visibility set
            // above.
            if (office.DepositControl) {
                depositControlView.Update();
            }
        }
        async void VersionUpdate(Model.Office office)
        {
            // Without an "AppVersionUpdateInfo" entry in ObjectCollection no prompt is ever shown.
            if (!(office.ObjectCollection.ContainsKey("AppVersionUpdateInfo")))
            {
                return;
            }
            Dictionary<string, string> Properties = new Dictionary<string, string>();
            try
            {
                // The entry must convert to a string-to-string dictionary. Any conversion failure
                // silently skips the prompt.
                Properties = Common.Static.JsonNewtonTools.ConvertToObject<Dictionary<string, string>>(office.ObjectCollection["AppVersionUpdateInfo"]);
            }
            catch
            {
                return;
            }

            int Interval = 24;
            // The interval is in hours and defaults to 24. A missing or non-numeric "Interval"
            // falls back to 24, because a failed TryParse leaves 0, which is then reset.
            if (!int.TryParse(Properties.ContainsKey("Interval") ? Properties["Interval"] : $"{Interval}", out Interval)) Interval = 24; // часов интервал
            // The last prompt time is kept per office under the "AppVersionUpdateInfo" key.
            // Example: last prompt at 10:00 with an interval of 24, now 09:00 the next day, gives
            // 23 hours, which is less than 24, so it returns without prompting.
            DATABASE.AdvancedParameters Item = await DATABASE
                .AdvancedParameters.Context.Repository.GetItemAsync(office, "AppVersionUpdateInfo");
            if (Item != null)
            {
                if (Item.DateTimeValue.HasValue)
                {
                    if (DateTime.Now.Subtract(Item.DateTimeValue.Value).TotalHours < Interval)
                    {
                        return;
                    }
                }
            }
            if (Item == null)
            {
                Item = new DATABASE.AdvancedParameters(office, "AppVersionUpdateInfo");
            }
            // The timestamp is saved before the dialog opens, so the throttle counts from when the
            // prompt was offered, whatever the user answers.
            Item.DateTimeValue = DateTime.Now;
            await DATABASE.AdvancedParameters.Context.Repository.SaveItemAsync(Item); // теперь в дату и время мы пишем последнее обновление данных
            // теперь проверимся что предлагать клиенту
            string title = Properties.ContainsKey("title") ? Properties["title"] : string.Empty;
            string text = Properties.ContainsKey("text") ? Properties["text"] : string.Empty;
            string url = Properties.ContainsKey("url") ? Properties["url"] : string.Empty;
            if (await DisplayAlert(title, text, "ДА", "НЕТ"))
            {
                await Methods.RedirectURL(url);
            }

        }
        async void accordion_Render()
        {
            // A separate request with its own key, so the accordion can refresh apart from the
            // main office data.
            Tuple<string> options = new Tuple<string>("HomePage.LinksToAccordion");
            await HTTP.REQUEST<Model.Office>("Model", options, (Model.Office office, bool cach, string key) => {
                // Clearing is queued before the null check, so a null LinksToAccordion leaves the
                // accordion area empty. Being queued ahead of the adds below, it does not wipe
                // them.
                Device.BeginInvokeOnMainThread(() => {
                    stackLayoutAccordion.Children.Clear();
                });
                if (office.LinksToAccordion == null)
                {
                    return;
                }
                // One white italic title style is shared by every accordion built in this pass.
                Style TitleStyle = new Style(typeof(Label));
                TitleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                TitleStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Italic });

                Dictionary<string, string> Properties = new Dictionary<string, string>();
                // "AccordionProperies" is optional. A missing key or a failed conversion is
                // swallowed, leaving an empty dictionary for the accordions.
                try
                {
                    Properties = Common.Static.JsonNewtonTools.ConvertToObject<Dictionary<string, string>>(office.ObjectCollection["AccordionProperies"]);
                }
                catch
                {

                }

                foreach (KeyValuePair<string, List<Link>> x in office.LinksToAccordion)
                {
                    // Each dictionary key becomes one accordion, titled by that key and starting
                    // collapsed. Its "homepage_" plus key name is handed to Accordion, which keeps
                    // its collapse state under it.
                    Accordion accordion = new Accordion("homepage_" + x.Key, Accordion.State.Collaps, Properties) // где передается ключ к collapsState
                    {
                        Collaps = Accordion.State.Collaps,
                        Title = x.Key,
                        ScrollViewContainer = SCROLL,
                        TitleStyle = TitleStyle,
                        Margin = 0
                    };
                    foreach (var link in x.Value)
                    {
                        // Each link in the group is built as a StackLayout with a separator, in
                        // list order.
                        accordion.AccordionContent.Children.Add(link.Control<StackLayout>(this, new Link.Settings { SeparatorVisible = true }));
                    }
                    Device.BeginInvokeOnMainThread(() => {
                        stackLayoutAccordion.Children.Add(accordion);
                    });
                }
            }, true);
        }
        /// <summary>
        /// Head and footer links come from the main office payload, not from a separate request.
        /// </summary>
        void links_Render(Model.Office office)
        {

            Device.BeginInvokeOnMainThread(() => {
                stackLayoutLinksHead.Children.Clear();
                stackLayoutLinksFooter.Children.Clear();
            });
            // The office name is shown by default and is hidden below as soon as any head link
            // exists, so head banners take its place.
            label_OfficeName.IsVisible = true;
            // With a null Links list both stacks stay empty after the queued clear.
            if (office.Links == null)
            {
                return;
            }
            // Head and footer frames share these settings: no padding or corners, and a full-width
            // aspect-fill image that does not react to taps.
            Link.Settings _Settings = new Link.Settings
            {
                Padding = new Thickness(0),
                ImageTapEnable = false,
                SeparatorVisible = false,
                ImageHorizontalOptions = LayoutOptions.FillAndExpand,
                ImageVerticalOptions = LayoutOptions.Start,
                ImageAspect = Aspect.AspectFill,
                CornerRadius = 0,
            };
            // Types are matched case-insensitively against the enum member name, so
            // "homepagelinkhead" and "HomePageLinkHead" both match.
            foreach (var item in office.Links.Where(x => x.Type.ToLower() == nameof(Common.Models.Link.Types.HomePageLinkHead).ToLower())) // заголовок
            {
                label_OfficeName.IsVisible = false;
                Frame _Frame = item.Control<Frame>(this, _Settings);
                Device.BeginInvokeOnMainThread(() => {
                    stackLayoutLinksHead.Children.Add(_Frame); // добавляем первые
                });
            }
            foreach (var item in office.Links.Where(x => x.Type.ToLower() == nameof(Common.Models.Link.Types.HomePageLinkFooter).ToLower()))
            {
                Frame _Frame = item.Control<Frame>(this, _Settings);
                Device.BeginInvokeOnMainThread(() => {
                    stackLayoutLinksFooter.Children.Add(_Frame);
                });
            }
        }
        async void LinksRenderAsync() // подменю
        {
            Tuple<string> options = new Tuple<string>("HomePage.LinksAsync");
            // The sub-menu comes from its own request that returns a bare list of links.
            await HTTP.REQUEST<List<Common.Models.Link>>("Model", options, (List<Common.Models.Link> items, bool cache, string key) => {
                Device.BeginInvokeOnMainThread(() => {
                    stackLayoutLinksTop.Children.Clear();
                    stackLayoutLinksMiddle.Children.Clear();
                });
                // One settings instance, with a fresh ImageLinkBuffer list, is shared by every top
                // and middle link built in this callback.
                Common.Models.Link.Settings _Settings = new Common.Models.Link.Settings
                {
                    SeparatorVisible = true,
                    ImageLinkBuffer = new List<string>()
                };
                // Top and middle links are told apart by Type in the same case-insensitive way as
                // the head and footer links.
                foreach (var item in items.Where(x => x.Type.ToLower() == nameof(Common.Models.Link.Types.HomePageLinkTop).ToLower()))
                {
                    Frame _Frame = item.Control<Frame>(this, _Settings);
                    Device.BeginInvokeOnMainThread(() => {
                        stackLayoutLinksTop.Children.Add(_Frame);
                    });
                }
                foreach (var item in items.Where(x => x.Type.ToLower() == nameof(Common.Models.Link.Types.HomePageLinkMiddle).ToLower()))
                {
                    Frame _Frame = item.Control<Frame>(this, _Settings);
                    Device.BeginInvokeOnMainThread(() => {
                        stackLayoutLinksMiddle.Children.Add(_Frame);
                    });
                }
            }, true);
        }
        /// <summary>
        /// Bound as the page's BindingContext. The refresh command replaces the whole instance
        /// rather than resetting its fields.
        /// </summary>
        public class Model : ViewModels.BaseViewModel
        {
            Office _Item;
            public Office Item
            {
                get => _Item;
                set { _Item = value; OnPropertyChanged(nameof(Item)); }
            }
            /// <summary>
            /// Passed to the AdvancedParameters repository as the owner of stored values. Its
            /// explicit Id is the constant 1, so every Office instance presents the same id.
            /// </summary>
            public class Office : DATABASE.IAdvancedParameters
            {
                /// <summary>
                /// Names for the ObjectCollection entries this page reads. The reads themselves use
                /// matching string literals.
                /// </summary>
                public enum ObjectCollectionKeys
                {
                    AppVersionUpdateInfo,
                    AccordionProperies
                }
                long DATABASE.IAdvancedParameters.Id { get => 1; }
                public Dictionary<string, object> ObjectCollection { get; set; }
                public string OfficePhone { get; set; }
                /// <summary>
                /// Both link collections start empty rather than null.
                /// </summary>
                public List<Common.Models.Link> Links { get; set; } = new List<Common.Models.Link>();
                public Dictionary<string, List<Common.Models.Link>> LinksToAccordion { get; set; } = new Dictionary<string, List<Common.Models.Link>>();
                public int PageTakesQuantity { get; set; }
                public string OfficeName { get; set; }
                public bool PercentChartIsEnabled { get; set; }
                public bool DepositControl { get; set; }
            }
        }
    }
}
