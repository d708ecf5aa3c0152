/*
 * Content view that fills itself from a cached HTTP request. Update keeps the parent page and
 * requests a UniversalItemStack under one fixed key. The render callback ignores a null model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;

namespace RenteRo.Views.Home.Controls
{
    public class HomeUnivesalStackView : ContentView
    {
        private Page ParentPage { get; set; }

        public HomeUnivesalStackView()
        {
        }

        public async void Update(Page parentPage)
        {
            this.ParentPage = parentPage;


            Tuple<string> CacheKey = new Tuple<string>("HomePage.Controls.HomeUnivesalStackView");

            await HTTP.REQUEST<RenteRo.Views.Common.Controls.UniversalItemStack>("Model", CacheKey, _render, true);
        }

        private void _render(Common.Controls.UniversalItemStack model, bool cache, string key)
        {
            if (model == null)
            {
                return;
            }


            // The view the model builds for the parent page replaces the whole content, and the
            // swap is queued on the main thread.
            Device.BeginInvokeOnMainThread(() => {
                this.Content = model.GetView(ParentPage);
            });
        }

    }
}
