/*
 * JSON shape of one department: id, name, icon, and string-keyed property maps for its icon and
 * its label.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenteRo.Views.ServicesReservation.Departaments.Models
{
    [JsonObject]
    public class DepartamentModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public Dictionary<string, string> IconProperties { get; set; }
        public Dictionary<string, string> LabelProperties { get; set; }
    }
}
