/*
 * Plain region record with a numeric id, a name and a description.
 */
namespace RenteRo.Views.OfficeSelection.Models
{
    public class RegionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
