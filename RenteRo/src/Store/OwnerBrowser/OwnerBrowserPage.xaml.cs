/*
 * Looks up a person by the phone number typed on this page and hands the chosen person back to
 * whoever opened it. Each text change calls Update, which queries the server only once exactly 10
 * characters are entered. A successful answer goes to _render, which shows the name and stores the
 * person as the send button's BindingContext. Send reads that context and passes it, with the
 * page, to the callback.
 */
using System;
using FFImageLoading.Transformations;
using static RenteRo.Views.OfficeSelection.Registration.OLD_Phone;
using RenteRo.Views.Store.Models;
using RenteRo.Views.Store.OwnerBrowser.Models;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store.OwnerBrowser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnerBrowserPage : ContentPage
    {
        private PriceListItem Model { get; set; }

        /// <summary>
        /// Receives the selected person together with this page instance, so the caller can act on
        /// the page as well.
        /// </summary>
        private Action<PriceListItem.PeopleInformation, OwnerBrowserPage> CallBack { get; set; }

        public OwnerBrowserPage(PriceListItem priceListItem, Action<PriceListItem.PeopleInformation, OwnerBrowserPage> callBack)
        {
            this.Model = priceListItem;
            this.CallBack = callBack;
            this.StyleSetter();
            this.InitializeComponent();

            // Binds the indicator to the page itself, whose IsBusy Update sets around the request.
            this.activityIndicator.BindingContext = this;
            // Runs on every appearance, so returning to the page starts from an empty number with
            // no previously found person. Behaviors are cleared first so repeated appearances
            // don't stack handlers and trigger several lookups per keystroke.
            this.Appearing += (sen, ev) =>
            {
                this.entry_Phone.Text = string.Empty;
                this.entry_Phone.Behaviors.Clear();
                var behavior = new IntColonValidationBehavior();
                behavior.TextChanged += (x) =>
                {
                    this.Update();
                };
                entry_Phone.Keyboard = Keyboard.Telephone;
                this.entry_Phone.Behaviors.Add(behavior);
                this.entry_Phone.Focus();
                this.stacklayout_result_info.IsVisible = false;
                this.button_Send.BindingContext = null;
            };
        }

        private async void Update()
        {
            // Cleared before the length check, so any edit invalidates the last found person until
            // a new lookup succeeds.
            this.button_Send.BindingContext = null;
            this.label_fio.Text = string.Empty;


            // For example, 9 or 11 characters hide the result panel and send no request.
            if (this.entry_Phone.Text.Length != 10)
            {
                this.stacklayout_result_info.IsVisible = false;
                return;
            }

            this.IsBusy = true;
            this.label_fio.Text = string.Empty;
            string error = null;
            // The returned string reports a failed request. The callback receives the response,
            // and a non-zero Error there shows the server's Description instead.
            error = await HTTP.REQUEST<ResultResponse>(
                "Model",
              new
              {
                  _ = $"Store.OwnerBrowser.Find",
                  phone = this.entry_Phone.Text
              },
              (x, y, z) =>
              {
                  Device.BeginInvokeOnMainThread(async () =>
                  {

                      if (x.Error == 0)
                      {
                          _render(x, y, z);
                      }
                      else
                      {
                          await DisplayAlert("Уведомление", x.Description, "ОK");
                      }

                  });
              }, false);
            this.IsBusy = false;

            if (error != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Уведомление", error, "ОK");
                });
            }
        }

        private async void _render(ResultResponse model, bool cache, string key)
        {
            this.stacklayout_result_info.IsVisible = true;
            this.label_fio.Text = model.PeopleInformation.FIO;
            // The button's context is the only link between a successful lookup and Send.
            this.button_Send.BindingContext = model.PeopleInformation;
            await this.icon_location.RotateYTo(360, 300);
        }

        private void Send(object sender, EventArgs e)
        {
            // This is null if no lookup has succeeded since the last edit, and the callback then
            // receives null.
            var peopleInformation = (sender as View)?.BindingContext as PriceListItem.PeopleInformation;
            CallBack.Invoke(peopleInformation, this);
        }
    }
}
