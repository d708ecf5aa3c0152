/*
 * Declares an empty ContentView marked for compiled XAML, with no content set.
 */
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TestView : Xamarin.Forms.ContentView
    {
        public TestView()
        {
        }
    }
}
