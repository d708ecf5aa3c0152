using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Newtonsoft.Json;
using static RenteRo.Views.Store.Methods;

namespace RenteRo.Views.ServicesReservation.Nomenclature.Models
{
    [JsonObject]
    public class NomenclatureModel : IItem, IPopupInfo, INotifyPropertyChanged
    {
        long IItem.Id { get => Id; }
        public int Id { get; set; }
        public string SyncKey { get; set; }
        public string Name { get; set; }
        public string IMG { get; set; }
        public string Type { get; set; }
        public decimal Price { get; set; }
        public string PriceString { get; set; }
        public int SessionTime { get; set; }
        public ObservableCollection<TextItem> DescriptionFull { get; set; }

        Rating _Rating;
        public Rating Rating { get { return _Rating; } set { _Rating = value; OnPropertyChanged(); } }

        [JsonIgnore] public string Title { get => Name; set { } }
        IOrderItem IPopupInfo.OrderItem { get => null; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
