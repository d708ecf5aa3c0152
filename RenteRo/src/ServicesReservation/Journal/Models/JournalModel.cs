/*
 * Data model for one journal entry, filled from JSON. It also serves as an order item by
 * projecting fields of its nested nomenclature and employee.
 */
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using static RenteRo.Views.Store.Methods;
using Newtonsoft.Json;
using System;

namespace RenteRo.Views.ServicesReservation.Journal.Models
{
    [JsonObject]
    public class JournalModel : IItem, IOrderItem
    {
        long IItem.Id { get => Id; }
        public long Id { get; set; }
        public string Type { get; set; }
        public string SyncKey { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public int PaidStatus { get; set; }
        public int? NTAId { get; set; }
        public string RelationType { get; set; }
        public EmployeeModel Employee { get; set; }
        public NomenclatureModel Nomenclature { get; set; }
        public ServicesReservation.Models.Rating Rating { get; set; }
        public string Departament { get; set; }


        #region IOrderItem
        /// <summary>
        /// These members read Nomenclature without a null check, so it must be set before the entry
        /// is used as an IOrderItem. Employee may be missing, which gives a null EmployeeId.
        /// </summary>
        int IOrderItem.NomenclatureId { get => Nomenclature.Id; }
        string IOrderItem.NomenclatureType { get => Nomenclature.Type; }
        decimal IOrderItem.Price { get => Nomenclature.Price; }
        int? IOrderItem.EmployeeId { get => Employee?.Id; }
        string IOrderItem.RelationType { get => RelationType; }
        /// <summary>
        /// The relation identifier is the entry's own Id.
        /// </summary>
        long IOrderItem.RelationId { get => Id; }
        string IOrderItem.Name { get => Nomenclature.Name; }
        string IOrderItem.IMG { get => Nomenclature.IMG; }
        #endregion
    }
}
