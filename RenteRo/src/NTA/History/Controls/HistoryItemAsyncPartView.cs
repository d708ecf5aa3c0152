/*
 * Fills a view with content fetched for one history item: the constructor stores the item and its
 * page, then starts a request keyed by a fixed string and the item Id, and when the callback
 * delivers a UniversalItemView.Model the view's Content is replaced on the main thread.
 */
using RenteRo.ViewModels;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Static;
using RenteRo.Views.NTA.History.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.NTA.History.Controls
{
    public class HistoryItemAsyncPartView : ContentView
    {
        BrowserHistoryModel.Item ItemModel;
        Page ParentPage;

        public HistoryItemAsyncPartView(BrowserHistoryModel.Item model, Page parentPage)
        {
            this.StyleSetter();
            ItemModel = model;
            ParentPage = parentPage;
            // Update is async void, so construction returns with empty Content and nothing from
            // the request is reported here.
            Update();
        }

        async void Update()
        {
            var query = new Tuple<
                string,
                long>
            (
                "NTA.History.HistoryItem.HistoryItemAsyncPartView",
                ItemModel.Id
            );

            await HTTP.REQUEST<Common.Controls.UniversalItemView.Model>("Model", query, (x, y, z) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Content = new Common.Controls.UniversalItemView(x, ParentPage, $"{ItemModel.Id}_{this.GetType().FullName})");
                });
            }, true);
        }
    }
}
