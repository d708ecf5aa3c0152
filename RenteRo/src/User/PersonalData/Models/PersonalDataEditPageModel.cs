/*
 * Holds a personal-data edit form described by JSON, deserialized through Newtonsoft attributes,
 * and turns it into Xamarin.Forms views. GetStack builds one vertical layout with an optional
 * description and then fixed groups in this order: images, text entries, date pickers, pickers and
 * check boxes. Each input's event handler writes user changes straight back into its item's Value.
 * After editing, the same model object therefore carries the current values and can be read or
 * serialized again. The many string dictionaries are handed to PropertySet to style the view each
 * one belongs to.
 */
using FFImageLoading.Forms;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static RenteRo.Views.Common.Methods;

namespace RenteRo.Views.User.PersonalData.Models
{
    /// <summary>
    /// Every list may be missing from the JSON, and GetStack treats a null list as empty rather
    /// than failing.
    /// </summary>
    [JsonObject]
    public class PersonalDataEditPageModel
    {
        public PersonalDataEditPageModel()
        {

        }

        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Like every other *Properties dictionary here, this one is passed to PropertySet for the
        /// matching view, which here is the description label.
        /// </summary>
        public Dictionary<string, string> DescriptionProperties { get; set; }

        public List<EntryItem> EntryItems { get; set; }

        public List<DatePickerItem> DatePickerItems { get; set; }

        public List<PickerItem> PickerItems { get; set; }

        public List<CheckBoxItem> CheckBoxItems { get; set; }
        public Dictionary<string, string> StackProperties { get; set; }
        public List<ImageItem> ImageItems { get; set; }
        public Dictionary<string, string> ButtonSubmitProperties { get; set; }

        /// <summary>
        /// Builds a new view tree on every call, and the handlers capture the item objects rather
        /// than copies. If GetStack is called twice, both trees update the same Values. Group order
        /// comes from the code, not from the JSON order.
        /// </summary>
        public StackLayout GetStack()
        {
            var stack = new StackLayout().PropertySet(this.StackProperties);

            // The description label is added only when Description has visible text. Title and
            // error labels below are always added but hidden when blank.
            if (!string.IsNullOrWhiteSpace(Description))
                stack.Children.Add(new Label() { Text = Description }.PropertySet(DescriptionProperties));

            foreach (var item in this.ImageItems ?? new List<ImageItem>())
            {
                var _stack = new StackLayout().PropertySet(item.StackProperties);
                var _title = new Label() { Text = item.Title }.PropertySet(item.TitleProperties);
                var _error = new Label() { Text = item.ErrorDescription }.PropertySet(item.ErrorDescriptionProperties);
                // Label texts are fixed when the stack is built. A later change to Title or
                // ErrorDescription only appears after GetStack is called again.
                _title.IsVisible = !string.IsNullOrWhiteSpace(item.Title);
                _error.IsVisible = !string.IsNullOrWhiteSpace(item.ErrorDescription);

                // Radius is only compared with zero. A value of 0 passes false, and any other
                // value, such as 12 or -1, passes true.
                var _image = CachedImage(64, item.Source, item.Radius == 0 ? false : true);

                _image.IsEnabled = item.IsEnabled;
                _image.PropertySet(item.ImageProperties);

                // A tap handler is attached only when RedirectUrl has visible text. The lambda
                // captures item, so it reads RedirectUrl at tap time.
                if (!string.IsNullOrWhiteSpace(item.RedirectUrl))
                {
                    _image.TapEventAddOrReplace(async () =>
                    {
                        await Views.Common.Methods.RedirectURL(item.RedirectUrl);
                    });
                }
                _stack.Children.Add(_title);
                _stack.Children.Add(_error);

                View _view = _image;

                // When framed, the Frame replaces the bare image as the view placed below, and
                // FrameProperties style the frame.
                if (item.FrameEnabled)
                {
                    _view = new Frame() { Content = _image }.PropertySet(item.FrameProperties);
                }

                // With a RightLabel, the image (or its frame) and the label share a horizontal
                // row, with the image on the left.
                if (string.IsNullOrWhiteSpace(item.RightLabel))
                {
                    _stack.Children.Add(_view);
                }
                else
                {
                    var _label = new Label() { Text = item.RightLabel }.PropertySet(item.RightLabelProperties);
                    var _row = new StackLayout() { Orientation = StackOrientation.Horizontal }.PropertySet(item.RightLabelStackProperties);

                    _row.Children.Add(_view);
                    _row.Children.Add(_label);

                    _stack.Children.Add(_row);
                }

                stack.Children.Add(_stack);
            }

            foreach (var item in this.EntryItems ?? new List<EntryItem>())
            {
                var _stack = new StackLayout().PropertySet(item.StackProperties);
                var _title = new Label() { Text = item.Title }.PropertySet(item.TitleProperties);
                var _error = new Label() { Text = item.ErrorDescription }.PropertySet(item.ErrorDescriptionProperties);
                _title.IsVisible = !string.IsNullOrWhiteSpace(item.Title);
                _error.IsVisible = !string.IsNullOrWhiteSpace(item.ErrorDescription);

                var _entry = new Entry()
                {
                    Text = item.Value,
                    IsEnabled = item.IsEnabled
                }.PropertySet(item.EntryProperties);

                // Only enabled entries write back, so a disabled entry leaves Value exactly as it
                // came from the JSON.
                if (item.IsEnabled)
                {
                    _entry.TextChanged += (sen, ev) =>
                    {
                        // Value is updated on every text change, not only when editing ends.
                        item.Value = ev.NewTextValue;
                    };
                }

                _stack.Children.Add(_title);
                _stack.Children.Add(_error);
                _stack.Children.Add(_entry);

                stack.Children.Add(_stack);
            }

            foreach (var item in this.DatePickerItems ?? new List<DatePickerItem>())
            {
                var _stack = new StackLayout().PropertySet(item.StackProperties);
                var _title = new Label() { Text = item.Title }.PropertySet(item.TitleProperties);
                var _error = new Label() { Text = item.ErrorDescription }.PropertySet(item.ErrorDescriptionProperties);
                _title.IsVisible = !string.IsNullOrWhiteSpace(item.Title);
                _error.IsVisible = !string.IsNullOrWhiteSpace(item.ErrorDescription);

                var _datePicker = new DatePicker()
                {
                    Date = item.Value,
                    IsEnabled = item.IsEnabled
                }.PropertySet(item.DatePickerProperties);

                // As with entries, only enabled date pickers copy the selected date back into
                // Value.
                if (item.IsEnabled)
                {
                    _datePicker.DateSelected += (sen, ev) =>
                    {
                        item.Value = ev.NewDate;
                    };
                }

                _stack.Children.Add(_title);
                _stack.Children.Add(_error);
                _stack.Children.Add(_datePicker);

                stack.Children.Add(_stack);
            }

            foreach (var item in this.PickerItems ?? new List<PickerItem>())
            {
                var _stack = new StackLayout().PropertySet(item.StackProperties);
                var _title = new Label() { Text = item.Title }.PropertySet(item.TitleProperties);
                var _error = new Label() { Text = item.ErrorDescription }.PropertySet(item.ErrorDescriptionProperties);
                _title.IsVisible = !string.IsNullOrWhiteSpace(item.Title);
                _error.IsVisible = !string.IsNullOrWhiteSpace(item.ErrorDescription);

                var _picker = new Picker() { IsEnabled = item.IsEnabled }.PropertySet(item.PickerProperties);
                // Items must not be null here, because it is iterated and searched without a
                // check. The options are shown in list order.
                foreach (var text in item.Items) { _picker.Items.Add(text); }
                // IndexOf gives the position of the exact Value string. For example, with Items
                // ["A","B"] and Value "B", the picker starts at index 1. With a Value that is not
                // in the list, it gets -1 and shows no selection.
                _picker.SelectedIndex = item.Items.IndexOf(item.Value);
                // Unlike entries and date pickers, this handler is attached whether or not the
                // picker is enabled. It stores the chosen option text, not its index.
                _picker.SelectedIndexChanged += (sen, ev) =>
                {
                    item.Value = item.Items[_picker.SelectedIndex];
                };

                _stack.Children.Add(_title);
                _stack.Children.Add(_error);
                _stack.Children.Add(_picker);

                stack.Children.Add(_stack);
            }

            foreach (var item in this.CheckBoxItems ?? new List<CheckBoxItem>())
            {
                var _stack = new StackLayout().PropertySet(item.StackProperties);
                var _title = new Label() { Text = item.Title }.PropertySet(item.TitleProperties);
                var _error = new Label() { Text = item.ErrorDescription }.PropertySet(item.ErrorDescriptionProperties);
                _title.IsVisible = !string.IsNullOrWhiteSpace(item.Title);
                _error.IsVisible = !string.IsNullOrWhiteSpace(item.ErrorDescription);

                var _checkBox = new Xamarin.Forms.CheckBox() { IsEnabled = item.IsEnabled, IsChecked = item.Value };
                _checkBox.PropertySet(item.CheckBoxProperties);
                // The check box handler is also attached regardless of IsEnabled, and it copies
                // the box's state into Value on each toggle.
                _checkBox.CheckedChanged += (sen, ev) =>
                {
                    item.Value = _checkBox.IsChecked;
                };

                _stack.Children.Add(_title);
                _stack.Children.Add(_error);

                // With a CheckBoxLabel, the label comes first and the box second in a horizontal
                // row, which is the reverse of the image row's order.
                if (string.IsNullOrWhiteSpace(item.CheckBoxLabel))
                {
                    _stack.Children.Add(_checkBox);
                }
                else
                {
                    var _label = new Label() { Text = item.CheckBoxLabel }.PropertySet(item.CheckBoxLabelProperties);
                    var _row = new StackLayout() { Orientation = StackOrientation.Horizontal }.PropertySet(item.CheckBoxLabelStackProperties);

                    _row.Children.Add(_label);
                    _row.Children.Add(_checkBox);

                    _stack.Children.Add(_row);
                }

                stack.Children.Add(_stack);
            }

            return stack;
        }

        [JsonObject]
        public class EntryItem
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsRequired { get; set; }
            public string ErrorDescription { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// Holds the starting text from JSON and, once an enabled entry is built, the latest
            /// text typed.
            /// </summary>
            public string Value { get; set; }
            public bool IsEnabled { get; set; }

            public Dictionary<string, string> EntryProperties { get; set; }
            public Dictionary<string, string> IconProperties { get; set; }
            public Dictionary<string, string> ErrorDescriptionProperties { get; set; }
            public Dictionary<string, string> TitleProperties { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
        }

        [JsonObject]
        public class DatePickerItem
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsRequired { get; set; }
            public string ErrorDescription { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// Sets the picker's starting date and receives each date the user selects when the
            /// picker is enabled.
            /// </summary>
            public DateTime Value { get; set; }
            public bool IsEnabled { get; set; }

            public Dictionary<string, string> DatePickerProperties { get; set; }
            public Dictionary<string, string> IconProperties { get; set; }
            public Dictionary<string, string> ErrorDescriptionProperties { get; set; }
            public Dictionary<string, string> TitleProperties { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
        }

        [JsonObject]
        public class PickerItem
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsRequired { get; set; }
            public string ErrorDescription { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// The options the picker lists. Value must equal one of them exactly to be
            /// preselected.
            /// </summary>
            public List<string> Items { get; set; }
            public string Value { get; set; }
            public bool IsEnabled { get; set; }

            public Dictionary<string, string> PickerProperties { get; set; }
            public Dictionary<string, string> IconProperties { get; set; }
            public Dictionary<string, string> ErrorDescriptionProperties { get; set; }
            public Dictionary<string, string> TitleProperties { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
        }

        [JsonObject]
        public class CheckBoxItem
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsRequired { get; set; }
            public string ErrorDescription { get; set; }
            public string CheckBoxLabel { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// Sets the box's starting state and is overwritten on each toggle.
            /// </summary>
            public bool Value { get; set; }
            public bool IsEnabled { get; set; }

            public Dictionary<string, string> CheckBoxProperties { get; set; }
            public Dictionary<string, string> IconProperties { get; set; }
            public Dictionary<string, string> ErrorDescriptionProperties { get; set; }
            public Dictionary<string, string> TitleProperties { get; set; }
            public Dictionary<string, string> CheckBoxLabelProperties { get; set; }
            public Dictionary<string, string> CheckBoxLabelStackProperties { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
        }

        [JsonObject]
        public class ImageItem
        {
            public string Key { get; set; }
            public string Title { get; set; }
            public bool IsRequired { get; set; }
            public string ErrorDescription { get; set; }
            public string RightLabel { get; set; }
            public string Source { get; set; }
            public string RedirectUrl { get; set; }
            /// <summary>
            /// Only read as zero or non-zero when the image is created.
            /// </summary>
            public int Radius { get; set; }
            /// <summary>
            /// When true, the image is wrapped in a Frame styled by FrameProperties.
            /// </summary>
            public bool FrameEnabled { get; set; }

            public Dictionary<string, string> FrameProperties { get; set; }

            public bool IsEnabled { get; set; }

            public Dictionary<string, string> ImageProperties { get; set; }
            public Dictionary<string, string> ErrorDescriptionProperties { get; set; }
            public Dictionary<string, string> TitleProperties { get; set; }
            public Dictionary<string, string> RightLabelProperties { get; set; }
            public Dictionary<string, string> RightLabelStackProperties { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
        }
    }
}
