/*
 * Turns a server reply into UI feedback. Both ResultAsync overloads fall back to the app's main
 * page when page is null, show any action sheet, and then report Description as a toast, a custom
 * alert or a plain alert. The generic overload then returns Data deserialized as T unless Error is
 * nonzero, and the other overload follows Redirect instead.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    [JsonObject]
    public class ResultResponse
    {
        /// <summary>
        /// A nonzero value makes the generic ResultAsync return default(T) without reading Data.
        /// </summary>
        public int Error { get; set; }
        public string Description { get; set; }
        public object Data { get; set; }
        public bool IsToast { get; set; }
        public Alert Alert { get; set; }
        public string Redirect { get; set; }

        public DisplayActionSheet DisplayActionSheet { get; set; }

        /// <returns>Возвращает преобразованный ответ: Data. Если Error не 0 - значение по умолчанию, иначе значение в T</returns>
        public async Task<T> ResultAsync<T>(Page page)
        {
            page ??= Application.Current.MainPage;
            DisplayActionSheet?.Show(page);
            // A whitespace-only Description shows nothing, and IsToast takes precedence over
            // Alert.
            if (!string.IsNullOrWhiteSpace(Description))
            {
                if (IsToast)
                {
                    DEVICE.ToastLong(Description, page);
                }
                else if (this.Alert != null)
                {
                    await this.Alert.Show(page);
                }
                else
                {
                    await page.DisplayAlert(Description, string.Empty, "OK");
                }
            }
            if (Error != 0)
                return default(T);
            try
            {
                // Data is turned back into text through ToString before parsing, so it must render
                // as JSON. A null Data throws, and any exception yields default(T), for example 0
                // for int.
                return JsonConvert.DeserializeObject<T>(this.Data.ToString());
            }
            catch
            {
                return default(T);
            }
        }

        public async Task ResultAsync(Page page)
        {
            page ??= Application.Current.MainPage;
            DisplayActionSheet?.Show(page);
            if (!string.IsNullOrWhiteSpace(Description))
            {
                if (IsToast)
                {
                    DEVICE.ToastLong(Description, page);
                }
                else if (this.Alert != null)
                {
                    await this.Alert.Show(page);
                }
                else
                {
                    await page.DisplayAlert(Description, string.Empty, "OK");
                }
            }
            // This runs only after the message step has been awaited.
            if (!string.IsNullOrWhiteSpace(Redirect))
            {
                await Methods.RedirectURL(Redirect);
            }
        }
    }
}
