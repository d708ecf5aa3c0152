/*
 * Builds the card for one price-list item and adapts it to the page that hosts it. The constructor
 * binds the item and then picks controls by page. Pages whose type is named PricePage or
 * PriceItemPage get the add-to-card button. An OrderPage gets the context menu and an owner
 * sub-view. Every page gets the async part view. On an order page, the context menu leads to
 * deletion, or to the owner view for setting or clearing a recipient.
 */
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Popup;
using RenteRo.Views.Store.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceItemView : ContentView
    {
        private Page ParentPage { get; set; }
        private PriceItemOwnerView PriceItemOwnerView { get; set; }

        public PriceItemView(PriceListItem model, Page parentPage)
        {
            ParentPage = parentPage;
            BindingContext = model;
            this.StyleSetter();
            InitializeComponent();

            label_Name.PropertySet(model.LabelNameProperties);

            // This matches on the exact runtime type name, so a subclass with another name falls
            // through, unlike the `is OrderPage` test below.
            switch (parentPage.GetType().Name)
            {
                case "PricePage":
                case "PriceItemPage":
                    cardAddButtonView.IsVisible = model.CardEnabled;
                    cardAddButtonView.Model = model;
                    cardAddButtonView.ParentPage = ParentPage;
                    context_Menu.IsVisible = false;
                    break;
            }

            // PriceItemOwnerView is created only here, so the menu actions that use it depend on
            // OnTapContextMenu's OrderPage guard.
            if (parentPage is OrderPage)
            {
                context_Menu.IsVisible = true;
                ownerView_container.IsVisible = true;
                PriceItemOwnerView = new PriceItemOwnerView(model, ParentPage as OrderPage);
                ownerView_container.Children.Add(PriceItemOwnerView);
            }

            stackAsyncPart.Children.Add(new PriceItemAsyncPartView(model, ParentPage));
        }

        private async void OnTapImage(object sender, EventArgs e)
        {
            if (RenteRo.Views.Common.Methods.TapTimeout())
                return;

            // The rotation plays before the Rating check, so an item without a rating still
            // animates but opens nothing.
            await (sender as View).AnimationRotate();

            var model = ((View)sender).BindingContext as PriceListItem;
            if (model.Rating == null)
                return;

            await ParentPage.Navigation.PushModalAsync(new NavigationPage(new InfoPage(model)));
        }

        private void OnDelete()
        {
            if (!(ParentPage is OrderPage))
                return;

            if (RenteRo.Views.Common.Methods.TapTimeout())
                return;

            if (!(BindingContext is PriceListItem priceListItem))
                return;

            if (!(ParentPage is OrderPage orderPage))
                return;

            // The completion callback refreshes the page through the main thread, whichever thread
            // RemoveOrder invokes it on.
            Methods.RemoveOrder(priceListItem, orderPage, () =>
            {
                Device.BeginInvokeOnMainThread(() => { (ParentPage as IPage)?.Update(); });
            });
        }

        private void OnTapContextMenu(object sender, EventArgs e)
        {
            if (!(ParentPage is OrderPage))
                return;

            if (!(BindingContext is PriceListItem priceListItem))
                return;

            var list = new List<string>()
            {
                "Удалить"
            };

            // Exactly one recipient action is offered: clearing it when Contragent is set, or
            // gifting when it is null.
            if (priceListItem.Contragent != null)
                list.Add("Отменить получателя");
            else
                list.Add("Сделать подарок");

            RenteRo.Views.Common.Methods.DisplayActionSheet(ParentPage, null, null, null, (x) =>
            {
                // Choices are lowercased to match the case labels; a null choice matches none and
                // does nothing.
                switch (x?.ToLower())
                {
                    case "удалить":
                        OnDelete();
                        break;
                    case "отменить получателя":
                        PriceItemOwnerView.RemoveOwner();
                        break;
                    case "сделать подарок":
                        PriceItemOwnerView.OwnerSelect();
                        break;
                }
            }, list.ToArray());
        }
    }
}
