/*
 * Turns one Link record into a Xamarin.Forms view. Control builds a StackLayout, optionally heads
 * it with a grid that holds the icon beside the first item, then adds a label, image or URL label
 * for each remaining item and ends with a separator. Tap handling is layered: a card-level
 * RedirectUrl makes the whole layout open that URL and stops per-item taps. Otherwise items with
 * their own URL open it, and images fall back to a custom Settings action or to a modal gallery
 * fed by the shared ImageLinkBuffer. The generic type decides whether the finished layout is
 * returned bare or wrapped in a Frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using RenteRo.Views.Common.Controls;
using static RenteRo.Views.TextContent.Models.ResponceModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    public class Link
    {
        public enum Types { HomePageLinkHead, HomePageLinkTop, HomePageLinkMiddle, HomePageLinkFooter }

        /// <summary>
        /// Holds the header icon from the last Control call that built a header, so the card-level
        /// tap can rotate it before redirecting; it stays null when no header was ever built.
        /// </summary>
        private CachedImage ICON_Ref;


        public long Id { get; set; }
        public string Type { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// When non-blank, the whole stack layout opens this URL on tap, and LabelControl and
        /// ImageClick add no taps of their own.
        /// </summary>
        public string RedirectUrl { get; set; }
        public string IconRedirectUrl { get; set; }
        public Dictionary<string, string> IconProperties { get; set; }
        /// <summary>
        /// Ordered content; the first item may become the header, and Control removes that item
        /// from this list in place.
        /// </summary>
        public List<TextItem> Items { get; set; } = new List<TextItem>();
        public Dictionary<string, string> StaskLayoutProperties { get; set; }
        /// <summary>
        /// When set, this overrides Settings.SeparatorVisible for this card only.
        /// </summary>
        public bool? SeparatorVisible { get; set; }

        public class Settings
        {
            /// <summary>
            /// Defaults are no custom image action, image taps enabled, separator hidden and square
            /// corners; the link buffer stays null until ImageClick creates one.
            /// </summary>
            public Settings()
            {
                ImageTapAction  = null;
                Padding         = new Thickness(0, 3);
                SeparatorVisible= false;
                ImageTapEnable  = true;
                ImageAspect     = Aspect.AspectFit;
                ImageHorizontalOptions = LayoutOptions.CenterAndExpand;
                ImageVerticalOptions   = LayoutOptions.FillAndExpand;
                CornerRadius    = 0;
                ImageLinkBuffer = null;
            }


            public Action<ActionArg>  ImageTapAction { get; set; }
            public Thickness          Padding { get; set; }
            public bool               SeparatorVisible { get; set; }
            public bool               ImageTapEnable { get; set; }
            public Aspect             ImageAspect { get; set; }
            public LayoutOptions      ImageHorizontalOptions { get; set; }
            public LayoutOptions      ImageVerticalOptions { get; set; }
            public int                CornerRadius { get; set; }
            /// <summary>
            /// Image sources collected by ImageClick, without duplicates, and handed to the gallery
            /// page; passing one Settings to several Control calls lets one gallery span all of
            /// their images.
            /// </summary>
            public List<string>       ImageLinkBuffer { get; set; }

            /// <summary>
            /// Passed to ImageTapAction, carrying the tapped image and the page that was given to
            /// Control.
            /// </summary>
            public class ActionArg
            {
                public Page ParentPage { get; set; }
                public View Control { get; set; }
            }
        }

        /// <summary>
        /// Uses fresh default Settings, so the gallery lists only this card's images.
        /// </summary>
        public T Control<T>(Page page) where T : View
        {
            var settings = new Settings();
            return Control<T>(page, settings);

        }

        /// <summary>
        /// Метод который вернет готовый законченный элемент, любой вложенности
        /// Сразу говорим что если желаете возвратить StackLayout его и укажите в Generic
        /// Во кактем случае будет возвращен Frame со всей инфой
        /// </summary>
        public T Control<T>(Page page, Settings settings) where T : View
        {
            // Builds one label, bold for titles and italic for texts, then applies the item's
            // property map last so that map can override these defaults.
            Label LabelControl(RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType type, TextItem item)
            {
                var text = new Label()
                {
                    Text = item.Value,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(3)
                };

                switch (type)
                {
                    case RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.title:
                        text.FontAttributes = FontAttributes.Bold;
                        break;
                    case RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.text:
                        text.FontAttributes = FontAttributes.Italic;
                        break;
                }


                // An item link is wired only when the card has no RedirectUrl, so the item tap and
                // the card tap never compete on the same label.
                if (!string.IsNullOrWhiteSpace(item.RedirectUrl) && string.IsNullOrWhiteSpace(RedirectUrl))
                {
                    text.TapEventAddOrReplace(async () =>
                    {
                        await Methods.RedirectURL(item.RedirectUrl);
                    });
                }

                return text.PropertySet(item.Properties);
            }
            // Chooses the image's tap behaviour in priority order. It adds nothing if the card has
            // its own RedirectUrl, settings or page is null, or image taps are disabled. Otherwise
            // the item's URL comes first, then ImageTapAction, and as the fallback a modal
            // ImageCarouselPage opened at this source.
            void ImageClick(CachedImage image, string source, string redirectUrl)
            {
                
                if (!string.IsNullOrWhiteSpace(RedirectUrl)) return;
                if (settings == null) return;
                if (page == null) return;
                if (!settings.ImageTapEnable) return;
                // The source is buffered before the branches below, so images with a link or a
                // custom action still appear in a gallery opened from another image.
                if (settings.ImageLinkBuffer == null) settings.ImageLinkBuffer = new List<string>();
                if (!settings.ImageLinkBuffer.Contains(source)) settings.ImageLinkBuffer.Add(source);

                if (!string.IsNullOrWhiteSpace(redirectUrl))
                {
                    image.TapEventAddOrReplace(async () =>
                    {
                        await image.AnimationScale();
                        await Methods.RedirectURL(redirectUrl);
                    });
                    return;
                }

                if (settings.ImageTapAction != null)
                {
                    image.TapEventAddOrReplace(async () =>
                    {
                        await image.AnimationScale();
                        settings.ImageTapAction(new Settings.ActionArg() { Control = image, ParentPage = page});
                    });

                    return;
                }


                image.TapEventAddOrReplace(async () =>
                {
                    await image.AnimationScale();
                    // The page receives the buffer list itself, so images added by later items, or
                    // by later cards sharing the Settings, are in it when the tap fires.
                    await page.Navigation.PushModalAsync(new RenteRo.Views.TextContent.ImageCarouselPage(settings.ImageLinkBuffer, source));
                });
            }

            var staskLayout = new StackLayout()
            {
                Padding = settings.Padding,
                Margin = new Thickness(0),
            }.PropertySet(StaskLayoutProperties);

            // A header is built only when there is an Icon and the first item is not an image; the
            // Count check also stops Items[0] from being read on an empty list. Example: with
            // [title, img] the icon sits beside the title, while with [img, title] the icon is
            // ignored.
            if (!string.IsNullOrWhiteSpace(Icon) && Items.Where(x => x.Name != "img").Count() > 0 && Items[0].Name != "img")
            {
                var titleHz = Items[0];
                var grid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                };
                

                // Column 0 is a fixed 58-unit icon column, and column 1 takes the remaining width
                // for the first item.
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(58, GridUnitType.Auto)});
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(58, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                var image = Methods.CachedImage(32, 32, Icon, false);
                // Kept so that the card-level tap further down can rotate this icon.
                this.ICON_Ref = image;
                
                image.HorizontalOptions = LayoutOptions.Center;
                image.VerticalOptions = LayoutOptions.Start;
                image.Margin = new Thickness(5);

                if (!string.IsNullOrWhiteSpace(IconRedirectUrl))
                {
                    image.TapEventAddOrReplace(async () =>
                    {
                        await image.AnimationRotate();
                        await Methods.RedirectURL(IconRedirectUrl);
                    });
                }

                image.PropertySet(IconProperties);

                grid.Children.Add(image, 0, 0);

                // Only title, text and url are placed beside the icon; any other name leaves just
                // the icon, and the item is still removed. Unlike the loop below, a blank value is
                // not skipped here.
                switch (titleHz.Name)
                {
                    case "title":
                        var title = LabelControl(RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.title, titleHz);
                        title.VerticalTextAlignment = TextAlignment.Center;
                        title.VerticalOptions = LayoutOptions.Center;
                        grid.Children.Add(title, 1, 0);
                        break;
                    case "text":
                        var text = LabelControl(RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.text, titleHz);
                        text.VerticalTextAlignment = TextAlignment.Center;
                        text.VerticalOptions = LayoutOptions.Center;
                        grid.Children.Add(text, 1, 0);
                        break;

                    case "url":
                        grid.Children.Add(RenteRo.Views.Common.Methods.UrlLabelBuilder(titleHz.Value, false, titleHz.Properties), 1, 0);
                        break;
                }

                staskLayout.Children.Add(grid);
                // Removing the item keeps the loop below from rendering it again. Because Items
                // itself changes, a second Control call on the same Link uses the next item as the
                // header.
                Items.Remove(titleHz);
            }

            foreach (var hz in Items)
            {
                // Items with blank values produce nothing, images included.
                if (string.IsNullOrWhiteSpace(hz.Value)) continue;
                switch (hz.Name)
                {
                    case "title":
                        staskLayout.Children.Add(LabelControl(RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.title, hz));
                        break;
                    case "text":
                        staskLayout.Children.Add(LabelControl(RenteRo.Views.TextContent.Models.ResponceModel.TextContentModel.ItemType.text, hz));
                        break;
                    case "img":
                        var image = RenteRo.Views.Common.Methods.CachedImage(900, hz.Value, false);
                        image.HorizontalOptions = settings.ImageHorizontalOptions;
                        image.VerticalOptions   = settings.ImageVerticalOptions;
                        image.Aspect            = settings.ImageAspect;
                        image.Margin            = new Thickness(0);
                        image.PropertySet(hz.Properties);

                        staskLayout.Children.Add(image);
                        // Wired after the image is added; ImageClick decides whether the image
                        // gets a tap at all.
                        ImageClick(image, hz.Value, hz.RedirectUrl);
                        break;

                    case "url":
                        staskLayout.Children.Add(RenteRo.Views.Common.Methods.UrlLabelBuilder(hz.Value, true, hz.Properties));
                        break;
                }
            }

            // The separator is always added and only its visibility changes, so it occupies a slot
            // in the layout either way.
            var separator = new SeparatorView()
            {
                Margin = new Thickness(5, 10)
            };
            staskLayout.Children.Add(separator);

            separator.IsVisible = settings.SeparatorVisible;
            // The per-card value wins over the Settings default whenever it is set.
            if (SeparatorVisible != null) separator.IsVisible = SeparatorVisible.Value;

            if (!string.IsNullOrWhiteSpace(RedirectUrl))
            {
                staskLayout.TapEventAddOrReplace(async () =>
                {
                    // ICON_Ref is read when the tap fires, not when the handler is wired.
                    if (this.ICON_Ref != null) await this.ICON_Ref.AnimationRotate();
                    await Methods.RedirectURL(RedirectUrl);
                });
            }

            // StackLayout also satisfies a T of Layout or View, so those return the bare layout;
            // only a T of Frame or ContentView reaches the frame.
            if (staskLayout is T) return (T)(object)staskLayout;

            //если нужен не StaskLayout обернем его в Frame и вернем базовый View
            var frame = new Frame()
            {
                Content = staskLayout,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                CornerRadius = settings.CornerRadius,
                HasShadow = false
            };

            if (frame is T) return (T)(object)frame;


            // Any other T, such as Grid or Label, yields null.
            return null;
        }

    }
}
