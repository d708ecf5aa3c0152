/*
 * Describes a name/value row deserialised from JSON and renders a list of them as a two-column
 * grid through the nested TableView.
 */
using RenteRo.Views.Common.Controls;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    [JsonObject]
    public class TextItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string RedirectUrl { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public Dictionary<string, string> RowDefinitionProperties { get; set; }

        public class TableView : ContentView
        {
            /// <summary>
            /// Each item adds one star-height row, name in column 0 and value in column 1, with
            /// both columns of equal width. An empty list gives a grid with columns but no rows.
            /// </summary>
            public TableView(List<TextItem> items)
            {
                var uiGrid = new Grid() { Margin = 0, Padding = 0 };
                uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                int rowIndex = 0;
                foreach (var i in items)
                {
                    var r = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
                    r.PropertySet(i.RowDefinitionProperties);
                    uiGrid.RowDefinitions.Add(r);

                    uiGrid.Children.Add(new Label() { Text = i.Name }, 0, rowIndex);
                    var labelValue = new Label() { Text = i.Value }.PropertySet(i.Properties);
                    // Only the value label is tappable, and only when RedirectUrl is not blank;
                    // the lambda captures the loop item, so each label opens its own URL.
                    if (!string.IsNullOrWhiteSpace(i.RedirectUrl))
                        labelValue.TapEventAddOrReplace(async () => await Methods.RedirectURL(i.RedirectUrl));
                    uiGrid.Children.Add(labelValue, 1, rowIndex);

                    rowIndex = rowIndex + 1;
                }
                this.Content = uiGrid;
            }
        }
    }

}
