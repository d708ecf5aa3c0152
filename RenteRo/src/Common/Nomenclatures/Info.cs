/*
 * Declares a private enum of five item kinds, visible only inside Info.
 */
using Xamarin.Forms;

namespace RenteRo.Views.Common.Nomenclatures
{
    public class Info
    {
        private enum Types { abonement, servicestack, serviceonly, certificate, goods }
    }
}
