/*
 * Holds the data that list rows and info popups share for one item: an int Id, which IItem reads
 * widened to long, plus image, type, full description and a Rating. Only replacing Rating raises
 * PropertyChanged. Each subclass decides what Title returns, and Title is not serialized to JSON.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Newtonsoft.Json;
using static RenteRo.Views.Store.Methods;

namespace RenteRo.Views.ServicesReservation.Models
{
    // What a specialist and a service share: the list row's key and the info card with its rating.
    [JsonObject]
    public abstract class CardModel : IItem, IPopupInfo, INotifyPropertyChanged
    {
        long IItem.Id { get => Id; }
        public int Id { get; set; }
        public string SyncKey { get; set; }
        public string IMG { get; set; }
        public string Type { get; set; }
        public ObservableCollection<TextItem> DescriptionFull { get; set; }

        Rating _Rating;
        public Rating Rating { get { return _Rating; } set { _Rating = value; OnPropertyChanged(); } }

        [JsonIgnore] public abstract string Title { get; set; }
        /// <summary>
        /// For every card the popup's OrderItem is always null.
        /// </summary>
        IOrderItem IPopupInfo.OrderItem { get => null; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
