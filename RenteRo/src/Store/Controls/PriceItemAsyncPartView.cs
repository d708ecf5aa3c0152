/*
 * Displays a price-list item that loads asynchronously. The constructor stores the model and page
 * and starts a request keyed by class name and nomenclature id. The reply becomes this view's
 * content on the main thread.
 */
using System;
using Xamarin.Forms;
using RenteRo.Views.Store.Models;

using C = RenteRo.Views.Common.Controls;
using RenteRo.Views.Common;

namespace RenteRo.Views.Store.Controls
{
	public class PriceItemAsyncPartView : ContentView
	{
		private PriceListItem ItemModel;
		Page ParentPage;
		public PriceItemAsyncPartView(PriceListItem model, Page parentPage)
		{
			ItemModel = model;
			ParentPage = parentPage;

			this.StyleSetter();
			Update();
		}

		private async void Update()
		{
			var cache_params = new Tuple<string, int>("Store.Controls.PriceItemAsyncPartView", ItemModel.NomenclatureId);

			await HTTP.REQUEST<C.UniversalItemView.Model>("Model", cache_params, (x, y, z) => {
				Device.BeginInvokeOnMainThread(new Action(() => {
					// For nomenclature id 42 the id string is
					// "42_RenteRo.Views.Store.Controls.PriceItemAsyncPartView)".
					this.Content = new C.UniversalItemView(x, ParentPage, ItemModel.NomenclatureId + "_" + this.GetType().FullName + ")");
				}));
			});
		}
	}
}
