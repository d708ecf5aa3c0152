/*
 * Builds a questionnaire page from the linked model's items, then collects and sends the user's
 * yes/no answers. Render turns each text item into a label followed by a yes/no button pair, and
 * each image item into a cached image. Every button pair writes into the shared Results list.
 * OnStateChange shows the submit button once any answer exists. Submit posts that list as JSON and
 * closes the page when the server reports success.
 */
using FFImageLoading.Forms;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Home.Questionnaire.Controls;
using RenteRo.Views.Home.Questionnaire.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.Questionnaire
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairePage : ContentPage
    {
        private Link Model { get; set; }
        /// <summary>
        /// Owned by this page and handed to every ViewQuestionButton, which add and remove entries
        /// in it directly.
        /// </summary>
        private readonly List<ResultModel> Results = new List<ResultModel>();
        private readonly ViewQuestionnaire viewQuestionnaire;
        public QuestionnairePage(ViewQuestionnaire viewQuestionnaire)
        {
            Model = viewQuestionnaire.Model;
            this.viewQuestionnaire = viewQuestionnaire;
            InitializeComponent();
            this.StyleSetter(); this.ToolButtonHome();
            Render();
        }
        private void Render()
        {
            foreach (var i in Model.Items)
            {
                string Title = null;
                // Item names are matched case-insensitively; items with any other name are skipped
                // and get no buttons.
                switch (i.Name.ToLower())
                {
                    //Текст
                    case "text":
                        {
                            var label = new Label
                            {
                                Text = i.Value,
                                HorizontalOptions = LayoutOptions.Start,
                                Margin = new Thickness(3, 5),
                                FontAttributes = FontAttributes.Italic,
                            };
                            label.PropertySet(i.Properties);
                            if (!string.IsNullOrWhiteSpace(i.RedirectUrl)) label.TapEventAddOrReplace(async () => await Common.Methods.RedirectURL(i.RedirectUrl));
                            stackLayout.Children.Add(label);
                            // Only text items set Title, so only they become questions with answer
                            // buttons.
                            Title = i.Value;
                        }
                        break;
                    //Изоброжение
                    case "img":
                        {
                            // Images are requested at 680 wide and kept at least that wide, scaled
                            // to fit without cropping.
                            var image = Methods.CachedImage(680, i.Value);
                            image.HorizontalOptions = LayoutOptions.Center;
                            image.VerticalOptions = LayoutOptions.Start;
                            image.Aspect = Aspect.AspectFit;
                            image.MinimumWidthRequest = 680;
                            image.PropertySet(i.Properties);
                            if (!string.IsNullOrWhiteSpace(i.RedirectUrl)) image.TapEventAddOrReplace(async () => await Common.Methods.RedirectURL(i.RedirectUrl));
                            stackLayout.Children.Add(image);
                        }
                        break;
                }

                if (Title != null)
                {
                    // Each button pair sits alone in its own row, because a button looks for its
                    // sibling among its parent's children.
                    var stackLayout_btns = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 5,
                        Margin = new Thickness(0, 10),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Spacing = 20
                    };
                    // Every answer carries the questionnaire's Model.Id rather than a per-item id;
                    // the item text is what tells answers apart.
                    var button_success = new ViewQuestionButton(Results, Model.Id, Title, true);
                    stackLayout_btns.Children.Add(button_success);
                    var button_fail = new ViewQuestionButton(Results, Model.Id, Title, false);
                    stackLayout_btns.Children.Add(button_fail);

                    button_success.StateChange += OnStateChange;
                    button_fail.StateChange += OnStateChange;

                    stackLayout.Children.Add(stackLayout_btns);
                    stackLayout.Children.Add(new Common.Controls.SeparatorView { Margin = new Thickness(5, 10) });
                }
            }
        }
        async void Submit(object sender, System.EventArgs e)
        {
            this.activityIndicator.IsVisible = true;
            button_Submit.IsVisible = false;
            string error = null;
            // Results serializes to a JSON array such as
            // [{"Id":7,"Question":"...","Result":true}], paired with the request key.
            var request = new Tuple<string, string>("HomePage.Detail.QuestionnairePage.Submit", JsonConvert.SerializeObject(Results));
            // The callback treats an empty result as success. It then hides the questionnaire view
            // and confirms, then pops the page. Otherwise it shows the returned text and restores
            // the submit button.
            error = await HTTP.REQUEST<string>("Model", request, (result, cash, key) => { bool sent = string.IsNullOrEmpty(result); Device.BeginInvokeOnMainThread(async () => { this.viewQuestionnaire.IsVisible = !sent; await DisplayAlert("Уведомление", sent ? "Отправлено!" : result, "ОK"); IsBusy = false; this.activityIndicator.IsVisible = false; this.button_Submit.IsVisible = !sent; if (sent) await this.Navigation.PopAsync(); }); });
            // A non-null error from the call means the callback path did not report, so the busy
            // state is undone and the error is shown.
            if (error != null) Device.BeginInvokeOnMainThread(async () => { this.activityIndicator.IsVisible = false; this.button_Submit.IsVisible = true; IsBusy = false; await DisplayAlert("Уведомление", error, "ОK"); });
        }
        private async void OnStateChange(ViewQuestionButton button)
        {
            // One answer is enough to allow submitting; unanswered questions do not block it.
            button_Submit.IsVisible = Results.Count() > 0;
            // When a tap switches the sibling off, it raises this handler first, so the last
            // scroll lands on the tapped button.
            await this.scroll.ScrollToAsync(button, ScrollToPosition.Start, true);
        }
    }
}
