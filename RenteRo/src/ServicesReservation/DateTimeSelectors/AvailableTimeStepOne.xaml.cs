/*
 * Shows the available time slots for one date and lets the user pick one. Each time the page
 * appears or is refreshed, _update sends a request built from the page's date and Router's
 * selected employee and nomenclature ids. The response goes to _render, which turns each slot into
 * a display row in the view model. Tapping a row with equal begin and end submits that time at
 * once; any other row opens AvailableTimeStepTwo with the date and the tapped row.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using static RenteRo.Views.ServicesReservation.DateTimeSelectors.Models.DateItem;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.DateTimeSelectors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailableTimeStepOne : ContentPage, IPage
    {
        /// <summary>
        /// Serves as both the binding context and the list source; how many items it holds decides
        /// whether a load shows the spinner.
        /// </summary>
        private ItemsViewModel viewModel;
        private DateTime Date { get; set; }

        public AvailableTimeStepOne(DateTime date)
        {
            this.StyleSetter();
            this.ToolButtonHome();

            InitializeComponent();
            Title = date.ToShortDateString();
            BindingContext = viewModel = new ItemsViewModel();
            Date = date;
            viewModel.RefreshAction = _update;
            // Reloads every time the page is shown, including on return from step two.
            Appearing += (sen, ev) => _update();
        }

        void IPage.Update()
        {
            _update();
        }
        string IPage.Title { get => base.Title; set => base.Title = value; }

        string IPage.TitleExternal { get; set; }

        private async void _update()
        {
            // The spinner shows only while the list is empty, so later reloads keep the current
            // rows on screen.
            if (viewModel.Items.Count == 0)
            {
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
            }

            // Router.EmployeeModel and Router.NomenclatureModel must be set before this page
            // updates, since their ids go into every request.
            var request = new
            {
                Method = "Index.ServicesReservation.Menu.AvailableTime",
                EmployeeId = Router.EmployeeModel.Id,
                NomenclatureId = Router.NomenclatureModel.Id,
                Date = Date.SQLFormat()
            };
            // _render is passed as the callback that receives the Times model; the return value is
            // shown as an error message when it is not null.
            var errors = await HTTP.REQUEST<Times>("Model", request, _render, false);

            // Clears both loading indicators on the UI thread, whether or not the request failed.
            Device.BeginInvokeOnMainThread(() =>
            {
                itemsListView.IsRefreshing = false;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
            });


            if (errors != null)
            {
                DEVICE.ToastLong(errors, this);
            }
        }

        private void _render(Times model, bool cache, string key)
        {
            var items = new ObservableCollection<ViewModelStepOne>();
            foreach (TimeItem it in model.Items)
            {
                ViewModelStepOne item = new ViewModelStepOne();
                // A slot of 10:00–10:03 shows as "10:00", while 10:00–11:00 shows as "10:00 -
                // 11:00"; Abs treats an End before Begin the same way.
                if (it.Begin == it.End || Math.Abs(it.End.Subtract(it.Begin).TotalMinutes) < 5)
                {
                    item.TimeStr = it.Begin.ToShortTimeString();
                }
                else
                {
                    item.TimeStr = it.Begin.ToShortTimeString() + " - " + it.End.ToShortTimeString();
                }

                item.TimeItem = it;
                item.Interval = model.Interval;
                items.Add(item);
            }


            viewModel.Items = items;
            Device.BeginInvokeOnMainThread(() =>
            {
                itemsListView.IsRefreshing = false;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
            });
        }

        private async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            if (Common.Methods.TapTimeout()) return;

            ViewModelStepOne item = e.Item as ViewModelStepOne;

            // Only exact equality submits directly, so a slot under five minutes shows as one time
            // but still opens step two.
            if (item.TimeItem.Begin == item.TimeItem.End)
            {
                Methods.Submit(item.TimeItem.Begin, this);
            }
            else
            {
                await Navigation.PushAsync(new AvailableTimeStepTwo(Date, item));
            }

        }

        public class ItemsViewModel : ViewModels.BaseViewModel
        {
            private ObservableCollection<ViewModelStepOne> _Items;
            public ObservableCollection<ViewModelStepOne> Items
            {
                get => _Items;
                set
                {
                    _Items = value;
                    OnPropertyChanged(nameof(Items));
                }
            }
            public ItemsViewModel()
            {
                Title = "Время";
                Items = new ObservableCollection<ViewModelStepOne>();
            }
        }
    }
}
