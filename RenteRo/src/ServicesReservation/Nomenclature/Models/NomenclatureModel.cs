/*
 * A priced card item whose Title always reads Name. Writes to Title are ignored, so set Name
 * instead.
 */
using RenteRo.Views.ServicesReservation.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.ServicesReservation.Nomenclature.Models
{
    public class NomenclatureModel : CardModel
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string PriceString { get; set; }
        public int SessionTime { get; set; }

        [JsonIgnore] public override string Title { get => Name; set { } }
    }
}
