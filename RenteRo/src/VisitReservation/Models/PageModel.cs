/*
 * Holds the reservation page data: a title, an alert, top and bottom stacks, the reservation
 * items, the departments, a property dictionary and a cache flag.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Departaments.Models;

namespace RenteRo.Views.VisitReservation.Models
{
    public class PageModel
    {
        public class Item : UniversalItemStack
        {
            /// <summary>
            /// UNKNOW is 0, so an item whose type is never set defaults to it; the list view
            /// reloads the page only for VisitReservation.
            /// </summary>
            public enum ReservationTypes { UNKNOW = 0, VisitReservation, RoomScheduleReservation, OnlineReservation }

            public long Id { get; set; }
            public ReservationTypes ReservationType { get; set; }
            public DateTime Date { get; set; }
            public DepartamentModel Departament { get; set; }
        }

        public string Title { get; set; }
        public Alert Alert { get; set; }
        public List<UniversalItemStack> StackTop { get; set; }
        public List<UniversalItemStack> StackBottom { get; set; }
        public List<PageModel.Item> Items { get; set; }
        public List<DepartamentModel> Departaments { get; set; }
        public Dictionary<string, string> StackProperties { get; set; }
        public bool SelectionPageCache { get; set; }
    }
}
