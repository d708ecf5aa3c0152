/*
 * Shows the cities of one region as a tappable list. The constructor stores the region, binds a
 * view model, and wires both pull-to-refresh and page appearance to _update. _update requests
 * cities for the region's id through HTTP.REQUEST, passing _render as the callback that receives
 * the list. Both methods stop the refresh and spinner indicators on the main thread. Tapping a
 * city opens its offices page.
 */
using static RenteRo.DATABASE;
using RenteRo.Views.Common;
using RenteRo.Views.OfficeSelection.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.OfficeSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class City : ContentPage
    {
        private ItemsViewModel viewModel
        {
            get; set;
        }

        private RegionModel Region
        {
            get; set;
        }

        public City(RegionModel region)
		{
            Region = region;

            viewModel = new ItemsViewModel();

            this.StyleSetter();

            InitializeComponent();

            BindingContext = viewModel;

            API.Current = API.Default;


            viewModel.RefreshAction = _update;

            // Appearing fires whenever the page becomes visible again, such as on returning from
            // Offices, so the list is reloaded each time.
            Appearing += delegate { _update(); };
        }

        async void _update()
        {
            API.Current = API.Default;

            // The full-page spinner is shown only when nothing is listed yet; otherwise the list's
            // own refresh indicator shows progress.
            if (viewModel.Items.Count == 0)
            {
                this.activityIndicator.IsVisible   = true;
                this.activityIndicator.IsRunning = true;
            }


            // The region id goes in as a one-element tuple of request parameters; a non-null
            // result is an error message shown as a toast below.
            var error = await HTTP.REQUEST<ObservableCollection<CityModel>>("Citys", new Tuple<int>(this.Region.Id), _render, true);

            // This repeats the reset done in _render so the indicators also stop when no list
            // arrives.
            Device.BeginInvokeOnMainThread(() => {
                this.itemsListView.IsRefreshing  = false;
                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;
            });

             if (error != null)
                DEVICE.ToastLong(error, this);
        }

        void _render(ObservableCollection<CityModel> items, bool cache, string key)
        {
            viewModel.Items = items;

            Device.BeginInvokeOnMainThread(() => {
                this.itemsListView.IsRefreshing  = false;
                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;
            });

            if (viewModel.Items.Count == 0)
                DEVICE.ToastLong("Нет доступных для выбора элементов", this);

            return;
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // A true result drops the tap without navigating.
            if (Methods.TapTimeout())
                return;

            var item = e.Item as CityModel;

            await Navigation.PushAsync(new Offices(item), true);
        }

        public class ItemsViewModel : ViewModels.BaseViewModel
        {
            ObservableCollection<CityModel> _Items;
            public ObservableCollection<CityModel> Items
            {
                get { return _Items;  }
                set
                {
                    _Items = value;
                    // Replacing the whole collection raises "Items" so the bound list view picks
                    // up the new instance.
                    OnPropertyChanged("Items");
                }
            }
            public ItemsViewModel()
            {
                Title = "Выбор города";

                Items = new ObservableCollection<CityModel>();
            }
        }

        async void clear_cache(object sender, EventArgs e)
        {
            // CleanAsync runs only after the alert has been dismissed.
            await this.DisplayAlert("Уведомление", "Кеш очищен" , "ОK");

            await ResponseData.Context.Repository.CleanAsync();
        }
    }
}
