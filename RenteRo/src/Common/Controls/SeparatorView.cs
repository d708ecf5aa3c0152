/*
 * Draws a light gray horizontal line one unit high that fills the available width, by placing a
 * bare StackLayout inside an outer StackLayout.
 */
using Xamarin.Forms;

namespace RenteRo.Views.Common.Controls
{
    public class SeparatorView : ContentView
    {
        public SeparatorView()
        {
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout()
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.LightGray,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    }
                }
            };
        }
    }
}
