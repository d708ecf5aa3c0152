/*
 * Lets the user reach an office list either from the device's current position or through a region
 * list. Tapping the location frame plays two animations and then calls location_Init. That method
 * reads the position through the nested LocationInfo, posts it to the HostListToLocation API and
 * pushes an Offices page when the reply holds entries. Tapping the region frame pushes a Region
 * page. IsBusy blocks overlapping location lookups and decides whether the label or the activity
 * indicator is shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RenteRo.Views.Common.Models;
using System.Collections.ObjectModel;
using System.Threading;
using System.ComponentModel;

namespace RenteRo.Views.OfficeSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPage : ContentPage
    {
        /// <summary>
        /// The API target is reset to the default each time the page is built, before the controls
        /// load and the tap handlers are attached.
        /// </summary>
        public LocationPage()
        {
            // default API to execute
            API.Current = API.Default;

            // initialize
            InitializeComponent();

            // setting up style
            this.StyleSetter();                        

            // set tap event for view
            //  gesture event is not retained after settled
            frame_location.TapEventAddOrReplace(async () => 
            {
                // animation
                await frame_location.AnimationScale();
                // The scale and rotate animations are awaited in turn, so the lookup starts only
                // after both finish; location_Init is async void and is not awaited here.
                await image_location.AnimationRotate();

                // exec
                location_Init();
            });

            // set tap event for view
            //  gesture event is not retained after settled
            frame_region.TapEventAddOrReplace(async () => 
            {
                // animation
                await frame_region.AnimationScale();
                // The Region page is pushed only after both animations complete.
                await image_region.AnimationRotate();

                // exec
                await Navigation.PushAsync(new Region(), true);
            });
        }

        /// <summary>
        /// The steps are: guard on IsBusy, swap the label for the indicator, and resolve the
        /// position. It then falls back to Region, shows an alert, or queries offices near the
        /// position.
        /// </summary>
        private async void location_Init()
        {

            // prevent more call
            // return as when in busy
            if(IsBusy == true)
            {
                // A second tap while a lookup is running does nothing. IsBusy is cleared again on
                // the alert path and after the HTTP request.
                return;
            }      

            // set busy
            IsBusy = true;

            // bind UI
            label_location.IsVisible = false;
            activityIndicator.IsVisible = true;            


            // asign empty info class
            LocationInfo local = new LocationInfo();

            //request location
            await local.SetAsync();

            // when there is no any information
            if (local.XLocation == null && local.Description == null)
            {
                // Neither value is set when SetAsync got a null location or reached its general
                // catch. In that case the app's root becomes a new navigation stack that starts at
                // Region.
                Application.Current.MainPage = new NavigationPage(new Region());
                return;
            }

            // when there is no location
            // and message is contained
            if (local.XLocation == null)
            {
                // Description here comes from one of the specific catches in SetAsync. The alert
                // and the UI reset run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("", local.Description, "OK");
                    IsBusy = false;
                    activityIndicator.IsVisible = false;
                    label_location.IsVisible = true;
                });
                return;
            }

            // for cancel
            CancellationToken ct = new CancellationToken();
            ct.Register(() =>
            {
                IsBusy = false;
                activityIndicator.IsVisible = false;
                label_location.IsVisible = true;
            });

            // The work callback reads its first argument x as a list of API entries and passes z
            // to Offices. That page is pushed only when the list has at least one entry, so an
            // empty reply leaves the user on this page.
            string result = await HTTP.REQUEST<ResultResponse>(
                api: "HostListToLocation",
                content: new
                {
                    lat = local.XLocation.Latitude,
                    lon = local.XLocation.Longitude
                },
                work: async (x, y, z) =>
                {
                    // result
                    ObservableCollection<API> apis = await x.ResultAsync<ObservableCollection<API>>(this);

                    // init view
                    Offices views = new Offices(apis, z);

                    // push
                    if (apis.Count() > 0)
                    {
                        await Navigation.PushAsync(views, true);
                    }
                },
                isExecOnMain: false
            );
            
            // The busy state and the label are restored once REQUEST returns, whatever its result.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                activityIndicator.IsVisible = false;
                label_location.IsVisible = true;
            });

            // Any non-null string returned by REQUEST is shown as a long toast.
            if (result != null)
            {
                result.ToastLong(this);
            }
        }

        // single use for location request
        class LocationInfo
        {
            // properties
            public Location XLocation { get; set; }            
            public string Description { get; set; }

            CancellationTokenSource cts;

            /// <summary>
            /// Asks for a medium-accuracy position with a 10 second timeout. On success only
            /// XLocation is set. A not-supported, disabled or permission failure sets only
            /// Description to a user message. A null result or any other exception leaves both
            /// properties null.
            /// </summary>
            public async Task SetAsync()
            {
                // clear location
                Location location = null;

                try
                {
                    // in seconds
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));

                    // allcation
                    cts = new CancellationTokenSource();
                    location = await Xamarin.Essentials.Geolocation.GetLocationAsync(request, cts.Token);

                    if (location != null)
                    {
                        Console.WriteLine(string.Format("Latitude: {0}, Longitude: {1}, Altitude: {2}", location.Latitude, location.Longitude, location.Altitude));
                        XLocation = location;
                        return;
                    }
                }
                catch (FeatureNotSupportedException ex)
                {
                    // Handle not supported on device exception
                    Description = "Геолокация не поддерживается на устройстве";
                }
                catch (FeatureNotEnabledException ex)
                {
                    // Handle not enabled on device exception
                    Description = "Геолокация отключена";
                }
                catch (PermissionException ex)
                {
                    // Handle permission exception
                    Description = "Нет разрешения для определения местоположения";
                }
                catch (Exception ex)
                {
                    // Unable to get location
                }
            }
        }
    }
}
