/*
 * Plain data model for a horizontal scroll section: string key/value properties and a list of
 * containers, each holding a XAML string and a redirect URL.
 */
using System.Collections.Generic;

namespace RenteRo.Views.Home.HorizontalScroll.Models
{
    public class HorizontalScrollView
    {
        /// <summary>
        /// No initializers, so both collections stay null until a caller assigns them.
        /// </summary>
        public Dictionary<string,string> Properties { get; set; }

        public List<ContainerView> ContainerViews { get; set; }

        public class ContainerView
        {
            public string RedirectUrl { get; set; }
            
            public string XAML { get; set; }
        }
    }
}
