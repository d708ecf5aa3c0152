/*
 * Sets up a masked verification-code entry from a page model and, once the code fills the mask,
 * posts it with the pending user token as an "AuthTwoV2" request. Init must run before typing,
 * because the text handler and the result callback read the page and model it stores. A successful
 * reply saves the returned token, replaces the main page with the home master-detail page, removes
 * the old home page from navigation and refreshes the device push token.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Behaviors;
using RenteRo.Views.Common.Models;
using RenteRo.Views.OfficeSelection.Registration.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.OfficeSelection.Registration.Contols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeView : ContentView
    {
        private HomePage _HomePage { get; set; }
        private RenteRo.Views.OfficeSelection.Registration.Models.PageModel _PageModel;
        public CodeView()
        {
            InitializeComponent();
        }

        public void Init(HomePage page, RenteRo.Views.OfficeSelection.Registration.Models.PageModel pageModel)
        {
            _HomePage = page;

            _PageModel = pageModel;

            // With no model, the controls keep their current settings and no new masked behavior
            // is attached, so no code is sent.
            if (_PageModel is null)
                return;

            activityIndicator.PropertySet(pageModel.AuthCodeInfo.ActivityIndicator_Properties);

            stack_code.PropertySet(pageModel.AuthCodeInfo.Stack_CodeProperties);

            label_title.PropertySet(pageModel.AuthCodeInfo.Label_TitleProperties);

            entry_Code.Text = string.Empty;

            entry_Code.PropertySet(pageModel.AuthCodeInfo.Entry_AuthCodeProperties);

            // Clearing first stops repeated Init calls from stacking masked behaviors, each of
            // which would send the code again.
            entry_Code.Behaviors.Clear();


            MaskedBehavior maskedBehavior = new MaskedBehavior
            {
                Mask = pageModel.AuthCodeInfo.CodeInputMask,
                MaskVarSimvol = pageModel.AuthCodeInfo.CodeInputMaskVarSimvol
            };

            maskedBehavior.EntryTextChanged += (text) =>
            {
                Entry_TextChanged(text);
            };

            entry_Code.Behaviors.Add(maskedBehavior);

            entry_Code.Focus();
        }

        async void Entry_TextChanged(string text)
        {
            // The request fires only when the text length reaches the mask length; with a
            // 6-character mask, typing the sixth character sends it.
            if (text.Length >= _PageModel.AuthCodeInfo.CodeInputMask.Length)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    activityIndicator.IsVisible = true;
                    _HomePage.RefreshViewControl.IsEnabled = true;
                });

                // Every "wait" substring is removed from the stored token and its outer whitespace
                // is trimmed before it is sent; a non-null returned string is treated as an error.
                string error = await HTTP.REQUEST<ResultResponse>("AuthTwoV2",
                    new
                    {
                        token = API.Current.UserToken.Replace("wait", string.Empty).Trim(),
                        code = text
                    },
                    (resultResponse, cash, key) =>
                    {
                        ResultAsync(resultResponse);
                    },
                    false);

                if (error != null)
                    Methods.ErrorAction(error, _HomePage);

                Device.BeginInvokeOnMainThread(() =>
                {
                    activityIndicator.IsVisible = false;
                });
            }


            async void ResultAsync(ResultResponse resultResponse)
            {
                string token = await resultResponse.ResultAsync<string>(_HomePage);

                // A zero error code and a non-blank token are both required; otherwise the screen
                // stays as it is.
                if (resultResponse.Error == 0 && !string.IsNullOrWhiteSpace(token))
                {
                    entry_Code.Unfocus();

                    // The token is saved before the main page is replaced and the push
                    // registration is refreshed.
                    await API.TokenSave(token);

                    Application.Current.MainPage = new NavigationPage(new Home.Home_MasterDetailPage());
                    Navigation.RemovePage(_HomePage);

                    FCM.UpdateDeviceToken();
                }
            }
        }
    }
}
