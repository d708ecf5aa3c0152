/*
 * Shows a settings page built in code once saved device settings have loaded. The page has
 * notification switches that write each change back through `DEVICE.Settings.Save`, and three
 * tappable rows that clear the response cache, reset the current registration, or start a new one.
 * The constructor starts a fire-and-forget load. Loading awaits `GETAsync` and then hands the
 * result to `_render` on the main thread, so controls are added to `stackLayout` only after
 * settings exist. Every switch handler and tap handler closes over that same `settings` instance.
 */
using System;
using RenteRo.Views.Common;
using RenteRo.Views.OfficeSelection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Settings : ContentPage
	{
		public Settings()
		{
            this.StyleSetter();
			InitializeComponent();
            // Not awaited (async void), so the constructor returns before any controls exist and
            // the page first appears with only its XAML content.
            _settingSet();
		}

        /// <summary>
        /// Rendering is marshalled to the main thread because the await may resume elsewhere and
        /// `_render` mutates the visual tree.
        /// </summary>
        private async void _settingSet()
        {
            DEVICE.Settings settings = await DEVICE.Settings.GETAsync();
            Device.BeginInvokeOnMainThread(() => {
                _render(settings);
            });
        }

        private void _render(DEVICE.Settings settings)
        {
            // Column 0 holds the labels and auto-sizes, while column 1 is fixed at 70 units for
            // the switches.
            Grid NotificationGrid = new Grid() {
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions = {
                    new ColumnDefinition() { },
                    new ColumnDefinition() { Width = 70},

                }
            };

            var notificationLabel = new Label { Text = "Настройка уведомлений", HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Italic, Margin = 10};
            NotificationGrid.Children.Add(notificationLabel, 0, 0);

            var _notificationSwitchALL_Label = new Label { Text = "Общие" };
            var _new_notificationSwitchALL = new Switch { IsToggled = settings.Nonifications.Notification_ALL };
            // Every toggle persists the whole settings object at once, so there is no separate
            // save step when the page closes.
            _new_notificationSwitchALL.Toggled += (object sen, ToggledEventArgs ev) => {
                settings.Nonifications.Notification_ALL = ((Switch)sen).IsToggled;
                settings.Save();
            };

            NotificationGrid.Children.Add(_notificationSwitchALL_Label, 0, 1);
            NotificationGrid.Children.Add(_new_notificationSwitchALL, 1, 1);

            // Spanning both columns lets the heading in row 0 sit centred over the label and
            // switch columns below it.
            Grid.SetColumnSpan(notificationLabel, 2);

            var _notificationSwitchPERSONAL_Label = new Label { Text = "Персональные" };
            var _new_notificationSwitchPERSONAL = new Switch { IsToggled = settings.Nonifications.Notification_PERSONAL };
            _new_notificationSwitchPERSONAL.Toggled += (object sen, ToggledEventArgs ev) => {
                settings.Nonifications.Notification_PERSONAL = ((Switch)sen).IsToggled;
                settings.Save();
            };

            NotificationGrid.Children.Add(_notificationSwitchPERSONAL_Label, 0, 2);
            NotificationGrid.Children.Add(_new_notificationSwitchPERSONAL, 1, 2);

            var _notificationSwitchROOM_Label = new Label { Text = "О групповых занятиях" };
            var _new_notificationSwitchROOM = new Switch { IsToggled = settings.Nonifications.Notification_ROOM };
            _new_notificationSwitchROOM.Toggled += (object sen, ToggledEventArgs ev) => {
                settings.Nonifications.Notification_ROOM = ((Switch)sen).IsToggled;
                settings.Save();
            };

            NotificationGrid.Children.Add(_notificationSwitchROOM_Label, 0, 3);
            NotificationGrid.Children.Add(_new_notificationSwitchROOM, 1, 3);

            stackLayout.Children.Add(NotificationGrid);


            var clearCacheImage = Methods.CachedImage(32, "link_icon.png", false);
            clearCacheImage.WidthRequest = 26;
            var clearCache = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Children =
                {
                    clearCacheImage,
                    new Label{Text = "Очистить кеш", HorizontalOptions = LayoutOptions.Start, WidthRequest = 300}
                }
            };
            // The icon rotation is awaited first, so the cache clear starts only after the
            // animation ends, and the alert appears only after clearing finishes.
            clearCache.TapEventAddOrReplace(async () => {
                await clearCacheImage.AnimationRotate();
                await DATABASE.ResponseData.Context.Repository.CleanAsync();
                await DisplayAlert("Уведомление","Кеш очищен","ОK");
            });

            var deleteAccountImage = Methods.CachedImage(32, "link_icon.png", false);
            deleteAccountImage.WidthRequest = 26;
            var deleteAccountLabel = new Label{Text = "Удалить аккаунт", HorizontalOptions = LayoutOptions.Start, WidthRequest = 300,TextColor = Common.Static.Colors.Red};
            var deleteAccount = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Children =
                {
                    deleteAccountImage,
                    deleteAccountLabel
                }
            };
            deleteAccount.TapEventAddOrReplace(async () => {
                await deleteAccountImage.AnimationRotate();

                // Nothing is reset unless the user picks the first button, since `DisplayAlert`
                // returns true only for "ДА".
                if (await DisplayAlert("Предупреждение!", "Сбросить регистрацию в текущем отделении?", "ДА", "НЕТ")) {
                    // The token reset runs first and is awaited, then FCM data and the cached
                    // responses are cleared, and only then is the app sent back to location
                    // selection.
                    await API.TokenReset();
                    FCM.Clean();
                    await DATABASE.ResponseData.Context.Repository.CleanAsync();

                    Methods.ErrorAction("Регистрация сброшена");
                    // Replacing `MainPage` discards this page's whole navigation stack rather than
                    // pushing onto it.
                    Application.Current.MainPage = new NavigationPage(new LocationPage());
                    deleteAccountLabel.IsEnabled = false;
                }
            });

            var addRegistrationImage = Methods.CachedImage(32, "link_icon.png", false);
            addRegistrationImage.WidthRequest = 26;
            var addRegistration = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Children =
                {
                    addRegistrationImage,
                    new Label{Text = "Добавить регистрацию", HorizontalOptions = LayoutOptions.Start, WidthRequest = 300}
                }
            };
            // This is like the reset path but without the confirmation or the `API.TokenReset`
            // call: it clears FCM data and the cache, then restarts at region selection.
            addRegistration.TapEventAddOrReplace(async () => {
                await addRegistrationImage.AnimationRotate();
                FCM.Clean();
                await DATABASE.ResponseData.Context.Repository.CleanAsync();

                Application.Current.MainPage = new NavigationPage(new OfficeSelection.Region());
            });

            var others = new StackLayout
            {
                Children = {
                    new Label { Text = "Общие настройки", HorizontalOptions = LayoutOptions.CenterAndExpand, FontAttributes = FontAttributes.Italic, Margin = 10},
                    clearCache,
                    new Common.Controls.SeparatorView(),
                    deleteAccount,
                    new Common.Controls.SeparatorView(),
                    addRegistration,
                    new Common.Controls.SeparatorView(),
                }
            };
            stackLayout.Children.Add(others);
        }
	}
}
