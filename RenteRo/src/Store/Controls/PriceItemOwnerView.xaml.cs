/*
 * Shows who owns a price list item in an order and lets the user assign or remove that owner
 * through server calls. The constructor stores the item and parent page, then Update fills the
 * owner label and icon. OwnerSelect asks for confirmation and opens OwnerBrowserPage, which calls
 * back into SetOwner with the chosen person. SetOwner and RemoveOwner both send the order item id
 * to the server, mark the relevant page busy while the request runs, and show any error text in an
 * alert.
 */
using FFImageLoading.Forms;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Store.Models;
using RenteRo.Views.Store.OwnerBrowser;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceItemOwnerView : ContentView
    {
        /// <summary>
        /// Item whose owner is displayed; its MobileAppOrderItemsId identifies the order item in
        /// both server requests.
        /// </summary>
        PriceListItem Model { get; set; }
        /// <summary>
        /// Held as Page although the constructor requires an OrderPage; used for navigation,
        /// toasts, busy state and, after removal, a cast to IPage.
        /// </summary>
        Page ParentPage { get; set; }

        public PriceItemOwnerView(PriceListItem priceListItem, OrderPage parentPage)
        {
            Model = priceListItem;
            ParentPage = parentPage;

            // Must precede Update, which writes to labelOwnerInfo and image created by the XAML.
            InitializeComponent();

            Update();
        }

        public void Update()
        {
            // With no Contragent the label and image keep whatever the XAML set.
            if (Model.Contragent != null)
            {
                labelOwnerInfo.Text = Model.Contragent.FIO;

                image.Source = Model.OwnerIconSet;
            }
        }

        public async void OwnerSelect()
        {
            // Confirming pushes the owner browser with SetOwner as its callback, then closes the
            // popup; cancelling only shows a toast.
            await new ConfirmPopupPage(
            new ConfirmPopupPage.RouterPageModel
            {
                Description = "Сделать подарок?",

                IMG = Model.IMG,

                Action_OK = async (ConfirmPopupPage router_page) =>
                {
                    await ParentPage.Navigation.PushAsync(
                        new OwnerBrowserPage(Model, SetOwner));

                    await router_page.CloseAsync();
                },

                Action_CANCEL = () => 
                {
                    DEVICE.ToastLong("Действие отменено", ParentPage);
                }

            }).OpenAsync();
        }

        /// <summary>
        /// Called by OwnerBrowserPage with the chosen person; sends the order item id and person id
        /// under Store.Order.Item.SetOwner.
        /// </summary>
        private async void SetOwner(PriceListItem.PeopleInformation peopleInformation, OwnerBrowserPage page)
        {
            page.IsBusy = true;

            string error = null;

            error = await HTTP.REQUEST<ResultResponse>
                ("Model", new Tuple<string, long, int>
                    ("Store.Order.Item.SetOwner",
                    Model.MobileAppOrderItemsId, peopleInformation.Id),
                (x, y, z) =>
            {
                // Error code 0 pops the browser page; any other code shows the server's
                // Description instead, leaving the browser open.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if(x.Error == 0)
                    {
                        await page.Navigation.PopAsync();
                    }
                    else
                    {
                        await page.DisplayAlert("Уведомление", x.Description, "ОK");
                    }
                });
            }, false);

            // Busy is cleared once the awaited request returns, whether or not it succeeded; a
            // non-null error string gets its own alert.
            page.IsBusy = false;

            if(error != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await page.DisplayAlert("Уведомление", error, "ОK");
                });
            }
        }

        /// <summary>
        /// Same request pattern as SetOwner without a person id; on success the parent refreshes
        /// through IPage.Update instead of navigating.
        /// </summary>
        public async void RemoveOwner()
        {
            ParentPage.IsBusy = true;

            string error = null;

            error = await HTTP.REQUEST<ResultResponse>
                ("Model", new Tuple<string, long>
                    ("Store.Order.Item.RemoveOwner",
                    Model.MobileAppOrderItemsId),
                (x, y, z) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (x.Error == 0)
                    {
                        ((IPage)ParentPage).Update();
                    }
                    else
                    {
                        await ParentPage.DisplayAlert("Уведомление", x.Description, "ОK");
                    }
                });
            }, false);

            ParentPage.IsBusy = false;

            if (error != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ParentPage.DisplayAlert("Уведомление", error, "ОK");
                });
            }
        }
    }
}
