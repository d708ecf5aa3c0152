/*
 * Menu entry data: the shown text, an image, a lookup key and the handler invoked when the entry
 * is selected.
 */
using System;
using static RenteRo.Views.TextContent.Models.ResponceModel;
using Xamarin;
using Xamarin.Forms;


namespace RenteRo.Views.Common.Models
{
    public class MenuItem
    {
        public string DisplayText { get; set; }
        public string IMG { get; set; }
        public Action<object, EventArgs> SelectAction { get; set; }
        public string Key { get; set; }
    }
}
