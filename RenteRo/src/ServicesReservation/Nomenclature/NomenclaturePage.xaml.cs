/*
 * Shows a searchable list of nomenclature items for a department, optionally narrowed to one
 * employee, as item views in a scrollable stack. Every load sends a request whose pagination comes
 * from how many item views STACK already holds. The reply goes to _render, which tags the items
 * with a key, drops stale views when the data is not cached, and adds or replaces views on the
 * main thread. Scrolling near the bottom loads more; refresh, search changes and Update clear the
 * stack and reload.
 */
using RenteRo.Views.ServicesReservation.Nomenclature.Controls;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using RenteRo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RenteRo.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Departaments.Models;

namespace RenteRo.Views.ServicesReservation.Nomenclature
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NomenclaturePage : ContentPage, ISearch, IPage
    {
        /// <summary>
        /// Scroll threshold that last triggered a page load, so the same threshold does not load
        /// twice; reset to 0 on a full reload.
        /// </summary>
        double scrollingSpace = 0;

        public DepartamentModel Departament { get; set; }
        EmployeeModel Employee { get; set; }

        public bool StepOne { get; set; }

        /// <summary>
        /// The scroll handler is detached so scrolling during the reload cannot request another
        /// page; _render attaches it again. Clearing STACK makes the next request's pagination
        /// count zero.
        /// </summary>
        private void _fullUpdate()
        {
            SCROLL.Scrolled -= Scrolled;

            STACK.Children.Clear();
            scrollingSpace = 0;
            _update(Employee);
        }

        public void Update() => _fullUpdate();

        string IPage.TitleExternal { get => "Услуги"; set { } }

        public NomenclaturePage(DepartamentModel departament, EmployeeModel employee)
        {
            Employee = employee;
            // With no employee, the page keeps its default title and gets no home button.
            StepOne = employee == null;

            this.StyleSetter();
            if(!StepOne)
            {
                Title = "Укажите Услугу";
                this.ToolButtonHome();
            }
            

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

            // Pull-to-refresh rebuilds the whole list and ends the refresh spinner at once.
            refreshView.Command = new Command(() =>
            {
                _fullUpdate();
                refreshView.IsRefreshing = false;
            });

            Departament = departament;

            // Each text change goes through Common.Methods.TimerKeyPress before a full reload that
            // uses the new search text.
            searchBar.TextChanged += (x, y) => Common.Methods.TimerKeyPress(()=> _fullUpdate());
        }

        void ISearch.SearchBarToggle()
        {
            searchBar.Text = "";
            searchBarContainer.IsVisible = !searchBarContainer.IsVisible;
        }

        private async void _update(EmployeeModel employee)
        {
            activityIndicator.IsVisible = true;

            string error = null;

            // Cast throws if STACK holds any child that is not a NomenclatureItemView. EmployeeId
            // is 0 when no employee is given.
            var request = new
            {
                Method = "Index.ServicesReservation.Menu.Nomenclatures",
                Pagenation = Common.Methods.Pagenation(
                    STACK.Children.Cast<NomenclatureItemView>().Count()),
                ParentId = Departament.Id,
                EmployeeId = employee == null ? 0 : employee.Id,
                Search = searchBar.Text
            };

            // _render receives the items, a cache flag and a key; a non-null return value is an
            // error message.
            error = await HTTP.REQUEST<ObservableCollection<NomenclatureModel>>(
                "Model",
                request,
                _render
                , true
            );

            // After the await the code may not be on the UI thread, so UI changes are marshalled.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
                refreshView.IsRefreshing = false;
            });

            if (error != null)
            {
                DEVICE.ToastLong(error, this);
            }
        }

        private void _render (ObservableCollection<NomenclatureModel> items, bool cache, string key)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                refreshView.IsRefreshing = false;
            });

            items.ToList<IItem>().SetKey(key);

            // Only fresh, non-cached data removes views whose items are no longer returned.
            if (!cache)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    STACK.ChildrenRemoveNotExists<NomenclatureItemView>(items.ToList<IItem>(), key);
                }); 
            }

            // Each item is queued separately; the foreach variable is captured per iteration, so
            // each lambda adds its own item.
            foreach (var i in items)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    STACK.AddReplaceItem(new NomenclatureItemView(i, this, STACK));
                });
            }

            // Removing before adding keeps exactly one subscription after repeated renders.
            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled   ;
        }



        protected override bool OnBackButtonPressed()
        {
            // Back first closes an open search bar; only then does it leave the page and clear
            // Router.NomenclatureModel.
            if (searchBarContainer.IsVisible)
            {
                searchBar.Text = "";
                searchBarContainer.IsVisible = false;
                return true;
            }
            else
            {
                Router.NomenclatureModel = null;
                return base.OnBackButtonPressed();
            }
        }

        void Scrolled(object sender, ScrolledEventArgs e)
        {
            var scroll = sender as ScrollView;

            // Example: content 1000 and viewport 600 give 390, so ScrollY 395 loads the next page.
            // Storing 390 stops another load until the content height changes.
            var space = (scroll.ContentSize.Height - scroll.Height) - 10;

            if (space < e.ScrollY && scrollingSpace != space)
            {
                scrollingSpace = space;

                // Detached until _render attaches it again, so one load runs at a time.
                scroll.Scrolled -= Scrolled;

                _update(this.Employee);
            }
        }

        /// <summary>
        /// View model whose Items setter raises PropertyChanged for "Items" on every assignment.
        /// </summary>
        public class ItemsViewModel : BaseViewModel
        {
            private ObservableCollection<NomenclatureModel> _Items;
            public ObservableCollection<NomenclatureModel> Items
            {
                set
                {
                    _Items = value;
                    OnPropertyChanged("Items");
                }

                get
                {
                    return _Items;
                }
            }

            public ItemsViewModel()
            {
                Title = "Услуги";

                Items = new ObservableCollection<NomenclatureModel>();
            }
        }
    }
}
