/*
 * Lets the user enter a deposit amount and add it as an order. On each appearance the entry is
 * reset and a fresh behavior is attached, which shows the send button only for amounts of at least
 * 100. Send checks the amount again and passes a deposit item to Methods.AddOrder, whose callback
 * offers to open the order page.
 */
using RenteRo.Views.OfficeSelection.Registration;
using RenteRo.Views.Store.Models;
using RenteRo.Views.Store.OwnerBrowser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store.Deposit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepositEntryPage : ContentPage
    {
        public DepositEntryPage ()
		{
			BindingContext = this;
			this.StyleSetter ();
			InitializeComponent ();
			Appearing += (sen, ev) => {
				entry_money.Text = string.Empty;
				// Clearing first keeps behaviors from piling up when the page appears again.
				entry_money.Behaviors.Clear ();
				var behavior = new OLD_Phone.IntColonValidationBehavior ();
				behavior.TextChanged += c => {
					decimal d;
					// For example, "150" shows the button, while "99" or unparsable text hides it.
					button_Send.IsVisible = decimal.TryParse (c, out d) && d >= 100;

				};
				entry_money.Keyboard = Keyboard.Numeric;
				entry_money.Behaviors.Add (behavior);
				entry_money.Focus ();
				button_Send.IsVisible = false;
			};
		}

        private void Send (object sender, System.EventArgs e)
        {
            if (Common.Methods.TapTimeout ())
                return;
            decimal entry;
            button_Send.IsVisible = decimal.TryParse (entry_money.Text, out entry);
            // Text that fails to parse leaves entry at 0, so it also stops here.
            if (entry == 0 || entry < 100)
                return;
            Methods.AddOrder (new PriceListItem () {
                IMG = "wallet_money.png",
                NomenclatureId = -1,
                NomenclatureType = "deposit",
                Price = entry
            }, this, async (OrderResultResponse orderResultResponse) => {
                if (await DisplayAlert ("Заказ добавлен!", "Перейти в корзину?", "ДА", "НЕТ"))
                {
                    await Navigation.PushAsync (new OrderPage (), true);
					// The page is removed after the push, so going back from the order page skips
					// it.
					Navigation.RemovePage(this);
                }
                else
                {
                    await Navigation.PopAsync(true);
                }
            });
        }
    }
}
