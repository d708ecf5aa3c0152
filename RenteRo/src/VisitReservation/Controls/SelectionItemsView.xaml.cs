/*
 * Shows the bookable time slots for one date and department and books the one the user taps.
 * Update records the parent page, shows a spinner and requests the slot list. _render turns each
 * returned item into a row whose tap calls AddReservation, which asks for confirmation in a popup
 * and sends the booking request. A successful booking closes the popup, shows the server result
 * and pops the parent page off the navigation stack.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.VisitReservation.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.VisitReservation.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionItemsView : ContentView
    {
        /// <summary>
        /// Set on every Update call; _render and AddReservation use it for result messages and
        /// navigation, so Update must run before either of them.
        /// </summary>
        VisitReservationSelectedPage ParentPage;

        Action _update;

        public SelectionItemsView()
        {
            InitializeComponent();
            this.StyleSetter();
        }

        /// <summary>
        /// Builds a new indicator on every read, so each Update shows a fresh spinner.
        /// </summary>
        ActivityIndicator activityIndicator
        {
            get
            {
                ActivityIndicator indicator = new ActivityIndicator()
                {
                    IsRunning = true
                };
                indicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
                indicator.VerticalOptions = LayoutOptions.CenterAndExpand;

                return indicator;
            }
        }

        public async void Update(DateTime date, DepartamentModel departament, VisitReservationSelectedPage page, bool cache)
        {
            _update = () =>
            {
                Update(date, departament, page, cache);
            };

            ParentPage = page;

            // The spinner replaces the previous slot list until _render swaps in the new one.
            Content = activityIndicator;

            var get = new { Model = "VisitReservation.VisitReservationSelectionPage.GetItems", date = date.SQLFormat(), departament_id = departament.Id }; 
            string error = await HTTP.REQUEST<ResultResponse>("Model", get, _render, cache);
            if (error != null)
                error.ErrorAction(page);
        }

        async void _render(ResultResponse model, bool cache, string key)
        {
            // The server result is presented against the parent page first; rows are built only
            // when the response carries error code 0.
            List<SelectedPageModel.Item> items = await model.ResultAsync<List<SelectedPageModel.Item>>(ParentPage);

            if (model.Error != 0)
                return;

            StackLayout STACK = new StackLayout();

            foreach (SelectedPageModel.Item item in items)
            {
                // AddReservation is passed as the row's action; it later reads the tapped slot
                // from the grid's BindingContext.
                Grid RowItem = item.RowItem(AddReservation);
                // Rows whose item is not Enabled stay in the list but are disabled.
                RowItem.IsEnabled = item.Enabled;
                STACK.Children.Add(RowItem);
                // A separator follows every row, including the last.
                STACK.Children.Add(new SeparatorView().PropertySet(item.SeparatorProperties));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Content = STACK;
            });
        }

        async void AddReservation(Grid grid)
        {
            ConfirmPopupPage popup = new ConfirmPopupPage(new ConfirmPopupPage.RouterPageModel
            {
                IMG = "editbutton.png",
                Description = "Выполнить запись?",

                Action_OK = async (popupPage) =>
                {
                    popupPage.IsBusy = true;

                    // The booking uses the tapped row's own item, so its date and department come
                    // from the slot rather than from the pickers.
                    var current = grid.BindingContext as SelectedPageModel.Item;

                    if (current == null)
                        return;

                    var get = new
                    {
                        Model = "VisitReservation.VisitReservationSelectionPage.AddReservation",
                        date = current.Date.SQLFormat(),
                        departament_id = current.DepartamentId
                    };
                    // The booking request is sent with the cache flag false. Its callback closes
                    // the popup, shows the result and returns to the previous screen only on error
                    // code 0. A non-blank error string instead clears the popup's busy state, closes
                    // it and shows the error.
                    string error;
                    if (!string.IsNullOrWhiteSpace(error = await HTTP.REQUEST<ResultResponse>("Model", get, async (ResultResponse model, bool cache, string key) =>
                    {
                        ParentPage.IsBusy = false;
                        popupPage.IsBusy = false;

                        await popupPage.CloseAsync();

                        await model.ResultAsync(ParentPage);

                        if (model.Error == 0)
                            await ParentPage.Navigation.PopAsync();
                    }, false)))
                    {
                        popupPage.IsBusy = false;
                        await popupPage.CloseAsync();
                        error.ErrorAction(ParentPage);
                    }
                }
            });

            await popup.OpenAsync();
        }
    }
}
