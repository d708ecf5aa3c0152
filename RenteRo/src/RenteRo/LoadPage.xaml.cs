/*
 * Runs the startup sequence each time the page appears. It checks the stored data level against
 * API.AppLevel and wipes cached responses when they differ. In the background it asks the default
 * host for the current office's record, to refresh that office's host and SSL setting. It also
 * plays a logo animation whose end calls _router to replace the main page. The handler awaits none
 * of the three, so they run side by side, and only the animation decides when navigation happens.
 */
using RenteRo.Views.OfficeSelection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadPage : ContentPage
    {
        public LoadPage()
        {
            InitializeComponent();

            // The work starts on Appearing rather than in the constructor, so the animation runs
            // only once the page is on screen.
            Appearing += (sen, ev) =>
            {
                _clearCache();
                _fastAuth();
                _animated();
            };
            
            // Example: an Android build "1042" with AppLevel 30 shows "V/L 042 - 30".
            label_AppBuild.Text = $"V/L {_appBuildDisplayFormated()} - {API.AppLevel}";
        }
        /// <summary>
        /// Returns the last three characters of the platform version string: AppVersion on iOS,
        /// AppBuild on Android, and "0" on any other platform. A null passes through, and a string
        /// of three or fewer characters comes back unchanged; for example, "1.2.7" becomes "2.7".
        /// </summary>
        private string _appBuildDisplayFormated()
        {
            string BuildFormated = "0";
            switch(Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    BuildFormated = Plugin.DeviceInfo.CrossDeviceInfo.Current.AppVersion;
                    break;
                case Xamarin.Forms.Device.Android:
                    BuildFormated = Plugin.DeviceInfo.CrossDeviceInfo.Current.AppBuild;
                    break;
            }
            if (BuildFormated == null) { return BuildFormated; }
            int LastCharNumber = 3;
            if (BuildFormated.Length <= LastCharNumber) { return BuildFormated; }
            return new string(BuildFormated.Skip(BuildFormated.Length - LastCharNumber).ToArray());
        }
        
        /// <summary>
        /// Reading API.Current may load the saved office from the database on first use. A token
        /// starting with "wait" counts as not signed in.
        /// </summary>
        private void _router()
        {
            if(API.Current != null)
            {
                // ОФИС ВЫБРАНА, ПОЛЬЗОВАТЕЛЬ АВТОРИЗОВАН 
                if (!API.Current.IsDefault && !string.IsNullOrWhiteSpace(API.Current.UserToken) && ! API.Current.UserToken.StartsWith("wait"))
                {
                    Application.Current.MainPage = new NavigationPage(new Views.Home.Home_MasterDetailPage());
                    return;
                }
            }
            // ОФИС НЕ ВЫБРАНА, ПОЛЬЗОВАТЕЛЬ НЕ АВТОРИЗОВАН
            Application.Current.MainPage = new NavigationPage(new LocationPage());
        }
        /// <summary>
        /// The outer task is not awaited, so every early return below simply ends the refresh and
        /// leaves the current office as it was.
        /// </summary>
        private void _fastAuth()
        {
            Task.Factory.StartNew(async () =>
            {
                // This local variable hides the API type's name, so the type is written as
                // RenteRo.API below.
                var API = RenteRo.API.Current;
                if (API == null || API.IsDefault) { return; }
                #region STANDART REQUEST RESPONSE BLOCK
                var Params = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "id", API.Id.ToString() }
                };
                // Asks the default host for the "Host" record of the current office by its id. A
                // missing response, a nonzero error or empty data ends the refresh.
                var Response = await HTTP.RequestToDefaultHost("Host", Params);
                if (Response == null) { return; }
                if (Response.error != 0) { return; }
                if (Response.data == null) { return; }
                #endregion
                API Host = null;
                try
                {
                    Host = Newtonsoft.Json.JsonConvert.DeserializeObject<API>(Response.data.ToString());
                } catch { return; }
                // The office is swapped only if the selection is still the same non-default
                // office, and only when the host or SSL differ. Assigning Current persists the new
                // record and reloads its token.
                if (RenteRo.API.Current.Id == Host.Id && !RenteRo.API.Current.IsDefault)
                {
                    if (API.Host != Host.Host || API.SSL != Host.SSL)
                    {
                        RenteRo.API.Current = Host;
                    }
                }
                // Syncing runs whenever the record was parsed, whether or not the address changed.
                DEVICE.Settings.Syncing();
            });
        }

        /// <summary>
        /// Keeps one AdvancedParameters row owned by APILevelComparer with RefId 0 and key
        /// "AppLevel". On the first run it only stores the level. Later, a stored 29 against
        /// AppLevel 30 empties ResponseData and then records 30, so the wipe happens once per level
        /// change.
        /// </summary>
        private async void _clearCache()
        {
            const string Key = "AppLevel";
            var Comparer = new APILevelComparer();
            var param = await DATABASE.AdvancedParameters.Context.Repository.GetItemAsync(Comparer, Key);
            if (param == null)
            {
                await DATABASE.AdvancedParameters.Context.Repository.SaveItemAsync(new DATABASE.AdvancedParameters(Comparer, Key)
                {
                    DecimalValue = API.AppLevel
                });
                return;
            }
            if (param.DecimalValue == API.AppLevel) { return; }
            await DATABASE.ResponseData.Context.Repository.CleanAsync();
            param.DecimalValue = API.AppLevel;
            await DATABASE.AdvancedParameters.Context.Repository.SaveItemAsync(param);
        }
        /// <summary>
        /// The fade takes 500 ms and the bouncing fivefold scale takes 2000 ms, so WhenAll ends
        /// after 2000 ms. The second fade to an opacity already at 1 acts as a 500 ms pause, so
        /// routing starts about 2.5 s after appearing.
        /// </summary>
        private async void _animated()
        {
            logo.Opacity = 0;
            await Task.WhenAll
            (
                logo.FadeTo(1, 500),
                logo.ScaleTo(5, length: 2000, easing: Easing.BounceOut)
            );
            await logo.FadeTo(1, 500);
            this._router();
        }
        /// <summary>
        /// Gives the AppLevel row a fixed owner: this type's full name as RefName and the default
        /// Id of 0 as RefId.
        /// </summary>
        private class APILevelComparer : DATABASE.IAdvancedParameters
        {
            public long Id { get; set; }
        }
    }
}
