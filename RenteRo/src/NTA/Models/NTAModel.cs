/*
 * Holds a rated item shown through popups, with its id, type, image, title, rating and description
 * lines, and can be serialised with Newtonsoft.Json. Only Rating, and any member written through
 * SetProperty, tells bound views that it changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.ServicesReservation.Popup;


namespace RenteRo.Views.NTA.Models
{
    [JsonObject]
    public class NTAModel :  IPopupInfo, INotifyPropertyChanged
    {

        private Rating _Rating;
        public int Id { get; set; }
        public string Type { get; set; }

        public string IMG { get; set; }

        public string Title { get; set; }

        public Rating Rating
        {
            get { return _Rating; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged,
                // unlike SetProperty.
                _Rating = value;
                OnPropertyChanged(nameof(Rating));
            }
        }

        public ObservableCollection<TextItem> DescriptionFull { get; set; }



        Store.Methods.IOrderItem IPopupInfo.OrderItem { get; }




        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // An equal value leaves the field untouched, skips onChanged, raises nothing and
            // returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // onChanged runs after the field is stored and before listeners hear of the change.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate if a listener unsubscribes in between.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
