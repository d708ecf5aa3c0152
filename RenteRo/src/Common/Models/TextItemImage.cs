/*
 * Models an image-plus-text entry deserialised from JSON and turns lists of such entries into
 * views. RowItem builds one entry as a small grid, ControlsBuilder builds its image and labels as
 * separate controls, and the nested TableView, RowView and FlexView arrange lists as a
 * three-column grid, a stack of RowItem grids with separators, or framed cards in a FlexLayout.
 * Each control is passed through PropertySet with the matching dictionary from its entry, and
 * redirect URLs make the image, value or card tappable, with the image rotated before the
 * redirect.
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
    public class TextItemImage
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string ImageSource { get; set; }
        public Dictionary<string, string> ImageProperties { get; set; }
        public Dictionary<string, string> NameProperties { get; set; }
        public Dictionary<string, string> ValueProperties { get; set; }
        public string ValueRedirectUrl { get; set; }
        public string ImageRedirectUrl { get; set; }
        public Dictionary<string, string> RowDefinitionProperties { get; set; }
        public Dictionary<string, string> SeparatorProperties { get; set; }

        /// <summary>
        /// Builds a two-column grid: the 16-unit image in column 0, the name in column 1 row 0, and
        /// the value below it in row 1 only when it has text, in which case the image spans both
        /// rows.
        /// </summary>
        public Grid RowItem(Action<Grid> tapAction = null)
        {
            var labelValue = new Label() { Text = Value }.PropertySet(ValueProperties);
            // The test reads the label's Text after PropertySet has run, not the Value property,
            // so the second row depends on the final label text.
            bool isValueNotEmpty = !string.IsNullOrEmpty(labelValue.Text);

            var uiGrid = new Grid() { Margin = 0, Padding = 0, BindingContext = this };

            uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            uiGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }.PropertySet(RowDefinitionProperties));
            // Both rows use the same RowDefinitionProperties.
            if (isValueNotEmpty)
                uiGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }.PropertySet(RowDefinitionProperties));

            var image = Methods.CachedImage(16, ImageSource, false).PropertySet(ImageProperties);

            uiGrid.Children.Add(image, 0, 0);
            if (isValueNotEmpty)
                Grid.SetRowSpan(image, 2);
            uiGrid.Children.Add(new Label() { Text = Name }.PropertySet(NameProperties), 1, 0);

            if (isValueNotEmpty)
                uiGrid.Children.Add(labelValue, 1, 1);

            // The caller's action receives the grid itself once the image rotation finishes. When
            // an ImageRedirectUrl is also present, the redirect handler is registered second on
            // the same grid.
            if (tapAction != null)
                uiGrid.TapEventAddOrReplace(async () =>
                {
                    await image.AnimationRotate();
                    tapAction.Invoke(uiGrid);
                });

            if (!string.IsNullOrWhiteSpace(ImageRedirectUrl))
                uiGrid.TapEventAddOrReplace(async () =>
                {
                    await image.AnimationRotate();
                    await Methods.RedirectURL(ImageRedirectUrl);
                });


            return uiGrid;
        }

        /// <summary>
        /// Creates an entry's controls for layouts that place them one by one; each property stays
        /// null when its input is missing, so callers must check before adding.
        /// </summary>
        public class ControlsBuilder
        {
            public CachedImage CachedImage { get; set; }
            public Label LabelName { get; set; }
            public Label LabelValue { get; set; }
            public ControlsBuilder(TextItemImage i)
            {
                var uiImage = Methods.CachedImage(16, i.ImageSource, false).PropertySet(i.ImageProperties);
                // The image is kept only when its Source is not null after PropertySet; otherwise
                // CachedImage stays null.
                if (uiImage.Source != null)
                {
                    if (!string.IsNullOrWhiteSpace(i.ImageRedirectUrl))
                        uiImage.TapEventAddOrReplace(async () =>
                        {
                            await uiImage.AnimationRotate();
                            await Methods.RedirectURL(i.ImageRedirectUrl);
                        });

                    CachedImage = uiImage;
                }

                if (!string.IsNullOrWhiteSpace(i.Name))
                {
                    LabelName = new Label() { Text = i.Name }.PropertySet(i.NameProperties);
                }

                if (!string.IsNullOrWhiteSpace(i.Value))
                {
                    LabelValue = new Label() { Text = i.Value }.PropertySet(i.ValueProperties);

                    // The value tap rotates the same image control before redirecting.
                    if (!string.IsNullOrWhiteSpace(i.ValueRedirectUrl))
                        LabelValue.TapEventAddOrReplace(async () =>
                        {
                            await uiImage.AnimationRotate();
                            await Methods.RedirectURL(i.ValueRedirectUrl);
                        });
                }
            }
        }

        public class TableView : ContentView
        {
            /// <summary>
            /// Three equal star columns hold image, name and value; every item gets one row, even
            /// when its name or value is empty, unlike RowItem.
            /// </summary>
            public TableView(List<TextItemImage> items)
            {
                var uiGrid = new Grid() { Margin = 0, Padding = 0 };
                uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                uiGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                int rowIndex = 0;
                foreach (var i in items)
                {
                    var r = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
                    r.PropertySet(i.RowDefinitionProperties);
                    uiGrid.RowDefinitions.Add(r);

                    var uiImage = Methods.CachedImage(16, i.ImageSource, false).PropertySet(i.ImageProperties);
                    if (!string.IsNullOrWhiteSpace(i.ImageRedirectUrl))
                        uiImage.TapEventAddOrReplace(async () =>
                        {
                            await uiImage.AnimationRotate();
                            await Methods.RedirectURL(i.ImageRedirectUrl);
                        });

                    uiGrid.Children.Add(uiImage, 0, rowIndex);
                    uiGrid.Children.Add(new Label() { Text = i.Name }.PropertySet(i.NameProperties), 1, rowIndex);

                    var labelValue = new Label() { Text = i.Value }.PropertySet(i.ValueProperties);
                    // Tapping the value rotates that row's image, then opens ValueRedirectUrl; the
                    // image carries its own handler for ImageRedirectUrl.
                    if (!string.IsNullOrWhiteSpace(i.ValueRedirectUrl))
                        labelValue.TapEventAddOrReplace(async () =>
                        {
                            await uiImage.AnimationRotate();
                            await Methods.RedirectURL(i.ValueRedirectUrl);
                        });
                    uiGrid.Children.Add(labelValue, 2, rowIndex);

                    rowIndex = rowIndex + 1;
                }

                this.Content = uiGrid;
            }
        }

        public class RowView : ContentView
        {
            /// <summary>
            /// Stacks one RowItem grid per entry with no tap action, each followed by a separator
            /// styled by that entry's SeparatorProperties, so a separator also follows the last
            /// entry.
            /// </summary>
            public RowView(List<TextItemImage> items)
            {
                var uiStackLayout = new StackLayout() { Padding = 0, Margin = 0, Spacing = 0 };

                foreach (var i in items)
                {
                    uiStackLayout.Children.Add(i.RowItem());
                    uiStackLayout.Children.Add(new SeparatorView().PropertySet(i.SeparatorProperties));
                }

                this.Content = uiStackLayout;
            }
        }

        public class FlexView : ContentView
        {
            /// <summary>
            /// The props queue is read by position: the outer Frame, then the FlexLayout, then
            /// defaults for each card's StackLayout, then defaults for each card Frame. With two
            /// dictionaries queued, only the outer Frame and FlexLayout are styled and both
            /// per-card defaults stay null; entries past the fourth are not read. Dequeuing removes
            /// the read entries from the caller's queue.
            /// </summary>
            public FlexView(List<TextItemImage> items, Queue<Dictionary<string, string>> props)
            {
                // A null queue is treated as empty, leaving every layer with its default
                // properties.
                if (props == null)
                    props = new Queue<Dictionary<string, string>>();

                var uiFrame = new Frame { };
                if (props.Count != 0)
                    uiFrame.PropertySet(props.Dequeue());

                var uiFlexLayoute = new FlexLayout();
                if (props.Count != 0)
                    uiFlexLayoute.PropertySet(props.Dequeue());

                var stackLayoutPropsDefault = (Dictionary<string, string>)null;
                if (props.Count != 0)
                    stackLayoutPropsDefault = props.Dequeue();

                var framePropsDefault = (Dictionary<string, string>)null;
                if (props.Count != 0)
                    framePropsDefault = props.Dequeue();

                foreach (var i in items)
                {
                    var uiStackLayout = new StackLayout();
                    // The same default dictionary is applied to every card's StackLayout.
                    uiStackLayout.PropertySet(stackLayoutPropsDefault);
                    var controlsBuilder = new ControlsBuilder(i);

                    // The whole card, not only the value label, redirects to ValueRedirectUrl,
                    // rotating the image first when one was built.
                    if (!string.IsNullOrWhiteSpace(i.ValueRedirectUrl))
                        uiStackLayout.TapEventAddOrReplace(async () =>
                        {
                            if (controlsBuilder.CachedImage != null)
                                await controlsBuilder.CachedImage.AnimationRotate();
                            await Methods.RedirectURL(i.ValueRedirectUrl);
                        });


                    // Controls are added in the order image, name, value, skipping any that
                    // ControlsBuilder left null.
                    if (controlsBuilder.CachedImage != null)
                        uiStackLayout.Children.Add(controlsBuilder.CachedImage);

                    if (controlsBuilder.LabelName != null)
                        uiStackLayout.Children.Add(controlsBuilder.LabelName);

                    if (controlsBuilder.LabelValue != null)
                        uiStackLayout.Children.Add(controlsBuilder.LabelValue);

                    var frame = new Frame()
                    {
                        Content = uiStackLayout,
                    };

                    frame.PropertySet(framePropsDefault);

                    uiFlexLayoute.Children.Add(frame);

                    // The separator is a sibling of the card inside the FlexLayout, so it takes
                    // part in the flex arrangement.
                    uiFlexLayoute.Children.Add(new SeparatorView().PropertySet(i.SeparatorProperties));
                }

                uiFrame.Content = uiFlexLayoute;
                this.Content = uiFrame;
            }
        }

    }

}
