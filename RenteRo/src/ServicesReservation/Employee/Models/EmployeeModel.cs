/*
 * An employee card whose Title always reads FIO. Setting Title does nothing, and Title is left out
 * of JSON.
 */
using RenteRo.Views.ServicesReservation.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.ServicesReservation.Employee.Models
{
    public class EmployeeModel : CardModel
    {
        public string FIO { get; set; }

        [JsonIgnore] public override string Title { get => FIO; set { } }
    }
}
