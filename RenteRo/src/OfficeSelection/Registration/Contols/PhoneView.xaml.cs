/*
 * Runs a masked phone entry whose mask, entry settings and flag image come from the current
 * PhoneInfo item. Init applies the first item and subscribes to ItemChanged, so each later country
 * change resets the entry the same way. When the entered number is complete, the entry loses focus
 * and the home page's auth handler control is initialised; a shorter number hides that control.
 * Tapping the flag opens CountrySelectionView modally over the same PageModel.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenteRo.Views.OfficeSelection.Registration.Models;

namespace RenteRo.Views.OfficeSelection.Registration.Contols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneView : ContentView
    {
        private HomePage _HomePage { get; set; }
        private PageModel _PageModel;


        public PhoneView()
        {
            InitializeComponent();
        }

        public void Init(HomePage page, PageModel pageModel)
        {
            _HomePage = page;

            _PageModel = pageModel;
            if (_PageModel == null)
                return;

            // Items must hold at least one entry, and the first one is the default country.
            CountryCodeCahange(_PageModel.PhoneInfo.Items[0]);

            // Removing before adding keeps a single subscription when Init runs more than once.
            _PageModel.PhoneInfo.ItemChanged -= CountryCodeCahange;
            _PageModel.PhoneInfo.ItemChanged += CountryCodeCahange;
        }

        private void CountryCodeCahange(PageModel.PhoneInfoModel.Item item)
        {
            // Cleared first so digits typed under the old mask are not reformatted by the new one.
            entry_Phone.Text = string.Empty;

            entry_Phone.PropertySet(item.PhoneEntryProperties);
            // Drops the previous country's MaskedBehavior so only the new mask applies.
            entry_Phone.Behaviors.Clear();

            var maskedBehavior = new Common.Behaviors.MaskedBehavior
            {
                Mask = item.PhoneInputMask,

                MaskVarSimvol =  item.PhoneInputMaskVarSimvol
            };

            maskedBehavior.EntryTextChanged += (string text) =>
            {
                // Completeness is judged by length alone: with a 14-character mask, 13 characters
                // hide the auth control and 14 initialise it with the entry text.
                if (text.Length < item.PhoneInputMask.Length)
                {
                    _HomePage.control_AuthHandlersInit.IsVisible = false;
                }
                else
                {
                    entry_Phone.Unfocus();
                    _HomePage.control_AuthHandlersInit.Init(_HomePage, _PageModel, entry_Phone.Text);
                }
            };

            entry_Phone.Behaviors.Add(maskedBehavior);

            image_CountryFlag.PropertySet(item.CountryFlagImageEntryProperties);

            entry_Phone.Focus();

            image_CountryFlag.TapEventAddOrReplace(
                async () =>
                {
                    await image_CountryFlag.AnimationRotate();

                    var contentPage = new ContentPage();
                    contentPage.StyleSetter();
                    contentPage.ToolButtonModalPageBack();
                    contentPage.Title = _PageModel.PhoneInfo.SelectionPageTitle;

                    var countrySelectionView = new CountrySelectionView();
                    countrySelectionView.Init(contentPage, _PageModel);
                    countrySelectionView.HorizontalOptions = LayoutOptions.Center;
                    countrySelectionView.VerticalOptions = LayoutOptions.Center;
                    countrySelectionView.MinimumHeightRequest = 500;
                    countrySelectionView.MinimumWidthRequest = 300;
                    contentPage.Content = countrySelectionView;

                    await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(contentPage), true);
                }
            );
        }
    }
}
