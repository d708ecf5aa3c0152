/*
 * Builds a vertical StackLayout from a list of Item descriptions and returns it wrapped in a
 * ContentView. GetView walks Items in order. Each Item's Type picks a branch that converts
 * Model.Obj into the shape that branch expects and appends one or more views. Render selects a
 * layout for text items, and Model.RenderParams supplies property dictionaries. StackProperties
 * styles the outer stack, and the page argument is only passed on to link controls.
 */
using RenteRo.Views.Common.Models;
using RenteRo.Views.Common.Static;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Common.Controls
{
    /// <summary>
    /// Универсальный элемент
    /// </summary>
    public class UniversalItemStack
    {
        /// <summary>
        /// Свойства верхнего Stack
        /// </summary>
        public Dictionary<string, string> StackProperties { get; set; }

        /// <summary>
        /// Entries are rendered in list order, and a null list is treated as empty.
        /// </summary>
        public List<Item> Items { get; set; }

        /// <summary>
        /// Output order follows Items and, within an item, the order of its converted list or
        /// dictionary. A null Items gives an empty stack inside the wrapper.
        /// </summary>
        public View GetView(Page page)
        {
            var main = new StackLayout();
            main.PropertySet(StackProperties);

            foreach (var item in Items ?? new List<Item>())
            {
                // Each item gets its own queue built from its RenderParams, so entries never carry
                // over from one item to the next. With no RenderParams the queue stays empty.
                var queueRP = new Queue<Dictionary<string, string>>();
                if (item.Model.RenderParams != null)
                {
                    queueRP = new Queue<Dictionary<string, string>>(item.Model.RenderParams);
                }


                // Type is matched case-sensitively against literal strings and against Types
                // member names via nameof. Any other value matches no case and adds nothing for
                // that item.
                switch (item.Type)
                {
                    case "TextItem":
                        {
                            var model = JsonNewtonTools.ConvertToArray<List<TextItem>>(item.Model.Obj);
                            // Only the TableView render is handled for TextItem. Any other Render
                            // value leaves this item without output.
                            if (item.Render == "TableView")
                            {
                                main.Children.Add(new TextItem.TableView(model));
                            }
                            break;
                        }

                    case "TextItemImage":
                        {
                            var model = JsonNewtonTools.ConvertToArray<List<TextItemImage>>(item.Model.Obj);
                            // Render strings come from TextItemImage member names via nameof, so
                            // the accepted values are TableView, RowView, RowItem and FlexView.
                            // RowItem adds one view per element instead of one view for the whole
                            // list, and only FlexView receives the queue of render parameters.
                            switch (item.Render)
                            {
                                case nameof(TextItemImage.TableView):
                                    main.Children.Add(new TextItemImage.TableView(model));
                                    break;
                                case nameof(TextItemImage.RowView):
                                    main.Children.Add(new TextItemImage.RowView(model));
                                    break;
                                case nameof(TextItemImage.RowItem):
                                    foreach (var m in model)
                                    {
                                        main.Children.Add(m.RowItem(null));
                                    }
                                    break;
                                case nameof(TextItemImage.FlexView):
                                    main.Children.Add(new TextItemImage.FlexView(model, queueRP));
                                    break;
                            }
                            break;
                        }
                    case nameof(Types.AccordionParameters):
                        {
                            // Each dictionary key becomes a collapsed accordion titled with the
                            // key and holding a table of that key's items. A null conversion
                            // result becomes an empty dictionary, so no accordion is added.
                            var model = JsonNewtonTools.ConvertToObject<Dictionary<string, List<TextItemImage>>>(item.Model.Obj) ?? new Dictionary<string, List<TextItemImage>>();
                            var iterator = 0;
                            foreach (var mod in model)
                            {
                                // The counter is raised before use, so numbering starts at 1. For
                                // example, Prefix "acc" with two keys gives "acc_1" and "acc_2" in
                                // the dictionary's enumeration order, and a null Prefix gives
                                // "_1".
                                iterator++;
                                var tableView = new TextItemImage.TableView(mod.Value);
                                var acc = new Accordion($"{item.Model.Prefix}_{iterator}", Accordion.State.Collaps) { Title = mod.Key };
                                acc.Margin = 0;
                                acc.HeadBackgroundColor = Color.Transparent;
                                acc.HeadTextColor = Color.Gray;
                                acc.HeadIcon = "right_black.png";
                                acc.AccordionContent.Children.Add(tableView);
                                main.Children.Add(acc);
                            }
                            break;
                        }
                    case nameof(Types.AccordionLinks):
                        {
                            // Uses the same per-key accordion scheme as AccordionParameters, but
                            // each key's Link list becomes one StackLayout control per link, and
                            // the content padding is set to 0.
                            var model = JsonNewtonTools.ConvertToObject<Dictionary<string, List<Link>>>(item.Model.Obj) ?? new Dictionary<string, List<Link>>();
                            var iterator = 0;
                            foreach (var mod in model)
                            {
                                iterator++;
                                var acc = new Accordion($"{item.Model.Prefix}_{iterator}", Accordion.State.Collaps) { Title = mod.Key };
                                acc.Margin = 0;
                                acc.HeadBackgroundColor = Color.Transparent;
                                acc.HeadIcon = "right_black.png";
                                acc.HeadTextColor = Color.Gray;
                                acc.AccordionContent.Padding = 0;
                                foreach (var link in mod.Value)
                                {
                                    var t = link.Control<StackLayout>(page, new Link.Settings());
                                    acc.AccordionContent.Children.Add(t);
                                }
                                main.Children.Add(acc);
                            }
                            break;
                        }

                    case "Link":
                        {
                            // Each link becomes its own StackLayout, appended directly to the main
                            // stack without a frame or accordion.
                            var model = JsonNewtonTools.ConvertToArray<List<Link>>(item.Model.Obj) ?? new List<Link>();
                            foreach (var mod in model)
                            {
                                main.Children.Add(mod.Control<StackLayout>(page, new Link.Settings()));
                            }
                            break;
                        }

                    case nameof(Types.LinkInFrame):
                        {
                            var model = JsonNewtonTools.ConvertToArray<List<Link>>(item.Model.Obj);
                            // Only the first RenderParams entry is read, and that one dictionary
                            // is applied to every frame of this item. With no entries, props stays
                            // null and is passed to PropertySet as it is.
                            Dictionary<string, string> props = null;
                            if (queueRP.Count != 0)
                            {
                                props = queueRP.Dequeue();
                            }
                            foreach (var mod in model ?? new List<Link>())
                            {
                                var frame = mod.Control<Frame>(page, new Link.Settings());
                                frame.PropertySet(props);
                                main.Children.Add(frame);
                            }
                            break;
                        }
                    case nameof(Types.SeparatorView):
                        {
                            // Only the first RenderParams entry styles the line. With two
                            // dictionaries in RenderParams, the first is used and the second is
                            // never read, because the queue is rebuilt for each item.
                            Dictionary<string, string> props = null;
                            if (queueRP.Count != 0)
                            {
                                props = queueRP.Dequeue();
                            }
                            main.Children.Add(new SeparatorView().PropertySet(props));
                            break;
                        }
                    case nameof(Types.Xaml):
                        {
                            // Each string is loaded as XAML into its own ContentView.
                            var model = JsonNewtonTools.ConvertToArray<List<string>>(item.Model.Obj);
                            foreach (var mod in model ?? new List<string>())
                            {
                                // A string that throws while loading is dropped, and the loop
                                // moves on to the next string.
                                try
                                {
                                    var cv = new ContentView();
                                    cv.LoadFromXaml(mod);
                                    main.Children.Add(cv);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            break;
                        }
                    case nameof(Types.XamlX):
                        {
                            // Each entry pairs a XAML string with a redirect for the whole view
                            // and optional tap handlers for named elements inside it.
                            var model = JsonNewtonTools.ConvertToArray<List<Item.ArrModel.XamlX>>(item.Model.Obj);
                            foreach (var mod in model ?? new List<Item.ArrModel.XamlX>())
                            {
                                try
                                {
                                    var cv = new ContentView();
                                    cv.LoadFromXaml(mod.Xaml);
                                    // Tapping anywhere on the loaded view plays the scale
                                    // animation, waits for it to finish, then redirects to the
                                    // entry's RedirectUrl.
                                    cv.TapEventAddOrReplace(async () =>
                                    {
                                        await cv.AnimationScale();
                                        await Methods.RedirectURL(mod.RedirectUrl);
                                    });
                                    main.Children.Add(cv);
                                    // Named elements are looked up only after the XAML is loaded.
                                    // An XName that matches no element is skipped.
                                    if (mod.Events != null)
                                        foreach (var e in mod.Events)
                                        {
                                            var elem = cv.FindByName<View>(e.XName);
                                            if (elem != null)
                                            {
                                                elem.TapEventAddOrReplace(async () =>
                                                {
                                                    // None, like any value without its own case, runs no
                                                    // animation but still redirects.
                                                    switch (e.Animation)
                                                    {
                                                        case Item.ArrModel.XamlX.TapEvent.TabAnimation.Scale:
                                                            await elem.AnimationScale();
                                                            break;
                                                        case Item.ArrModel.XamlX.TapEvent.TabAnimation.Rotate:
                                                            await elem.AnimationRotate();
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                    
                                                    // The redirect waits for the animation to finish.
                                                    // Because foreach gives each closure its own e, each
                                                    // element redirects to its own RedirectUrl.
                                                    await Methods.RedirectURL(e.RedirectUrl);
                                                });
                                            }
                                        }
                                }
                                catch (Exception)
                                {

                                }
                            }
                            break;
                        }
                }
            }

            // The stack is wrapped so the caller receives a single View.
            return new ContentView
            {
                Content = main
            };
        }

        /// <summary>
        /// One entry of the layout description: Type chooses the branch in GetView, Render the
        /// layout within it, and Model the data.
        /// </summary>
        public class Item
        {
            public string Type { get; set; }
            public string Render { get; set; }
            public ArrModel Model { get; set; }

            public class ArrModel
            {
                /// <summary>
                /// Held as a plain object and converted per branch into a list of items, a
                /// dictionary of lists, or a list of strings or XamlX entries.
                /// </summary>
                public object Obj { get; set; }
                /// <summary>
                /// Consumed as a queue: FlexView gets every entry, while LinkInFrame and
                /// SeparatorView take only the first.
                /// </summary>
                public List<Dictionary<string, string>> RenderParams { get; set; }
                /// <summary>
                /// Read only by the two accordion branches, which append an underscore and a
                /// counter to it.
                /// </summary>
                public string Prefix { get; set; }

                /// <summary>
                /// Element shape read by the XamlX branch.
                /// </summary>
                public class XamlX
                {
                    public string Xaml { get; set; }
                    public string RedirectUrl { get; set; }
                    public List<TapEvent> Events { get; set; }

                    public class TapEvent
                    {
                        /// <summary>
                        /// Ищем чтоб добавить событие
                        /// </summary>
                        public string XName { get; set; }
                        /// <summary>
                        /// Редирект URL если потребуется
                        /// </summary>
                        public string RedirectUrl { get; set; }

                        /// <summary>
                        /// An unset value stays at None, the first member, so no animation plays
                        /// before the redirect.
                        /// </summary>
                        public TabAnimation Animation { get; set; }

                        public enum TabAnimation
                        {
                            None,
                            Scale,
                            Rotate
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Member names serve only as branch strings through nameof, and their numeric values are
        /// never used. Being private, the enum documents the expected JSON shapes but cannot be
        /// referenced outside this class.
        /// </summary>
        private enum Types
        {
            /// <summary>
            /// Аккордеон с ключем в названии
            /// <code>
            /// {
            ///     "Просмотреть состояние счета" : [{},{},{},{}],
            ///     "Просмотреть состояние счета2" : [{},{},{},{}]
            /// }
            /// </code>
            /// </summary>
            AccordionParameters,
            /// <summary>
            /// Аккордеон с ключами в названии
            /// <code>
            /// {
            ///     "Посмотреть номер счета" : [{},{},{},{}]
            /// }
            /// </code>
            /// </summary>
            AccordionLinks,
            /// <summary>
            /// Expects a list of links, each rendered as a Frame.
            /// </summary>
            LinkInFrame,
            /// <summary>
            /// Линия
            /// </summary>
            SeparatorView,
            /// <summary>
            /// Xaml код в строковом представлении
            /// <code>
            /// [
            ///     "&lt;ContentView xmlns=..."
            /// ]
            /// </code>
            /// </summary>
            Xaml,
            /// <summary>
            /// Xaml код
            /// <code>
            /// [
            ///     {
            ///         "Xaml" : @"&lt;ContentView xmlns=...",
            ///         "RedirectUrl" : "...",
            ///         "Events" : [
            ///             {
            ///             "XName" : "Backgr", // <- из xaml элемента - Name="Backgr"
            ///             "RedirectUrl" : "..."
            ///             "Animation" : "Scale"
            ///             }
            ///         ]
            ///     }
            /// ]
            /// </code>
            /// </summary>
            XamlX,
        }
    }
}
