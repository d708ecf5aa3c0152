/*
 * Defines the data that a reservation popup binds to. It covers id, type, image, title, rating, an
 * observable full description and a read-only order item, plus PropertyChanged so bindings update
 * when values change.
 */
using RenteRo.Views.Common.Models;
using static RenteRo.Views.Store.Methods;
using RenteRo.Views.ServicesReservation.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RenteRo.Views.ServicesReservation.Popup
{
    public interface IPopupInfo
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string IMG { get; set; }
        public string Title { get; set; }
        public Rating Rating { get; set; }
        public ObservableCollection<TextItem> DescriptionFull { get; set; }
        public IOrderItem OrderItem { get; }
        event PropertyChangedEventHandler PropertyChanged;

    }
}
