/*
 * Defines a nested data shape for Newtonsoft.Json serialization. It holds a current date, an
 * optional notification list and a list of week days. Each week day carries items that combine
 * room and schedule identifiers, a time span range, label dictionaries and optional nomenclature,
 * employee and rating objects.
 */
using System;
using System.Collections.Generic;
using RenteRo.Views.Notification.Models;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Models;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.ROOM.Models
{
    /// <summary>
    /// With JsonObject's default opt-out mode, every public property, including those of the nested
    /// classes, is written and read by name.
    /// </summary>
    [JsonObject]
    public class ScheduledModel
    {
        public DateTime DateCurrent { get; set; }
        public List<NotificationModel>? LastNotify { get; set; }
        /// <summary>
        /// No initializer is given, so WeekDays stays null until it is assigned or deserialized.
        /// </summary>
        public List<WeekDay> WeekDays { get; set; }

        [JsonObject]
        public class WeekDay
        {
            public string Name { get; set; }
            public int Sequence { get; set; }
            public int Index { get; set; }
            public List<Item> Items { get; set; }

            [JsonObject]
            public class Item
            {
                public long RoomID { get; set; }
                public long RoomScheduleId { get; set; }
                public bool ReservEnabled { get; set; }
                public DateTime? IsReserv { get; set; }

                /// <summary>
                /// Newtonsoft writes a string-to-string dictionary as a JSON object whose keys
                /// become property names, and writes null when it is unset.
                /// </summary>
                public Dictionary<string, string>? LimitDescriptionLabelProperty { get; set; }
                public Dictionary<string, string>? ButtonLabelProperties { get; set; }
                public string? ButtonLabelRedirect { get; set; }
                public string? ButtonImage { get; set; }

                public int WeekIndex { get; set; }
                public string RoomName { get; set; }
                public TimeSpan TimeBegin { get; set; }
                public TimeSpan TimeEnd { get; set; }
                public NomenclatureModel? Nomenclature { get; set; }
                public EmployeeModel? Employee { get; set; }
                public Rating? Rating { get; set; }

                public string Description { get; set; }
            }
        }
    }
}
