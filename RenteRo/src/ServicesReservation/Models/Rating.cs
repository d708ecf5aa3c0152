/*
 * Holds the rating shown with a card: the average Rate, Count, a nullable Last and Rel. These are
 * plain auto-properties, so PropertyChanged fires only when a caller invokes OnPropertyChanged
 * itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace RenteRo.Views.ServicesReservation.Models
{
    [JsonObject]
    public class Rating : INotifyPropertyChanged
    {
        public decimal Rate { get; set; }
        public int Count { get; set; }
        public int? Last { get; set; }
        public string Rel { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
