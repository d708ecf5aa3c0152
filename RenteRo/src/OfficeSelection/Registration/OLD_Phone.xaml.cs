/*
 * Page where the user enters a ten-digit phone number and starts sign-in. Each time the page
 * appears it clears the entry and attaches a digits-only behavior, which shows the send button
 * only at exactly ten characters. Sending checks the number, formats it and opens a privacy-policy
 * popup. The popup's callback posts the phone and device details to "AuthOne". On success the
 * token is saved and this page is replaced by OLD_Code.
 */
using RenteRo.Views.Common;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.OfficeSelection.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OLD_Phone : ContentPage
    {
        public string OfficeDisplayName { get; set; }
        public OLD_Phone()
        {
            OfficeDisplayName = API.Current.HostDisplayName;
            // Binding to the page itself lets the XAML read OfficeDisplayName, which is set just
            // above.
            BindingContext = this;
            this.StyleSetter();
            InitializeComponent();
            // Runs on every appearance, so old behaviors are cleared first; otherwise each return
            // would add another handler.
            Appearing += (sen, ev) =>
            {
                entry_Phone.Text = String.Empty;
                entry_Phone.Behaviors.Clear();

                IntColonValidationBehavior intColonValidationBehavior = new IntColonValidationBehavior();
                intColonValidationBehavior.TextChanged += (x) =>
                {
                    // For example "9161234567" has length 10 and shows the button, while "916123"
                    // keeps it hidden.
                    button_Send.IsVisible = x.Length == 10;
                };
                entry_Phone.Behaviors.Add(intColonValidationBehavior);
                entry_Phone.Focus();
                button_Send.IsVisible = false;
            };
        }
        async void Send(object sender, EventArgs e)
        {
            string phoneText = entry_Phone.Text;
            await ((Button)sender).AnimationScale();

            // The round trip rejects leading zeros: "0123456789" parses to 123456789, whose text
            // has only nine digits.
            if (!long.TryParse(phoneText, out long phone) || !(phone.ToString().Length == 10))
            {
                Methods.ErrorAction("Неверный формат номера!", this);
                return;
            }

            // For "9161234567" this yields "+7(916)1234567".
            string formattedPhone = "+7(" + new string(phoneText.Take(3).ToArray()) + ")" +
                        new string(phoneText.Skip(3).ToArray());
            var info = CrossDeviceInfo.Current;
            // Success callback for the request: it stores the token, opens the code page and
            // removes this page so Back does not return here.
            async void runAction(string x, bool y, string z)
            {
                await API.TokenSave(x);
                await Navigation.PushAsync(new OLD_Code());
                Navigation.RemovePage(this);
            }
            // The request runs only from the popup's callback.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PrivacyPolicyPopupPage(async () => {
                string deviceInfo = String.Format("{0} {1} {2}", info.Platform, info.Version, info.Model);

                var parametrs = new Dictionary<string, string>();
                parametrs.Add("phone", formattedPhone);
                parametrs.Add("deviceInfo", deviceInfo);

                var btn = (Button)sender;
                // The button stays disabled during the request and is re-enabled only on error,
                // which blocks duplicate sends.
                btn.IsEnabled = false;
                IsBusy = true;
                var error = await HTTP.REQUEST<string>("AuthOne", parametrs, runAction, false);
                IsBusy = false;
                if (error != null)
                {
                    Methods.ErrorAction(error ?? "Запрос не прошел, повторите отправку!", this);
                    btn.IsEnabled = true;
                }
            }));
        }

        public class IntColonValidationBehavior : Behavior<Entry>
        {
            public event Action<string> TextChanged;
            protected override void OnAttachedTo(Entry entry)
            {
                entry.TextChanged += OnEntryTextChanged;
                base.OnAttachedTo(entry);
            }

            protected override void OnDetachingFrom(Entry entry)
            {
                entry.TextChanged -= OnEntryTextChanged;
                base.OnDetachingFrom(entry);
            }

            void OnEntryTextChanged(object sender, TextChangedEventArgs args)
            {
                // For input "12a" the parse fails and the last character is dropped, leaving "12".
                if (!string.IsNullOrEmpty(args.NewTextValue))
                {
                    var trimmedText = args.NewTextValue.Trim();
                    var isValid = long.TryParse(trimmedText, out var _);
                    ((Entry)sender).Text = isValid ? trimmedText : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    TextChanged((((Entry)sender).Text));
                }
                else if (((Entry)sender).Text.Contains(" "))
                    ((Entry)sender).Text = ((Entry)sender).Text.Replace(" ", String.Empty);
            }
        }
    }
}
