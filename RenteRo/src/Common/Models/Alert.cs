/*
 * Models a server-supplied dialog. Show displays Description as the title, Text as the message and
 * ButtonText on the given page, falling back to the app's main page for null. Once the user
 * dismisses it, Show opens the Redirect link if one is set.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    [JsonObject]
    public class Alert
    {
        // Текст описания
        public string Description { get; set; }

        // Текст диалогового окна
        public string Text { get; set; }

        // Текст кнопки
        public string ButtonText { get; set; } = "OK";

        // Ссылка на переход
        public string Redirect { get; set; }


        // Вывод диалогового окна
        public async Task Show(Page page)
        {
            page = page == null ? Application.Current.MainPage : page;

            await page.DisplayAlert(Description, Text, ButtonText);

            // A null or whitespace Redirect just closes the dialog without navigating.
            if (!string.IsNullOrWhiteSpace(Redirect))
            {
                await Methods.RedirectURL(Redirect);
            }
        }
    }
}
