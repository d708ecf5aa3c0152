/*
 * Static palette: Blue is parsed from a hex string on every read, while Red and Gray return the
 * built-in Xamarin.Forms colors.
 */
using Xamarin.Forms;

namespace RenteRo.Views.Common.Static
{
    public class Colors
    {
        public static Color Blue
        {
            get { return Color.FromHex("#42a5f5"); }
        }

        public static Color Red
        {
            get { return Color.Red; }
        }

        public static Color Gray
        {
            get { return Color.Gray; }
        }
    }
}
