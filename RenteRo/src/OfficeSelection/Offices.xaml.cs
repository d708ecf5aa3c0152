/*
 * Shows the offices of one city as a list and sends the user on according to the office they tap.
 * One constructor loads the list over HTTP from the city's id, reloading on pull-to-refresh and
 * each time the page appears. The other shows a list it is given and does no loading. Both paths
 * end in _render, which fills the bound view model. A tap sets API.Current to the chosen office,
 * then opens a registration step or the home screen, depending on IsOldVersion and UserToken.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RenteRo.Views.Home;
using RenteRo.Views.Common;
using RenteRo.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenteRo.Views.OfficeSelection.Registration;
using Rg.Plugins.Popup.Pages;
using Newtonsoft.Json;
using System.Net.Http;
using RenteRo.Views.OfficeSelection.Models;

namespace RenteRo.Views.OfficeSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Offices : ContentPage
    {
        ItemsViewModel viewModel;
        readonly CityModel City;
        public Offices(CityModel city)
        {
            City = city;

            initialization();
            // Pull-to-refresh reloads from the server with the same city id.
            viewModel.RefreshAction = _update;
            Appearing += (sen, ev) => { _update(); };
        }

        public Offices(ObservableCollection<API> items, String key)
        {
            initialization();
            // No reload source here, so a refresh only stops the spinner.
            viewModel.RefreshAction = () => { itemsListView.IsRefreshing = false; };
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = activityIndicator.IsRunning = true;
            }
            _render(items, false, key);
        }

        /// <summary>
        /// Resets the shared current office to the default before the view and its bindings are
        /// built.
        /// </summary>
        void initialization()
        {
            API.Current = API.Default;
            viewModel = new ItemsViewModel();
            this.StyleSetter();
            InitializeComponent();
            BindingContext = viewModel;
        }

        /// <summary>
        /// Resets the current office to the default on every reload. The spinner shows only while
        /// the list is still empty, so reloading an existing list keeps it on screen.
        /// </summary>
        async void _update()
        {
            API.Current = API.Default;
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = activityIndicator.IsRunning = true;
            }
            // _render is passed as the callback that receives the parsed items. The returned value
            // is an error text, or null on success.
            var error = await HTTP.REQUEST<ObservableCollection<API>>("HostList", new { clubid = City.Id }, _render, true);
            // Runs after the request whether it succeeded or failed, so the spinners never stay
            // on.
            Device.BeginInvokeOnMainThread(() => { itemsListView.IsRefreshing = activityIndicator.IsVisible = activityIndicator.IsRunning = false; });
            if (error != null) { DEVICE.ToastLong(error, this); }
        }

        void _render(ObservableCollection<API> items, Boolean cache, String key)
        {
            viewModel.Items = items;
            // UI changes go through the main thread because this can be called from the request
            // callback.
            Device.BeginInvokeOnMainThread(() => { itemsListView.IsRefreshing = activityIndicator.IsVisible = activityIndicator.IsRunning = false; });
            if (viewModel.Items.Count() == 0)
            {
                DEVICE.ToastLong("Нет доступных для выбора элементов", this);
            }
        }
        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // Ignores taps that come too soon after the previous one.
            if (Methods.TapTimeout()) { return; }
            API.Current = e.Item as API;
            // Older offices register in two steps: with no token the phone step opens, and a token
            // starting with "wait" opens the code step. Any other token goes on to the home
            // screen.
            if (API.Current.IsOldVersion)
            {
                if (API.Current.UserToken == null)
                {
                    await Navigation.PushAsync(new Registration.OLD_Phone(), true);
                    return;
                }
                else if (API.Current.UserToken != null && API.Current.UserToken.StartsWith("wait"))
                {
                    await Navigation.PushAsync(new Registration.OLD_Code(), true);
                    return;
                }
            }
            else if (API.Current.UserToken == null || API.Current.UserToken.StartsWith("wait"))
            {
                await Navigation.PushAsync(new Registration.HomePage(), true);
                return;
            }
            // Replaces the whole navigation stack, so Back cannot return to this list.
            Application.Current.MainPage = new NavigationPage(new Home_MasterDetailPage());
        }
        async private void clear_cache(object sender, EventArgs e)
        {
            // The alert is awaited first, so the repository is cleaned only after the user
            // dismisses it.
            await DisplayAlert("Уведомление", "Кеш очищен", "ОK");
            await DATABASE.ResponseData.Context.Repository.CleanAsync();
        }
        public class ItemsViewModel : BaseViewModel
        {
            ObservableCollection<API> _Items;
            public ObservableCollection<API> Items {
                get { return _Items; }
                set { _Items = value; OnPropertyChanged("Items"); }
            }

            public ItemsViewModel()
            {
                Title = "Выбор клуба";
                Items = new ObservableCollection<API>();
            }
        }
    }
}
