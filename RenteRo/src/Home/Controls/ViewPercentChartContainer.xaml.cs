/*
 * Shows a chart whose layout comes from the server as XAML text, fetched from the
 * "HomePage.PercentChart" route. Tapping the panel plays a scale animation and then calls Update
 * again. _render replaces the whole Content with the parsed XAML on the main thread.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Home.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPercentChartContainer : ContentView
    {
        public ViewPercentChartContainer()
        {
            InitializeComponent();

            this.TapEventAddOrReplace(async () =>
            {
                await this.AnimationScale();

                Update();
            });
        }

        public async void Update()
        {
            var Route = new Tuple<string>("HomePage.PercentChart");            

            await HTTP.REQUEST<Model>("Model", Route, _render);
        }

        void _render(Model model, bool cache, string key)
        {
            // Empty XAML, or XAML that fails to parse, leaves the current content in place.
            if (string.IsNullOrWhiteSpace(model.XAML))
                return;

            var content = new ContentView();

            Device.BeginInvokeOnMainThread(() => {
                try
                {
                    Content = content.LoadFromXaml(model.XAML);
                }
                catch (Exception)
                {

                }
            });
        }

        class Model
        {
            public string XAML { get; set; }
        }
    }
}
