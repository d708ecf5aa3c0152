/*
 * Shows a paged, filterable list of notifications loaded from a server. The constructor wires
 * three triggers: a refresh action that empties the list, a scroll handler that asks for the next
 * page when the last row appears, and a toolbar filter that sets a filter code and refreshes. Each
 * request sends the chosen filter and the number of rows already loaded. The response handler
 * merges rows by Id and drops rows with the same sync key that a fresh response no longer
 * contains. Tapping a row's image opens it in a modal page.
 */
using RenteRo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common = RenteRo.Views.Common;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Notification.Models;


namespace RenteRo.Views.Notification
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class History : ContentPage
	{

		private ItemsViewModel viewModel;

		private Action UpdateAction;

		public History()
		{
			this.viewModel = new ItemsViewModel();

			this.StyleSetter();

			InitializeComponent();

			BindingContext = viewModel;

			// Replacing Items and clearing lastElem makes the next request start from zero rows,
			// so the scroll handler can fire again for the new bottom row.
			viewModel.RefreshAction = () =>
			{
				viewModel.Items = new ObservableCollection<NotificationModel>();
				lastElem = null;
				_update();
			};

			UpdateAction = viewModel.RefreshAction;

			itemsListView.ItemAppearing += ItemAppearing;

			ToolbarItem tb = new ToolbarItem()
			{
				Text = "Фильтр",
				Order = ToolbarItemOrder.Secondary,
				Command = new Command(() => {
					// A null choice means the sheet was dismissed. Otherwise the label maps to a
					// filter code, e.g. "Персональные оповещения" gives "PERSONAL", and the list
					// reloads from the start.
					Common.Methods.DisplayActionSheet(this, null, null, null, new Action<string>(x => {
						if (x == null)
							return;
						_Filter = _filterItems()[x];
						DEVICE.ToastLong($"Применен фильтр {x}");
						viewModel.RefreshAction();
					}), _filterItems().Keys.Select(x => x).ToArray());
				})
			};

			ToolbarItems.Add(tb);

			_update();

		}

		private string _Filter;

		/// <summary>
		/// Remembers the row that last triggered a page load, so the same bottom row appearing
		/// again does not start a duplicate request.
		/// </summary>
		private NotificationModel lastElem = null;

		void ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{

			// A new page is requested only when the appearing row is not lastElem and is the final
			// row in Items.
			if (lastElem == null || ((NotificationModel)e.Item).Id != lastElem.Id)
			{

				if (viewModel.Items.IndexOf(((NotificationModel)e.Item)) == viewModel.Items.Count() - 1)
				{

					lastElem = ((NotificationModel)e.Item);

					this.activityIndicator.IsVisible = true;
					this.activityIndicator.IsRunning = true;

					_update();

				}

			}

		}

		private Dictionary<string, string> _filterItems()
		{
			// The empty string stands for no filter. A new dictionary is built on every call.
			return new Dictionary<string, string>() {
				{ "Все оповещения",string.Empty },
				{ "Общие оповещения","ALL" },
				{ "Персональные оповещения","PERSONAL" },
				{ "По групповым программам","ROOM" }
			};
		}

		private async void _update()
		{

			// The spinner is shown here only for the first load. Later pages turn it on in
			// ItemAppearing.
			if (viewModel.Items.Count == 0)
			{
				this.activityIndicator.IsVisible = true;
				this.activityIndicator.IsRunning = true;
			}

			string responseerror = null;

			var parameters = new
			{
				type = "Notifications.History",
				filter = _Filter,
				lastElem = viewModel.Items.Count()
			};

			// A non-null result is treated as an error message and shown as a toast after the
			// indicators are reset.
			responseerror = await HTTP.REQUEST<ObservableCollection<NotificationModel>>("Model", parameters, _render, true);

			Device.BeginInvokeOnMainThread(() =>
			{
				this.itemsListView.IsRefreshing = false;

				this.activityIndicator.IsVisible = false;
				this.activityIndicator.IsRunning = false;
			});

			if (responseerror != null)
			{
				DEVICE.ToastLong(responseerror, this);
			}

		}

		private void _render(ObservableCollection<NotificationModel> items, bool cache, string key)
		{

			// Stale rows are pruned only for non-cached, non-empty responses. If the list holds
			// Ids 1, 2, 3 tagged with key K and the response for K holds 1 and 3, row 2 is
			// removed.
			if (items.Count() > 0 && cache == false)
			{

				var list_remove_item = (from x in viewModel.Items.ToList()
										where x.SyncKey == key
										select x.Id).Except(
										(from x in items
										 select x.Id));

				foreach (long i in list_remove_item)
				{
					try
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							viewModel.Items.Remove(viewModel.Items.ToList().Where(x => {
								return x.Id == i;
							}).FirstOrDefault());
						});
					}
					catch (Exception) { }
				}

			}

			foreach (NotificationModel item in items.ToList())
			{

				// Stamping the key lets a later response with that key prune this row.
				item.SyncKey = key;

				NotificationModel existing = viewModel.Items.Where(x => { return x.Id == item.Id; }).FirstOrDefault();

				// A row with the same Id is removed and the new one appended, so an updated row
				// moves to the end of the list.
				if (existing != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						viewModel.Items.Remove(existing);
					});
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					viewModel.Items.Add(item);
				});

			}

			viewModel.OnPropertyChanged(nameof(viewModel.Items));

			Device.BeginInvokeOnMainThread(() =>
			{
				this.itemsListView.IsRefreshing = false;

				this.activityIndicator.IsVisible = false;
				this.activityIndicator.IsRunning = false;
			});

			// Queued after the adds, this check sees the merged list.
			Device.BeginInvokeOnMainThread(() => { if (viewModel.Items.Count() == 0)
			{
				DEVICE.ToastLong("Нет уведомлений", this);
			} });

		}

		private async void Redirect(object sender, EventArgs e)
		{
			await ((((DetailLinkView)sender).BindingContext as NotificationModel).RedirectURL());
		}

		private async void OnTapImage(object sender, EventArgs e)
		{

			if (Common.Methods.TapTimeout() == true)
				return;

			var view = sender as View;

			if (view == null)
				return;

			var notification = view.BindingContext as NotificationModel;

			if (notification == null)
				return;

			if (string.IsNullOrWhiteSpace(notification.IMG))
				return;

			// The single image opens as a one-item carousel positioned on that image.
			await this.Navigation.PushModalAsync(
					new TextContent.ImageCarouselPage(new List<string>() {
						notification.IMG
					},notification.IMG)
				);

		}

		/// <summary>
		/// Модель данных история оповещений
		/// </summary>
		public class ItemsViewModel : BaseViewModel
		{

			private ObservableCollection<NotificationModel> _Items;

			public ObservableCollection<NotificationModel> Items
			{
				get { return _Items; }
				set
				{
					// Raising the change notification lets the view rebind when RefreshAction
					// assigns a new collection.
					_Items = value;
					OnPropertyChanged();
				}
			}

			public ItemsViewModel()
			{
				Title = "Оповещения";
				Items = new ObservableCollection<NotificationModel>();
			}

		}

	}

}
