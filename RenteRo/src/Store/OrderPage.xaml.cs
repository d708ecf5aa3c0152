/*
 * Shows the cart order: Update requests the "Store.Order" model over HTTP and hands it to Render,
 * which binds a header and rebuilds one PriceItemView per order item. Submitting either shows a
 * reservation banner popup or opens a purchase URL in the system browser or in an embedded browser
 * page. When the embedded browser reaches the response's exit URL, that page is closed and the
 * order reloads.
 */
using System;
using System.Linq;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Store.Controls;
using RenteRo.Views.Store.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store
{
	using C = PriceItemView;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderPage : ContentPage, IPage
	{
		void IPage.Update() => this.Update();

		/// <summary>
		/// Both titles read the page's own Title, and assignments through IPage are ignored.
		/// </summary>
		string IPage.Title { get => base.Title; set { } }
		string IPage.TitleExternal { get => base.Title; set { } }

		public OrderPage()
		{
			this.InitializeComponent();

			// Pull-to-refresh starts a reload and immediately clears the refreshing spinner.
			this.refreshView.Command = new Command(() => { this.Update(); this.refreshView.IsRefreshing = false; });

			this.StyleSetter();
			this.ToolButtonClean();
			this.ToolButtonHome();

			// Reloads on every appearance, so the cart is current after returning from other
			// pages.
			this.Appearing += (sen, ev) => this.Update();
		}

		public void ToolButtonClean() => this.ToolbarItems.Add(new ToolbarItem { Text = "Очистить корзину", Order = ToolbarItemOrder.Secondary, Command = new Command(() => Methods.CleanOrder(this)) });

		private async void Update()
		{
			this.activityIndicator.IsVisible = true;
			this.IsBusy = true;

			string error = null;

			// Render is the result callback; a non-null returned string is an error shown as a
			// long toast.
			error = await HTTP.REQUEST<Order>(
				"Model",
				new { type = "Store.Order" },
				this.Render,
				true);

			Device.BeginInvokeOnMainThread(() => { base.IsBusy = false; this.activityIndicator.IsVisible = false; this.refreshView.IsRefreshing = false; });

			if (error != null)
				DEVICE.ToastLong(error, this);
		}

		private async void Render(Order model, bool cache, string key)
		{
			Device.BeginInvokeOnMainThread(() => {
				this.IsBusy = false;
				this.activityIndicator.IsVisible = false;
				this.refreshView.IsRefreshing = false;
			});

			// An empty non-cached order resets navigation to the root and pushes the departments
			// page, but rendering below still runs.
			if (!cache && model.Items.Count() == 0)
			{
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new DepartamentsPage(), false);
			}

			Device.BeginInvokeOnMainThread(() => { model.Header = new Order.HeaderModel(model); this.BindingContext = model; });
			Device.BeginInvokeOnMainThread(() => this.STACK.Children.Clear());

			foreach (var i in model.Items)
				Device.BeginInvokeOnMainThread(() => this.STACK.Children.Add(new C(i, this)));

			model.Items.ToList<IItem>().SetKey(key);

			// Only non-cached results remove item views whose keys are absent from the fresh item
			// list.
			if (!cache)
				Device.BeginInvokeOnMainThread(() => this.STACK.ChildrenRemoveNotExists<C>(model.Items.ToList<IItem>(), key));

			foreach (var i in model.Items)
				Device.BeginInvokeOnMainThread(() => this.STACK.AddReplaceItem(new C(i, this)));
		}

		private void OnSubmit(object sender, EventArgs e)
		{
			// Returns early on taps that arrive within the tap timeout.
			if (RenteRo.Views.Common.Methods.TapTimeout())
				return;

			if (!(sender is Xamarin.Forms.Button))
				return;

			Methods.Submit(this, async x => {
				switch (x.SubmitType)
				{
					// Reservation success opens a popup banner whose labels use the Medium font
					// size.
					case Order.SubmitTypes.Reserve:
						var bannerPage = new BannerPage((this.BindingContext as Order).IconSuccess, x.Description, x.BannerTimeout, null);
						var style = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = "Medium" } } };
						bannerPage.Resources.Add(style);
						await PopupNavigation.Instance.PushAsync(bannerPage);
						break;
					case Order.SubmitTypes.Buy:
						switch (x.BrowserType)
						{
							case OrderSubmitResponse.BrowserTypes.Default:
								await RenteRo.Views.Common.Methods.RedirectURL(x.BrowserUrl); break;
							case OrderSubmitResponse.BrowserTypes.Integrated:
								// The response becomes the browser page's binding context so the
								// navigating handler can read its exit URL.
								var browserPage = new WebBrowserPage(x.BrowserUrl, this._webViewNavigating, this._webViewNavigated) { BindingContext = x };
								await this.Navigation.PushAsync(browserPage); break;
						}
						break;
				}
			});
		}

		private async void _webViewNavigating(WebBrowserPage page, WebNavigatingEventArgs e)
		{
			page.IsBusy = true;

			var url = (page.BindingContext as OrderSubmitResponse)?.BrowserUrlForExit;

			// The exit URL matches as a case-insensitive, trimmed substring of the navigated URL.
			if (!string.IsNullOrWhiteSpace(url) && e.Url.ToLower().Trim().Contains(url.Trim().ToLower()))
			{
				// Pops only if the browser page is still on this page's navigation stack.
				if (this.Navigation.NavigationStack.FirstOrDefault(x => x == page) != null)
					await page.Navigation.PopAsync();

				this.Update();
			}
		}

		private void _webViewNavigated(WebBrowserPage page, WebNavigatedEventArgs e) => page.IsBusy = false;
	}
}
