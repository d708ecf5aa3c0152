/*
 * Shows the user's current reservations as framed cards, each with a delete button above the
 * item's own view. Update puts a spinner in place and requests the list from the server. The
 * response goes to _render, which builds the cards and swaps them in. Delete asks for confirmation
 * and sends a delete request. On success it hides the card, and for visit reservations it also
 * reloads the parent page. Update has to run before Delete, because both use ParentPage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.VisitReservation.Models;
using Newtonsoft.Json;

using Device = Xamarin.Forms.Device;

namespace RenteRo.Views.VisitReservation.Controls
{
    public class ReservationActualView : ContentView
	{
		VisitReservationPage ParentPage;
		/// <summary>
		/// Builds a new running spinner on every read, so each call to Update places its own
		/// instance.
		/// </summary>
		private ActivityIndicator activityIndicator 
		{
			get 
			{
				ActivityIndicator activityIndicator = new ActivityIndicator();
				
				activityIndicator.IsRunning = true;
				activityIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
				activityIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;

				return activityIndicator;
			}
		}
		private Action _update;

		public ReservationActualView()
		{
			Extensions.StyleSetter(this);
		}

		/// <summary>
		/// Being async void, the caller cannot await this, and the list arrives later through the
		/// _render callback passed to HTTP.REQUEST.
		/// </summary>
		public async void Update(VisitReservationPage page)
        {
            _update = () =>
            {
                Update(page);
            };
			ParentPage = page;
            Content = activityIndicator;
            var http = new { Method = "VisitReservation.VisitReservationPage.ReservationActual" };
            // A non-null return is an error text; the response itself reaches the view only
            // through _render.
            string error = await HTTP.REQUEST<ResultResponse>("Model", http, _render, true);
            if (error != null)
            {    
                Methods.ErrorAction(error, page);
            }
        }

        async void _render(ResultResponse model, bool cache,string key)
        {
            List<PageModel.Item> items = await model.ResultAsync<List<PageModel.Item>>(ParentPage);
            // On a server error nothing is rebuilt, so the spinner set by Update stays as the
            // content.
            if (model.Error != 0)
            { 
                return;
            }
			 
			StackLayout STACK = new StackLayout();
            // A null list is treated as empty, which still replaces the spinner with an empty
            // stack.
            foreach (PageModel.Item i in items ?? new List<PageModel.Item>())
            {
				// Row 0 is a fixed 20-unit strip for the delete button, and row 1 takes the
				// remaining height for the item's view.
				var active = new Grid
				{
					Padding = 0,
					Margin = 0,
					RowDefinitions = {
						new RowDefinition { Height = 20 },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					}
				};

                ContextMenuView deleteButton = new ContextMenuView(Delete);
					 deleteButton.Icon.Source = "close.png";
					 // Delete reads the item back from this binding context, so each button knows
					 // which reservation it removes.
					 deleteButton.BindingContext = i;
					 deleteButton.Margin = new Thickness(0, 5, 5, 0);
					 deleteButton.HorizontalOptions = LayoutOptions.End;
					 deleteButton.VerticalOptions = LayoutOptions.Center;

                active.Children.Add(deleteButton, 0, 0);
                View view = i.GetView(ParentPage);
				view.Margin = 0;
				view.VerticalOptions = LayoutOptions.Center;
				active.Children.Add(view, 0, 1);
				
                Device.BeginInvokeOnMainThread(() =>
				{
                    STACK.Children.Add(
                        new Frame 
                        {
                            Padding=0,
                            Content=active
						}
                    ); 
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                Content = STACK;
			});
        }

        async void Delete(ContextMenuView contextMenuView)
        {
			// A button whose binding context is not an Item does nothing.
			var item = (contextMenuView.BindingContext as PageModel.Item);
			if (item == null)
			{
				return;
			}
			Action action = async () => 
            {
                // The button's parent is the card grid and that grid's parent is the Frame, so
                // this animates the whole card away.
                await ((View)contextMenuView.Parent.Parent).AnimationHide();
				if (item.ReservationType == PageModel.Item.ReservationTypes.VisitReservation)
				{
					// Only visit reservations trigger a full page refresh; other types just lose
					// their card.
					ParentPage.Update();
				}
			};

			ConfirmPopupPage confirmPopupPage = new ConfirmPopupPage(new ConfirmPopupPage.RouterPageModel(ConfirmPopupPage.RouterPageModel.Icons.trash)
			{ 
				Description = $"Выполнить удаление записи?",
                Action_OK = async (page) =>
				{
                    page.IsBusy = true;
                    // The reservation type is sent as the JSON serialization of the enum value,
                    // alongside the item id.
                    var http = new { Id = item.Id, ReservationType = JsonConvert.SerializeObject(item.ReservationType), Method = "VisitReservation.VisitReservationPage.ReservationActual.Delete" };
                    string error = await HTTP.REQUEST<ResultResponse>("Model", http, async (model, cache, key) =>
					 { 
						// The popup closes before the result is checked, so it disappears on both
						// success and server error.
						page.IsBusy = false;
                        await page.CloseAsync();
						await model.ResultAsync(ParentPage);
						if (model.Error != 0)
						{
							return; 
						}
						// The hide animation and page refresh are posted to the main thread
						// because they touch the UI.
						Device.BeginInvokeOnMainThread(action);
					}, false);
                    // A request-level error also closes the popup and is reported against the
                    // list's page rather than the popup.
                    if (error != null)
                    {
                        await page.CloseAsync();
                        Methods.ErrorAction(error, ParentPage);
                    }
				}
            });
			await confirmPopupPage.OpenAsync();
        }
	}
}
