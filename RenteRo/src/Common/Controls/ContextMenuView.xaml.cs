/*
 * Wraps the centred menu image from the XAML and exposes it as Icon; the action constructor passes
 * the control itself to the caller's action on tap.
 */
namespace RenteRo.Views.Common.Controls
{
    using Static;
    using System;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextMenuView : ContentView
    {
        public ContextMenuView()
        {
            this.InitializeComponent();
        }

        public Image Icon => this.icon;

        public ContextMenuView(Action<ContextMenuView> tapAction)
        {
            this.InitializeComponent();
            // The lambda captures this, so the action receives the view that was tapped.
            this.TapEventAddOrReplace(() => tapAction.Invoke(this));
        }
    }
}
