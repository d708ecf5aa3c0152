using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Newtonsoft.Json;
using static RenteRo.Views.Store.Methods;

namespace RenteRo.Views.ServicesReservation.Employee.Models
{
    [JsonObject]
    public class EmployeeModel : IItem, IPopupInfo, INotifyPropertyChanged
    {
        long IItem.Id { get => Id; }
        public int Id { get; set; }
        public string SyncKey { get; set; }
        public string FIO { get; set; }
        public string IMG { get; set; }
        public string Type { get; set; }
        public ObservableCollection<TextItem> DescriptionFull { get; set; }

        Rating _Rating;
        public Rating Rating { get { return _Rating; } set { _Rating = value; OnPropertyChanged(); } }

        [JsonIgnore] public string Title { get => FIO; set { } }
        IOrderItem IPopupInfo.OrderItem { get => null; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
