/*
 * A list row for one nomenclature model: tapping the row highlights it among its stack's siblings
 * and routes the user onward, and tapping its image opens a modal info page. Selection writes
 * shared state into Router. On the parent page's first step it clears the employee, then stores
 * the model. It then asks through a confirm popup to go to employee selection, or pushes the
 * available-days page for the employee already chosen.
 */
using FFImageLoading.Transformations;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.DateTimeSelectors;
using RenteRo.Views.ServicesReservation.Employee;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using RenteRo.Views.ServicesReservation.Popup;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.ServicesReservation.Nomenclature.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NomenclatureItemView : ContentView
    {
        private NomenclaturePage PageParent { get; set; }
        /// <summary>
        /// The page supplies navigation, StepOne and Departament; the stack holds the sibling rows
        /// whose highlight colours are toggled on tap.
        /// </summary>
        public NomenclatureItemView(NomenclatureModel model, NomenclaturePage page, StackLayout stack)
        {
            PageParent = page;
            BindingContext = model;
            InitializeComponent();
            this.TapEventAddOrReplace(() =>
            {
                stack.ChildrenSelectedToggle(this, Color.LightGray, Color.White);
                OnItemSelected(model);
            });
        }

        private async void OnItemSelected(NomenclatureModel model)
        {
            await image_IMG.AnimationRotate();
            // On step one any earlier employee is dropped, so the popup branch below is taken;
            // otherwise a stored employee skips straight to date selection.
            if (PageParent.StepOne) { Router.EmployeeModel = null; }
            Router.NomenclatureModel = model;
            if(Router.EmployeeModel == null)
            { //Перехід на сторінку вибору співробітника
                await new ConfirmPopupPage(new ConfirmPopupPage.RouterPageModel()
                {
                    Description = "Перейти к выбору специалиста",
                    IMG = model.IMG,
                    Action_OK = async (page) =>
                    {
                        var employeePage = new EmployeePage(PageParent.Departament, model);
                        await PageParent.Navigation.PushAsync(employeePage);
                        employeePage.Update();
                        // The popup is closed only after the employee page has been pushed and
                        // updated.
                        await page.CloseAsync();
                    },
                    Action_CANCEL = () =>
                    {
                        // Cancelling clears the model stored above, so Router keeps no half-made
                        // selection.
                        Router.NomenclatureModel = null;
                    }
                }).OpenAsync();
            }
            else
            { //Перехід на сторінку вибору дати і часу
                await PageParent.Navigation.PushAsync(new AvailableDays(Router.EmployeeModel, model));
            }
        }

        private async void OnTapImage(object sender, EventArgs e)
        {

            // When TapTimeout returns true the tap is ignored before any animation or navigation.
            if (Common.Methods.TapTimeout()) return;
            var v = (View)sender;
            await v.AnimationRotate();
            // The image inherits the row's binding context, so this is normally the constructor's
            // model.
            var model = v.BindingContext as NomenclatureModel;
            await PageParent.Navigation.PushModalAsync(new NavigationPage(new InfoPage(model)));
        }

    }
}
