/*
 * Renders one journal entry as a card and handles the actions on it, with a JournalModel as
 * binding context. On construction the action button is configured from the entry's payment
 * status. Depending on that status, the button adds the entry to an order, opens the order page,
 * or opens a detail page for a linked record. Tapping the image opens a modal info page, and
 * rating changes made there are copied back to the model. The context menu offers deletion: it
 * asks for confirmation, sends the id to the server and, on success, refreshes the parent page and
 * removes the locally stored item.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.NTA.History;
using RenteRo.Views.NTA.History.Models;
using RenteRo.Views.NTA.Models;
using RenteRo.Views.ServicesReservation.Popup;
using RenteRo.Views.ServicesReservation.Journal.Models;
using RenteRo.Views.Store;
using RenteRo.Views.Store.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ResponseData = RenteRo.DATABASE.ResponseData;

namespace RenteRo.Views.ServicesReservation.Journal.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JournalItemView : ContentView
	{
        /// <summary>
        /// Parent page used for navigation, alerts, toasts and refreshing the journal after an
        /// order or a deletion.
        /// </summary>
        JournalPage PageParent { get; set; }
        /// <summary>
        /// Sent as the ServiceName of the delete request, so the server knows which journal the id
        /// belongs to.
        /// </summary>
        JournalPage.JournalType journalType { get; set; }
        StackLayout STACK { get; set; }
        public JournalItemView(JournalModel model, JournalPage page, JournalPage.JournalType journalType, StackLayout stack)
        {
            STACK = stack;
            this.journalType = journalType;
            PageParent = page;
            // Set before CardRender, which reads the model back from BindingContext and returns
            // early if it is not a JournalModel.
            BindingContext = model;
            InitializeComponent();
            // Must run after InitializeComponent, because button_add only exists once the XAML is
            // loaded.
            CardRender();
        }
        void CardRender()
        {
            var model = BindingContext as JournalModel;
            if (model == null)
                return;

            // Clearing first means a re-render never stacks handlers. It also means status 3
            // without a linked record ends up with no tap action at all.
            button_add.GestureRecognizers.Clear();
            // 0 hides the button, 1 offers adding to an order, 2 opens the order page and 3 opens
            // the linked record. Any other value leaves the button as the XAML defines it, with no
            // tap handler.
            switch (model.PaidStatus) 
            {
                case 0:
                    {
                        button_add.IsVisible = false;
                        return;
                    }
                case 1:
                    {
                        button_add.Source = "card_add.png";
                        button_add.TapEventAddOrReplace(async () =>
                        {
                            await button_add.AnimationRotate();
                            AddOrder(model);
                        });
                        break;
                    }
                case 2:
                    {
                        button_add.Source = "wait_gray.png";
                        button_add.TapEventAddOrReplace(async () =>
                        {
                            await button_add.AnimationRotate();
                            await PageParent.Navigation.PushAsync(new OrderPage());
                        });
                        break;
                    }
                case 3:
                    {
                        button_add.Source = "check_green.png";

                        // NTAId is nullable; the tap is wired only when it has a value, so reading
                        // Value below cannot fail.
                        if(model.NTAId != null)
                        {
                            button_add.TapEventAddOrReplace(async () =>
                            {
                                await button_add.AnimationRotate();
                                // Pushed modally through the application's main page, wrapped in
                                // its own NavigationPage, rather than through PageParent.
                                await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new Detail(new BrowserHistoryModel.Item() { Id = model.NTAId.Value })));
                            });
                        }

                        break;
                    }
            }
        }
        public async void OnDelete()
        {
            var model = BindingContext as JournalModel;
            // Entries already flagged as deleted only get an alert; no request is sent.
            if (model.IsDeleted)
            {
                await PageParent.DisplayAlert("Оповещение", model.Name + " удалена ранее", "OK");
                return;
            }

            await new ConfirmPopupPage(new ConfirmPopupPage.RouterPageModel(ConfirmPopupPage.RouterPageModel.Icons.trash)
            {
                Description = "Удалить запись?",
                Action_OK = async (router_page) => 
                {
                    router_page.IsBusy = true;
                    var deleted_ids = new List<long>();
                    // The request takes a JSON array of ids; for an entry with Id 42 the
                    // Parameters string is "[42]".
                    deleted_ids.Add(model.Id);
                    var json = JsonConvert.SerializeObject(deleted_ids);
                    var error = await HTTP.REQUEST<ResultResponse>("Model", new { Model = "Index.ServicesReservation.Browser.Journal.Delete", ServiceName = journalType.ToString(), Parameters = json }, (x, y, z) =>
                    {
                        // The callback's UI work is marshalled to the main thread. An Error other
                        // than 0 shows the server's Description and leaves the popup open.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (x.Error != 0)
                                DEVICE.ToastLong(x.Description, PageParent);
                            else
                            {
                                // On success the journal is refreshed, the popup closed and a
                                // toast shown. Only then is the local copy removed by its SyncKey.
                                PageParent.Update();

                                await router_page.CloseAsync();
                                DEVICE.ToastLong("Удаление выполнено!");

                               await ResponseData.Context.Repository.DeleteItemAsync(model.SyncKey);
                            }
                        });
                    });
                    // Busy is cleared once the request call returns, whatever its outcome. A
                    // non-null returned string is shown as an alert.
                    router_page.IsBusy = false;
                    if(error != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PageParent.DisplayAlert("Уведомление", error, "ОK");
                        });
                    }

                },
                Action_CANCEL = () =>
                {
                    DEVICE.ToastLong("Действие отменено", PageParent);
                }
            }).OpenAsync();
        }

        async private void OnTapImage(object sender, System.EventArgs e)
        {
            // TapTimeout returning true means the tap falls inside the debounce window, so it is
            // ignored.
            if (Common.Methods.TapTimeout())
                return;

            var model = BindingContext as JournalModel;

            await (sender as View).AnimationRotate();

            // The popup model is built from the entry's employee and rating. Its rows show the
            // entry's Name under the date label, the employee's name and the nomenclature name,
            // which is null when there is no nomenclature.
            IPopupInfo popup_model = (new NTAModel()
            {
                Type = model.Employee.Type,
                IMG = model.Employee.IMG,
                Title = model.Employee.FIO,
                Id = model.Employee.Id,
                Rating = model.Rating,
                DescriptionFull = new System.Collections.ObjectModel.ObservableCollection<TextItem>()
                {
                    new TextItem()
                    {
                        Name = "Дата",
                        Value = model.Name
                    },
                    new TextItem()
                    {
                        Name = "Специалист",
                        Value = model.Employee.FIO
                    },
                    new TextItem()
                    {
                        Name = "Наименование",
                        Value = model.Nomenclature?.Name
                    }
                }
            });

            // On any property change of the popup model, the Last rating is copied back and a
            // notification raised, so this card reflects a rating given in the popup.
            popup_model.PropertyChanged += (sen, ev) =>
            {
                model.Rating.Last = popup_model.Rating.Last;
                model.Rating.OnPropertyChanged(nameof(model.Rating.Last));
            };

            InfoPage popup_page = new InfoPage(popup_model);

            NavigationPage np = new NavigationPage(popup_page);

            await this.PageParent.Navigation.PushModalAsync(np);
        }


        /// <summary>
        /// The store helper receives a callback for a successful add. Answering "no" refreshes the
        /// journal; "yes" opens the order page.
        /// </summary>
        void AddOrder(JournalModel model)
        {
            if (model == null)
                return;

            Store.Methods.AddOrder(model, PageParent, async (result) =>
             {
                 var has_buy = await PageParent.DisplayAlert("Заказ добавлен!", "Перейти в корзину?", "ДА", "НЕТ");

                 if (has_buy == false)
                 {
                     PageParent.Update();
                     return;
                 }

                 await PageParent.Navigation.PushAsync(new OrderPage());
             });
        }

        private void OnTapContextMenu(object sender, System.EventArgs e)
        {
            // Offers a single "Удалить" option. A null action, such as a dismissed sheet, does
            // nothing, and the choice is matched case-insensitively.
            Common.Methods.DisplayActionSheet(PageParent, null, null, null, (action) => 
            {
                if (action == null)
                    return;

                if (action.ToLower() == "удалить")
                    OnDelete();

            },
            "Удалить");
        }
    }
}
