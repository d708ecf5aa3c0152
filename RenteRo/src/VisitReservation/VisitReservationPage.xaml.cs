/*
 * Shows the visit reservation page, whose content comes from a server page model that is loaded
 * each time the page appears or the user pulls to refresh. Setting `IsRefreshing` on appear raises
 * `Refreshing`, which calls `Update`. The spinner is bound to `IsBusy`, so `Update` turning
 * `IsBusy` off also stops it. `Update` requests the model under a fixed alias with `_render` as
 * the callback. `_render` may show an alert first, then rebuilds the top, middle and bottom
 * stacks.
 */
using System;
using System.Collections.Generic;
using RenteRo.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.VisitReservation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VisitReservationPage : ContentPage
	{
		public VisitReservationPage()
		{
			InitializeComponent();
			this.StyleSetter();
            this.ToolButtonHome();

            // Binding the spinner to `IsBusy` means code can stop it by clearing `IsBusy` rather
            // than touching the control.
            refreshView.SetBinding(Xamarin.Forms.RefreshView.IsRefreshingProperty, new Xamarin.Forms.Binding()
                                {
                                    Source = this,
                                    Path = nameof(this.IsBusy)
                                });
            refreshView.Refreshing += (object sen, EventArgs ev) => {
                Update();
            };

            this.Appearing += (object sen, EventArgs ev) => {
                refreshView.IsRefreshing = true;
            };
		}

        public async void Update()
        {
            IsBusy = true;

            string err = null;
            Tuple<string> _alias = new Tuple<string>("VisitReservation.VisitReservationPage");

            // `_render` is passed as a callback and not awaited by this method, so `IsBusy` may be
            // cleared below before rendering has finished.
            err = await HTTP.REQUEST<Models.PageModel>("Model", _alias, _render, true);

            if (err != null) {
                Common.Methods.ErrorAction(err,this);
            }

            Device.BeginInvokeOnMainThread(() => {

                IsBusy = false;
            });
        }

        private async void _render(Models.PageModel model, bool cache = false, string key = "")
        {
            if (model == null) {
                return;
            }
            // The alert is awaited before the stacks are cleared, so old content stays visible
            // while it is shown.
            if (model.Alert != null) {
                await model.Alert.Show(this);
            }

            Device.BeginInvokeOnMainThread(() => {
                IsBusy = false;
                Title = model.Title;
                STACK_Container.PropertySet(model.StackProperties);
                STACK_Top.Children.Clear();
                STACK_Middle.Children.Clear();
                STACK_Bottom.Children.Clear();
            });



            Common.Models.Link.Settings set = new Common.Models.Link.Settings(); ;

            // A null list is treated as empty. Views are built on the calling thread and only
            // attached on the main thread, and each one is queued after the clear requested above.
            foreach (var item in model.StackTop ?? new List<Common.Controls.UniversalItemStack>()) {
                var i = item.GetView(this);
                Device.BeginInvokeOnMainThread(() => {
                    STACK_Top.Children.Add(i);
                });
            }

            var actualsView = new Controls.ReservationActualView();
            Device.BeginInvokeOnMainThread(() => {
                STACK_Middle.Children.Add(actualsView);
            });
            // Adding the view is only queued, so `Update` may start before the view is attached to
            // `STACK_Middle`.
            actualsView.Update(this);

            foreach (var item in model.StackBottom ?? new List<Common.Controls.UniversalItemStack>()) {
                var i = item.GetView(this);
                Device.BeginInvokeOnMainThread(() => {
                    STACK_Bottom.Children.Add(i);
                });
            }
        }
	}
}
