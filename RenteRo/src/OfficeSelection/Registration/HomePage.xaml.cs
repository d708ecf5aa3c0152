/*
 * Loads a PageModel through HTTP.REQUEST and renders it into a registration page. Which part is
 * shown comes from the auth state, which is read from API.Current.UserToken: the phone view shows
 * when there is no token, and the code view shows when the token starts with "wait". A local flag
 * makes the Appearing, app-activation and refresh handlers do nothing while the constructor runs,
 * so the constructor's own _update call is the first load. In the Wait state the toolbar holds
 * only an abort item, which can reset the token and close the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenteRo.Views.Common;
using RenteRo.Views.OfficeSelection.Registration.Models;
using RenteRo.Views.OfficeSelection.Registration.Contols;

namespace RenteRo.Views.OfficeSelection.Registration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public PageModel PageModel { get; private set; }

        public HomePage()
        {
            // The lambdas below capture this flag. It stays true until the end of the constructor,
            // so handlers that fire during construction return early.
            bool _IspageUpdate = true;

            this.BindingContext = this.PageModel = new PageModel();

            // A refresh first swaps in a fresh, empty PageModel and then reloads; _render later
            // replaces it with the downloaded one.
            PageModel.LoadItemsCommand = new Command( () =>
            {
                this.PageModel = new PageModel();

                if (!_IspageUpdate)
                {
                    _update();
                }
            });

            this.ToolButtonRefresh(_update);
            this.StyleSetter();
            InitializeComponent();

            // The spinner follows the page's IsBusy, which _update sets to true while loading and
            // false when it ends.
            this.refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding { Source = this, Path = nameof(this.IsBusy) });
            // The binding's Source is fixed to the PageModel instance that exists at this moment.
            // Later assignments to this.PageModel do not re-target it.
            this.refreshView.SetBinding(RefreshView.CommandProperty, new Binding { Source = this.PageModel, Path = nameof(this.PageModel.LoadItemsCommand) });

            this.ToogleVisible(this.PageModel);

            if (_IspageUpdate)
            {
                _update();
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, app activation runs the same state check as Appearing.
                DEVICE.AppOnActivated += () =>
                {
                    if (_IspageUpdate) return;
                    this.ToogleVisible(this.PageModel);

                    if (HomePage.AuthStateCurrent == AuthState.Wait)
                    {
                        // In the Wait state the token carries a "wait" prefix. Stripping it and
                        // trimming turns "wait 12345" into "12345" before it is passed to Init.
                        this.control_AuthHandlersInit.Init(this, this.PageModel, API.Current.UserToken.Replace("wait", string.Empty).Trim());
                    }
                    else
                    {
                        if (this.control_AuthHandlersInit.IsVisible)
                        {
                            if (this.control_AuthHandlersInit?.Update != null)
                            {
                                this.control_AuthHandlersInit.Update();

                            }
                        }
                    }
                };
            }

            Appearing += (sen, ev) =>
            {
                if (_IspageUpdate) return;
                this.ToogleVisible(this.PageModel);

                if (HomePage.AuthStateCurrent == AuthState.Wait)
                {
                    this.control_AuthHandlersInit.Init(this, this.PageModel, API.Current.UserToken.Replace("wait", string.Empty).Trim());
                }
                else
                {
                    if (this.control_AuthHandlersInit.IsVisible)
                    {
                        if (this.control_AuthHandlersInit?.Update != null)
                        {
                            this.control_AuthHandlersInit.Update();
                        }
                    }
                }
            };

            _IspageUpdate = false;
        }

        public RefreshView RefreshViewControl { get { return refreshView; } }

        /// <summary>
        /// The request is keyed "RegistrationPageModel" with an empty argument object, and _render
        /// receives each model it delivers. A non-null return value is an error message, which is
        /// handed to Methods.ErrorAction.
        /// </summary>
        private async void _update()
        {
            this.IsBusy = true;

            string _ERROR = null;
            _ERROR = await HTTP.REQUEST<PageModel>("RegistrationPageModel", new object(), (model, cache, key) => _render(model, cache, key), false);
            if (_ERROR != null) Methods.ErrorAction(_ERROR, this);

            Device.BeginInvokeOnMainThread(() =>
            {
            });

            // Both flags are cleared on whatever PageModel is current at this point, which may be
            // the one _render assigned.
            this.IsBusy = false;
            this.PageModel.IsBusy = false;
        }

        public enum AuthState
        {
            None,
            Wait,
            Successed
        }


        /// <summary>
        /// Derived on every read: a null token gives None, a token starting with "wait" gives Wait,
        /// and any other token gives Successed.
        /// </summary>
        public static AuthState AuthStateCurrent
        {
            get
            {
                if (API.Current.UserToken == null)
                {
                    return AuthState.None;
                }
                else if (API.Current.UserToken != null && API.Current.UserToken.StartsWith("wait"))
                {
                    return AuthState.Wait;
                }
                else
                {
                    return AuthState.Successed;
                }
            }
        }

        /// <summary>
        /// Runs on the main thread. The phone and code views are mutually exclusive, and neither
        /// shows once the state is Successed. Only the Wait state changes the toolbar and refresh;
        /// other states leave them as they were.
        /// </summary>
        public void ToogleVisible(PageModel pageModel)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.control_PhoneView.IsVisible = AuthStateCurrent == AuthState.None;
                this.control_CodeView.IsVisible = AuthStateCurrent == AuthState.Wait;

                if (AuthStateCurrent == AuthState.Wait)
                {
                    // Existing items are cleared first, so repeated calls leave exactly one abort
                    // item.
                    this.ToolbarItems.Clear();

                    ToolbarItem _abort = new ToolbarItem
                    {
                        IconImageSource = "abort.png",
                        Command = new Command(() => AbortRegistration(null,null))
                    };

                    this.ToolbarItems.Add(_abort);
                    refreshView.IsEnabled = true;
                }
            });
        }

        public AuthHandlersView control_AuthHandlersInit
        {
            get
            {
                return this.control_AuthHandles;
            }
        }



        /// <summary>
        /// Stores the model and then updates the UI on the main thread, since the callback may
        /// arrive off it.
        /// </summary>
        private void _render(PageModel pageModel, bool cache, string key)
        {
            this.PageModel = pageModel;
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Title = pageModel.Title;

                this.stack_wraper.PropertySet(pageModel.StackLayout_WrapperProperties);

                this.stack_wraper.IsVisible = true;
                this.control_PhoneView.Init(this, pageModel);
                this.control_CodeView.Init(this, pageModel);
                this.ToogleVisible(pageModel);

                // Each info block is cleared before it is re-added, so repeated renders do not
                // stack copies. A null block leaves its container empty.
                this.stack_common_info_header.Children.Clear();
                if (pageModel.UniversalItemStack_CommonInfo_Header != null)
                    this.stack_common_info_header.Children.Add(pageModel.UniversalItemStack_CommonInfo_Header.GetView(this));


                this.stack_common_info_top.Children.Clear();
                if (pageModel.UniversalItemStack_CommonInfo_Top != null)
                    this.stack_common_info_top.Children.Add(pageModel.UniversalItemStack_CommonInfo_Top.GetView(this));


                this.stack_common_info_bottom.Children.Clear();
                if (pageModel.UniversalItemStack_CommonInfo_Bottom!= null)
                    this.stack_common_info_bottom.Children.Add(pageModel.UniversalItemStack_CommonInfo_Bottom.GetView(this));

                // Pull-to-refresh is enabled only while a code is awaited.
                this.refreshView.IsEnabled = AuthStateCurrent == AuthState.Wait;



            });
        }

        /// <summary>
        /// Nothing happens unless the user confirms. The token reset is awaited before FCM is
        /// cleaned and the page is popped.
        /// </summary>
        private async void AbortRegistration(object sender, EventArgs e)
        {
            bool confirm = await DisplayAlert("Предупреждение!", "Отменить процесс регистрации", "ДА", "НЕТ");
            // Обработка нажатия кнопки ДА
            if (confirm)
            {
                await API.TokenReset();
                FCM.Clean();
                await this.Navigation.PopAsync();
            }

        }
    }
}
