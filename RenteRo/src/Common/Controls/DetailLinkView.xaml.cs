/*
 * A tap anywhere on the grid rotates the link image, waits for that animation, then raises Tap
 * with this view as sender.
 */
using System;
using RenteRo.Views.Common.Static;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailLinkView : ContentView
    {
        public DetailLinkView()
        {
            this.InitializeComponent();
        }

        public event Action<object, EventArgs> Tap;

        private async void _Tap(object sender, EventArgs e)
        {
            // With no subscribers a tap does nothing, not even the animation.
            if (this.Tap == null) return;

            await this.icon.AnimationRotate();

            this.Tap(this, e);
        }
    }
}
