/*
 * Loads the dates on which a chosen employee can provide a chosen service and shows each one as a
 * tappable tile. The page requests the data when it appears and on pull-to-refresh, both through
 * _update, which passes _render as the callback that rebuilds the tiles in flexLayout. Tapping a
 * tile marks it as selected and opens the time-selection page for that date.
 */
using RenteRo.Views.Common;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.DateTimeSelectors.Models;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.DateTimeSelectors
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AvailableDays : ContentPage, INotifyPropertyChanged
	{
        public Command RefreshCommand { get; set; }

        /// <summary>
        /// Both models are set once in the constructor, and their Id values are sent with every
        /// request.
        /// </summary>
        private EmployeeModel EmployeeModel { get; set; }
        private NomenclatureModel NomenclatureModel { get; set; }

        public AvailableDays(EmployeeModel employeeModel,  NomenclatureModel nomenclatureModel)
        {
            this.NomenclatureModel = nomenclatureModel;
            this.EmployeeModel = employeeModel;
            this.RefreshCommand = new Command(() => this._update());

            // The page binds to itself, so the XAML can reach RefreshCommand and IsBusy.
            this.BindingContext = this;

            Extensions.ToolButtonHome(this);
            this.InitializeComponent();
            // The dates reload every time the page appears, including when the user comes back
            // from the time page.
            this.Appearing += (sen, ev) => _update();
        }
        async void _update()
        {
            this.IsBusy = true;

            string result = null;

            var send = new
            {
                index = "Index.ServicesReservation.Menu.AvailableDays",
                param1 = this.EmployeeModel.Id,
                param2 = this.NomenclatureModel.Id
            };
            // The request names the server-side handler by index and passes the employee and
            // service ids, and _render receives the list of dates.
            result = await HTTP.REQUEST<List<DateItem>>("Model", send, _render, false);

            // A non-null string from the request is treated as a message for the user: it is shown
            // as a long toast, and the refresh spinner is stopped here.
            if (result != null)
            {
                DEVICE.ToastLong(result, this);

                Device.BeginInvokeOnMainThread(() =>
                {
                    refreshView.IsRefreshing = false;
                });
            }
            this.IsBusy = false;
        }

        private void _render(List<DateItem> items, Boolean cache, string key)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                refreshView.IsRefreshing = false;
            });

            // An empty list shows an error, but the tiles are still cleared below, so no old dates
            // stay on screen.
            if (items.Count() == 0)
            {
                Common.Methods.ErrorAction("К сожалению свободных дат нет.Попробуйте изменить выбор.", this);
            }

           
            flexLayout.Children.Clear();

            foreach (var i in items)
            {

                Frame frame = new Frame();

                var sLayout = new StackLayout
                {
                    BindingContext = i
                };

                // The tap command captures this frame and this date, so each tile opens its own
                // date.
                var tap = new TapGestureRecognizer
                {
                    Command = new Command(() => OnTap(frame, i)),
                    NumberOfTapsRequired = 1
                };

                sLayout.GestureRecognizers.Add(tap);

                sLayout.Children.Add(new Label { Text = i.Month });
                sLayout.Children.Add(new Label { Text = i.Day.ToString(), FontAttributes = FontAttributes.Bold, FontSize = 23 , HorizontalTextAlignment = TextAlignment.Center });
                sLayout.Children.Add(new Label { Text = i.Week, FontSize = 12 });

                frame.Content = sLayout;

                flexLayout.Children.Add(frame);
            }
        }

        async void OnTap(Frame frame, DateItem dateItem)
        {
             // Every child of the layout is cast to Frame, which holds because _render adds only
             // frames; all tiles get the unselected color first, then the tapped tile is
             // highlighted.
             foreach (Frame f in ((FlexLayout)frame.Parent).Children.Cast<Frame>())
             {
                    f.BackgroundColor = Color.OrangeRed;
             }
             frame.BackgroundColor = Color.GreenYellow;
             
             await Navigation.PushAsync(new AvailableTimeStepOne(dateItem.Date));
        }


        protected override bool OnBackButtonPressed()
        {
           return  base.OnBackButtonPressed();
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // When the value is unchanged, nothing is raised and the method returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
