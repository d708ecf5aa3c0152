/*
 * Loads a personal-data form from a request, builds it from the returned model and adds a submit
 * button with a hidden activity indicator under it. On submit the current model is serialized to
 * JSON and the send is handed to a privacy-policy popup as a callback. A nonzero error in the
 * reply restores the button and can rebuild the form from returned data, while a zero error closes
 * the page. render sets Model and activityIndicator_btn, which the click handler reads later.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenteRo.Views;
using RenteRo.Views.User.PersonalData.Models;
using Rg.Plugins.Popup.Services;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Static;
using RenteRo.Views.Common.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.User.PersonalData
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalDataEditPage : ContentPage
    {
        /// <summary>
        /// Replaced on every render, and the popup callback reads the field when it runs, so after
        /// a re-render it toggles the new indicator.
        /// </summary>
        ActivityIndicator activityIndicator_btn;
        /// <summary>
        /// Last rendered model, sent on submit; while it is null a click does nothing after its
        /// animation.
        /// </summary>
        PersonalDataEditPageModel Model;
        public PersonalDataEditPage()
        {
            InitializeComponent();
            this.StyleSetter();
            // Update is async void and is not awaited, so IsRefreshing is cleared at once, before
            // the request finishes.
            this.refreshView.Command = new Command(() =>
            {
                Update();
                this.refreshView.IsRefreshing = false;
            });
            Update();
        }

       
        async void Update()
        {
            // Cleared in render or on the error path below.
            this.IsBusy = true;
            string error = null;
            // render is the result callback; a non-null returned string is treated as an error
            // message and shown.
            error = await HTTP.REQUEST<PersonalDataEditPageModel>("Model", new Tuple<string>("User.PersonalData.PersonalDataEditPage.Get"), render, true);
            if (error != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    this.IsBusy = false;
                    await DisplayAlert("Уведомление", error, "ОK");
                });
            }
        }

        public void render(PersonalDataEditPageModel model, bool cache, string key)
        {
            // A null model leaves the current page content and Model as they are.
            if (model == null) return;
            Model = model;
            Title = model.Title;
            // The submit button and indicator are appended after whatever controls the model's
            // stack holds.
            StackLayout stack = model.GetStack();

            Button button = new Button()
            {
                HorizontalOptions = LayoutOptions.Center
            };
            button.PropertySet(model.ButtonSubmitProperties);

            // Always running but hidden; while a send is in progress it is shown in place of the
            // button.
            this.activityIndicator_btn = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = false
            };

            button.Clicked += Button_Clicked;
            stack.Children.Add(button);
            stack.Children.Add(this.activityIndicator_btn);

            //Вывод
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsBusy = false;
                // Clearing first keeps only the latest render on screen, since render runs both on
                // load and after a failed submit.
                this.STACK.Children.Clear();
                this.STACK.Children.Add(stack);
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            await button.AnimationScale();
            if (Model == null) return;
            // The snapshot is taken at click time, so the popup callback sends the model as it was
            // then.
            var model_stringfy = JsonConvert.SerializeObject(Model);

            PrivacyPolicyPopupPage popup = new PrivacyPolicyPopupPage(async () =>
            {
                //Вывод
                Device.BeginInvokeOnMainThread(() =>
                {
                    button.IsVisible = false;
                    this.activityIndicator_btn.IsVisible = true;
                });

                string error = null;


                error = await HTTP.REQUEST<ResultResponse>("Model", new Tuple<string, string>("User.PersonalData.PersonalDataEditPage.Set", model_stringfy), (ResultResponse model, bool cache, string key) =>
                 {
                     //Выключение индикатора окончания процесса
                     Device.BeginInvokeOnMainThread(() => { this.IsBusy = false; });

                     // A nonzero Error is a failure: the button comes back, any description is
                     // shown, and returned Data rebuilds the form through render.
                     if (model.Error != 0)
                     {
                         Device.BeginInvokeOnMainThread(async () =>
                         {
                             button.IsVisible = true;
                             this.activityIndicator_btn.IsVisible = false;
                             if (!string.IsNullOrWhiteSpace(model.Description))
                             {
                                 await DisplayAlert("Уведомление", model.Description, "ОK");
                             }
                         });

                         if (model.Data != null)
                         {
                             // render replaces Model, the button and the indicator, so a retry
                             // sends the rebuilt model.
                             var modelResult = JsonNewtonTools.ConvertToObject<PersonalDataEditPageModel>(model.Data);
                             render(modelResult, false, null);
                         }
                         return;
                     }

                     Device.BeginInvokeOnMainThread(async () =>
                     {
                         if (!string.IsNullOrWhiteSpace(model.Description))
                         {
                             await DisplayAlert("Уведомление", model.Description, "ОK");
                         }
                         // On success the page closes the same way it was opened, modal or pushed.
                         if (this.IsModal())
                         {
                             await this.Navigation.PopModalAsync();
                         }
                         else
                         {
                             await this.Navigation.PopAsync();
                         }

                     });
                 }, false);

                // A non-null result means the callback was not the path that ran, so the button is
                // restored here.
                if (error != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        this.IsBusy = false;
                        button.IsVisible = true;
                        this.activityIndicator_btn.IsVisible = false;
                        await DisplayAlert("Уведомление", error, "ОK");
                    });
                }
            }); await PopupNavigation.Instance.PushAsync(popup, true);
        }
    }
}
