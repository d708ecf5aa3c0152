/*
 * Shows a searchable, page-by-page list of specialists for one department, optionally narrowed to
 * a nomenclature item. `_update` builds a request from the current item count, department,
 * nomenclature and search text, and passes `_render` to `HTTP.REQUEST` as the callback that merges
 * results into STACK on the main thread. `Scrolled` detaches itself near the bottom to request the
 * next page, and `_render` reattaches it. `_fullUpdate` empties the list and restarts paging, and
 * is driven by pull-to-refresh, search typing and `Update`.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RenteRo.ViewModels;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Departaments;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.ServicesReservation.Employee.Controls;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Nomenclature;
using RenteRo.Views.ServicesReservation.Nomenclature.Controls;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.Employee
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeePage : ContentPage, ISearch, IPage
    {
        public DepartamentModel Departament { get; set; }

        public bool StepOne { get; set; }

        private double scrollingSpace = 0;

        private NomenclatureModel Nomenclature { get; set; }

        private void _fullUpdate()
        {
            // Detached so no paging load starts while the list is emptied; `_render` subscribes it
            // again when results arrive.
            SCROLL.Scrolled -= Scrolled;

            STACK.Children.Clear();
            // Reset so the bottom threshold of the new list can trigger a load even if it equals
            // the previous one.
            scrollingSpace = 0;

            _update(this.Nomenclature);
        }

        public void Update()
        {
            _fullUpdate();
        }

        string IPage.TitleExternal
        {
            get { return "Специалисты"; }
            set { }
        }

        public EmployeePage(DepartamentModel departament, NomenclatureModel nomenclature)
        {
            this.Nomenclature = nomenclature;
            // True when no nomenclature was passed; the title and home button below are only set
            // when one was.
            this.StepOne = nomenclature == null;

            InitializeComponent();

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    searchBarContainer.Margin = new Thickness(0, 0, 0, 20);
                    break;

                case Device.Android:
                    searchBarContainer.Margin = new Thickness(0, 0, 0, 5);
                    break;
            }


            refreshView.Command = new Command(() =>
            {
                _fullUpdate();
                refreshView.IsRefreshing = false;
            });

            if (!this.StepOne)
            {
                this.Title = "Укажите специалиста";

                Extensions.ToolButtonHome(this);
            }

            this.Departament = departament;

            // Every text change goes through `TimerKeyPress` and then reloads the list from the
            // first page.
            searchBar.TextChanged += (x, y) =>
            {
                Common.Methods.TimerKeyPress(() =>
                {
                    _fullUpdate();
                });
            };
        }

        void ISearch.SearchBarToggle()
        {
            // Clearing non-empty text raises `TextChanged`, which schedules a full reload.
            searchBar.Text = String.Empty;
            searchBarContainer.IsVisible = !searchBarContainer.IsVisible;
        }

        private async void _update(NomenclatureModel nomenclature)
        {
            activityIndicator.IsVisible = true;

            String message = null;

            // The page position comes from how many `EmployeeItemView` children STACK holds, so it
            // is zero right after `_fullUpdate`. The Cast expects every child to be that type. A
            // missing nomenclature is sent as 0.
            var path = new
            {
                Path = "Index.ServicesReservation.Menu.Employees",
                Pagenation = Common.Methods.Pagenation(STACK.Children.Cast<EmployeeItemView>().Count()),
                Departament = Departament.Id,
                Nomenclature = nomenclature == null ? 0 : nomenclature.Id,
                SearchBar = searchBar.Text
            };

            // A non-null message is error text, shown as a toast below.
            message = await HTTP.REQUEST<ObservableCollection<EmployeeModel>>("Model", path, _render, true);

            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
                refreshView.IsRefreshing = false;
            });

            if (message != null)
            {
                DEVICE.ToastLong(message, this);
            }
        }

        private void _render(ObservableCollection<EmployeeModel> items, bool cache, string key)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                refreshView.IsRefreshing = false;
            });
            
            // Each item is tagged with the request key so views can be matched to their source
            // request.
            items.ToList<IItem>().SetKey(key);

            // Only non-cached results remove views whose items are absent, so cached data never
            // prunes the list.
            if (!cache)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    STACK.ChildrenRemoveNotExists<EmployeeItemView>(items.ToList<IItem>(), key);
                });
            }

            // Each item is queued on the main thread and added, or replaces an existing view via
            // `AddReplaceItem`.
            foreach (var i in items)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    STACK.AddReplaceItem(new EmployeeItemView(i, this, STACK));
                });
            }

            // Removing before adding keeps exactly one subscription however many times results
            // arrive.
            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled;
        }

        protected override bool OnBackButtonPressed()
        {
            // While search is open, Back closes and clears it instead of leaving the page.
            if (searchBarContainer.IsVisible)
            {
                searchBar.Text = "";
                searchBarContainer.IsVisible = false;
                return true;
            }

            // Clears the shared selected employee when leaving the page.
            Router.EmployeeModel = null;
            return base.OnBackButtonPressed();
        }

        private void Scrolled(object sender, ScrolledEventArgs e)
        {
            var sv = sender as ScrollView;

            // Example: content height 2000 and viewport 800 give 1190, so ScrollY 1195 loads more.
            // Storing 1190 blocks repeats until new items change the content height.
            double height = sv.ContentSize.Height - sv.Height - 10;

            if (height < e.ScrollY && scrollingSpace != height)
            {
                scrollingSpace = height;
                sv.Scrolled -= Scrolled;
                _update(this.Nomenclature);
            }
        }

        /// <summary>
        /// The `Items` setter raises `PropertyChanged`, so bindings see a replaced collection.
        /// </summary>
        public class ItemsViewModel : BaseViewModel
        {
            private ObservableCollection<EmployeeModel> _Items;
            public ObservableCollection<EmployeeModel> Items
            {
                get { return _Items; }
                set
                {
                    _Items = value;
                    OnPropertyChanged("Items");
                }
            }

            public ItemsViewModel()
            {
                Title = "Специалисты";
                Items = new ObservableCollection<EmployeeModel>();
            }
        }
    }
}
