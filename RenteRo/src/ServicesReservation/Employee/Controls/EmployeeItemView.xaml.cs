/*
 * Row view for one employee inside a StackLayout. A tap highlights the row, records the employee
 * in the shared Router and picks the next page from the Router's state. With no service chosen, a
 * confirm popup leads to the service list; with one chosen, it goes straight to available days.
 * Tapping the image opens the employee's info page modally.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.DateTimeSelectors;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Nomenclature;
using RenteRo.Views.ServicesReservation.Popup;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.Employee.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeItemView : ContentView
    {
        private EmployeePage PageParent { get; set; }
        public EmployeeItemView(EmployeeModel model, EmployeePage page, StackLayout stack)
        {
            PageParent = page;
            BindingContext = model;
            InitializeComponent();
            this.TapEventAddOrReplace(() =>
            {
                // The selected row turns LightGray and the others are set back to white.
                stack.ChildrenSelectedToggle<EmployeeItemView>(this, Color.LightGray, Color.White);
                OnItemSelected(model);
            });
        }

        private async void OnItemSelected(EmployeeModel model)
        {
            await image_IMG.AnimationRotate();
            // On the parent's first step, any previously chosen service is cleared, so the popup
            // path to the service list is always taken.
            if (PageParent.StepOne) { Router.NomenclatureModel = null; }
            Router.EmployeeModel = model;
            if (Router.NomenclatureModel == null)
            { //Переход на страницу выбора услуги
                await new ConfirmPopupPage(new ConfirmPopupPage.RouterPageModel()
                {
                    Description = "Перейти к выбору услуги",
                    IMG = model.IMG,
                    Action_OK = async (page) =>
                    {
                        // The service page is pushed and then updated, and only then is the popup
                        // closed.
                        var nomenclaturePage = new NomenclaturePage(PageParent.Departament, model);
                        await PageParent.Navigation.PushAsync(nomenclaturePage);
                        nomenclaturePage.Update();
                        await page.CloseAsync();
                    },
                    Action_CANCEL = () =>
                    {
                        // Cancelling forgets the employee, so no half-made choice remains in
                        // Router.
                        Router.EmployeeModel = null;
                    }
                }).OpenAsync();
            }
            else
            { //Переход на страницу выбора даты и времени
                await PageParent.Navigation.PushAsync(new AvailableDays(model, Router.NomenclatureModel));
            }
        }

        private async void OnTapImage(object sender, EventArgs e)
        {
            // Ignores taps that come too soon after another.
            if (Common.Methods.TapTimeout()) return;
            var v = (View)sender;
            await v.AnimationRotate();
            var model = v.BindingContext as EmployeeModel;
            await PageParent.Navigation.PushModalAsync(new NavigationPage(new InfoPage(model)));
        }
    }
}
