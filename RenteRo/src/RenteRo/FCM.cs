/*
 * Registers the device's Firebase messaging token with the server once per office. The last token
 * the server accepted is cached as JSON in DATABASE.APIData under "{office id}FCMToken", and the
 * request is skipped while the current token matches it. Clean deletes that entry and triggers
 * registration again.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using static RenteRo.DATABASE;

namespace RenteRo
{
    public class FCM
    {
        /// <summary>
        /// Flow: require a real office, read the platform token, compare with the cached entry, and
        /// only then call the server.
        /// </summary>
        public static async void UpdateDeviceToken()
        {
            if (API.Current == null || API.Current.IsDefault) { return; }

            string token = await DependencyService.Get<IDEVICE>().FirebaseInstanceId_Instance_Token();
            
            if (string.IsNullOrWhiteSpace(token)) { return; }

            // The key includes the office id, so switching offices triggers a new registration
            // even for the same token.
            string key = $"{API.Current.Id}FCMToken";

            string dataStorage = (await APIData.Context.Repository.GetItemAsync(key))?.Value;

            FCMToken model = null;

            if (!string.IsNullOrWhiteSpace(dataStorage)) { model = JsonConvert.DeserializeObject<FCMToken>(dataStorage); }

            // The request is skipped only when the same token was already confirmed; a changed
            // token or an unconfirmed entry is sent again.
            if (model != null && model.Token == token && model.Success == true) { return; }
            
            // The first callback argument is the server's bool result; only true is cached, so a
            // failed or rejected call is retried on the next UpdateDeviceToken.
            await HTTP.REQUEST<bool>("FCMUpdateDeviceToken", new { Token = token }, async (success, c, k) =>
            {
                if (success == true)
                {
                    await APIData.Context.Repository.SaveItemAsync(new APIData()
                    {
                        Key = key,
                        Value = JsonConvert.SerializeObject(new FCMToken()
                        {
                            DateCreate = DateTime.Now,
                            Token = token,
                            Success = true
                        })
                    });
                }
            }, false);
        }

        /// <summary>
        /// Waits for the delete to finish before re-registering, so the check above finds no cached
        /// token and the request is sent.
        /// </summary>
        public static void Clean()
        {
            _ = APIData.Context.Repository.DeleteItemAsync($"{API.Current?.Id}FCMToken").Result;
            UpdateDeviceToken();
        }

        /// <summary>
        /// Shape of the JSON stored under the per-office key.
        /// </summary>
        class FCMToken
        {
            public DateTime DateCreate { get; set; }
            public string Token { get; set; }
            public bool Success { get; set; }
        }
    }
}
