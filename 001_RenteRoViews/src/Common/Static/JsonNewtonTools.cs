using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Static
{
    public class JsonNewtonTools
    {
    }
}
