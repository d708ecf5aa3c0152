/*
 * Lists departments and pushes the page made by the next factory for the one tapped. The
 * constructor wires both the view model's refresh action and Appearing to _update. _update sends a
 * dictionary with a single route entry, and _render replaces the view model's Items with the
 * result. Subclasses change only the route and the next page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenteRo.Views.Common;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.Departaments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepartamentsPage : ContentPage
    {
        Store.DepartamentsPage.ItemsViewModel viewModel;
        readonly string routeField, route;
        /// <summary>
        /// Builds the page to push for a selected department.
        /// </summary>
        readonly Func<DepartamentModel, Page> next;

        /// <summary>
        /// The default route is "Method" set to "Index.ServicesReservation.Menu.Departaments",
        /// opening MainPage.
        /// </summary>
        public DepartamentsPage() : this("Method", "Index.ServicesReservation.Menu.Departaments", x => new MainPage(x)) { }

        // The rooms' department list is this page with its own route and next page.
        protected DepartamentsPage(string routeField, string route, Func<DepartamentModel, Page> next)
        {
            this.routeField = routeField;
            this.route = route;
            this.next = next;
            viewModel = new Store.DepartamentsPage.ItemsViewModel();
            this.StyleSetter();
            this.ToolButtonHome();

            InitializeComponent();

            BindingContext = viewModel;
            viewModel.RefreshAction = _update;
            Appearing += (sen, ev) => this._update();
        }

        async void _update()
        {
            // The full-page spinner shows only while the list is still empty. Later refreshes rely
            // on the list's own indicator.
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
            }

            Dictionary<string, string> Get = new Dictionary<string, string>();
            Get.Add(routeField, route);

            string error = await HTTP.REQUEST<ObservableCollection<DepartamentModel>>("Model", Get, _render, true);

            // The indicators are stopped again after the request, so they also stop when it
            // returns an error.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.itemsListView.IsRefreshing = false;
                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;
            });

            if (error != null)
            {
                DEVICE.ToastLong(error, this);
            }
        }

        void _render(ObservableCollection<DepartamentModel> items, bool cache, string key)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.itemsListView.IsRefreshing = false;
                this.activityIndicator.IsVisible = false;
                this.activityIndicator.IsRunning = false;
            });

            // The whole collection is replaced rather than merged.
            this.viewModel.Items = items;
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // A true TapTimeout means the tap came too soon after another and is ignored.
            if (Common.Methods.TapTimeout())
            {
                return;
            }

            // The as cast gives null to next if the tapped item is not a DepartamentModel.
            var item = e.Item as DepartamentModel;

            await Navigation.PushAsync(next(item));
        }
    }
}
