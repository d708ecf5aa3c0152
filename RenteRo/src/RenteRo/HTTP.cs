/*
 * POSTs form-encoded requests to the server's /MobileAPP/ endpoints. Request builds the URL from
 * API.Current or API.Default, creates one shared HttpClient with device headers on first use, adds
 * the user token per call, and turns network, status and JSON failures into an AjaxResponse with
 * error 1. The public REQUEST overloads turn an object's properties into form fields. They can
 * serve and refresh a cached copy in DATABASE.ResponseData, deserialize data to T, and call back.
 * They return null on success and a message string on failure. Non-zero server codes go to
 * ErrorServerCodeHandler for ban popups, token reset, or redirects.
 */
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using static RenteRo.Views.OfficeSelection.Registration.HomePage;

namespace RenteRo
{
    public class HTTP
    {
        /// <summary>
        /// Server reply envelope: error 0 means success, message carries text shown to the user,
        /// and data is deserialized to the caller's T afterwards.
        /// </summary>
        [JsonObject]
        public class AjaxResponse
        {
            /// <summary>
            /// Newtonsoft maps a numeric cmd in the JSON to these members by value.
            /// </summary>
            public enum CMDCode: int
            {
                Empty = 0,
                RegistrationReset = 1,
                BannerSimple1 = 2,
                BannerSimple2 = 3
            }

            public int error { get; set; }
            public string message { get; set; }
            public CMDCode cmd { get; set; }
            public object data { get; set; }
        }

        enum BannedType
        {
            UUID,
            Full
        }

        /// <summary>
        /// Created on the first request and reused. Its default headers are fixed then, so the
        /// version, API key and UUID read from API.Current at that moment go on every later
        /// request. The user token is added per request instead.
        /// </summary>
        private static HttpClient httpClient;

        /// <summary>
        /// Maps 500, 411 and 404 to a message through the ref parameter; any other status is
        /// returned with the message left unchanged.
        /// </summary>
        static HttpStatusCode _httpErrorCode(HttpWebResponse response, ref string message)
        {
            if (response.StatusCode == HttpStatusCode.InternalServerError) { message = "Внутренняя ошибка сервера 500"; return response.StatusCode; }

            if (response.StatusCode == HttpStatusCode.LengthRequired) { message = "Длинна запроса 411"; return response.StatusCode; }

            if (response.StatusCode == HttpStatusCode.NotFound) { message = "Ресурс не найден 404"; return response.StatusCode; }

            return response.StatusCode;
        }

        /// <summary>
        /// Uses API.Default's host and SSL flag, but the headers and user token still come from
        /// API.Current.
        /// </summary>
        public static async Task<AjaxResponse> RequestToDefaultHost(string uriPath, Dictionary<string, string> data)
        {
            return await Request(uriPath, data, CancellationToken.None, true);
        }

        private static async Task<AjaxResponse> Request(string uriPath, Dictionary<string, string> data)
        {
            return await Request(uriPath, data, CancellationToken.None, false);
        }

        private static async Task<AjaxResponse> Request(string uriPath, Dictionary<string, string> data, CancellationToken cancellationToken, bool IsDefaultHost)
        {
            AjaxResponse ajaxResponse = new AjaxResponse();

            var uri = ((IsDefaultHost ? API.Default.SSL : API.Current.SSL) ? "https" : "http") + "://" + (IsDefaultHost ? API.Default.Host : API.Current.Host) + "/MobileAPP/" + uriPath;


            if (httpClient == null)
            {
                var client = new HttpClient();

                var info = CrossDeviceInfo.Current;
                client.DefaultRequestHeaders.Add("x-api-version", API.Current.Version);
                client.DefaultRequestHeaders.Add("x-compatibility-level", $"{API.AppLevel}");
                client.DefaultRequestHeaders.Add("x-api-key", API.Current.ApiKey);
                client.DefaultRequestHeaders.Add("x-device-uuid", await DEVICE.UUID());
                client.DefaultRequestHeaders.Add("x-app-build", info.AppBuild);
                client.DefaultRequestHeaders.Add("x-app-version", info.AppVersion);
                client.DefaultRequestHeaders.Add("x-device-platform", $"{info.Platform}");
                client.DefaultRequestHeaders.Add("ContentType", "application/x-www-form-urlencoded;");
                client.Timeout = TimeSpan.FromSeconds(15);
                httpClient = client;
            }

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            requestMessage.Content = new FormUrlEncodedContent(data);
            // Added per request, not as a default header, because the token changes after sign-in
            // while the client is shared.
            requestMessage.Headers.Add("x-user-token", API.Current.UserToken);


            HttpResponseMessage responseMessage = null;

            try
            {
                // These ServicePointManager settings are process-wide and are set again before
                // every send.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 20;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object x, X509Certificate y, X509Chain z, SslPolicyErrors t)
                {
                    // A certificate is accepted only when there are no SSL policy errors.
                    return t == SslPolicyErrors.None;
                };
                ServicePointManager.Expect100Continue = true;
                // ResponseContentRead buffers the whole body before returning, within the
                // 15-second client timeout.
                responseMessage = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken);
            }
            catch (Exception er)
            {
                ajaxResponse.error = 1;
                ajaxResponse.message = "Не удалось установить соединение! Для выполнения текущей операции необходимо иметь доступ к сети интернет.";

                // For an exception with this HResult the message is cleared, and if the token was
                // cancelled the exception goes to the caller instead of returning. Otherwise the
                // caller gets a null message and REQUEST reports "ошибка".
                if (er.HResult == -2146233029) { ajaxResponse.message = null; cancellationToken.ThrowIfCancellationRequested(); }

                return ajaxResponse;
            }

            try
            {
                // EnsureSuccessStatusCode throws for non-2xx codes, which the catch handles; a 2xx
                // other than 200 (e.g. 204) fails here. Both give the same connection message.
                if (responseMessage.EnsureSuccessStatusCode().StatusCode != HttpStatusCode.OK)
                {
                    ajaxResponse.error = 1;
                    ajaxResponse.message = "Не удалось установить соединение! Для выполнения текущей операции необходимо иметь доступ к сети интернет.";
                    return ajaxResponse;
                }
            }
            catch (Exception )
            {
                ajaxResponse.error = 1;
                ajaxResponse.message = "Не удалось установить соединение! Для выполнения текущей операции необходимо иметь доступ к сети интернет.";
                return ajaxResponse;
            }

            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            try
            {
                // Replaces the prepared response, so error, message and data come from the
                // server's JSON.
                ajaxResponse = JsonConvert.DeserializeObject<AjaxResponse>(responseString);
            }
            catch (JsonException er)
            {
                ajaxResponse.error = 1;
                ajaxResponse.message = er.Message;
                return ajaxResponse;
            }

            return ajaxResponse;
        }
        /// <summary>
        /// No form fields and no cache.
        /// </summary>
        public static async Task<string> REQUEST<T>(string uriPath, Action<T, bool, string> callback)
        {
            return await REQUEST<T>(uriPath, new Dictionary<string, string>(), callback, false);
        }

        public static async Task<string> REQUEST<T>(string api, object content, Action<T, bool, string> work, bool cash = false, bool needAuth = false, bool isExecOnMain = false)
        {
            // With needAuth, the call is skipped when there is no real office or the token is
            // missing or starts with "wait". It then returns null, the same value as success.
            if (needAuth && (API.Current == null || API.Current.IsDefault || string.IsNullOrWhiteSpace(API.Current.UserToken) || API.Current.UserToken.StartsWith("wait"))) return null;
            // With isExecOnMain the callback is queued on the UI thread, so exceptions it throws
            // are no longer caught by the try blocks in the core overload.
            Action<T, bool, string> callback = isExecOnMain ? (x, y, z) => Device.BeginInvokeOnMainThread(() => work(x, y, z)) : work;
            return await REQUEST<T>(api, content, callback, cash, CancellationToken.None);
        }

        /// <summary>
        /// Core flow: build form fields, optionally call back with cached data, request, cache the
        /// new data, deserialize to T, and call back again. Returns null on success or an error
        /// message.
        /// </summary>
        public static async Task<string> REQUEST<T>(string uriPath, object data, Action<T, bool, string> callback, bool cache, CancellationToken cancellationToken)
        {
            // A Dictionary<string, string> is passed through as is. Any other object has its
            // public properties read by reflection: new { Token = "abc" } becomes Token=abc, and
            // null values stay null.
            var dict = data as Dictionary<string, string>;

            if (dict == null)
            {
                dict = new Dictionary<string, string>();
                foreach (var prop in data.GetType().GetProperties())
                {
                    string value = null;
                    if (prop.GetValue(data) != null) value = prop.GetValue(data).ToString();

                    dict.Add(prop.Name, value);
                }

            }


            if (API.Current == null) return ("не выбрано отделение!");

            // Identical path and fields on the same host share one cache entry, e.g.
            // DEFAULT_HOST_Model_{"Method":"x"} for the default office.
            var key = $"{(API.Current.IsDefault ? "DEFAULT_HOST" : API.Current.Host)}_{uriPath}_{JsonConvert.SerializeObject(dict)}";

            DATABASE.ResponseData DATABASE_ResponseData = null;
            if (cache)
            {
                DATABASE_ResponseData = await DATABASE.ResponseData.Context.Repository.GetItemAsync(key);

                T dataValue = default(T);
                if (DATABASE_ResponseData != null)
                {
                    try
                    {
                        dataValue = JsonConvert.DeserializeObject<T>(DATABASE_ResponseData.Value);
                    }
                    catch (Exception er)
                    {
                        // A cache entry that cannot be read is deleted and the user is asked to
                        // retry; no network request is made this time.
                        await DATABASE.ResponseData.Context.Repository.DeleteItemAsync(key);
                        Views.Common.Methods.ErrorAction("Ошибка обработки запроса, программа попыталась исправить проблему.Повторите действие.");
                        return er.Message;
                    }


                    try
                    {
                        // The cached value is delivered with the flag true, before the network
                        // reply arrives.
                        callback(dataValue, true, key);
                    }
                    catch (Exception er)
                    {
                        return er.Message;
                    }
                }
            }

            var ajaxResponse = await Request(uriPath, dict, cancellationToken, false);

            if (ajaxResponse.error == 0)
            {
                if (cache)
                {
                    try
                    {
                        // Raw data is cached before conversion to T, so later reads deserialize
                        // the same JSON the server sent.
                        await DATABASE.ResponseData.Context.Repository.SaveItemAsync(new DATABASE.ResponseData()
                        {
                            Key = key,
                            Value = JsonConvert.SerializeObject(ajaxResponse.data)
                        });
                    }
                    catch (Exception er)
                    {
                        return er.Message;
                    }
                }

                T dataValueNew = default(T);

                try
                {
                    // Null data makes ToString throw, and that exception's message is returned.
                    dataValueNew = JsonConvert.DeserializeObject<T>(ajaxResponse.data.ToString());
                }
                catch (Exception er)
                {
                    return er.Message;
                }
                try
                {
                    if (!cache) callback(dataValueNew, false, key);
                    else
                    {
                        // After a cached callback, the fresh value is delivered only if its JSON
                        // text differs. With caching a callback runs at most twice, with no cache
                        // hit once, and if nothing changed only the cached one runs.
                        if (DATABASE_ResponseData == null || JsonConvert.SerializeObject(ajaxResponse.data) != DATABASE_ResponseData.Value) callback(dataValueNew, false, key);
                    }
                }
                catch (Exception er)
                {
                    return er.Message;
                }


                return null;
            }

            // Server error codes trigger side effects before the message is returned.
            await ErrorServerCodeHandler(ajaxResponse);

            return ajaxResponse.message == null ? "ошибка" : ajaxResponse.message;
        }

        /// <summary>
        /// Fire-and-send variant: reply data is ignored, null means error 0, otherwise the server
        /// message or "ошибка".
        /// </summary>
        public static async Task<string> REQUEST(string uriPath, object data)
        {
            var dict = data as Dictionary<string, string>;

            if (dict == null)
            {
                dict = new Dictionary<string, string>();
                foreach (var prop in data.GetType().GetProperties())
                {
                    string value = null;
                    if (prop.GetValue(data) != null) value = prop.GetValue(data).ToString();

                    dict.Add(prop.Name, value);
                }

            }
             

            if (API.Current == null) return ("не выбрано отделение!");

            var ajaxResponse = await Request(uriPath, dict);

            if (ajaxResponse.error == 0)
            {
                return null;
            }

            await ErrorServerCodeHandler(ajaxResponse);

            return ajaxResponse.message == null ? "ошибка" : ajaxResponse.message;
        }

        /// <summary>
        /// Handles 80 and 81 (ban popup), 401 (token reset and return to office selection) and 1000
        /// (redirect). Other codes do nothing here.
        /// </summary>
        private static async Task ErrorServerCodeHandler(AjaxResponse ajaxResponse)
        {
            if (ajaxResponse == null) return;

            switch (ajaxResponse.error)
            {
                case 80: // UUID BANNED
                    // A banner already on screen is not stacked again.
                    if (Views.Common.BannerPage.Instance != null) return;
                    await actionBanned(0, null);
                    return;

                case 81: // Full BANNED
                    if (Views.Common.BannerPage.Instance != null) return;
                    // For this code, data holds the redirect passed to the banner.
                    await actionBanned(0, ajaxResponse.data.ToString());
                    return;

                case 401: //Токен просрочен
                    // AuthStateCurrent comes from the static import of the registration HomePage;
                    // the token reset is skipped while it is in Wait.
                    if (AuthStateCurrent != AuthState.Wait)
                    {
                        await API.TokenReset();
                    }

                    // Cached responses are cleared so no data from the expired session is served
                    // from the cache.
                    await DATABASE.ResponseData.Context.Repository.CleanAsync();

                    // Marshalled to the UI thread because this handler can run on a background
                    // continuation.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new NavigationPage(new Views.OfficeSelection.LocationPage());
                    });

                    return;
                case 1000: //Редирект
                    // For this code the message field holds the target URL.
                    await Views.Common.Methods.RedirectURL(ajaxResponse.message);
                    return;
            }

            // Builds a banner with the server message, gives its labels medium font through an
            // implicit style, and pushes it as an animated popup.
            Task actionBanned(int timeout, string redirect)
            {
                var b = new Views.Common.BannerPage("logo.png", ajaxResponse.message, 0, redirect);
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = "Medium" });
                b.Resources.Add(style);

                return Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(b, true);
            }
        }
    }
}
