/*
 * Popup asking the user to accept a privacy policy whose layout comes from the "PrivacyPolicy"
 * request. The constructor starts Update, which hands _render to HTTP.REQUEST as its callback.
 * _render deserializes the response, applies server-given property maps to the grid and buttons,
 * enables OK and fills the content stack with link controls. OK closes the popup and then runs the
 * constructor's action, while cancel only closes it.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using RenteRo.Views.Common.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private Action action;

        public PrivacyPolicyPopupPage(Action action)
        {
            this.action = action;
            InitializeComponent();
            this.StyleSetter();

            if(Device.RuntimePlatform == Device.iOS)
            {
                grid.Padding = 20;
            }

            Update();
        }

        private async void Update()
        {
            activityIndicator.IsVisible = true;

            string error = null;

            error = await HTTP.REQUEST<ResultResponse>("PrivacyPolicy", _render);

            // A non-null string from the request means failure: its text replaces the content and
            // is also shown as a long toast.
            if (error != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    stack_Content.Children.Clear();
                    stack_Content.Children.Add(new Label { Text = error, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand });
                });
                DEVICE.ToastLong(error, this);
            }
        }

        private async void _render(ResultResponse resultResponse, bool cache, string key)
        {
            PrivacyPolicyModel model = await resultResponse.ResultAsync<PrivacyPolicyModel>(this);

            // On any nonzero error code nothing is rendered, and OK is not enabled here.
            if (resultResponse.Error != 0)
            {
                return;
            }

            // Control changes are posted to the main thread because this callback is not
            // guaranteed to run there.
            Device.BeginInvokeOnMainThread(() =>
            {
                stack_Content.Children.Clear();

                grid.PropertySet(model.GridProperties);
                buttonStack.PropertySet(model.ButtonSTACKProperties);

                button_Cancel.PropertySet(model.ButtonCANCELProperties);
                button_Ok.PropertySet(model.ButtonOKProperties);
                button_Ok.IsEnabled = true;

                foreach (var link in model.Links)
                {
                    stack_Content.Children.Add(link.Control<StackLayout>(this));
                }
            });
        }

        private async void send(object sender, EventArgs e)
        {
            await ((Button)sender).AnimationScale();

            // The popup is closed first, so the action runs after the popup is gone.
            await this.CloseAsync();
            action.Invoke();
        }

        private async void cancel(object sender, EventArgs e)
        {
            await ((Button)sender).AnimationScale();

            await this.CloseAsync();
        }

        /// <summary>
        /// Shape of the PrivacyPolicy response. Each dictionary is applied to its matching control
        /// through PropertySet.
        /// </summary>
        private class PrivacyPolicyModel
        {
            public Dictionary<string, string> GridProperties { get; set; }
            public Dictionary<string, string> ButtonSTACKProperties { get; set; }

            public Dictionary<string, string> ButtonOKProperties { get; set; }
            public Dictionary<string, string> ButtonCANCELProperties { get; set; }
            public List<RenteRo.Views.Common.Models.Link> Links { get; set; }
        }
    }
}
