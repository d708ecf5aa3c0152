/*
 * Builds a flyout page with a Detail page and a Master menu, renders the menu whenever it opens,
 * and adds a toolbar button that opens or closes it.
 */
using Xamarin.Forms;

namespace RenteRo.Views.Home
{
    public class Home_MasterDetailPage : FlyoutPage
	{
		public Home_MasterDetailPage()
		{		
            this.StyleSetter();
            this.Padding = 0;

            Detail = new Detail();
			Flyout = new Master();
            
			// Render runs on every opening, not just the first; Flyout must remain a Master or
			// this cast throws.
			IsPresentedChanged += delegate
			{
				if (IsPresented)
				{
					((Master)Flyout).Render();
				}
			};

            UpdateChildrenLayout();

            ToolbarItems.Add(new ToolbarItem
            {
                Priority = 10,
                IconImageSource = "menu.png",
                Text = "главное меню",
                Command = new Command(() => IsPresented = !IsPresented),
            });
        }
    }
}
