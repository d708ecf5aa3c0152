/*
 * Builds one server-defined tile by loading the model's XAML markup into a new ContentView and
 * making it this view's content. It then attaches a tap handler that animates the tile and opens
 * the model's RedirectUrl.
 */
using RenteRo.Views.Home.HorizontalScroll.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Essentials;

namespace RenteRo.Views.Home.HorizontalScroll.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerView : ContentView
    {
        public ContainerView(Models.HorizontalScrollView.ContainerView model)
        {
            InitializeComponent();
            _render(model);
        }

        private void _render(Models.HorizontalScrollView.ContainerView model)
        {
            var _content = new ContentView();

            // If the markup fails to load, the exception is swallowed and Content stays empty, but
            // the tap handler is still attached.
            try {
                Content = _content.LoadFromXaml(model.XAML);
            } catch(Exception) {}

            _content.TapEventAddOrReplace(async () => {
                await _content.AnimationScale();

                if (model == null)
                    return;

                await Common.Methods.RedirectURL(model.RedirectUrl);
            });
        }
    }
}
