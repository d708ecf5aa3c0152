/*
 * Describes one priced catalog entry, filled from JSON with opt-in serialization, and exposes it
 * to a popup, to an order and to item lists through explicit interface members. Those members map
 * onto the JSON fields: the popup Id and item Id come from NomenclatureId, and the popup title
 * comes from Name. Writes through them are ignored. Display flags for discount and bonus are
 * computed from the numeric fields, and the shared PropertyChanged event is raised when Rating is
 * assigned.
 */
using static RenteRo.Views.Store.Methods;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.ServicesReservation.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static RenteRo.Views.Common.Models.Link;

namespace RenteRo.Views.Store.Models {
    [JsonObject(MemberSerialization.OptIn)]
    public class PriceListItem : INotifyPropertyChanged, IPopupInfo, IOrderItem, IItem {
        //Cправочник Услуга
        public enum ParameterKey { Relation, Characteristic }

        [JsonProperty]
        public bool CardEnabled { get; set; }
        [JsonProperty]
        public long MobileAppOrderItemsId { get; set; } //Добавленный заказ

        /// <summary>
        /// The setter discards writes, so the popup cannot change the catalog id.
        /// </summary>
        int IPopupInfo.Id { get => NomenclatureId; set { } }

        //Id Справочника
        [JsonProperty]
        public int NomenclatureId { get; set; }

        //Провайдер
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class PeopleInformation {
            [JsonProperty]
            public ContragentTypes ContragentType { get; set; }
            [JsonProperty]
            public int Id { get; set; }
            [JsonProperty]
            public string FIO { get; set; }
            public enum ContragentTypes { clients, employees }
        }
        [JsonProperty]
        public PeopleInformation Contragent { get; set; }

        //Работник
        [JsonProperty]
        public PeopleInformation Employee { get; set; }

        [JsonProperty]
        public string OwnerIconSet { get; set; }

        [JsonProperty]
        public string OwnerIconDrop { get; set; }

        //Название номенклатуры
        [JsonProperty]
        public string Name { get; set; }

        //Название свойств (словарь переводов)
        [JsonProperty]
        public Dictionary<string, string> LabelNameProperties { get; set; }

        //Вид справочника (Catallog)
        [JsonProperty]
        public string Type { get; set; }

        //Тип справочника
        [JsonProperty]
        public string NomenclatureType { get; set; }
        /// <summary>
        /// When the JSON has no Parameters field, this stays an empty dictionary.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, List<TextItemImage>> Parameters { get; set; } = new Dictionary<string, List<TextItemImage>>();

        //Иконка
        [JsonProperty]
        public string IMG { get; set; }

        //Группа услугазаголовок-таблица
        [JsonProperty]
        public Dictionary<string, List<Link>> Accordions { get; set; }

        /// <summary>
        /// A popup gets an order item only when CardEnabled is true; otherwise it receives null.
        /// </summary>
        IOrderItem IPopupInfo.OrderItem => CardEnabled ? this : null;

        //Цена
        [JsonProperty]
        public decimal Price { get; set; }

        //Цена
        [JsonProperty]
        public string PriceString { get; set; }

        //Размер скидки
        [JsonProperty]
        public decimal Discount { get; set; }

        //Размер бонуса
        [JsonProperty]
        public decimal Bonus { get; set; }

        /// <summary>
        /// Any positive bonus shows, even 0.01.
        /// </summary>
        public bool BonusIsVisible => Bonus > 0;

        //Изображение скидки
        [JsonProperty]
        public string DiscountIcon { get; set; }

        /// <summary>
        /// Math.Round uses banker's rounding by default. A discount of 0.4 or 0.5 rounds to 0 and
        /// stays hidden, while 0.6 rounds to 1 and 1.5 rounds to 2, so both of those show.
        /// </summary>
        public bool DiscountIsVisible => Math.Round(Discount) > 0;

        //Рейтинг
        Rating _Rating;
        [JsonProperty]
        public Rating Rating {
            get { return _Rating; }
            // Raises PropertyChanged on every assignment, even when the same rating is set again.
            set
            {
                _Rating = value;
                OnPropertyChanged();
            }
        }

        //Раскрытие/закрытие параметров
        //Не в Json! При парсинге ставится по умолчанию false, чтобы в любом заказе- все параметры были закрыты
        public bool IsCollapsParameters { get; set; }

        #region IGroupAccess
        [JsonProperty]
        public string SyncKey { get; set; } //Реализуется сущностями. В сущностях опубликован!
        #endregion

        #region IPopup, ToMOdel
        string IPopupInfo.Title { get => Name; set { } }
        /// <summary>
        /// Null when no employee is attached.
        /// </summary>
        int? IOrderItem.EmployeeId => Employee?.Id;

        /// <summary>
        /// The order item carries no relation: the type is always null and the id always 0.
        /// </summary>
        string IOrderItem.RelationType { get { return null; } }
        long IOrderItem.RelationId { get { return 0; } }
        long IItem.Id => NomenclatureId;
        ObservableCollection<TextItem> _DescriptionFull;
        /// <summary>
        /// Built on first read as a title row with an empty value and a PRICE row taken from
        /// PriceString. A null or empty collection is rebuilt on every read, so assigning an empty
        /// one has no lasting effect. A non-empty one is kept, and later changes to Name or
        /// PriceString do not show in it.
        /// </summary>
        public ObservableCollection<TextItem> DescriptionFull {
            get {
                if (_DescriptionFull == null || _DescriptionFull.Count() == 0) {
                    _DescriptionFull = new ObservableCollection<TextItem>();
                    _DescriptionFull.Add(new TextItem { Name = this.Name, Value = string.Empty });
                    _DescriptionFull.Add(new TextItem { Name = "PRICE", Value = this.PriceString });
                }
                return _DescriptionFull;
            }
            set { _DescriptionFull = value; }
        }

        /// <summary>
        /// Forwards popup subscriptions to the public PropertyChanged event, so the popup sees the
        /// same notifications as other bindings.
        /// </summary>
        event PropertyChangedEventHandler IPopupInfo.PropertyChanged {
            add => PropertyChanged += value;
            remove => PropertyChanged -= value;
        }
        #endregion

        /// <summary>
        /// Returns false without notifying when the default comparer finds the values equal;
        /// otherwise stores the value, runs onChanged, then raises PropertyChanged with the
        /// caller's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            System.Action onChanged = null)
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

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // leaving a null handler to invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
