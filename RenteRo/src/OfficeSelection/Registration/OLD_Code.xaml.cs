/*
 * Drives the code-confirmation step of registration. Each time the page appears, the entry is
 * cleared and the send button is shown only when exactly four characters are typed. Send reads the
 * phone number from a stored token of the form "wait <phone>", posts it with the code to "AuthTwo"
 * and, on a null result, opens the home page. Aborting resets the token and returns to the
 * previous page.
 */
using System;
using System.Collections.Generic;
using RenteRo.Views.Common;
using RenteRo.Views.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.OfficeSelection.Registration {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class OLD_Code:ContentPage {

		public string OfficeDisplayName { get; set; }

		public OLD_Code() {
			
			// Set before InitializeComponent because this auto-property raises no change
			// notification for bindings.
			OfficeDisplayName = API.Current.HostDisplayName;
			BindingContext = this;
			this.StyleSetter();
			InitializeComponent ();

			Appearing += (sen, ev) => {
				entry_code.Text = string.Empty;
				// Clearing first stops behaviors and handlers from piling up when the page appears
				// again.
				entry_code.Behaviors.Clear();
				
				OLD_Phone.IntColonValidationBehavior behavior = new OLD_Phone.IntColonValidationBehavior();
				
				behavior.TextChanged+=(x) => {
					button_Send.IsVisible = (x.Length==4);
				};
					
				entry_code.Behaviors.Add(behavior);
				
				entry_code.Focus();
				button_Send.IsVisible = false;
			};
		}

		async void Send (object sender, EventArgs e) {

			await ((Button)sender).AnimationScale();
			string phone = API.Current.UserToken;

			// Without the "wait" marker, no phone number is pending, so the user goes back to
			// phone entry.
			if (string.IsNullOrWhiteSpace(phone)||!phone.StartsWith("wait")) {
				
				await Navigation.PushAsync(new OLD_Phone());
				Navigation.RemovePage(this);
				
				return;
			}

			// For example, "wait 5550100" becomes "5550100".
			phone = phone.Replace("wait ", string.Empty);
			string code = this.entry_code.Text;
			
			if (code.Length!=4) {

				await DisplayAlert("Ошибка", "Неверный формат кода!", "ОK");

				return;
			}

			var parameters = new Dictionary<string, string> {
				{"phone", phone},
				{"code", code}
			};
			
			((Button)sender).IsEnabled = false;
			IsBusy = true;
			
			string result = await HTTP.REQUEST<string>("AuthTwo",parameters, new Action<string, bool, string>(async (x,y,z) => {
				// Saves the token from the callback, using an empty string when it is null.
				await API.TokenSave(x??"");
			}), false);
			
			IsBusy = false;
			
			// A null result counts as success.
			if (result==null) {
				Application.Current.MainPage = new NavigationPage(new Home_MasterDetailPage());
				Navigation.RemovePage(this);
				
				FCM.UpdateDeviceToken();
			}
			else {
				result.ErrorAction(this);
				entry_code.Text = string.Empty;
				((Button)sender).IsEnabled = true;
			}
		}

		async void AbortRegistration (object sender, EventArgs e) {
			
			if (await DisplayAlert("Предупреждение!", "Отменить процесс регистрации", "ДА", "НЕТ")) {

				await API.TokenReset();
				FCM.Clean();
				await Navigation.PopAsync();
			}
		}
	}
}
