/*
 * Shows a deposit amount fetched on demand and opens the deposit entry page when tapped. The owner
 * must call Update, which hides the activity indicator and reveals the amount label. It fills the
 * label only when the response reports error code 0.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;

namespace RenteRo.Views.Store.Deposit.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DepositControlView : ContentView
	{
		public DepositControlView ()
		{
			// Set before InitializeComponent so XAML bindings resolve against this view itself.
			BindingContext = this;
			this.StyleSetter();
			InitializeComponent ();
		}

		public async void Update()
		{

			var cache_params = new Tuple<string>("Store.DepositControlView");

			await HTTP.REQUEST<ResultResponse>("Model", cache_params, (model, cache, key) => {
				Device.BeginInvokeOnMainThread(new Action(() => {
					this.activityIndicator.IsVisible = false;
					this.label_Amount.IsVisible = true;
				}));

				if (model.Error == 0)
				{
					Device.BeginInvokeOnMainThread(new Action(() => {
						this.label_Amount.Text = model.Data.ToString();
					}));
				}
			});

			// Repeated after the await so the label is shown even if the callback never runs.
			Device.BeginInvokeOnMainThread(new Action(() => {
				this.activityIndicator.IsVisible = false;
				this.label_Amount.IsVisible = true;
			}));
		}

		async void OnTap(object sender, EventArgs e)
		{
			// Taps inside the timeout window are ignored.
			if (Common.Methods.TapTimeout())
				return;

			await this.image_cach.AnimationRotate();
			await Application.Current.MainPage.Navigation.PushAsync(new DepositEntryPage());
		}
	}
}
