/*
 * Holds the selection page data: an alert, a title, a list of item view models and the
 * departments, plus property dictionaries for the date and department pickers, their labels and
 * the stack.
 */
using System;
using System.Collections.Generic;
using RenteRo.Views.Common.Controls;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Departaments.Models;

namespace RenteRo.Views.VisitReservation.Models
{
    public class SelectedPageModel
    {
        /// <summary>
        /// Extends TextItemImage with a date, a numeric department id and an enabled flag.
        /// </summary>
        public class Item : TextItemImage
        {
            public DateTime Date { get; set; }
            public int DepartamentId { get; set; }
            public bool Enabled { get; set; }
        }

        public Alert Alert { get; set; }
        public string Title { get; set; }
        public List<UniversalItemView.Model> UniversalItemViews { get; set; }
        public List<DepartamentModel> Departaments { get; set; }
        public Dictionary<string, string> DatePickerProperties { get; set; }
        public Dictionary<string, string> DepartamentPickerProperties { get; set; }
        public Dictionary<string, string> DatePickerLabelProperties { get; set; }
        public Dictionary<string, string> DepartamentLabelProperties { get; set; }
        public Dictionary<string, string> StackProperties { get; set; }
    }
}
