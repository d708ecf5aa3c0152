/*
 * Xamarin.Forms application whose start handler calls Router.Reset and then sets LoadPage as the
 * main page; its sleep and resume handlers do nothing.
 */
using RenteRo.Views;
using Xamarin.Forms;

namespace RenteRo
{
    public class App : Application
    {
        public App()
        {
        }

        protected override void OnStart()
        {
            RenteRo.Views.ServicesReservation.Router.Reset();
            MainPage = new LoadPage();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
