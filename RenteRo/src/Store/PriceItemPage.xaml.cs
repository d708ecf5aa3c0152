/*
 * Shows price details for a single nomenclature id passed to the constructor. The constructor ties
 * the activity indicator and the pull-to-refresh spinner to IsBusy, then starts loading at once.
 * Update requests the "Store.PriceItem" model through HTTP.REQUEST, updates the toolbar from the
 * response and hands the items to _render. _render rebuilds STACK with the first item, or with a
 * placeholder when there is none.
 */
using RenteRo.Views.ServicesReservation.Popup.Controls;
using RenteRo.Views.Store.Controls;
using RenteRo.Views.Store.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceItemPage : ContentPage
    {
        /// <summary>
        /// Each read builds a new Command that reloads the data the same way pull-to-refresh does.
        /// </summary>
        public Command UpdateCommand { get => new Command(() => Update()); }

        private long NomenclatureId { get; set; }

        public PriceItemPage(long nomenclatureId)
        {
            NomenclatureId = nomenclatureId;

            // Set before InitializeComponent so that bindings declared in XAML resolve against the
            // page itself.
            BindingContext = this;
            InitializeComponent();
            // Both this indicator and the refresh spinner follow IsBusy, which Update sets to true
            // at the start and clears after the request returns.
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this,
                Path = nameof(IsBusy)
            });
            refreshView.Command = new Command(() => Update());
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding
            {
                Source = this,
                Path = nameof(IsBusy)
            });
            this.StyleSetter();
            this.ToolButtonHome();
            // Update is async void, so the constructor starts loading but does not wait for it to
            // finish.
            Update();
        }

        private async void Update()
        {
            IsBusy = true;

            string error = null;
            var args = new Tuple<string, long>("Store.PriceItem", NomenclatureId);
            // The callback gets the response, a flag passed on as cache and a string passed on as
            // key. Its UI work is posted to the main thread. A non-null returned string is an
            // error message, which is shown as a toast.
            error = await HTTP.REQUEST<PriceResponse>("Model", args, (PriceResponse x, bool y, string z) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ToolButtonSorted(x.Sorted);
                    this.ToolButtonStoreCard(x.OrderResultResponse);
                    _render(x.Items, y, z);
                });
            }, true);

            // Runs after the request, whether it failed or not, so the spinners never stay on.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                refreshView.IsRefreshing = false;
            });

            if (error != null)
            {
                DEVICE.ToastLong(error, this);
            }
        }

        private void _render(List<PriceListItem> items, bool cache, string key)
        {
            // A null list and an empty list both leave item null, which shows the placeholder.
            var item = (items ?? new List<PriceListItem>()).FirstOrDefault();

            Device.BeginInvokeOnMainThread(() =>
            {
                refreshView.IsRefreshing = false;
                // Clearing first keeps repeated renders from stacking old views.
                STACK.Children.Clear();

                if (item == null)
                {
                    STACK.Children.Add(new Label
                    {
                        Text = "недоступно :(".ToUpper(),
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 50)
                    });
                    STACK.Children.Add(new Image
                    {
                        Source = "upgr_smile.png",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    });
                }
            });

            if (item == null)
            {
                return;
            }

            InfoPageLinkView infoPageLinkView = new InfoPageLinkView();
            infoPageLinkView.Instance = item;
            infoPageLinkView.ParentPage = this;
            infoPageLinkView.Update();

            // These adds are queued after the clear above, so they land on an emptied stack.
            Device.BeginInvokeOnMainThread(() =>
            {
                STACK.Children.Add(new PriceItemView(item, this));
                STACK.Children.Add(infoPageLinkView);
            });
        }
    }
}
