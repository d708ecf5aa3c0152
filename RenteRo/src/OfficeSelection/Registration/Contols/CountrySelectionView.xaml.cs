/*
 * Shows the country list bound to the page model's PhoneInfo. A tap hands the chosen item back to
 * PhoneInfo and closes the top modal page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenteRo.Views.OfficeSelection.Registration.Models;

namespace RenteRo.Views.OfficeSelection.Registration.Contols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountrySelectionView : ContentView
    {
        private ContentPage _ParentPage { get; set; }
        private PageModel _PageModel { get; set; }

        public CountrySelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any tap, because OnItemSelected reads _PageModel.
        /// </summary>
        public void Init(ContentPage page, PageModel pageModel)
        {
            _PageModel = pageModel;
            _ParentPage = page;

            BindingContext = pageModel.PhoneInfo;
        }

        private async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            // A tapped object that is not an Item reaches OnSelectItem as null.
            _PageModel.PhoneInfo.OnSelectItem(e.Item as PageModel.PhoneInfoModel.Item);

            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
