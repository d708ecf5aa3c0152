/*
 * Shows a survey card filled from a server request made in Update. The callback stores the
 * returned Link in Model, then either hides the card when it has no items or sets the title label
 * and icon on the main thread. OnTap reads Model, so a tap before any response or after an empty
 * one does nothing. Otherwise it plays both animations together, then opens RedirectUrl if set, or
 * pushes QuestionnairePage with this view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Home.Questionnaire.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.Questionnaire.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewQuestionnaire : ContentView
    {
        public Link Model { get; private set; }

        public ViewQuestionnaire()
        {
            InitializeComponent();
        }

        public async void Update()
        {
            var key = new { View = "HomePage.Detail.QuestionnaireView" };
            await HTTP.REQUEST<Link>($"Model", key, _render, true);
        }

        private void _render(Link model, bool cache, string key)
        {
            // Both null and empty Items hide the card and clear Model, which also turns taps off.
            if (model.Items == null || model.Items.Count() == 0)
            {
                Model = null;
                Device.BeginInvokeOnMainThread(() => {
                    this.IsVisible = false;
                });
                return;
            }

            // Model is set before the queued UI work, so OnTap sees the new value at once.
            Model = model;
            Device.BeginInvokeOnMainThread(() => {
                this.IsVisible = true;

                var title = model.Items.FirstOrDefault(x => x.Name == "title");
                label_title.Text = title?.Value;
                label_title.PropertySet(title?.Properties);

                // A null or empty Icon falls back to questionnaire.png, the same image the markup
                // starts with.
                image_icon.Source = string.IsNullOrEmpty(model.Icon) ? "questionnaire.png" : model.Icon;
            });
        }

        private async void OnTap(object sender, EventArgs e)
        {
            if (Common.Methods.TapTimeout())
                return;

            if (Model == null)
                return;

            await Task.WhenAll(
                label_go.AnimationScale(),
                image_icon.AnimationRotate()
            );

            if (!string.IsNullOrWhiteSpace(Model.RedirectUrl))
            {
                await Common.Methods.RedirectURL(Model.RedirectUrl);
                return;
            }

            await Navigation.PushAsync(new QuestionnairePage(this));
        }
    }
}
