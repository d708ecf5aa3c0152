/*
 * Builds an action sheet whose option buttons are the keys of the Redirect map, each opening its
 * mapped link through Methods.RedirectURL. Show returns false and shows nothing only when there is
 * no title and no map. Otherwise it requests the sheet and returns true at once, without waiting
 * for a choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenteRo.Views.Common.Static;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    public class DisplayActionSheet
    {
        // Заголовок диалога
        public string Title { get; set; }

        // Текст кнопки Cancel
        public string Cancel { get; set; }

        // Текст кнопки Destruction
        public string Destruction { get; set; }

        // Кнопки с значениями переходов
        public Dictionary<string, string> Redirect { get; set; }


        // Вывод диалога
        public bool Show(Page page)
        {
            page = page == null ? Application.Current.MainPage : page;

            if (string.IsNullOrWhiteSpace(Title) && Redirect == null)
            {
                return false;
            }

            Methods.DisplayActionSheet(page, Title, Cancel, Destruction, async f =>
            {
                // A chosen label that is not a Redirect key, such as the cancel button text, opens
                // nothing.
                if (Redirect?.ContainsKey(f) == true)
                {
                    await Methods.RedirectURL(Redirect[f]);
                }
            }, (Redirect ?? new Dictionary<string, string>()).Select(x => x.Key).ToArray());

            return true;
        }
    }
}
