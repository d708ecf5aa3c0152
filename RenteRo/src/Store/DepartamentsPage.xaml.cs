/*
 * Lists departments from the server and opens a PricePage for the one the user taps. The nested
 * view model holds Items. Each Appearing, and each refresh through RefreshAction (which the base
 * LoadItemsCommand runs), calls _update. _update requests Store.Departaments and receives the list
 * in _render, which replaces Items with the whole new collection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.Store;
using RenteRo.Views.Store.Models;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common;

namespace RenteRo.Views.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DepartamentsPage : ContentPage
    {
        public class ItemsViewModel : ViewModels.BaseViewModel
        {
            ObservableCollection<DepartamentModel> _Items;

            /// <summary>
            /// The setter raises PropertyChanged, so a new collection assigned by _render reaches
            /// the bound list.
            /// </summary>
            public ObservableCollection<DepartamentModel> Items
            {
                get
                {
                    return _Items;
                }

                set
                {
                    _Items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }

            public ItemsViewModel()
            {
                Title = "Департамент";
                Items = new ObservableCollection<DepartamentModel>();
            }
        }

        ItemsViewModel viewModel;

        public DepartamentsPage()
        {
            viewModel = new ItemsViewModel();
            this.StyleSetter();
            this.ToolButtonHome();

            InitializeComponent();

            BindingContext = viewModel;

            // Refresh requests from the list go through the base LoadItemsCommand to _update.
            viewModel.RefreshAction = _update;

            Appearing += (sen, ev) =>
            {
                this._update();
                DEVICE.ToastLong("Выбор департамента", this);
            };                

        }

        async void _update()
        {
            // The spinner appears only on the first load. Later refreshes keep the rows already
            // shown visible.
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
            }

            string error = null;

            Dictionary<string, string> Get = new Dictionary<string, string>();

            Get.Add("controller_sub_name", "Store.Departaments");

            error = await HTTP.REQUEST<ObservableCollection<DepartamentModel>>("Model", Get, _render, true);

            // This is posted after the request returns, whether it succeeded or failed, so both
            // the pull-to-refresh indicator and the spinner are switched off.
            Device.BeginInvokeOnMainThread(() => {
                this.itemsListView.IsRefreshing = false;

                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;

            });

            

            // A failed request shows the error as a toast and leaves the previous Items in place.
            if (error != null)
            {
                DEVICE.ToastLong(error, this);

            }
        
        }

        

        void _render (ObservableCollection<DepartamentModel> items, bool cache, string key)
        {

            Device.BeginInvokeOnMainThread(() => {
                this.itemsListView.IsRefreshing = false;

                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;

            });



            this.viewModel.Items = items;



            // An empty answer still replaces the list, and a toast then reports that there are no
            // offers.
            if (this.viewModel.Items.Count == 0)
            {
                DEVICE.ToastLong("Предложения отсутствует", this);

            }

        }


       void Click_Departament(object sender, EventArgs e)
{
}

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // A tap that TapTimeout rejects does nothing.
            if (Common.Methods.TapTimeout())
            {
                return;
            }

            // The cast uses as, so an item that is not a DepartamentModel reaches PricePage as
            // null.
            var item = e.Item as DepartamentModel;

            await Navigation.PushAsync(new PricePage(item));

        }



    }
}
