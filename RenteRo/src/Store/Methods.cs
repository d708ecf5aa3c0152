/*
 * Static helpers for the shopping cart: add, remove, clear and submit. Each one opens a
 * ConfirmPopupPage with a question and an image. On OK it marks the popup busy, sends a request
 * named by controller_sub_name through HTTP.REQUEST, and handles the typed response on the main
 * thread. Error 0 counts as success and runs the follow-up. Any other code shows the response's
 * Description in an alert. A transport error string from HTTP.REQUEST also shows in an alert and
 * closes the popup. Cancel only shows a toast. All four helpers are async void, so callers cannot
 * await the result.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Store.Models;
using Xamarin.Forms;
using static RenteRo.Views.Common.Controls.ConfirmPopupPage;

namespace RenteRo.Views.Store
{
    public class Methods
    {
        #region Util

        /// <summary>
        /// What AddOrder reads from an item. Each property fills one field of the Store.Order.Add
        /// request, and RelationType and RelationId tie the cart line to the item's source.
        /// </summary>
        public interface IOrderItem
        {
            public int NomenclatureId { get; }
            public string NomenclatureType { get; }
            public decimal Price { get; }
            public string Name { get; }
            public int? EmployeeId { get; }
            public string IMG { get; }
            public string RelationType { get; }
            public long RelationId { get; }
        }

        #endregion Util

        /// <summary>
        /// Adds one unit of the item at model.Price. On success it shows a toast, updates the
        /// page's cart tool button from the response, closes the popup and only then calls success.
        /// On a refusal success is never called.
        /// </summary>
        public static async void AddOrder(IOrderItem model, Page page, System.Action<OrderResultResponse> success)
        {
            await new Common.Controls.ConfirmPopupPage(new RouterPageModel()
            {
                Description = "Добавить в корзину?",
                IMG = model.IMG,
                Action_OK = async router_page =>
                {
                    // IsBusy goes back to false as soon as the request returns, before the
                    // response handler runs, because that handler is posted to the main thread and
                    // not awaited.
                    router_page.IsBusy = true;

                    string error = null;

                    // count is fixed at 1, so each confirmation adds a single unit.
                    error = await HTTP.REQUEST<OrderResultResponse>("Model", new
                    {
                        nomenclature_id = model.NomenclatureId,
                        nomenclature_type = model.NomenclatureType,
                        price = model.Price,
                        count = 1,
                        employee_id = model.EmployeeId,
                        relation_id = model.RelationId, relation_type = model.RelationType,
                        controller_sub_name = "Store.Order.Add"
                    },
                    (x, y, z) =>
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            // Error 0 means success. Any other value is a server refusal, and its
                            // Description is shown before the popup closes.
                            if (x.Error == 0)
                            {
                                DEVICE.ToastLong(x.Description, page);
                                page.ToolButtonStoreCard(x);
                                await router_page.CloseAsync();
                                success(x);
                            }
                            else
                            {
                                await page.DisplayAlert("Уведомление", x.Description, "ОK");
                                await router_page.CloseAsync();
                            }
                        });
                    }, false);

                    router_page.IsBusy = false;

                    // A non-null string means the request itself failed rather than the server
                    // refusing. The alert comes first, then the popup closes.
                    if (error != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Уведомление", error, "ОK");
                            await router_page.CloseAsync();
                        });
                    }
                },
                Action_CANCEL = () =>
                {
                    DEVICE.ToastLong("Действие отменено", page);
                }
            })
                .OpenAsync();
        }

        /// <summary>
        /// Removes the cart line with the given MobileAppOrderItemsId. On success, if the page's
        /// BindingContext is an Order, the header's Amount and Count are taken from the response
        /// and removeItemView removes the row. With any other binding context neither happens, but
        /// the toast and popup close still do.
        /// </summary>
        public static async void RemoveOrder(PriceListItem model, OrderPage page, System.Action removeItemView)
        {
            await new Common.Controls.ConfirmPopupPage(new RouterPageModel()
            {
                Description = "Удалить из корзины?",
                IMG = model.IMG,
                Action_OK = async router_page =>
                {
                    router_page.IsBusy = true;

                    string error = null;

                    error = await HTTP.REQUEST<OrderResultResponse>("Model", new
                    {
                        controller_sub_name = "Store.Order.Remove",
                        mobile_app_order_items_id = model.MobileAppOrderItemsId

                    },
                    (x, y, z) =>
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            if (x.Error == 0)
                            {
                                Order model_page = page.BindingContext as Order;

                                if (model_page != null) {

                                    // The totals come from the server's response and are not
                                    // recalculated locally, so they match the cart after the
                                    // removal.
                                    model_page.Header.Amount = x.OrderAmount;
                                    model_page.Header.Count = x.OrderCount;

                                    removeItemView();
                                }


                                DEVICE.ToastLong(x.Description, page);
                                await router_page.CloseAsync();
                            }
                            else
                            {
                                await page.DisplayAlert("Уведомление", x.Description, "ОK");
                                await router_page.CloseAsync();
                            }

                        });                        

                    }, false);

                    router_page.IsBusy = false;

                    if (error != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Уведомление", error, "ОK");
                            await router_page.CloseAsync();
                        });
                    }
                },
                Action_CANCEL = () =>
                {
                    DEVICE.ToastLong("Действие отменено", page);
                }
            })
                .OpenAsync();
        }


        /// <summary>
        /// Empties the whole cart. The page's BindingContext must be an Order for the icon, and the
        /// cast throws before the popup opens if it is not. On success the page must also implement
        /// IPage, whose Update reloads it.
        /// </summary>
        public static async void CleanOrder(Page page)
        {
            await new Common.Controls.ConfirmPopupPage(new RouterPageModel()
            {
                Description = "Очистить корзину?",
                IMG = ((Order)page.BindingContext).IconRecycleBin,
                Action_OK = async router_page =>
                {
                    router_page.IsBusy = true;

                    string error = null;

                    error = await HTTP.REQUEST<OrderResultResponse>("Model", new
                    {
                        controller_sub_name = "Store.Order.Clean"
                    },
                    (x, y, z) =>
                    {
                        // The reload runs before the toast and the popup close, so the page shows
                        // the empty cart right away.
                        Device.BeginInvokeOnMainThread(async () => {
                            if (x.Error == 0)
                            {
                                ((Common.Models.IPage)page).Update();
                                DEVICE.ToastLong(x.Description, page);
                                await router_page.CloseAsync();
                            }
                            else
                            {
                                await page.DisplayAlert("Уведомление", x.Description, "ОK");
                                await router_page.CloseAsync();
                            }
                        });


                    }, false);

                    router_page.IsBusy = false;

                    if (error != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Уведомление", error, "ОK");
                            await router_page.CloseAsync();
                        });
                    }

                },
                Action_CANCEL = () =>
                {
                    DEVICE.ToastLong("Действие отменено", page);
                }
            })
                .OpenAsync();

        }

        /// <summary>
        /// Submits the cart. The BindingContext must be an Order, as in CleanOrder. On success
        /// callBack gets the response first, then the popup closes and the page reloads through
        /// IPage.Update.
        /// </summary>
        public static async void Submit(Page page, System.Action<OrderSubmitResponse> callBack)
        {
            await new Common.Controls.ConfirmPopupPage(new RouterPageModel()
            {
                Description = "Продолжить оформление?",
                IMG = ((Order)page.BindingContext).IconShoppingCard,
                Action_OK = async router_page =>
                {
                    router_page.IsBusy = true;

                    string error = null;

                    error = await HTTP.REQUEST<OrderSubmitResponse>("Model", new
                    {
                        controller_sub_name = "Store.Order.Submit"
                    },
                    (x, y, z) =>
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            if (x.Error == 0)
                            {
                                callBack(x);
                                await router_page.CloseAsync();
                                ((Common.Models.IPage)page).Update();
                            }
                            else
                            {
                                // On a refusal the popup closes before the alert. If the response
                                // carries an ErrorRedirectUrl, RedirectURL is called with it after
                                // the user dismisses the alert.
                                await router_page.CloseAsync();
                                await page.DisplayAlert("Уведомление!", x.Description, "ОK");
                                if (!string.IsNullOrWhiteSpace(x.ErrorRedirectUrl)) {
                                    await Common.Methods.RedirectURL(x.ErrorRedirectUrl);
                                }
                                
                            }
                        });

                    }, false);

                    router_page.IsBusy = false;

                    if (error != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Уведомление", error, "ОK");
                            await router_page.CloseAsync();
                        });
                    }
                },
                Action_CANCEL = () =>
                {
                    DEVICE.ToastLong("Действие отменено", page);
                }
            })
                .OpenAsync();
        }
    }
}
