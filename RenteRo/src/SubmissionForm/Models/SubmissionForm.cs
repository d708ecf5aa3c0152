/*
 * Shape of the form description that CommentRouter decodes: a page title and an ordered list of
 * category rows. Each row has display text, an optional icon, and label and image property maps.
 */
using System.Collections.Generic;

namespace RenteRo.Views.SubmissionForm.Models
{
    public class SubmissionForm
    {
        public class Item
        {
            public string Name { get; set; }
            public string DisplayText { get; set; }
            public string Icon { get; set; }
            public Dictionary<string, string> LabelProperties { get; set; }
            public Dictionary<string, string> ImageProperties { get; set; }
        }

        public string Title { get; set; }
        public List<Item> Items { get; set; }
    }
}
