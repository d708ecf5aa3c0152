/*
 * Hosts a compiled XAML label row bound to the Rate, Count and Last values of its inherited
 * BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingInfoView : ContentView
    {
        public RatingInfoView()
        {
            // Builds the XAML grid; without this call the view has no content.
            InitializeComponent();
        }
    }
}
