/*
 * Builds a menu of message categories fetched from the server and opens the message page for the
 * tapped one. Each time the page appears, Update requests the form. If the form decodes with no
 * error, _render rebuilds the stack with one icon-and-label row plus a separator per item. A
 * tapped row passes its DisplayText, not Name, as both the category and the title of a new Comment
 * page pushed onto the navigation stack.
 */
using System;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.SubmissionForm.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RenteRo.Views.Common.Methods;

namespace RenteRo.Views.SubmissionForm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentRouter : ContentPage
    {

        public CommentRouter()
        {
            this.StyleSetter();

            this.ToolButtonHome();


            BindingContext = this;

            InitializeComponent();

            // Reloading on every Appearing refreshes the list when returning from a Comment page,
            // and the clear in _render stops rows from piling up.
            Appearing += (object sen, EventArgs ev) =>
            {
                Update();
                return;
            };
        }

        public async void Update()
        {
            IsBusy = true;

            Tuple<string> req = new Tuple<string>("SubmissionForm.Instance");
            await HTTP.REQUEST<ResultResponse>("Model", req, async (ResultResponse model, bool cache, string key) =>
            {

                // IsBusy is turned off both here and after the await, so the indicator stops on
                // either path.
                IsBusy = false;

                Models.SubmissionForm form = await model.ResultAsync<Models.SubmissionForm>(this);

                // A null form or a non-zero Error code leaves the rows already shown untouched.
                if (form == null)
                {
                    return;
                }

                if (model.Error != 0)
                {
                    return;
                }

                _render(form);

                return;
            }, true);

            IsBusy = false;
        }


        private void _render(Models.SubmissionForm instance)
        {

            // Title and clear are queued on the main thread ahead of the row additions queued
            // below.
            Device.BeginInvokeOnMainThread(() =>
            {
                Title = instance.Title;
                stack.Children.Clear();
                return;
            });

            foreach (Models.SubmissionForm.Item item in instance.Items)
            {
                Grid grid = new Grid();

                // With GridUnitType.Auto the 64 is not used, and the column takes the icon's size:
                // 58 wide plus 10 on each side, 78 in all.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


                Label LabelDisplayText = new Label()
                {
                    Text = item.DisplayText,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                LabelDisplayText.PropertySet(item.LabelProperties);


                Image Icon = new Image
                {
                    Source = String.IsNullOrWhiteSpace(item.Icon) ? "pointer_right.png" : item.Icon,
                    WidthRequest = 58,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0)
                };

                Icon.PropertySet(item.ImageProperties);


                grid.Children.Add(Icon, 0, 0);
                grid.Children.Add(LabelDisplayText, 1, 0);

                grid.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        // Taps that Methods.TapTimeout rejects are dropped.
                        if (Methods.TapTimeout())
                        {
                            return;
                        }
                        // Each command keeps its own item, because foreach gives a fresh variable
                        // on every pass.
                        CommentType_Clicked(item.DisplayText);
                    }),
                    NumberOfTapsRequired = 1
                });

                Device.BeginInvokeOnMainThread(() =>
                {
                    stack.Children.Add(grid);

                    this.stack.Children.Add(new SeparatorView() { Margin = 3 });
                    return;
                });

                Methods.PointerAnimation(Icon);
            }

            return;
        }

        private async void CommentType_Clicked(string text)
        {
            Comment content = new Comment(text);

            // The category text also becomes the page title.
            content.Title = text;

            await Navigation.PushAsync(content);
        }
    }
}
