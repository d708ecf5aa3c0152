/*
 * Sends one free-text message under a category chosen elsewhere: the category string given to the
 * constructor is kept and sent with the editor text when the button is tapped. While the request
 * runs, the button is hidden and IsBusy drives the activity indicator. The response callback
 * clears the editor and shows the server's reply or a default confirmation. A returned error
 * string shows an alert instead, and both paths bring the button back.
 */
using System;
using RenteRo.Views.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.SubmissionForm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comment : ContentPage
    {
        private string CommentType { get; set; }

        public Comment(string commentType)
        {
            CommentType = commentType;

            this.StyleSetter();

            this.ToolButtonHome();

            // The page is its own binding context, so the indicator's IsRunning binding follows
            // the page's IsBusy.
            BindingContext = this;

            InitializeComponent();
        }

        private async void Button_Send_Clicked(object sender, EventArgs e)
        {
            string text = editor.Text;

            // Null, empty or whitespace-only text sends nothing, and the button stays visible.
            if (string.IsNullOrWhiteSpace(text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Уведомление", "Отсутствует текст сообщения!", "ОK");
                    return;
                });

                return;
            }

            ((Button)sender).IsVisible = false;
            IsBusy = true;

            string error = null;

            // The request carries a fixed string, then the category, then the message text.
            Tuple<string, string, string> req = new Tuple<string, string, string>("SubmissionForm.Comment", CommentType, text);
            error = await HTTP.REQUEST<string>("Model", req, (string result, bool cash, string key) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    editor.Text = "";

                    return;
                });

                Device.BeginInvokeOnMainThread(async () => {

                    // An empty reply counts as success, and any non-blank reply is shown as the
                    // alert text itself.
                    await DisplayAlert("Уведомление", string.IsNullOrWhiteSpace(result) ? "Сообщение отправлено!" : result, "ОK");

                    IsBusy = false;
                    ((Button)sender).IsVisible = true;

                    return;
                });

                return;
            }, false);

            // A non-null string from the awaited request is shown as an alert, and the button is
            // restored without the callback's work.
            if (error != null)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await DisplayAlert("Уведомление", error, "ОK");
                    IsBusy = false;
                    ((Button)sender).IsEnabled = true;
                    ((Button)sender).IsVisible = true;
                    return;
                });
            }

            return;
        }
    }
}
