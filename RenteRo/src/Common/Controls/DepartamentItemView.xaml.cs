/*
 * Shows one department item whose icon and label settings come from a DepartamentModel binding
 * context. The constructor builds the view and adds a pointer animation to the icon. It then
 * applies the model's icon and label properties once, on the first binding context that is a
 * DepartamentModel.
 */
using RenteRo.Views.ServicesReservation.Departaments.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepartamentItemView : ContentView
    {
        public DepartamentItemView()
        {
            InitializeComponent();
            Common.Methods.PointerAnimation(image_Icon);

            // This flag is captured by the handler, so later binding context changes leave the
            // first model's settings in place.
            bool _propertiesIsSett = false;
            BindingContextChanged += (sen , ev) => {

                if (!_propertiesIsSett && BindingContext is DepartamentModel)
                {
                    _propertiesIsSett = true;

                    // Задаем свойство иконки
                    image_Icon.PropertySet((this.BindingContext as DepartamentModel)?.IconProperties);

                    // Задаем свойство текста
                    label_Name.PropertySet((this.BindingContext as DepartamentModel)?.LabelProperties);
                }
            };
        }
    }
}
