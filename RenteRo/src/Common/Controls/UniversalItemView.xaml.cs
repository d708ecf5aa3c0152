/*
 * Builds a content view from a Model by turning its links and text-image lists into child views
 * placed in four stacks declared in the XAML. The constructor stores the model, page and prefix
 * before InitializeComponent and Render, because Render reads all three. Render clears every stack
 * first, so calling it again rebuilds the view rather than duplicating children. Positioned
 * entries go to the top or bottom stack, and dictionary entries become collapsed accordions in the
 * parameters stack.
 */
using System.Collections.Generic;
using RenteRo.Views.Common.Models;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UniversalItemView : Xamarin.Forms.ContentView
	{
        Model model;
        Xamarin.Forms.Page page;
        string prefix;
        /// <summary>
        /// The page is handed to each link's Control call; the prefix begins every accordion
        /// identifier.
        /// </summary>
        public UniversalItemView(Model model, Xamarin.Forms.Page page, string prefix)
		{
            this.model = model;
            this.page = page;
            this.prefix = prefix;
            InitializeComponent();
            Render();
        }

        /// <summary>
        /// Render treats a null top-level list or dictionary as empty, so an absent section just
        /// adds nothing.
        /// </summary>
        public class Model
        {
            /// <summary>
            /// Only these two values are matched in Render; each picks the top or bottom stack.
            /// </summary>
            public enum PositionKey { top, bottom }
            
            public class TextImagePosition
            {
                public PositionKey PositionKey { get; set; }
                public List<TextItemImage> TextItemImages { get; set; }
            }
            public class LinkPosition
            {
                public PositionKey PositionKey { get; set; }
                public List<Link> Links { get; set; }
            }
           
            /// <summary>
            /// Each key becomes an accordion title and part of its identifier, and its list fills
            /// that accordion.
            /// </summary>
            public Dictionary<string, List<TextItemImage>> AccordionParameters { get; set; }
            public Dictionary<string, List<Link>> AccordionLinks { get; set; }
            
            public List<LinkPosition> LinksPositions { get; set; }
            public List<TextImagePosition> TextItemImagesPositions { get; set; }
            public List<TextImagePosition> TextItemImagesRowPositions { get; set; }
        }

        public void Render()
        {
            stack_top.Children.Clear();
            stack_parameters.Children.Clear();
            stack_accordions.Children.Clear();
            stack_bottom.Children.Clear();
            activityIndicator.IsVisible = false;
            // Within the top and bottom stacks, links are added first, then tables, then rows,
            // each in list order.
            foreach (var lp in model.LinksPositions ?? new List<Model.LinkPosition>())
                foreach (var l in lp.Links)
                {
                    var layout = l.Control<Xamarin.Forms.StackLayout>(page);
                    switch (lp.PositionKey)
                    {
                        case Model.PositionKey.top: stack_top.Children.Add(layout); break;
                        case Model.PositionKey.bottom: stack_bottom.Children.Add(layout); break;
                    }
                }
            foreach (var tp in model.TextItemImagesPositions ?? new List<Model.TextImagePosition>())
            {
                // All items of one position entry share a single table view.
                var tableView = new TextItemImage.TableView(tp.TextItemImages);
                switch (tp.PositionKey)
                {
                    case Model.PositionKey.top: stack_top.Children.Add(tableView); break;
                    case Model.PositionKey.bottom: stack_bottom.Children.Add(tableView); break;
                }
            }
            foreach (var tp in model.TextItemImagesRowPositions ?? new List<Model.TextImagePosition>())
            {
                var rowView = new TextItemImage.RowView(tp.TextItemImages);
                switch (tp.PositionKey)
                {
                    case Model.PositionKey.top: stack_top.Children.Add(rowView); break;
                    case Model.PositionKey.bottom: stack_bottom.Children.Add(rowView); break;
                }
            }
            foreach (var ap in model.AccordionParameters ?? new Dictionary<string, List<TextItemImage>>())
            {
                var tableView = new TextItemImage.TableView(ap.Value);
                // The identifier joins prefix, key and a suffix: prefix "car" and key "Engine"
                // give "car_Engine_textItemImage".
                var accordion = new Accordion(prefix + "_" + ap.Key + "_textItemImage", Accordion.State.Collaps)
                {
                    Title = ap.Key,
                    HeadBackgroundColor = Xamarin.Forms.Color.Transparent,
                    HeadTextColor = Xamarin.Forms.Color.Gray,
                    Margin = 0,
                    HeadIcon = "right_black.png"
                };
                accordion.AccordionContent.Children.Add(tableView);
                stack_parameters.Children.Add(accordion);
            }
            foreach (var l in model.AccordionLinks ?? new Dictionary<string, List<Link>>())
            {
                // The "_accordion" suffix differs from "_textItemImage", so a key present in both
                // dictionaries still yields two distinct identifiers; link accordions follow the
                // parameter accordions.
                var accordion = new Accordion(prefix + "_" + l.Key + "_accordion", Accordion.State.Collaps)
                {
                    Title = l.Key,
                    Margin = 0,
                    HeadBackgroundColor = Xamarin.Forms.Color.Transparent,
                    HeadIcon = "right_black.png",
                    HeadTextColor = Xamarin.Forms.Color.Gray
                };
                accordion.AccordionContent.Padding = 0;
                foreach (var link in l.Value)
                {
                    // Links inside accordions get a visible separator, unlike the top and bottom
                    // links, which use the default settings.
                    var layout = link.Control<Xamarin.Forms.StackLayout>(page, new Link.Settings { SeparatorVisible = true });
                    accordion.AccordionContent.Children.Add(layout);
                }
                stack_parameters.Children.Add(accordion);
            }
        }
    }
}
