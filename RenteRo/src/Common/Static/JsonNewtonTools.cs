/*
 * Parses an object's ToString text as JSON into T and returns default for null; ConvertToArray
 * makes the same call.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Static
{
    public class JsonNewtonTools
    {
        public static T ConvertToObject<T>(object obj) => obj == null ? default : JsonConvert.DeserializeObject<T>(obj.ToString());

        public static T ConvertToArray<T>(object obj) => ConvertToObject<T>(obj);
    }
}
