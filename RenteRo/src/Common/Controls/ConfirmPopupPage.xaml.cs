/*
 * Shows a confirmation popup whose content, captions, styling and callbacks all come from a
 * RouterPageModel. The constructor uses the model as the binding context and adds its optional
 * views into Body. OpenAsync pushes the page onto the popup stack. OK either hands the page to the
 * model's callback or closes and optionally redirects. Cancel closes the popup, while the hardware
 * back button also runs the model's cancel callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPopupPage : PopupPage
    {
        public ConfirmPopupPage(RouterPageModel instance)
        {
            this.Instance = instance;
            BindingContext = Instance;
            InitializeComponent();
            this.StyleSetter();
            // Source is the page itself, so the indicator follows the page's IsBusy, not the
            // model.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding { Source = this, Path = "IsBusy" });
            if (instance.StackLayout != null) Body.Children.Add(instance.StackLayout);
            if (instance.UniversalItemStack_External != null) Body.Children.Add(instance.UniversalItemStack_External.GetView(this));
            label_Description.PropertySet(instance.Label_DescriptionProperties);
            // Only an exact empty string hides a button; null text still leaves it visible.
            button_OK.IsVisible = instance.Action_OK_Text != string.Empty;
            button_CANCEL.IsVisible = instance.Action_CANCEL_Text != string.Empty;
            button_OK.PropertySet(instance.Button_OkProperties);
            button_CANCEL.PropertySet(instance.Button_CancelProperties);
            stack_Button.PropertySet(instance.Stack_ButtonProperties);
        }

        public RouterPageModel Instance { get; private set; }
        public Task OpenAsync() => PopupNavigation.Instance.PushAsync(this);

        /// <summary>
        /// The button is disabled at once to block repeat taps, and nothing here re-enables it.
        /// </summary>
        private async void Clicked_OK(object sender, EventArgs e)
        {
            (sender as Button).IsEnabled = false;
            // With a callback set, the popup is not closed here; the callback receives the page
            // and must close it itself.
            if (Instance.Action_OK != null)
                Instance.Action_OK.Invoke(this);
            else
            {
                // Closing comes before the redirect, so the redirect happens with the popup
                // already dismissed.
                await this.CloseAsync();
                if (!string.IsNullOrEmpty(Instance.Action_OK_Redirect))
                {
                    await Methods.RedirectURL(Instance.Action_OK_Redirect);
                }
            }
        }

        /// <summary>
        /// Unlike the back button, this path does not invoke Action_CANCEL.
        /// </summary>
        private async void Clicked_Cancel(object sender, EventArgs e) => await this.CloseAsync();

        protected override bool OnBackButtonPressed()
        {
            if (Instance.Action_CANCEL != null)
                Instance.Action_CANCEL();
            return base.OnBackButtonPressed();
        }

        [JsonObject]
        public class RouterPageModel
        {
            public enum Icons { trash }
            public RouterPageModel() { }
            /// <summary>
            /// The image name comes from the enum name, so Icons.trash gives "trash.png".
            /// </summary>
            public RouterPageModel(Icons icon) => IMG = $"{icon}.png";
            public Dictionary<string, string> Label_DescriptionProperties { get; set; }
            public string Action_OK_Text { get; set; } = "ДА";
            public string Description { get; set; }
            public string IMG { get; set; }
            /// <summary>
            /// True only when IMG has non-whitespace text.
            /// </summary>
            public bool IsVisibleIMG { get => !string.IsNullOrWhiteSpace(IMG); }
            public string Action_OK_Redirect { get; set; }
            public UniversalItemStack UniversalItemStack_External { get; set; }
            public StackLayout StackLayout { get; set; }
            public Action<ConfirmPopupPage> Action_OK { get; set; }
            public Action Action_CANCEL { get; set; }
            public Dictionary<string, string> Stack_ButtonProperties { get; set; }
            public string Action_CANCEL_Text { get; set; } = "НЕТ";
            public Dictionary<string, string> Button_OkProperties { get; set; }
            public Dictionary<string, string> Button_CancelProperties { get; set; }
        }
    }
}
