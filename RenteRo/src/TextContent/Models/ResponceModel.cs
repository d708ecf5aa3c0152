using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenteRo.Views.TextContent.Models
{
    public class ResponceModel
    {
        public ObservableCollection<TextContentModel> Items { get; set; }
        public TextContentModel Parent { get; set; }
        [Newtonsoft.Json.JsonObject]
        public class TextContentModel : Common.Models.IItem
        {
            public long Id { get; set; }
            long Common.Models.IItem.Id => this.Id;
            public DateTime DateCreate { get; set; }
            public long? ParentId { get; set; }
            public bool IsGroup { get; set; }
            public string Name { get; set; }
            public string Icon { get; set; }
            public int Sequence { get; set; }
            public bool Disabled { get; set; }
            public List<Common.Models.TextItem> Items { get; set; }
            public string SyncKey { get; set; } // добавлено для синхронизации данных с сервера
            public enum ItemType
            {
                title,// заголовок
                text,// основой текст
                img,// адрес изображения
                url// адрес переадреации, если не задан, то введётся адрес из значения, если задано value@url то из value идёт на url
            }
        }
    }
}
