/*
 * Shows a paged, filterable, sortable, searchable list of history items. Update sends the filter
 * index, sort index, search text and a page count derived from the existing HistoryItemView rows,
 * and its callback refreshes the toolbar filter and sort buttons and the title, then appends rows
 * through _render. Scrolled detaches itself near the bottom and _render reattaches it once rows
 * arrive, so one scroll triggers one load.
 */
using System.Collections.Generic;
using System.Linq;
using RenteRo.ViewModels;
using RenteRo.Views.NTA.History.Controls;
using RenteRo.Views.NTA.History.Models;
using Xamarin.Forms;
using RenteRo.Views.Common;
using System;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using RenteRo.Views.Common.Models;

namespace RenteRo.Views.NTA.History
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class HistoryBrowser : ContentPage, IFilter, ISorted
    {
        /// <summary>
        /// Last bottom threshold that triggered a load, so the same threshold never fetches twice;
        /// reset to 0 whenever rows are cleared.
        /// </summary>
        double scrollingSpace;
        public class ItemsViewModel : BaseViewModel
        {
            private ObservableCollection<BrowserHistoryModel.Item> _Items;
            public ObservableCollection<BrowserHistoryModel.Item> Items
            {
                get { return _Items; }
                set { _Items = value; OnPropertyChanged(nameof(Items)); }
            }

            public ItemsViewModel()
            {
                Items = new ObservableCollection<BrowserHistoryModel.Item>();
            }
        }

        public Action ResetAction { get; set; }

        public int FilterIndex { get; set; }
        public int SortedIndex { get; set; }

        public HistoryBrowser()
        {
            // Full reset sets filter and sort back to -1 before reloading, unlike the
            // pull-to-refresh command below, which keeps them.
            ResetAction = new Action(() =>
            {
                SCROLL.Scrolled -= Scrolled;
                STACK.Children.Clear();
                scrollingSpace = 0;
                ((IFilter)this).FilterIndex = -1;
                ((ISorted)this).SortedIndex = -1;
                Update();
            });

            this.StyleSetter();
            InitializeComponent();

            refreshView.Command = new Command(() =>
            {
                SCROLL.Scrolled -= Scrolled;
                STACK.Children.Clear();
                scrollingSpace = 0;
                Update();
                refreshView.IsRefreshing = false;
            });

            this.ToolButtonHome();
            this.ToolButtonRefresh(() => { ResetAction(); });
            this.ToolButtonSearch().Command = new Command(() =>
            {
                searchBarContainer.IsVisible = !searchBarContainer.IsVisible;

                if (!searchBarContainer.IsVisible)
                    searchBar.Text = string.Empty;
            });

            // Any text change resets filter, sort and rows, routed through Methods.TimerKeyPress
            // instead of calling ResetAction directly.
            searchBar.TextChanged += (x, y) =>
            {
                Methods.TimerKeyPress(() =>
                {
                    ResetAction();
                });
            };

            // Runs on every appearance without clearing STACK, so the page count is taken from the
            // rows already shown.
            this.Appearing += (sen, ev) =>
            {
                Update();
            };
        }


        async void Update()
        {
            activityIndicator.IsVisible = true;
            IsBusy = true;
            string _error = null;
            int pageCount = Views.Common.Methods.Pagenation(STACK.Children.Where(x => x is HistoryItemView).Count());
            var parameter = new Tuple<
                string,
                int,
                int,
                string,
                int>
            (
                "NTA.History",
                ((IFilter)this).FilterIndex,
                ((ISorted)this).SortedIndex,
                searchBar.Text,
                pageCount
            );

            _error = await HTTP.REQUEST<BrowserHistoryModel>("Model", parameter, (x, y, z) =>
            {
                x.DefaultDisplayActionSheet?.Show(this);

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ToolButtonFilter(x.Filters);
                    this.ToolButtonSorted(x.Sort);
                    this.Title = x.Title;
                    _render(x, y, z);
                });
            }, true);

            // Busy state is cleared after the await whether or not the request succeeded; a
            // non-null string returned by REQUEST is shown as a toast.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                activityIndicator.IsVisible = false;
            });
            if (_error != null)
                DEVICE.ToastLong(_error, this);
        }

        /// <summary>
        /// Gets the model, cache flag and key from REQUEST's callback. A null or empty Items list
        /// returns before Scrolled is reattached, so after an empty page scrolling requests nothing
        /// more until a reset or refresh.
        /// </summary>
        void _render(BrowserHistoryModel model, bool cache, string key)
        {
            if (model.Items == null || model.Items.Count() == 0)
                return;

            model.Items.ToList<IItem>().SetKey(key);
            // For fresh data, rows whose items are missing from this response under the same key
            // are removed before the new items are added.
            if (!cache)
                STACK.ChildrenRemoveNotExists<HistoryItemView>(model.Items.ToList<IItem>(), key);
            foreach (var item in model.Items)
                STACK.AddItem(new HistoryItemView(item, this));

            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled;
        }

        /// <summary>
        /// Removes only HistoryItemView rows and leaves any other children of STACK in place.
        /// </summary>
        public void Clean()
        {
            foreach (var item in STACK.Children.OfType<HistoryItemView>().ToList())
                STACK.Children.Remove(item);
            scrollingSpace = 0;
        }

        protected override bool OnBackButtonPressed()
        {
            // An open search bar consumes Back: clearing the text fires TextChanged, which resets
            // the list, and then the bar is hidden.
            if (searchBarContainer.IsVisible)
            {
                searchBar.Text = string.Empty;
                searchBarContainer.IsVisible = false;
                return true;
            }

            else
                return base.OnBackButtonPressed();
        }

        #region scrolling
        void Scrolled(object sender, ScrolledEventArgs e)
        {
            var scroll = sender as ScrollView;
            // Bottom threshold 10 units above the end: with ContentSize.Height 2000 and Height 800
            // it is 1190, so scrolling past 1190 loads the next page once.
            var position = (scroll.ContentSize.Height - scroll.Height) - 10;

            if (position < e.ScrollY && scrollingSpace != position)
            {
                scrollingSpace = position;
                scroll.Scrolled -= Scrolled;
                Update();
            }
        }
        #endregion
        void ISorted.Update() { Update(); }
        void IFilter.Update() { Update(); }
    }
}
