/*
 * Plain city record holding an integer Region alongside its id, name and description.
 */
namespace RenteRo.Views.OfficeSelection.Models
{
    public class CityModel
    {
        public int Id { get; set; }
        public int Region { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
