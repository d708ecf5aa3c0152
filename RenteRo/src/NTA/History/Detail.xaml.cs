/*
 * Detail page for one history item. The constructor keeps the item, and every Appearing or
 * RefreshCommand runs _update. _update requests a DetailModel using a form code and the item id.
 * _render rebuilds the wrapper from scratch: an optional barcode, then a two-row grid for each
 * primary text item, then a blocking button when the model's SysVar carries "_ISBLOCKING". The
 * button sends its own request and, on "success", runs _update again, so the page is rebuilt with
 * the new state.
 */
using FFImageLoading.Forms;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.NTA.History.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.NTA.History
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detail : ContentPage
    {
        BrowserHistoryModel.Item NTA;

        /// <summary>
        /// Обновление страницы
        /// </summary>
        public Command RefreshCommand { get; set; }

        public Detail(BrowserHistoryModel.Item nta)
        {
            NTA = nta;

            this.StyleSetter();
            this.ToolButtonModalPageBack();

            // Reached from XAML through BindingContext being the page itself.
            RefreshCommand = new Command(() =>
            {
                _update();
            });

            BindingContext = this;

            InitializeComponent();

            // Reloads every time the page appears, including when the user returns from another
            // page.
            Appearing += delegate
            {
                _update();
            };
        }

        private async void _update()
        {
            this.IsBusy = true;

            var error = default(string);

            // The form code comes out as "NTA.History.Detail" through nameof.
            var request = new
            {
                formCode = $"NTA.{nameof(History)}.{nameof(Detail)}",
                id = this.NTA.Id
            };

            error = await HTTP.REQUEST<DetailModel>("Model", request, _render, true, false, true);

            // The busy flag is cleared on the main thread whether or not an error came back.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.IsBusy = false;
            });

            if (error != null)
            {
                DEVICE.ToastLong(error, this);
            }
        }

        private void _render(DetailModel model, bool isCache, string syncKey)
        {
            // Cleared first so that repeated renders replace rows instead of adding duplicates.
            wrapper.Children.Clear();

            // The "virtual card" caption and the barcode appear only when BarcodeIMG is not blank.
            if (!string.IsNullOrWhiteSpace(model.BarcodeIMG))
            {
                wrapper.Children.Add(new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, Text = "Виртуальная карта", FontAttributes = FontAttributes.Italic, FontSize = 11 });

                wrapper.Children.Add(model.BarcodeImage());
            }

            foreach (var item in model.TextItemsPrimary)
            {
                var wrapperInfo = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
                var gridInfo = new Grid { HorizontalOptions = LayoutOptions.Center };

                // A fixed 50-unit icon column and a star text column. The icon spans both rows,
                // with the name in row 0 and the value in row 1.
                gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d, GridUnitType.Absolute) });
                gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

                gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30d, GridUnitType.Auto) });
                gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30d, GridUnitType.Auto) });

                var image = Methods.CachedImage(16, item.ImageSource, false);

                image.PropertySet(item.ImageProperties);

                if (!string.IsNullOrWhiteSpace(item.ImageRedirectUrl))
                    image.TapEventAddOrReplace(async () => { await image.AnimationRotate(); await Methods.RedirectURL(item.ImageRedirectUrl); });

                gridInfo.Children.Add(image, 0, 0);
                Grid.SetRowSpan(image, 2);

                gridInfo.Children.Add(new Label { Text = item.Name, HorizontalOptions = LayoutOptions.StartAndExpand, FontAttributes = FontAttributes.None }
                    .PropertySet(item.NameProperties), 1, 0);

                var labelValue = new Label { Text = item.Value, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Color.Black };

                // Numeric values are bolded, so "1500.50" is bold and "n/a" is not.
                // ValueProperties is applied afterwards and can override this.
                if (decimal.TryParse(item.Value, out _))
                    labelValue.FontAttributes = FontAttributes.Bold;

                labelValue.PropertySet(item.ValueProperties);

                gridInfo.Children.Add(labelValue, 1, 1);

                wrapperInfo.Children.Add(gridInfo);
                wrapperInfo.Children.Add(new SeparatorView { Margin = new Thickness { Left = 5, Right = 5 } });

                // Tapping the value rotates the row's icon, not the label, before opening the URL.
                if (!string.IsNullOrWhiteSpace(item.ValueRedirectUrl))
                    labelValue.TapEventAddOrReplace(async () => { await image.AnimationRotate(); await Methods.RedirectURL(item.ValueRedirectUrl); });

                wrapper.Children.Add(wrapperInfo);
            }

            // With no SysVar entries there is nothing more to add.
            if (model.SysVar == null || model.SysVar.Count() == 0)
                return;

            // The _ISBLOCKING value is cast straight to bool, so it must hold a boolean.
            if (model.SysVar.ContainsKey("_ISBLOCKING"))
                wrapper.Children.Add(BlockingButton(NTA.Id, (bool)model.SysVar["_ISBLOCKING"], model));
        }

        /// <summary>
        /// Блокировать/Разблокировать
        /// </summary>
        private Button BlockingButton(long id, bool state, DetailModel model)
        {
            // A true state shows _BLOCKING_BUTTON_TEXT2 and a false one _BLOCKING_BUTTON_TEXT1.
            // The same text is reused as the confirmation message.
            var button = new Button { Text = state ? (string)model.SysVar["_BLOCKING_BUTTON_TEXT2"] : (string)model.SysVar["_BLOCKING_BUTTON_TEXT1"] };

            button.Clicked += async (sender, e) =>
            {
                if (!await DisplayAlert("Предупреждение!", state ? (string)model.SysVar["_BLOCKING_BUTTON_TEXT2"] : (string)model.SysVar["_BLOCKING_BUTTON_TEXT1"], "ДА", "НЕТ"))
                    return;

                // The request sends the current state along with the id. The reply decides what
                // happens next.
                var request = new
                {
                    formCode = $"NTA.{nameof(History)}.{nameof(Detail)}.Blocking",
                    id,
                    state
                };

                // Disabled while the request runs, so repeated taps cannot send it twice.
                button.IsEnabled = false;

                var error = await HTTP.REQUEST<string>("Model", request, (x, y, z) =>
                {
                    // A "success" reply keeps the button disabled and reloads the page, which
                    // builds a fresh button for the new state. Any other reply is shown as a
                    // message and re-enables the button.
                    if (x == "success")
                    {
                        Device.BeginInvokeOnMainThread(delegate
                        {
                            DisplayAlert("Уведомление", "Выполнено!", "ОK");

                            button.IsEnabled = false;
                        });

                        _update();

                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Уведомление", x, "ОK");

                        button.IsEnabled = true;
                    });
                }, false);

                // A transport-level error also re-enables the button so the user can retry.
                if (error != null)
                {
                    Methods.ErrorAction(error, this);
                    button.IsEnabled = true;
                }
            };

            return button;
        }
    }
}
