/*
 * Wraps a platform service resolved through DependencyService (IDEVICE) in static helpers for
 * snackbars, dialing, vibration and screen size. It also keeps a per-install UUID in Application
 * properties and relays app activation to subscribers. The nested Settings class stores
 * notification preferences per office in DATABASE.APIData, keyed by API.Current.Id, and sends them
 * to the server through HTTP.REQUEST.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenteRo
{
    public class DEVICE
    {
        /// <summary>
        /// Static, so handlers stay registered across pages until they unsubscribe; raised only
        /// through OnActivated.
        /// </summary>
        public static event Action AppOnActivated;

        public static void OnActivated()
        {
            // The null check means activation before any subscription does nothing instead of
            // throwing.
            if (AppOnActivated != null) AppOnActivated();
        }

        /// <summary>
        /// On first call a new Guid is stored and SavePropertiesAsync persists it, so later
        /// launches return the same string; HTTP sends it as the x-device-uuid header.
        /// </summary>
        public static async Task<string> UUID()
        {
            object value;
            Application.Current.Properties.TryGetValue("UUID", out value);
            if (value == null)
            {
                Application.Current.Properties.Add("UUID", Guid.NewGuid());
                await Application.Current.SavePropertiesAsync();
            }
            return Application.Current.Properties["UUID"].ToString();
        }
        public static DirectoryInfo AppFolderPath { get { return new DirectoryInfo(DependencyService.Get<IDEVICE>().AppFolderPath()); } }

        public void SnackBar(string message, int duration) { DependencyService.Get<IDEVICE>().SnackBar(message, duration); }
        public static void ToastLong(string message) { DependencyService.Get<IDEVICE>().SnackBar(message, 3000); }

        /// <summary>
        /// Time of the last snackbar shown by the page overload below; null until the first one,
        /// and shared by all callers.
        /// </summary>
        static DateTime? _toastLock;
        /// <summary>
        /// Shows a snackbar only when the message is not blank, the page is the visible tab of the
        /// reservation MainPage (if that page is on top), and at least 10 seconds have passed since
        /// the last one.
        /// </summary>
        public static void ToastLong(string message, Page page)
        {
            // When no page is given, MainPage stands in, which only passes the tab check below if
            // MainPage is itself that tab.
            if (page == null) page = Application.Current.MainPage;

            if (string.IsNullOrWhiteSpace(message)) return;

            if (Application.Current.MainPage is NavigationPage)
            {
                NavigationPage nav = (NavigationPage)Application.Current.MainPage;
                if (nav.CurrentPage is RenteRo.Views.ServicesReservation.MainPage)
                {
                    // Drops toasts from tabs that are not currently shown.
                    if (((RenteRo.Views.ServicesReservation.MainPage)nav.CurrentPage).CurrentPage != page) return;
                }
            }

            if (_toastLock != null)
            {
                // Example: last toast at 12:00:00, a new one at 12:00:05 gives a cutoff of
                // 11:59:55, the lock is later, so it is dropped; at 12:00:11 the cutoff is
                // 12:00:01 and it is shown.
                if (_toastLock >= DateTime.Now.AddSeconds(-10)) return;
            }

            _toastLock = DateTime.Now;

            DependencyService.Get<IDEVICE>().SnackBar(message, 3000);
        }

        public static void DialPhoneNumber(string phone) { DependencyService.Get<IDEVICE>().DialPhoneNumber(phone); }
        public static void Vibrator(long period) { DependencyService.Get<IDEVICE>().Vibrator(period); }
        public static int ScreenWidth { get { return DependencyService.Get<IDEVICE>().ScreenWidth; } }
        public static double ScreenHeight { get { return DependencyService.Get<IDEVICE>().ScreenHeight; } }

        [JsonObject]
        public class Settings
        {
            static string DBKey
            {
                // Reads API.Current.Id without a null check, so callers test API.Current first, as
                // GETAsync and Save do.
                get { return $"Settings_{API.Current.Id}"; }
            }
            /// <summary>
            /// Returns defaults when there is no real office, no stored value, or the JSON cannot
            /// be read; otherwise the stored settings.
            /// </summary>
            public static async Task<Settings> GETAsync()
            {
                Settings sett = new Settings() { Nonifications = new Nonification() };

                if (API.Current == null || API.Current.IsDefault) return sett;

                DATABASE.APIData data = await DATABASE.APIData.Context.Repository.GetItemAsync(DBKey);

                if (string.IsNullOrWhiteSpace(data?.Value)) return sett;

                try
                {
                    sett = JsonConvert.DeserializeObject<Settings>(data.Value);
                    // Stored JSON may lack or null the Nonifications object, so it is replaced
                    // with all-true defaults.
                    if (sett.Nonifications == null) sett.Nonifications = new Nonification();
                }
                catch (Exception)
                {
                   
                }

                return sett;
            }
            /// <summary>
            /// Writes to the local store and posts to the server without awaiting either, so Save
            /// returns before both finish.
            /// </summary>
            public void Save()
            {
                if (API.Current == null || API.Current.IsDefault) return;

                _ = DATABASE.APIData.Context.Repository.SaveItemAsync(new DATABASE.APIData()
                {
                    Key = DBKey,
                    Value = JsonConvert.SerializeObject(this)
                });
                _Syncing();
            }
            async void _Syncing()
            {
                // The anonymous object is flattened by HTTP.REQUEST into form fields Method and
                // Data, with Data holding these settings as JSON.
                var model = new { Method = "Device.Settings.Syncing", Data = JsonConvert.SerializeObject(this) };
                _ = await HTTP.REQUEST("Model", model);
            }

            /// <summary>
            /// Re-sends the stored settings, e.g. after a fresh sign-in, without changing them
            /// locally.
            /// </summary>
            public static async void Syncing()
            {
                if (API.Current == null || API.Current.IsDefault) return;
                (await GETAsync())._Syncing();
            }

            public Nonification Nonifications { get; set; }
            [JsonObject]
            public class Nonification
            {
                /// <summary>
                /// All three default to true, so a new install or a missing field means the
                /// notification type is enabled.
                /// </summary>
                public bool Notification_ALL { get; set; } = true;
                public bool Notification_PERSONAL { get; set; } = true;
                public bool Notification_ROOM { get; set; } = true;
            }
        }
    }
}
