/*
 * Submit builds the booking confirmation popup from the Router's employee and service and the
 * chosen date, then opens it. Confirming sends the submit request. Its callback refreshes the
 * journal page if one exists, shows the result and closes the popup, while a request error is
 * shown as an alert instead.
 */
using RenteRo.Views.Common.Controls;
using static RenteRo.Views.Common.Controls.ConfirmPopupPage;
using RenteRo.Views.Common.Models;
using System;
using Xamarin.Forms;

namespace RenteRo.Views.ServicesReservation
{
    public class Methods
    {
        /// <summary>
        /// Router.EmployeeModel and Router.NomenclatureModel must both be set before calling, since
        /// both are read straight away.
        /// </summary>
        public static async void Submit(DateTime date, IPage previous)
        {
            var confirm = new RouterPageModel() { IMG = Router.EmployeeModel.IMG, Action_OK_Text = "Запись", Action_OK = async (page) =>
            {
                string error = null;
                // The Router ids are read when OK is pressed, not when the popup is built. The
                // date is sent through SQLFormat.
                var request = new { __letter = "Index.ServicesReservation.Menu.AvailableTime_Submit", employee_id = Router.EmployeeModel.Id, nomenclature_id = Router.NomenclatureModel.Id, datetime = date.SQLFormat() };

                // The popup is marked busy only while the request is awaited.
                page.IsBusy = true;
                error = await HTTP.REQUEST<ResultResponse>("Model", request, async (x, y, z) =>
                {
                    if (MainPage.Ref?.JournalPage != null)
                        MainPage.Ref.JournalPage.Update();
                    await x.ResultAsync(page);
                    await page.CloseAsync();
                });
                page.IsBusy = false;

                if (error != null)
                    Device.BeginInvokeOnMainThread(async () => await page.DisplayAlert("Уведомление", error, "ОK"));
            }, 
            Action_CANCEL_Text = "Назад",
            Action_CANCEL = () => { },
            StackLayout = new StackLayout() { HorizontalOptions = LayoutOptions.Center } };

            // Captions go in column 0 and values in column 1, each row sized to its content.
            var grid = new Grid() { HorizontalOptions = LayoutOptions.Center };
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

            grid.Children.Add(new Label() { Text = "Дата:", FontSize = 11 }, 0, 0);
            grid.Children.Add(new Label() { Text = date.ToShortDateString(), FontSize = 12 }, 1, 0);
            grid.Children.Add(new Label() { Text = "Время:", FontSize = 11 }, 0, 2);
            grid.Children.Add(new Label() { Text = date.ToShortTimeString(), FontSize = 16, FontFamily = "digital.ttf#digital" }, 1, 2);
            grid.Children.Add(new Label() { Text = "Специалист:", FontSize = 11 }, 0, 3);
            // Long names are cut by LengthLimit(18) so the two-column grid stays narrow.
            grid.Children.Add(new Label() { Text = Router.EmployeeModel.FIO.LengthLimit(18), FontSize = 12 }, 1, 3);
            grid.Children.Add(new Label() { Text = "Услуга:", FontSize = 11 }, 0, 4);
            grid.Children.Add(new Label() { Text = Router.NomenclatureModel.Name.LengthLimit(18), FontSize = 12 }, 1, 4);
            grid.Children.Add(new Label() { Text = "Продолжительность:", FontSize = 11 }, 0, 5);
            // SessionTime is shown as a number of minutes.
            grid.Children.Add(new Label() { Text = $"{Router.NomenclatureModel.SessionTime} мин.", FontSize = 12 }, 1, 5);
            grid.Children.Add(new Label() { Text = "Стоимость:", FontSize = 11 }, 0, 6);
            // The price is formatted with F(2), and an empty string is shown when that gives null.
            grid.Children.Add(new Label() { Text = Router.NomenclatureModel.Price.F(2) ?? "", FontSize = 12 }, 1, 6);
            confirm.StackLayout.Children.Add(grid);

            await new ConfirmPopupPage(confirm).OpenAsync();
        }
    }
}
