using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;

namespace RenteRo.Views.ServicesReservation
{
    public class Router
    {
        /// <summary>
        /// Модель служащего, выбранного для записи 
        /// </summary>
        public static EmployeeModel EmployeeModel { get; set; }
        /// <summary>
        /// Модель номенклатуры, выбранной для записи 
        /// </summary>
        public static NomenclatureModel NomenclatureModel { get; set; }

        public static void Reset()
        {
            EmployeeModel = null;
            NomenclatureModel = null;
        }
    }
}
