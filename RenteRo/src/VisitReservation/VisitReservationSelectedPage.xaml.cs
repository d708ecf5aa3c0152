/*
 * Builds the booking screen from a server model. Each time the page appears, Update requests the
 * page model and hands it to _render, which lays out the intro items, a date picker, a department
 * picker and a SelectionItemsView for the slots. Both pickers feed that one SelectionItemsView,
 * which reloads slots for the current date and department whenever either picker changes. The
 * Cache flag given to the constructor is passed unchanged into every request.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.VisitReservation.Controls;
using RenteRo.Views.VisitReservation.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.VisitReservation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitReservationSelectedPage : ContentPage
    {
        bool Cache { get; set; }

        public VisitReservationSelectedPage(bool cache)
        {
            Cache = cache;

            InitializeComponent();
            this.StyleSetter();

            // Subscribed to Appearing rather than called once, so the whole layout is requested
            // and rebuilt every time the page comes into view.
            Appearing += (sen, ev) => 
            {
                Update();
            };
        }

        private async void Update()
        {
            IsBusy = true;

            string error = null;

            var get = new { Model = "VisitReservation.VisitReservationSelectionPage" };
            // _render is the callback that receives the model; a non-null return value is an error
            // message, handled against this page.
            error = await HTTP.REQUEST<SelectedPageModel>("Model", get, _render, Cache);
            if (error != null)
                error.ErrorAction(this);

            Device.BeginInvokeOnMainThread(()=>
            {
                IsBusy = false;
            });
        }

        async void _render(SelectedPageModel model, bool cache, string key)
        {
            if (model == null)
                return;

            // The alert is awaited before any layout is built, so the form is built only after the
            // alert is done.
            if (model.Alert != null)
                await model.Alert.Show(this);

            StackLayout STACK = new StackLayout();

            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;

                Title = model.Title;
                STACK.PropertySet(model.StackProperties);
            });

            RenteRo.Views.Common.Models.Link.Settings settings = new RenteRo.Views.Common.Models.Link.Settings();

            foreach (var universalItemView in model.UniversalItemViews ?? new List<RenteRo.Views.Common.Controls.UniversalItemView.Model>())
            {
                UniversalItemView view = new UniversalItemView(universalItemView, this, "VisitReservationPageUniversalItemViews");
                STACK.Children.Add(view);
            }

            // The picker's first department (Id 0 when there is none) is used for the first slot
            // load; both picker handlers capture this same variable, so after the department picker
            // changes it, the date handler also uses the new department.
            DepartamentModel departament = model.Departaments.FirstOrDefault() ?? new DepartamentModel { Id = 0 };
            SelectionItemsView selectionItemsView = new SelectionItemsView();

            STACK.Children.Add(new Label().PropertySet(model.DatePickerLabelProperties));
            DatePicker datePicker = new DatePicker();
            datePicker.PropertySet(model.DatePickerProperties);
            datePicker.DateSelected += (sen, ev) =>
            {
                selectionItemsView.Update(datePicker.Date, departament, this, Cache);
            };
            STACK.Children.Add(datePicker);

            STACK.Children.Add(new Label().PropertySet(model.DepartamentLabelProperties));
            Picker picker = new Picker();
            picker.PropertySet(model.DepartamentPickerProperties);
            foreach (DepartamentModel depart in model.Departaments)
                picker.Items.Add(depart.Name);
            // Index 0 is set before the handler is attached, so this initial selection does not
            // trigger a slot reload.
            picker.SelectedIndex = 0;
            picker.SelectedIndexChanged += (sen, ev) =>
            {
                departament = model.Departaments[picker.SelectedIndex];
                selectionItemsView.Update(datePicker.Date, departament, this, Cache);
            };
            STACK.Children.Add(picker);

            STACK.Children.Add(selectionItemsView);

            Device.BeginInvokeOnMainThread(() =>
            {
                Content = new ScrollView
                {
                    Content = STACK
                };
            });

            // Loads slots for the picker's initial date and department after the layout has been
            // queued for display.
            selectionItemsView.Update(datePicker.Date, departament, this, Cache);
        }
    }
}
