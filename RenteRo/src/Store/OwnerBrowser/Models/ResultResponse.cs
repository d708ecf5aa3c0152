/*
 * Holds the JSON result that carries people information for a price-list item.
 */
using RenteRo.Views.Store.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.Store.OwnerBrowser.Models
{
    [JsonObject]
    public class ResultResponse
    {
        public string Description { get; set; }
        public PriceListItem.PeopleInformation PeopleInformation { get; set; }
        /// <summary>
        /// Stays at 1, a nonzero value, when the field is absent.
        /// </summary>
        public int Error { get; set; } = 1;
    }
}
