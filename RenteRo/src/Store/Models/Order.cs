/*
 * Describes a shop order exchanged as JSON with opt-in serialization, plus a nested header that
 * exposes the item count and total to bound views. HeaderModel copies its starting values from the
 * order once, in its constructor. After that it changes only when Count or Amount are assigned,
 * and each assignment raises PropertyChanged so bindings refresh.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenteRo.Views.Store.Models {
    [JsonObject(MemberSerialization.OptIn)]
    public class Order {
        //Подпись о возможности бронирования
        public enum SubmitTypes {
            Reserve,
            Buy}
        [JsonProperty]
        public long Id { get; set; }
        [JsonProperty]
        public decimal Amount { get; set; }
        [JsonProperty]
        public string Description { get; set; }
        [JsonProperty]
        public SubmitTypes SubmitType { get; set; }
        [JsonProperty]
        public string IconSubmit { get; set; }
        [JsonProperty]
        public string TextSubmitButton { get; set; }
        [JsonProperty]
        public string IconShoppingCard { get; set; }
        [JsonProperty]
        public string IconRecycleBin { get; set; }
        [JsonProperty]
        public string IconSuccess { get; set; }
        [JsonProperty] public HeaderModel Header { get; set; }


        /// <summary>
        /// Starts as an empty list, so HeaderModel counts zero items for a new order.
        /// </summary>
        [JsonProperty]
        public List<PriceListItem> Items { get; set; } = new List<PriceListItem>();

        public class HeaderModel : INotifyPropertyChanged {
            /// <summary>
            /// Later changes to the order's Items or Amount do not reach the header by themselves.
            /// The order and its Items must be non-null.
            /// </summary>
            public HeaderModel(Order order)
            {
                Count = order.Items.Count();
                Amount = order.Amount;
                
            }
            int _Count { get; set; }
            public int Count {
                get { return _Count; }
                set
                {
                    _Count = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SubmitIsVisible));
                }
            }
            decimal _Amount { get; set; }
            public decimal Amount {
                get { return _Amount; }
                set
                {
                    _Amount = value;
                    // Also announces the two computed properties, because they have no setters of
                    // their own to notify bound views.
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(AmountString));
                    OnPropertyChanged(nameof(SubmitIsVisible));
                }
            }
            public string AmountString => Amount.F(2);
            /// <summary>
            /// For example, three items give Count 3 and show submit, while zero items hide it.
            /// </summary>
            public bool SubmitIsVisible => Count > 0;

            protected bool SetProperty<T>(ref T backingStore, T value,
                [CallerMemberName] string propertyName = "",
                System.Action onChanged = null)
            {
                // Values that the default comparer finds equal return false and raise nothing;
                // otherwise onChanged runs before the notification.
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
                // Copying the delegate first means an unsubscribe between the check and the call
                // cannot leave a null handler to invoke.
                var changed = PropertyChanged;
                if (changed == null) return;
                changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }

        
    }
}
