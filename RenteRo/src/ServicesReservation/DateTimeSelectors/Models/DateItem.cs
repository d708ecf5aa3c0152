/*
 * JSON-bound data shapes for picking a reservation date and time. They cover a date with its
 * display parts, a list of begin-and-end time slots with an interval, and the row models used by
 * the first and second selection steps.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace RenteRo.Views.ServicesReservation.DateTimeSelectors.Models
{
    [JsonObject]
    public class DateItem
    {
        public DateTime Date { get; set; }
        public string Month { get; set; }
        public int Day { get; set; }
        public string Week { get; set; }

        [JsonObject]
        public class Times
        {
            public List<TimeItem> Items { get; set; }
            public int Interval { get; set; }
        }

        [JsonObject]
        public class TimeItem
        {
            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
        }

        public class ViewModelStepOne
        {
            public string TimeStr { get; set; }
            public TimeItem TimeItem { get; set; }
            public int Interval { get; set; }
        }

        public class ViewModelStepTwo
        {
            public string Hour { get; set; }
            public string Minute { get; set; }
            public DateTime Time { get; set; }
            public FontAttributes FontAttributes { get; set; }
        }
    }
}
