/*
 * Holds one notification as a plain data object with JSON support, plus read-only display helpers
 * computed from its fields. The image, icon and redirect-URL helpers each search Items for the
 * first entry whose Name equals an enum member's name and give null when Items is null or has no
 * match. The redirect URL feeds both the clickable label and the async redirect call. TargetType
 * picks the letter badge and its colour.
 */
using static RenteRo.DATABASE;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Common.Static;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenteRo.Views.Notification.Models
{
    [JsonObject]
    public class NotificationModel : IAdvancedParameters
    {
        public long Id { get; set; }

        public string Office { get; set; }

        public string Type { get; set; }       
        public string TargetType { get; set; }

        public DateTime DateCreate { get; set; }
        /// <summary>
        /// Formatted with the current culture's short date pattern, so the text varies by device
        /// locale.
        /// </summary>
        public string DateCreateSrting => DateCreate.ToShortDateString();
        public string Title { get; set; }
        public string Text { get; set; }


        public Dictionary<string, string> TitleProperties { get; set; }

        public Dictionary<string, string> TextProperties { get; set; }

        public Dictionary<string, string> FrameProperties { get; set; }

        public View RedirectUrlLabel(bool icon_visible) => Methods.UrlLabelBuilder(GetUrlRedirect, icon_visible, null);

        public async Task<string> RedirectURL() => await Methods.RedirectURL(GetUrlRedirect);

        /// <summary>
        /// nameof yields the literal member name, so Name must equal "UrlRedirect" exactly; with
        /// duplicate entries the first one wins.
        /// </summary>
        private string GetUrlRedirect => Items?.FirstOrDefault(x => x.Name == nameof(TextItemNames.UrlRedirect))?.Value;
        public int Importance { get; set; }

        public List<TextItem> Items { get; set; }

        public string IMG => Items?.FirstOrDefault(x => x.Name == nameof(TextItemNames.IMG))?.Value;

        /// <summary>
        /// Whitespace-only values count as no image, not only null or empty ones.
        /// </summary>
        public bool IsVisibleIMG => !string.IsNullOrWhiteSpace(IMG);

        public string Icon => Items?.FirstOrDefault(x => x.Name == nameof(TextItemNames.Icon))?.Value;
        /// <summary>
        /// Repeats the GetUrlRedirect lookup, so it is true only for a non-blank URL.
        /// </summary>
        public bool IsRedirect => !string.IsNullOrWhiteSpace(Items?.FirstOrDefault(x => x.Name == nameof(TextItemNames.UrlRedirect))?.Value);

        public enum Keys
        {
            IsRead,
        }
        public enum TextItemNames
        {
            IMG,
            Icon,
            UrlRedirect
        }
        #region TYPE_NOTIFICATION ICO             
        /// <summary>
        /// Matching is exact and case-sensitive, so "all" or a null TargetType falls to the default
        /// letter.
        /// </summary>
        public string LetterIcon
        {
            get
            {
                switch (TargetType)
                {
                    case "ALL":
                        return "О";

                    case "ROOM":
                        return "Г";

                    case "PERSONAL":
                        return "Л";

                    default:
                        return "U";
                }
            }
        }
        /// <summary>
        /// Uses the same case labels as LetterIcon, so a new TargetType must be added to both
        /// switches.
        /// </summary>
        public Color LetterIconColor
        {
            get
            {
                switch (TargetType)
                {
                    case "ALL":
                        return Color.Aqua;
                    case "ROOM":
                        return Color.Blue;

                    case "PERSONAL":
                        return Colors.Red;

                    default:
                        return Color.Salmon;
                }
            }
        }
        #endregion

        public string SyncKey { get; set; }

    }
}
