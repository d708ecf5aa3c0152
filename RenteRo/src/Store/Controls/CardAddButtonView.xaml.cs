/*
 * Reacts to a tap on the card's image by animating it, then adding Model to the order through
 * ParentPage, updating that page's cart button and offering to open the cart.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardAddButtonView : ContentView
	{
		
		public CardAddButtonView ()
		{
			InitializeComponent ();
		}

		public Page ParentPage { get; set; }

		public Methods.IOrderItem Model { get; set; }

		async void AddOrder(object sender, EventArgs e)
		{
			if (Common.Methods.TapTimeout())
				return;
			await (sender as View).AnimationRotate();
			// The animation still plays when no Model has been assigned; only the add is skipped.
			if (Model == null)
				return;
			Methods.AddOrder(Model, ParentPage, async (orderResultResponse) => {
				ParentPage.ToolButtonStoreCard(orderResultResponse);
				if (await ParentPage.DisplayAlert("Заказ добавлен!", "Перейти в корзину?", "ДА", "НЕТ"))
					await ParentPage.Navigation.PushAsync(new OrderPage());
			});
		}
	}
}
