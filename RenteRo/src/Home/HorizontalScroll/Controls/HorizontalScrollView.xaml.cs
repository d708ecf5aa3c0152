/*
 * Fills a horizontal strip with server-described tiles. Update sends Position with a fixed view
 * key and turns the ResultResponse into a HorizontalScrollView model via ResultAsync and the
 * parent page. It then rebuilds the stack with one ContainerView per entry. The clear and each add
 * are queued on the main thread in that order, so old tiles are removed before new ones appear.
 */
using System;
using RenteRo.Views.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.HorizontalScroll.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalScrollView : ContentView
    {
        public String Position { get; set; }

        public HorizontalScrollView()
        {
            InitializeComponent();
        }

        public async void Update(Page parentPage)
        {
            var parameters = new { Position, View = "HomePage.Detail.HorizontalScrollView" };
            await HTTP.REQUEST<ResultResponse>($"Model", parameters, async (model, cache, key) => {
                var result = await model.ResultAsync<Models.HorizontalScrollView>(parentPage);
                // A null result or a non-zero Error leaves the current tiles and properties
                // untouched.
                if (result == null)
                    return;

                if (model.Error != 0) 
                    return;

                Device.BeginInvokeOnMainThread(() => {
                    stack.PropertySet(result.Properties);
                    stack.Children.Clear();
                });

                foreach (var containerView in result.ContainerViews)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        stack.Children.Add(new Controls.ContainerView(containerView));
                    });
                }
            }, true);
        }
    }
}
