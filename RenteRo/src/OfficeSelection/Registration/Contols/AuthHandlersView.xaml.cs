/*
 * Loads the sign-in methods available for a phone number from the server and renders one block per
 * method inside stack_handlers. Init stores the page and model, starts the request and passes the
 * response to _render, which rebuilds the children on the main thread. Each block has an info
 * view, an action label, a countdown label, a hidden spinner and a separator. Tapping the action
 * can first show a confirmation popup, then sends the auth request with the phone, a device
 * description and the handler type. A returned token is saved and the home page switches view, and
 * after every attempt Update re-runs Init so the list is fetched and rebuilt again.
 */
using RenteRo.ViewModels;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.OfficeSelection.Registration.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static RenteRo.Views.OfficeSelection.Registration.Models.PageModel;

namespace RenteRo.Views.OfficeSelection.Registration.Contols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthHandlersView : ContentView
    {
        private PageModel _PageModel;
        /// <summary>
        /// Starts as a no-op so calling it before Init does nothing; Init replaces it with a
        /// closure that repeats the same Init call with the same page, model and phone.
        /// </summary>
        public Action Update = () => { };
        public AuthHandlersView()
        {
            this.StyleSetter();

            InitializeComponent();
        }

        private HomePage _HomePage { get; set; }
        /// <summary>
        /// Entry point that must run before any tap can work, since _HomePage and _PageModel used
        /// by the handlers are set here; async void, so callers cannot await the load.
        /// </summary>
        public async void Init(HomePage page, PageModel pageModel, string phone)
        {
            // Captured first so the reload after an auth attempt uses identical arguments even
            // when the model turns out null below.
            Update = () => { Init(page, pageModel, phone); };

            _HomePage = page;
            _PageModel = pageModel;
            // With no model the view is left untouched and no request is sent.
            if (_PageModel == null) return;
            IsVisible = true;
            // Old handler blocks are cleared at once so stale buttons cannot be tapped while the
            // new list loads.
            Device.BeginInvokeOnMainThread(() =>
            {
                stack_handlers.Children.Clear();
                _HomePage.RefreshViewControl.IsEnabled = true;
            });
            // The callback receives the parsed response and hands it to _render; a non-null
            // returned string means the request failed.
            string error = await HTTP.REQUEST<ResultResponse>("RegistrationPageModel_AuthHandlers", new { phone = phone }, 
                (x, y, z) => _render(x, phone), false);
            if (error != null) Methods.ErrorAction(error, _HomePage);

            // Hides the loading indicator from the XAML layout whether the request succeeded or
            // failed.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
            });
        }
        private async void _render(ResultResponse resultResponse, string phone)
        {
            // Extracts the handler list from the response; it may be null, which the loop below
            // replaces with an empty list.
            var items = await resultResponse.ResultAsync<List<AuthHandler>>(_HomePage);

            if (!string.IsNullOrWhiteSpace(resultResponse.Redirect)) await Methods.RedirectURL(resultResponse.Redirect);

            Device.BeginInvokeOnMainThread(() =>
            {
                stack_handlers.Children.Clear();
                // Blocks are built when the server reports no error or when a list was parsed
                // anyway; otherwise the cleared stack stays empty and the refresh control keeps
                // its state.
                if (resultResponse.Error == 0 || items != null)
                {
                    foreach (var authHandler in items ?? new List<AuthHandler>())
                    {
                        StackLayout stack = new StackLayout();
                        stack.PropertySet(authHandler.Stack_ContainerProperties);

                        // верхний блок  контрола - общачя инфомрация группы
                        stack.Children.Add(authHandler.UniversalItemStack_Info.GetView(_HomePage));

                        // Кнопка
                        var labelAction = new Label();
                        // надпись
                        var labelTimer = new Label();
                        // Decides whether the action label or the countdown label is visible,
                        // possibly starting a timer that swaps them later.
                        authHandler.ActionInfo.ActionViewBind(labelTimer, labelAction);

                        stack.Children.Add(labelAction);
                        stack.Children.Add(labelTimer);

                        // Загрузка
                        var activityIndicator = new ActivityIndicator();
                        activityIndicator.PropertySet(authHandler.ActionInfo.ActivityIndicator_Properties);
                        activityIndicator.IsRunning = true;
                        // The spinner keeps running but stays hidden until the auth request
                        // starts.
                        activityIndicator.IsVisible = false;
                        stack.Children.Add(activityIndicator);

                        // Разделительная панель             
                        stack.Children.Add(new SeparatorView().PropertySet(authHandler.Bounder_Properties));

                        stack_handlers.Children.Add(stack);

                        // Обработка нажатия кнопки
                        labelAction.TapEventAddOrReplace(async () =>
                        {
                            await labelAction.AnimationScale();
                            // Holds the actual sign-in so it can be run either directly or from
                            // the confirmation popup's OK action.
                            Func<Task> _auth = async () =>
                            {
                                labelAction.IsVisible = false;
                                activityIndicator.IsVisible = true;
                                var deviceInfo = Plugin.DeviceInfo.CrossDeviceInfo.Current;
                                // Device description sent to the server, built as platform,
                                // version and model separated by spaces.
                                string osName = string.Format("{0} {1} {2}", deviceInfo.Platform, deviceInfo.Version, deviceInfo.Model);
                                string error = await HTTP.REQUEST<ResultResponse>("AuthOneV2", new { phone = phone, osName = osName, type = authHandler.Type }, async delegate (ResultResponse authResponse, bool cache, string key)
                                {
                                    string token = await authResponse.ResultAsync<string>(_HomePage);

                                    if (!string.IsNullOrWhiteSpace(authResponse.Redirect)) await Methods.RedirectURL(authResponse.Redirect);

                                    // The token is saved and the page switched only when the
                                    // server reports no error and returns a non-empty token.
                                    if (authResponse.Error == 0 && !string.IsNullOrEmpty(token))
                                    {
                                        // Сохраняем токен входа
                                        await API.TokenSave(token);
                                        // Редиректим на главную страницу
                                        _HomePage.ToogleVisible(_PageModel);
                                    }

                                    // Reloads the handler list after every answered attempt,
                                    // successful or not, so timers and states come fresh from the
                                    // server.
                                    _OpenUpdate();
                                }, false);
                                // On a failed request the error is shown and the list is reloaded
                                // as well.
                                if (error != null) { Methods.ErrorAction(error, _HomePage); _OpenUpdate(); }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    activityIndicator.IsVisible = false;
                                });
                            };

                            // With confirmation enabled, the server-supplied popup model gets the
                            // phone as its description, and the OK action closes the popup before
                            // running the sign-in.
                            if (authHandler.ActionInfo.ConfirmEnable)
                            {
                                var routerPageModel = authHandler.ActionInfo.Confirm_RouterPageModel;
                                routerPageModel.Description = phone;
                                routerPageModel.Action_OK = async (p) =>
                                {
                                    await p.CloseAsync();
                                    await _auth();
                                };
                                await new ConfirmPopupPage(routerPageModel).OpenAsync();
                            }
                            else
                            {
                                await _auth();
                            }

                            void _OpenUpdate()
                            {
                                Update();
                            }
                        });
                    }

                    // Pull-to-refresh stays enabled only while the home page's auth state is Wait.
                    _HomePage.RefreshViewControl.IsEnabled = HomePage.AuthStateCurrent == HomePage.AuthState.Wait;
                }
            });
        }
    }
}
