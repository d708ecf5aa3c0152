/*
 * Describes the JSON payload for the history list: a title, the items, filter and sort option
 * names and an optional action sheet. Each Item exposes its Id through IItem so the list can be
 * handled as IItem values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.Common.Static;
using System;
using System.Runtime.CompilerServices;
using RenteRo.Views.Common;
using FFImageLoading.Forms;

namespace RenteRo.Views.NTA.History.Models
{
    [JsonObject]
    public class BrowserHistoryModel
    {
        public class Item : INotifyPropertyChanged, IItem
        {
            private Rating _Rating;

            /// <summary>
            /// The explicit implementation returns the public Id, so both views of the item always
            /// agree.
            /// </summary>
            long IItem.Id { get { return Id; } }
            public long Id { get; set; }
            public string Name { get; set; }
            public string Price { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// Only Rating raises PropertyChanged on set; the other properties change without
            /// notification.
            /// </summary>
            public Rating Rating { get { return _Rating; } set { _Rating = value; OnPropertyChanged("Rating"); } }
            public string SyncKey { get; set; }
            public bool IsEmpty { get; set; }

            /// <summary>
            /// Returns false and raises nothing when the value equals the current one under
            /// EqualityComparer&lt;T&gt;.Default; otherwise it assigns, runs onChanged, then
            /// notifies with the caller's property name.
            /// </summary>
            protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
            {
                if (EqualityComparer<T>.Default.Equals(backingStore, value))
                    return false;

                backingStore = value;
                onChanged?.Invoke();
                OnPropertyChanged(propertyName);
                return true;
            }

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // Reads the event into a local once, so the null check and the invoke use the same
                // delegate.
                var changed = PropertyChanged;
                if (changed == null)
                    return;

                changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }


        public string Title { get; set; }
        public ObservableCollection<Item> Items { get; set; }
        public List<string> Filters { get; set; }
        public List<string> Sort { get; set; }
        public Common.Models.DisplayActionSheet DefaultDisplayActionSheet { get; set; }
    }
}
