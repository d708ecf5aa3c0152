/*
 * Shows a page listing the bookable start times inside the time window chosen in the previous
 * step, and hands the tapped time on. _update walks from the window's begin to its end in steps of
 * the chosen interval, adding one zero-padded hour/minute row per step to the bound
 * ItemsViewModel. The list is filled once at construction on iOS, and on every appearance on
 * Android. A tap is passed to Methods.Submit together with this page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenteRo.ViewModels;
using RenteRo.Views.Common.Models;
using static RenteRo.Views.ServicesReservation.DateTimeSelectors.Models.DateItem;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;

namespace RenteRo.Views.ServicesReservation.DateTimeSelectors
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AvailableTimeStepTwo : ContentPage , IPage
    {
        ItemsViewModel viewModel;
        public string Description { get; private set; }

        ViewModelStepOne StepOneModel;

        public AvailableTimeStepTwo(DateTime date, ViewModelStepOne model)
        {
            this.StyleSetter ();
            this.ToolButtonHome ();

            Description = model.TimeStr;
            InitializeComponent();
            Title = date.ToShortDateString ();

            BindingContext = this.viewModel = new ItemsViewModel();
            StepOneModel = model;
          
            // Lets the view model's refresh run the same rebuild as the first fill.
            viewModel.RefreshAction = _update;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    _update();
                    break;
                // On Android the list is rebuilt on each Appearing, not once in the constructor.
                case Device.Android:
                    Appearing += (sen, ev) => { 
                        _update();
                    };
                    break;
            }
        }
        /// <summary>
        /// When called through IPage, this page is closed without animation.
        /// </summary>
        async void IPage.Update()
        {
            await this.Navigation.PopModalAsync (false);
        }

        string IPage.TitleExternal {
            get;
            set;
        }

        void _update()
        {
            DateTime startTime = StepOneModel.TimeItem.Begin;
            DateTime endTime = StepOneModel.TimeItem.End;
            int intervalSpl = StepOneModel.Interval;
            // Minutes on a five-minute mark are shown in bold, so times such as 10:05 stand out
            // from 10:07.
            int[] needToBold = { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55 };

			// Clearing first keeps repeated rebuilds, such as on each Android appearance, from
			// duplicating rows.
			viewModel.Items.Clear();
            // Both ends are included: 09:00 to 10:00 with a 15-minute interval gives 09:00, 09:15,
            // 09:30, 09:45 and 10:00.
            while (startTime <= endTime)
            {
                ViewModelStepTwo model = new ViewModelStepTwo {
                    Hour = startTime.Hour < 10 ? $"0{startTime.Hour}" : startTime.Hour.ToString(),
                    Minute = startTime.Minute < 10 ? $"0{startTime.Minute}" : startTime.Minute.ToString(),
                    Time = startTime,
                    FontAttributes = needToBold.Contains(startTime.Minute) ? FontAttributes.Bold : FontAttributes.None
                };
                viewModel.Items.Add(model);
                startTime = startTime.AddMinutes(intervalSpl);
            }
        }

        void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // Taps that come too soon after an earlier tap are ignored.
            if (RenteRo.Views.Common.Methods.TapTimeout()) return;

            var item = e.Item as ViewModelStepTwo;
            Methods.Submit(item.Time, this);
        }

        public class ItemsViewModel : BaseViewModel
        {
            ObservableCollection<ViewModelStepTwo> _Items;
            public ObservableCollection<ViewModelStepTwo> Items
            {
               get { return _Items; }
                set
                {
                    _Items = value;

                    OnPropertyChanged(nameof(Items));
                }
            }

			/// <summary>
			/// Items starts as an empty collection, so the page's list always has a collection to
			/// bind to.
			/// </summary>
			public ItemsViewModel()
            {
                Title = "Уточните время";
                Items = new ObservableCollection<ViewModelStepTwo>();
            }
        }
    }
}
