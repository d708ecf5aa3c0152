/*
 * Lists regions loaded through the "Regions" request and opens a City page for the tapped one.
 * Each time the page appears, and through the view model's RefreshAction, _update resets
 * API.Current and issues the request with _render as its callback. _render swaps in the new Items
 * collection, and both methods stop the refresh indicators on the main thread.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using FFImageLoading.Forms;

using Xamarin.Essentials;
using RenteRo.Views.OfficeSelection.Models;
using RenteRo.Views.Common;
using RenteRo.ViewModels;
using static RenteRo.DATABASE;

namespace RenteRo.Views.OfficeSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Region : ContentPage
    {
        ItemsViewModel viewModel;

        public Region()
        {
            viewModel = new ItemsViewModel();
            this.StyleSetter();

            InitializeComponent();
            BindingContext = viewModel;

            API.Current = API.Default;

            // The same loader serves both the Appearing event and the view model's refresh hook.
            viewModel.RefreshAction = _update;
            Appearing += (sen, ev) =>
            {
                _update();
                DEVICE.ToastLong("Выберите клуб для регистрации или входа в личный кабинет клиента");
            };
        }

        async void _update()
        {
            API.Current = API.Default;

            // The full-page spinner is only shown while the list is empty, so reloading a
            // populated list keeps it visible.
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = activityIndicator.IsRunning = true;
            }

            string err = await HTTP.REQUEST<ObservableCollection<RegionModel>>("Regions", new { }, _render, true);
            // Indicators are reset again here because _render may not run, for example when the
            // request returns an error string.
            Device.BeginInvokeOnMainThread(() => { itemsListView.IsRefreshing = false; 
                activityIndicator.IsVisible = activityIndicator.IsRunning = false; });
            if (err != null)
            {
                DEVICE.ToastLong(err, this);
            }
        }

        void _render(ObservableCollection<RegionModel> items, bool cache, string key)
        {
            // The whole collection is replaced, so the list only rebinds through the setter's
            // OnPropertyChanged.
            viewModel.Items = items;
            Device.BeginInvokeOnMainThread(() => { itemsListView.IsRefreshing = false;
                activityIndicator.IsVisible = activityIndicator.IsRunning = false; });

            if (viewModel.Items.Count() == 0)
            {
                DEVICE.ToastLong("Нет доступных для выбора элементов", this);
            }
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            if (Methods.TapTimeout())
                return;

            var item = e.Item as RegionModel;

            await Navigation.PushAsync(new City(item), true);
        }

        async void clear_cache(object sender, EventArgs e)
        {
            // The alert is awaited first, so the cache is cleaned only after the user dismisses
            // it.
            await DisplayAlert("Уведомление", "Кеш очищен", "ОK");
            await ResponseData.Context.Repository.CleanAsync();
        }

        public class ItemsViewModel : BaseViewModel
        {
            private ObservableCollection<RegionModel> _Items;
            public ObservableCollection<RegionModel> Items
            {
                get { return _Items; }
                set
                {
                    _Items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }

            public ItemsViewModel()
            {
                Title = "Выбор региона";
                // Starting with an empty collection keeps the Count check in _update from hitting
                // null on first load.
                Items = new ObservableCollection<RegionModel>();
            }
        }
    }
}
