/*
 * Extension helpers for Xamarin.Forms pages and views. They cover small text formatting, toolbar
 * buttons, syncing StackLayout children, applying string-keyed properties to controls, simple
 * animations, tap handling and closing popups. The toolbar builders add items to a page's
 * ToolbarItems and route their commands through the page's ISearch, ISorted or IFilter interface.
 * Sort, filter and cart items are found again later by their BindingContext, which serves as a
 * marker, so repeated calls do not stack duplicates. The PropertySet overloads turn a dictionary
 * of string keys and values, plus for images the query string of the image source, into typed
 * property assignments. Each overload handles its control-specific keys and passes every other key
 * to one shared View handler. SetKey is meant to stamp a list before ChildrenRemoveNotExists
 * compares the stack against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Common.Static;
using RenteRo.Views.Store.Models;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace RenteRo
{
    /// <summary>
    /// Static class with no fields. The only state its members touch is the objects passed in, the
    /// toolbar of the given page and, for the home button, Application.Current.MainPage.
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// Builds the format string "{0:N" + x + "}", so x is the number of decimal places and
        /// grouping follows the current culture. For example, 1234.5m with x = 2 gives "1,234.50"
        /// under an English culture.
        /// </summary>
        public static string F(this decimal val, int x)
        {
            return String.Format("{0:N" + x + "}", val);
        }
        /// <summary>
        /// Splits the TimeSpan's default text at colons and joins the first two parts with a dot.
        /// For example, 09:30:15 gives "09.30": seconds are dropped, not rounded.
        /// </summary>
        public static string ToShortString(this TimeSpan time)
        {
            var x = time.ToString().Split(':');
            return x[0] + "." + x[1];
        }
        /// <summary>
        /// True when the page is itself on its navigation's modal stack, or is the current page of
        /// a NavigationPage pushed modally. ToolButtonHome uses this to skip modal pages.
        /// </summary>
        public static bool IsModal(this Page page)
        {
            // Fast path: the page object itself was pushed modally.
            if (page.Navigation.ModalStack.Any(p => page == p))
            {
                return true;
            }

            // Second pass for pages wrapped in a NavigationPage before being pushed modally, where
            // the modal stack holds the wrapper and not the page.
            for (var i = 0; i < page.Navigation.ModalStack.Count(); i++)
            {
                if (page.Navigation.ModalStack[i] is NavigationPage)
                {
                    // Only CurrentPage of each wrapper is compared, so a page deeper in that
                    // wrapper's own navigation stack returns false here.
                    if (page == (page.Navigation.ModalStack[i] as NavigationPage).CurrentPage)
                    {
                        return true;
                    }
                }
                else if (page == page.Navigation.ModalStack[i])
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Serializes with Newtonsoft.Json's default settings and returns the JSON text.
        /// </summary>
        public static string JsonSerialize(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        /// <summary>
        /// Returns the string unchanged when it fits; otherwise cuts it to limit characters and
        /// appends "...". The result is then limit + 3 characters long. For example, "Hello world"
        /// with limit 5 gives "Hello...". A null string throws on the Length check.
        /// </summary>
        public static string LengthLimit(this string str, int limit)
        {
            if (str.Length <= limit)
            {
                return str;
            }

            str = new String(str.Take(limit).ToArray()) + "...";

            return str;
        }
        /// <summary>
        /// Adds an icon-only toolbar item that pops the top modal page from this page's navigation.
        /// The item is returned so the caller can adjust it further.
        /// </summary>
        public static ToolbarItem ToolButtonModalPageBack(this Page page)
        {
            var toolButton = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("back.png"),
                Command = new Command(() => page.Navigation.PopModalAsync())
            };

            page.ToolbarItems.Add(toolButton);

            return toolButton;
        }
        /// <summary>
        /// Adds a secondary, text-only toolbar item that toggles a search bar on the page that
        /// handles search.
        /// </summary>
        public static ToolbarItem ToolButtonSearch(this Page page)
        {
            var toolButton = new ToolbarItem
            {
                Text = "Поиск",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(() =>
                {
                    ISearch search;

                    // On a TabbedPage the search bar belongs to the selected tab, so the current
                    // child page is asked instead of the container. The check runs at tap time, so
                    // it follows tab changes.
                    if (page is TabbedPage)
                    {
                        search = (page as TabbedPage).CurrentPage as ISearch;
                    }
                    else
                    {
                        search = page as ISearch;
                    }

                    // When neither the page nor its current tab implements ISearch, the tap does
                    // nothing.
                    if (search == null)
                    {
                        return;
                    }

                    search.SearchBarToggle();
                })
            };

            page.ToolbarItems.Add(toolButton);

            return toolButton;
        }
        /// <summary>
        /// Adds a home icon with Priority 10 to non-modal pages only; on a modal page the method
        /// returns without adding anything.
        /// </summary>
        public static void ToolButtonHome(this Page page)
        {

            if (page.IsModal())
            {
                return;
            }
            
            page.ToolbarItems.Add(
                new ToolbarItem
                {
                    IconImageSource = ImageSource.FromFile("home.png"),
                    Priority = 10,
                    Command = new Command(async () =>
                    {
                        // The app's MainPage, not this page, decides the route. If anything is
                        // shown modally, a fresh NavigationPage around the home master-detail page
                        // replaces MainPage, discarding the modal and navigation stacks in one
                        // step.
                        if (Application.Current.MainPage.Navigation.ModalStack.Count() > 0)
                        {
                            Application.Current.MainPage = new NavigationPage(new Views.Home.Home_MasterDetailPage());
                        }
                        else
                        {
                            // With no modal pages open, popping the main navigation stack to its
                            // root is enough to reach home.
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                        }
                    })
                }
            );
        }
        /// <summary>
        /// Adds a refresh item whose command resets sorting and filtering to index 0, when the page
        /// supports them, and then calls the supplied update delegate.
        /// </summary>
        public static ToolbarItem ToolButtonRefresh(this Page page, Action update)
        {
            var result = new ToolbarItem
            {
                Text = "Обновить",
                Command = new Command(() =>
                {
                    // The resets come before update() so that the reload runs with the first sort
                    // and filter entries. Pages without ISorted or IFilter skip the matching
                    // reset.
                    if (page is ISorted)
                    {
                        (page as ISorted).SortedIndex = 0;
                    }

                    if (page is IFilter)
                    {
                        (page as IFilter).FilterIndex = 0;
                    }

                    update();
                })
            };

            // On iOS the item goes to the secondary menu as text. On Android it is a primary item
            // with an icon. On other platforms Order keeps its default and no icon is set.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    result.Order = ToolbarItemOrder.Secondary;
                    break;
                case Device.Android:
                    result.Order = ToolbarItemOrder.Primary;
                    result.IconImageSource = ImageSource.FromFile("refresh.png");
                    break;
            }

            page.ToolbarItems.Add(result);

            return result;
        }
        /// <summary>
        /// Adds a secondary "sort" item listing the given entries in an action sheet. Nothing is
        /// added for a null or empty list.
        /// </summary>
        public static void ToolButtonSorted(this Page page, IEnumerable<string> items)
        {
            if (items == null || items.Count() == 0)
            {
                return;
            }

            // The string "ToolButtonSorted" stored as BindingContext marks this item, so calling
            // the method again on the same page adds no second copy. Changing that string here
            // requires the same change in the item below.
            if (page.ToolbarItems.FirstOrDefault(x => x.BindingContext != null && x.BindingContext.ToString() == "ToolButtonSorted") != null)
            {
                return;
            }

            page.ToolbarItems.Add(
                new ToolbarItem
                {
                    Text = "Упорядочить",
                    Order = ToolbarItemOrder.Secondary,
                    BindingContext = "ToolButtonSorted",
                    Command = new Command(() =>
                    {
                        // Hard cast at tap time: the page must implement ISorted, otherwise the
                        // command throws InvalidCastException.
                        ISorted ipage = (ISorted)page;

                        // Shows the entries as action-sheet buttons through the shared helper. The
                        // callback receives the chosen text, and null is ignored as no choice.
                        RenteRo.Views.Common.Methods.DisplayActionSheet(page, null, null, null, new Action<string>(x =>
                        {
                            if (x == null)
                            {
                                return;
                            }

                            // The stored index is the position of the chosen text in items. For
                            // example, entries ["Name", "Price", "Date"] and choice "Price" give
                            // SortedIndex 1. With duplicate texts IndexOf always picks the first.
                            ipage.SortedIndex = items.ToList().IndexOf(x);
                            DEVICE.ToastLong("Применен фильтр " + x);
                            // Clean runs before Update, so the page clears its current content
                            // before reloading with the new SortedIndex.
                            ipage.Clean();
                            ipage.Update();
                        }), items.ToArray());
                    })
                }
            );
        }
        /// <summary>
        /// Same pattern as ToolButtonSorted, but for IFilter and FilterIndex. It is also skipped
        /// for a null or empty list.
        /// </summary>
        public static void ToolButtonFilter(this Page page, IEnumerable<string> items)
        {
            if (items == null || items.Count() == 0)
            {
                return;
            }

            // The "ToolButtonFilter" marker in BindingContext stops a second filter item from
            // being added to the same page.
            if (page.ToolbarItems.FirstOrDefault(x => x.BindingContext != null && x.BindingContext.ToString() == "ToolButtonFilter") != null)
            {
                return;
            }

            page.ToolbarItems.Add(
                new ToolbarItem
                {
                    Text = "Фильтр",
                    BindingContext = "ToolButtonFilter",
                    Order = ToolbarItemOrder.Secondary,
                    Command = new Command(() =>
                    {
                        // The page must implement IFilter, otherwise tapping the item throws
                        // InvalidCastException.
                        IFilter ipage = (IFilter)page;

                        RenteRo.Views.Common.Methods.DisplayActionSheet(page, null, null, null, new Action<string>(x =>
                        {
                            if (x == null)
                            {
                                return;
                            }

                            // The index of the chosen text in items becomes FilterIndex. For
                            // example, ["All", "Active"] with "Active" chosen gives 1. Clean and
                            // Update then reload the page with that filter.
                            ipage.FilterIndex = items.ToList().IndexOf(x);
                            DEVICE.ToastLong("Применен фильтр " + x);
                            ipage.Clean();
                            ipage.Update();
                        }), items.ToArray());
                    })
                }
            );
        }
        /// <summary>
        /// Shows or updates the cart badge. Called without a count, it first fetches the current
        /// order and then calls itself again with the item count. Called with a count, it adds,
        /// updates or removes the cart item on the page's toolbar.
        /// </summary>
        public static void ToolButtonStoreCard(this Page page, OrderResultResponse orderResultResponse = null)
        {
            if (orderResultResponse == null)
            {
                // Requests "Model" with Type "Store.Order" and needAuth set. The callback's first
                // argument is read as the Order, and a null Items list counts as 0.
                HTTP.REQUEST<Order>("Model", new { Type = "Store.Order" }, (x, y, z) =>
                {
                    // The recursive call that changes the toolbar is queued on the UI thread
                    // through Device.BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.ToolButtonStoreCard(new OrderResultResponse
                        {
                            OrderCount = x.Items != null ? x.Items.Count() : 0
                        });
                    });
                }, needAuth: true);
            }
            else
            {
                // The cart item is recognised by having an OrderResultResponse as BindingContext,
                // so at most the first such item is managed.
                var result = page.ToolbarItems.FirstOrDefault(x => x.BindingContext is OrderResultResponse);

                // A count of 0 removes any existing cart item; when none exists, nothing changes.
                if (orderResultResponse.OrderCount == 0)
                {
                    if (result != null)
                    {
                        page.ToolbarItems.Remove(result);
                    }
                }
                else
                {
                    if (result == null)
                    {
                        // A new item is primary with Priority 0, shows the count as text next to
                        // the cart icon, and pushes OrderPage onto this page's navigation when
                        // tapped.
                        result = new ToolbarItem
                        {
                            Order = ToolbarItemOrder.Primary,
                            Priority = 0,
                            BindingContext = orderResultResponse,
                            Text = orderResultResponse.OrderCount.ToString(),
                            IconImageSource = ImageSource.FromFile("shopping_card.png"),
                            Command = new Command(async () => await page.Navigation.PushAsync(new Views.Store.OrderPage()))
                        };

                        page.ToolbarItems.Add(result);
                    }
                    else
                    {
                        // An existing item only gets its text refreshed; its BindingContext stays
                        // the response it was created with.
                        result.Text = orderResultResponse.OrderCount.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Adds implicit Button and ActivityIndicator styles to the page's resources, so they apply
        /// to every such control on the page that sets no style of its own.
        /// </summary>
        public static void StyleSetter(this Page page)
        {
            // Buttons are centred and expanded horizontally, with a transparent background and
            // DodgerBlue text.
            page.Resources.Add(new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Button.TextColorProperty, Value = Color.DodgerBlue },
                }
            });

            // Activity indicators get Colors.Gray and a requested width of 30.
            page.Resources.Add(new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    new Setter { Property = ActivityIndicator.ColorProperty, Value = Colors.Gray },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30 }
                }
            });

            // Every page except a PopupPage gets a white background; popup pages keep their own
            // background.
            if (page is PopupPage == false)
            {
                page.BackgroundColor = Color.White;
            }
        }
        /// <summary>
        /// Same two implicit styles as the Page overload, scoped to one view's resources. No
        /// background colour is set here.
        /// </summary>
        public static void StyleSetter(this View view)
        {
            view.Resources.Add(new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Button.TextColorProperty, Value = Color.DodgerBlue },
                }
            });

            view.Resources.Add(new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    new Setter { Property = ActivityIndicator.ColorProperty, Value = Colors.Gray },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 30 }
                }
            });
        }
        /// <summary>
        /// Resets the background of every child of type T to default_color, then paints sender with
        /// active_color. Because the reset comes first, sender ends up highlighted even when it is
        /// itself a T. Sender is coloured even if it is not in this stack.
        /// </summary>
        public static void ChildrenSelectedToggle<T>(this StackLayout stack, View sender, Color active_color, Color default_color)
        {
            foreach (var child in stack.Children.Where(x => x is T))
            {
                child.BackgroundColor = default_color;
            }

            sender.BackgroundColor = active_color;
        }
        /// <summary>
        /// Same toggle, but it resets only children whose runtime type equals sender's exactly;
        /// subclasses and base types keep their colour.
        /// </summary>
        public static void ChildrenSelectedToggle(this StackLayout stack, View sender, Color active_color, Color default_color)
        {
            foreach (var child in stack.Children.Where(x => x.GetType() == sender.GetType()))
            {
                child.BackgroundColor = default_color;
            }

            sender.BackgroundColor = active_color;
        }
        /// <summary>
        /// Variant that only checks children that are StackLayouts; see the generic method below.
        /// </summary>
        public static void ChildrenRemoveNotExists(this StackLayout stack, List<IItem> items, string key) => ChildrenRemoveNotExists<StackLayout>(stack, items, key);
        /// <summary>
        /// These five one-line members forward unchanged to Views.Common.Methods or DEVICE, so
        /// callers can use extension syntax; their behaviour lives in those methods.
        /// </summary>
        public static Task<string> RedirectURL(this string url) => Views.Common.Methods.RedirectURL(url);
        public static int Pagenation(this int loaded) => Views.Common.Methods.Pagenation(loaded);
        public static void ToastLong(this string message, Page page) => DEVICE.ToastLong(message, page);
        public static void ErrorAction(this string message, Page page) => Views.Common.Methods.ErrorAction(message, page);
        public static View UrlLabelBuilder(this string source, bool icon_visible, Dictionary<string, string> properties) => Views.Common.Methods.UrlLabelBuilder(source, icon_visible, properties);
        /// <summary>
        /// Removes children of type T whose IItem has this SyncKey but whose Id no longer appears
        /// among the items with the same key. Children with another key or no IItem are left alone.
        /// items must not be null.
        /// </summary>
        public static void ChildrenRemoveNotExists<T>(this StackLayout stack, List<IItem> items, string key)
        {
            // ToList takes a snapshot, because removing from stack.Children while enumerating it
            // directly would invalidate the enumerator.
            foreach (var child in stack.Children.Where(x => x is T).ToList())
            {
                IItem item = child.BindingContext as IItem;

                if (item == null)
                {
                    continue;
                }

                // Children stamped with a different key belong to another list, so they are never
                // removed by this pass.
                if (item.SyncKey != key)
                {
                    continue;
                }

                // Example: the stack holds key "a" items with Ids 1, 2 and 3, and items has key
                // "a" Ids 1 and 3. Child 2 is removed, while a key "b" child with Id 2 stays.
                if (items.FirstOrDefault(x => x.SyncKey == key && x.Id == item.Id) == null)
                {
                    stack.Children.Remove(child);
                }
            }
        }
        /// <summary>
        /// Stamps every item with the key that ChildrenRemoveNotExists later compares against.
        /// Items that are not stamped never match during that pass.
        /// </summary>
        public static void SetKey(this List<IItem> items, string key)
        {
            foreach (var item in items)
            {
                item.SyncKey = key;
            }
        }
        /// <summary>
        /// Matches by IItem Id. A match that is a ContentView is updated in place and keeps its
        /// position in the stack; otherwise the new view is appended.
        /// </summary>
        public static void AddReplaceItem(this StackLayout stack, ContentView view)
        {
            // view.BindingContext must be an IItem: it is dereferenced for each child with an
            // IItem context, so a null there throws. A matching child that is not a ContentView
            // counts as no match.
            var replace = stack.Children.FirstOrDefault(x => x.BindingContext is IItem && (x.BindingContext as IItem).Id == (view.BindingContext as IItem).Id) as ContentView;

            if (replace == null)
            {
                stack.Children.Add(view);
            }
            else
            {
                // The existing view takes over the context and content; the passed view itself is
                // not added to the stack.
                replace.BindingContext = view.BindingContext;
                replace.Content = view.Content;
            }
        }
        /// <summary>
        /// Appends the view only when no ContentView with the same IItem Id is present. Unlike
        /// AddReplaceItem, an existing entry is not refreshed.
        /// </summary>
        public static void AddItem(this StackLayout stack, ContentView view)
        {
            var item = stack.Children.FirstOrDefault(x => x.BindingContext is IItem && (x.BindingContext as IItem).Id == (view.BindingContext as IItem).Id) as ContentView;

            if (item == null)
            {
                stack.Children.Add(view);
            }
        }
        /// <summary>
        /// StackLayout version of add-or-replace. It first binds elem to the item, then either
        /// appends elem or moves its children into the existing StackLayout with the same Id.
        /// </summary>
        public static void AddReplaceItem(this StackLayout stack, StackLayout elem, IItem bindingContext)
        {
            // Set before the lookup, because the Id comparison below reads elem.BindingContext.
            elem.BindingContext = bindingContext;

            var replace = stack.Children.FirstOrDefault(x => x is StackLayout && x.BindingContext is IItem && (x.BindingContext as IItem).Id == (elem.BindingContext as IItem).Id) as StackLayout;

            if (replace == null)
            {
                stack.Children.Add(elem);
            }
            else
            {
                // The old children are cleared so that the matched layout ends up with exactly
                // elem's children, in elem's order.
                replace.Children.Clear();

                // Iterates over a copy of elem.Children, so moving each child into replace cannot
                // disturb the loop.
                foreach (var child in elem.Children.ToList())
                {
                    replace.Children.Add(child);
                }

                replace.BindingContext = elem.BindingContext;
            }
        }
        /// <summary>
        /// Applies only the settings carried in the image source's query string.
        /// </summary>
        public static FFImageLoading.Forms.CachedImage PropertySet(this FFImageLoading.Forms.CachedImage image)
        {
            return image.PropertySet(new Dictionary<string, string>());
        }
        /// <summary>
        /// Builds one settings map from the caller's dictionary plus the query string of the
        /// current source, then applies each entry. Image-specific keys are handled here, and the
        /// rest go to the shared View handler.
        /// </summary>
        public static FFImageLoading.Forms.CachedImage PropertySet(this FFImageLoading.Forms.CachedImage image, Dictionary<string, string> properties)
        {
            // With no image or no source there is nothing to parse, so the image is returned
            // unchanged.
            if (image == null || image.Source == null)
            {
                return image;
            }

            string uri = image.Source.ToString();

            if (String.IsNullOrWhiteSpace(uri))
            {
                return image;
            }

            // The whole source text is parsed as a query string. Segments without a name come back
            // under a null key and are skipped below. Repeated names arrive joined with commas,
            // which matches none of the cases.
            var nameValueCollection = System.Web.HttpUtility.ParseQueryString(uri);

            Dictionary<string, string> _properties = new Dictionary<string, string>();

            // Caller-supplied entries are copied first, so they win over values from the source's
            // query string.
            if (properties != null)
            {
                foreach (var key in properties.Keys)
                {
                    _properties.Add(key, properties[key]);
                }
            }

            foreach (string key in nameValueCollection.AllKeys)
            {
                string _key = key;

                if (_key != null)
                {
                    if (_key.StartsWith("uri:"))
                    {
                        var keys = key.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);

                        if (keys.Length == 2)
                        {
                            _key = keys[1];
                        }
                    }

                    var val = nameValueCollection[key];

                    // A query value is kept only when it is not blank and neither the key nor its
                    // lower-case form is already present. For example, a caller's "Aspect=Fill"
                    // beats "?Aspect=AspectFit", while "?DownsampleWidth=200" is added.
                    if (!String.IsNullOrWhiteSpace(val) && !_properties.ContainsKey(_key) && !_properties.ContainsKey(_key.ToLower()))
                    {
                        _properties.Add(_key, val);
                    }
                }
            }

            foreach (var key in _properties.Keys)
            {
                var val = _properties[key];

                switch (key)
                {
                    // Only the three names listed set Aspect; any other value leaves it unchanged.
                    case "Aspect":
                        switch (val)
                        {
                            case "AspectFill":
                                image.Aspect = Aspect.AspectFill;
                                break;
                            case "AspectFit":
                                image.Aspect = Aspect.AspectFit;
                                break;
                            case "Fill":
                                image.Aspect = Aspect.Fill;
                                break;
                        }
                        break;
                    // bool.TryParse ignores case, so "true" and "True" both work; unparseable text
                    // leaves the property as it was.
                    case "DownsampleToViewSize":
                        {
                            var _DownsampleToViewSize = false;

                            if (bool.TryParse(val, out _DownsampleToViewSize))
                            {
                                image.DownsampleToViewSize = _DownsampleToViewSize;
                            }
                        }
                        break;
                    case "DownsampleHeight":
                        {
                            var _DownsampleHeight = 0.0;

                            if (double.TryParse(val, out _DownsampleHeight))
                            {
                                image.DownsampleHeight = _DownsampleHeight;
                            }
                        }
                        break;
                    case "DownsampleWidth":
                        {
                            var _DownsampleWidth = 0.0;

                            if (double.TryParse(val, out _DownsampleWidth))
                            {
                                image.DownsampleWidth = _DownsampleWidth;
                            }
                        }
                        break;
                    // Replaces the source with the string through ImageSource's implicit
                    // conversion. The query of the new source is not read, because parsing already
                    // happened above.
                    case "Source":
                        {
                            if (String.IsNullOrWhiteSpace(val) == false)
                            {
                                image.Source = val;
                            }
                        }
                        break;
                    // Adds a corner-cut transformation of that size to all corners. Each call
                    // appends another transformation rather than replacing an earlier one.
                    case "AllRounded":
                        {
                            var d = 0.0;

                            if (double.TryParse(val, out d))
                            {
                                image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation(d, FFImageLoading.Transformations.CornerTransformType.AllCut));
                            }
                        }
                        break;
                    // Any other key, such as Margin or HorizontalOptions, falls through to the
                    // shared View handler.
                    default:
                        PropertySet(image, key, val);
                        break;
                }
            }

            return image;
        }
        /// <summary>
        /// Applies only the settings carried in the image source's query string.
        /// </summary>
        public static Xamarin.Forms.Image PropertySet(this Xamarin.Forms.Image image)
        {
            return image.PropertySet(new Dictionary<string, string> { });
        }
        /// <summary>
        /// Xamarin.Forms Image version. Unlike the cached image, a "Source" entry is applied before
        /// the query is read, so settings in the new source's query string are picked up.
        /// </summary>
        public static Xamarin.Forms.Image PropertySet(this Xamarin.Forms.Image image, Dictionary<string, string> properties)
        {
            if (image == null)
            {
                return image;
            }

            if (properties != null)
            {
                // A later pass sends "Source" on to the shared View handler, which has no case for
                // it, so it is applied only here.
                if (properties.ContainsKey("Source"))
                {
                    image.Source = properties["Source"];
                }
            }

            // A null source after the optional replacement means there is no query to read, so the
            // image is returned unchanged.
            if (image.Source == null)
            {
                return image;
            }

            string uri = image.Source.ToString();

            if (String.IsNullOrWhiteSpace(uri))
            {
                return image;
            }

            // Same merge as the cached image: caller entries first, then non-blank query values
            // whose name is not already present.
            var nameValueCollection = System.Web.HttpUtility.ParseQueryString(uri);

            Dictionary<string, string> _properties = new Dictionary<string, string>();

            if (properties != null)
            {
                foreach (var key in properties.Keys)
                {
                    _properties.Add(key, properties[key]);
                }
            }

            foreach (string key in nameValueCollection.AllKeys)
            {
                string _key = key;

                if (_key != null)
                {
                    if (_key.StartsWith("uri:"))
                    {
                        var keys = key.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);

                        if (keys.Length == 2)
                        {
                            _key = keys[1];
                        }
                    }

                    var val = nameValueCollection[key];

                    if (!String.IsNullOrWhiteSpace(val) && !_properties.ContainsKey(_key) && !_properties.ContainsKey(_key.ToLower()))
                    {
                        _properties.Add(_key, val);
                    }
                }
            }

            foreach (var key in _properties.Keys)
            {
                var val = _properties[key];

                // Aspect is the only image-specific key here; every other key goes to the shared
                // View handler.
                if (key == "Aspect")
                {
                    switch (val)
                    {
                        case "AspectFill":
                            {
                                image.Aspect = Aspect.AspectFill;
                            }
                            break;
                        case "AspectFit":
                            {
                                image.Aspect = Aspect.AspectFit;
                            }
                            break;
                        case "Fill":
                            {
                                image.Aspect = Aspect.Fill;
                            }
                            break;
                    }
                }
                else PropertySet(image, key, val);
            }

            return image;
        }
        /// <summary>
        /// Accepts exactly four comma-separated integers in left, top, right, bottom order. For
        /// example, "10,5,10,0" gives Left 10, Top 5, Right 10 and Bottom 0.
        /// </summary>
        static bool ThicknessTryParse(string VAL, out Thickness thickness)
        {
            // On every false return the out value is a zero Thickness, and the callers only assign
            // it when true is returned.
            thickness = new Thickness();

            if (String.IsNullOrWhiteSpace(VAL))
            {
                return false;
            }

            // Empty pieces are dropped, so "10,,5,0,0" still counts as four values. "10,5" fails
            // the count check, and "1.5,0,0,0" fails int parsing.
            var split = VAL.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 4)
            {
                return false;
            }

            int[] _margin = new int[4];

            for (var i = 0; i < split.Length; i++)
            {
                int c = 0;

                if (!int.TryParse(split[i], out c))
                {
                    return false;
                }

                _margin[i] = c;
            }

            thickness = new Thickness(_margin[0], _margin[1], _margin[2], _margin[3]);

            return true;

        }
        /// <summary>
        /// Shared handler for keys common to all views, used as the fallback by the typed
        /// overloads. Unknown keys, and enum values not listed, are ignored without error.
        /// </summary>
        static void PropertySet(View view, string KEY, string VAL)
        {
            switch (KEY)
            {
                case "HorizontalOptions":
                    switch (VAL)
                    {
                        case "Center":
                            view.HorizontalOptions = LayoutOptions.Center;
                            break;
                        case "CenterAndExpand":
                            view.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            break;
                        case "Start":
                            view.HorizontalOptions = LayoutOptions.Start;
                            break;
                        case "StartAndExpand":
                            view.HorizontalOptions = LayoutOptions.StartAndExpand;
                            break;
                        case "End":
                            view.HorizontalOptions = LayoutOptions.End;
                            break;
                        case "EndAndExpand":
                            view.HorizontalOptions = LayoutOptions.EndAndExpand;
                            break;
                    }
                    break;
                case "VerticalOptions":
                    switch (VAL)
                    {
                        case "Center":
                            view.VerticalOptions = LayoutOptions.Center;
                            break;
                        case "CenterAndExpand":
                            view.VerticalOptions = LayoutOptions.CenterAndExpand;
                            break;
                        case "Start":
                            view.VerticalOptions = LayoutOptions.Start;
                            break;
                        case "StartAndExpand":
                            view.VerticalOptions = LayoutOptions.StartAndExpand;
                            break;
                        case "End":
                            view.VerticalOptions = LayoutOptions.End;
                            break;
                        case "EndAndExpand":
                            view.VerticalOptions = LayoutOptions.EndAndExpand;
                            break;
                    }
                    break;
                case "HeightRequest":
                    {
                        double d = 0;

                        // Numeric keys use double.TryParse in the current culture; text that does
                        // not parse leaves the property unchanged.
                        if (double.TryParse(VAL, out d))
                        {
                            view.HeightRequest = d;
                        }
                    }
                    break;
                case "MinimumWidthRequest":
                    {
                        double d = 0;

                        if (double.TryParse(VAL, out d))
                        {
                            view.MinimumWidthRequest = d;
                        }
                    }
                    break;
                case "WidthRequest":
                    {
                        double d = 0;

                        if (double.TryParse(VAL, out d))
                        {
                            view.WidthRequest = d;
                        }
                    }
                    break;
                case "MinimumHeightRequest":
                    {
                        double d = 0;

                        if (double.TryParse(VAL, out d))
                        {
                            view.MinimumHeightRequest = d;
                        }
                    }
                    break;
                // Margin goes through ThicknessTryParse, so it needs exactly four integers, for
                // example "0,10,0,10".
                case "Margin":
                    {
                        Thickness thickness;

                        if (ThicknessTryParse(VAL, out thickness))
                        {
                            view.Margin = thickness;
                        }
                    }
                    break;
                case "IsVisible":
                    {
                        bool b = true;

                        if (bool.TryParse(VAL, out b))
                        {
                            view.IsVisible = b;
                        }
                    }
                    break;
                case "IsEnabled":
                    {
                        bool b = true;

                        if (bool.TryParse(VAL, out b))
                        {
                            view.IsEnabled = b;
                        }
                    }
                    break;
                case "Opacity":
                    {
                        double b = 1;

                        if (double.TryParse(VAL, out b))
                        {
                            view.Opacity = b;
                        }
                    }
                    break;
                case "BackgroundColor":
                    {
                        // Only values starting with '#' reach Color.FromHex, for example
                        // "#FF0000"; named colours are ignored.
                        if (VAL.StartsWith("#"))
                        {
                            view.BackgroundColor = Color.FromHex(VAL);
                        }
                    }
                    break;
                case "AnchorX":
                    {
                        double b = 1;

                        if (double.TryParse(VAL, out b))
                        {
                            view.AnchorX = b;
                        }
                    }
                    break;
                case "AnchorY":
                    {
                        double b = 1;

                        if (double.TryParse(VAL, out b))
                        {
                            view.AnchorY = b;
                        }
                    }
                    break;
                // Replaces any tap handler on the view with one that opens VAL. A blank value
                // leaves the existing gestures untouched.
                case "RedirectURL":
                    {
                        if (String.IsNullOrWhiteSpace(VAL))
                        {
                            return;
                        }

                        view.TapEventAddOrReplace(async () => await RenteRo.Views.Common.Methods.RedirectURL(VAL));
                    }
                    break;
                case "RedirectURLAnimationScale":
                    {
                        if (String.IsNullOrWhiteSpace(VAL))
                        {
                            return;
                        }

                        // Plays the scale-press animation to completion before redirecting. If
                        // both redirect keys are present, the one applied last wins, because each
                        // replaces the tap handler.
                        view.TapEventAddOrReplace(async () =>
                        {
                            await view.AnimationScale();
                            await RenteRo.Views.Common.Methods.RedirectURL(VAL);
                        });
                    }
                    break;
            }
        }
        /// <summary>
        /// Label-specific keys are handled here and the rest go to the shared handler. A null
        /// dictionary returns the label unchanged.
        /// </summary>
        public static Xamarin.Forms.Label PropertySet(this Xamarin.Forms.Label label, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return label;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "FontSize":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                label.FontSize = d;
                            }
                        }
                        break;
                    case "FontAttributes":
                        // FontAttributes takes a single name only; a combined value such as
                        // "Bold,Italic" matches no case.
                        switch (val)
                        {
                            case "Bold":
                                label.FontAttributes = FontAttributes.Bold;
                                break;
                            case "Italic":
                                label.FontAttributes = FontAttributes.Italic;
                                break;
                            case "None":
                                label.FontAttributes = FontAttributes.None;
                                break;
                        }
                        break;
                    case "LineBreakMode":
                        switch (val)
                        {
                            case "CharacterWrap":
                                label.LineBreakMode = LineBreakMode.CharacterWrap;
                                break;
                            case "HeadTruncation":
                                label.LineBreakMode = LineBreakMode.HeadTruncation;
                                break;
                            case "MiddleTruncation":
                                label.LineBreakMode = LineBreakMode.MiddleTruncation;
                                break;
                            case "NoWrap":
                                label.LineBreakMode = LineBreakMode.NoWrap;
                                break;
                            case "TailTruncation":
                                label.LineBreakMode = LineBreakMode.TailTruncation;
                                break;
                            case "WordWrap":
                                label.LineBreakMode = LineBreakMode.WordWrap;
                                break;
                        }
                        break;
                    case "MaxLines":
                        {
                            int lines;

                            if (int.TryParse(val, out lines))
                            {
                                label.MaxLines = lines;
                            }
                        }
                        break;
                    case "LineHeight":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                label.LineHeight = d;
                            }
                        }
                        break;
                    // The Label handles BackgroundColor itself, passing any value to Color.FromHex
                    // without the '#' check used by the shared handler.
                    case "BackgroundColor":
                        label.BackgroundColor = Color.FromHex(val);
                        break;
                    case "TextColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                label.TextColor = Color.FromHex(val);
                            }
                        }
                        break;
                    case "FontFamily":
                        label.FontFamily = val;
                        break;
                    case "VerticalTextAlignment":
                        switch (val)
                        {
                            case "Center":
                                label.VerticalTextAlignment = TextAlignment.Center;
                                break;
                            case "Start":
                                label.VerticalTextAlignment = TextAlignment.Start;
                                break;
                            case "End":
                                label.VerticalTextAlignment = TextAlignment.End;
                                break;
                        }
                        break;
                    case "HorizontalTextAlignment":
                        switch (val)
                        {
                            case "Center":
                                label.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case "Start":
                                label.HorizontalTextAlignment = TextAlignment.Start;
                                break;
                            case "End":
                                label.HorizontalTextAlignment = TextAlignment.End;
                                break;
                        }
                        break;
                    // Padding uses the same four-integer format as Margin.
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                label.Padding = thickness;
                            }
                        }
                        break;
                    case "Text":
                        label.Text = val;
                        break;
                    default:
                        PropertySet(label, key, val);
                        break;
                }
            }

            return label;
        }
        /// <summary>
        /// Handles Padding, Spacing and Orientation for a StackLayout; other keys go to the shared
        /// View handler.
        /// </summary>
        public static Xamarin.Forms.StackLayout PropertySet(this Xamarin.Forms.StackLayout stack, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return stack;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                stack.Padding = thickness;
                            }
                        }
                        break;
                    case "Spacing":
                        {
                            double d = 0;

                            if (double.TryParse(val, out d))
                            {
                                stack.Spacing = d;
                            }
                        }
                        break;
                    case "Orientation":
                        switch (val)
                        {
                            case "Horizontal":
                                stack.Orientation = StackOrientation.Horizontal;
                                break;
                            case "Vertical":
                                stack.Orientation = StackOrientation.Vertical;
                                break;
                        }
                        break;
                    default:
                        PropertySet(stack, key, val);
                        break;
                }
            }

            return stack;
        }
        /// <summary>
        /// Only Padding is Grid-specific; everything else goes to the shared View handler.
        /// </summary>
        public static Xamarin.Forms.Grid PropertySet(this Xamarin.Forms.Grid grid, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return grid;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                grid.Padding = thickness;
                            }
                        }
                        break;
                    default:
                        PropertySet(grid, key, val);
                        break;
                }
            }

            return grid;
        }
        /// <summary>
        /// Handles Padding plus the FlowDirection, Direction and JustifyContent names listed below.
        /// Other keys go to the shared handler.
        /// </summary>
        public static Xamarin.Forms.FlexLayout PropertySet(this Xamarin.Forms.FlexLayout flexLayout, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return flexLayout;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                flexLayout.Padding = thickness;
                            }
                        }
                        break;
                    case "FlowDirection":
                        switch (val)
                        {
                            case "LeftToRight":
                                flexLayout.FlowDirection = FlowDirection.LeftToRight;
                                break;
                            case "MatchParent":
                                flexLayout.FlowDirection = FlowDirection.MatchParent;
                                break;
                            case "RightToLeft":
                                flexLayout.FlowDirection = FlowDirection.RightToLeft;
                                break;
                        }
                        break;
                    case "Direction":
                        switch (val)
                        {
                            case "Column":
                                flexLayout.Direction = FlexDirection.Column;
                                break;
                            case "ColumnReverse":
                                flexLayout.Direction = FlexDirection.ColumnReverse;
                                break;
                            case "Row":
                                flexLayout.Direction = FlexDirection.Row;
                                break;
                            case "RowReverse":
                                flexLayout.Direction = FlexDirection.RowReverse;
                                break;
                        }
                        break;
                    case "JustifyContent":
                        switch (val)
                        {
                            case "Center":
                                flexLayout.JustifyContent = FlexJustify.Center;
                                break;
                            case "End":
                                flexLayout.JustifyContent = FlexJustify.End;
                                break;
                            case "SpaceAround":
                                flexLayout.JustifyContent = FlexJustify.SpaceAround;
                                break;
                            case "SpaceBetween":
                                flexLayout.JustifyContent = FlexJustify.SpaceBetween;
                                break;
                            case "SpaceEvenly":
                                flexLayout.JustifyContent = FlexJustify.SpaceEvenly;
                                break;
                        }
                        break;
                    default:
                        PropertySet(flexLayout, key, val);
                        break;
                }
            }

            return flexLayout;
        }
        /// <summary>
        /// Frame keys: Padding, HasShadow, CornerRadius and BorderColor. BorderColor needs a
        /// leading '#'.
        /// </summary>
        public static Xamarin.Forms.Frame PropertySet(this Xamarin.Forms.Frame frame, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return frame;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                frame.Padding = thickness;
                            }
                        }
                        break;
                    case "HasShadow":
                        {
                            bool b = true;

                            if (bool.TryParse(val, out b))
                            {
                                frame.HasShadow = b;
                            }
                        }
                        break;
                    case "CornerRadius":
                        {
                            // CornerRadius is a float on Frame, so it is parsed with
                            // float.TryParse.
                            float b = 0;

                            if (float.TryParse(val, out b))
                            {
                                frame.CornerRadius = b;
                            }
                        }
                        break;
                    case "BorderColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                frame.BorderColor = Color.FromHex(val);
                            }
                        }
                        break;
                    default:
                        PropertySet(frame, key, val);
                        break;
                }
            }

            return frame;
        }
        /// <summary>
        /// For plain views every key goes straight to the shared handler.
        /// </summary>
        public static Xamarin.Forms.View PropertySet(this Xamarin.Forms.View view, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return view;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                PropertySet(view, key, val);
            }

            return view;
        }
        /// <summary>
        /// Only Height is read, and other keys are ignored: a RowDefinition is not a View, so there
        /// is no fallback.
        /// </summary>
        public static Xamarin.Forms.RowDefinition PropertySet(this Xamarin.Forms.RowDefinition rowDefinition, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return rowDefinition;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "Height":
                        {
                            int height;

                            // An integer becomes an absolute GridLength; for example, "40" gives a
                            // 40-unit row. "Auto" or "*" do not parse, so the height stays
                            // unchanged.
                            if (int.TryParse(val, out height))
                            {
                                rowDefinition.Height = height;
                            }
                        }
                        break;
                }
            }

            return rowDefinition;
        }
        /// <summary>
        /// Entry keys cover font, text colour, alignment, keyboard, placeholder and MaxLength; the
        /// rest go to the shared handler.
        /// </summary>
        public static Xamarin.Forms.Entry PropertySet(this Xamarin.Forms.Entry entry, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return entry;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "FontSize":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                entry.FontSize = d;
                            }
                        }
                        break;
                    case "FontAttributes":
                        switch (val)
                        {
                            case "Bold":
                                entry.FontAttributes = FontAttributes.Bold;
                                break;
                            case "Italic":
                                entry.FontAttributes = FontAttributes.Italic;
                                break;
                            case "None":
                                entry.FontAttributes = FontAttributes.None;
                                break;
                        }
                        break;
                    case "TextColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                entry.TextColor = Color.FromHex(val);
                            }
                        }
                        break;
                    case "FontFamily":
                        entry.FontFamily = val;
                        break;
                    case "VerticalTextAlignment":
                        switch (val)
                        {
                            case "Center":
                                entry.VerticalTextAlignment = TextAlignment.Center;
                                break;
                            case "Start":
                                entry.VerticalTextAlignment = TextAlignment.Start;
                                break;
                            case "End":
                                entry.VerticalTextAlignment = TextAlignment.End;
                                break;
                        }
                        break;
                    case "HorizontalTextAlignment":
                        switch (val)
                        {
                            case "Center":
                                entry.HorizontalTextAlignment = TextAlignment.Center;
                                break;
                            case "Start":
                                entry.HorizontalTextAlignment = TextAlignment.Start;
                                break;
                            case "End":
                                entry.HorizontalTextAlignment = TextAlignment.End;
                                break;
                        }
                        break;
                    case "Keyboard":
                        // The name selects one of the platform's static Keyboard instances;
                        // unknown names keep the current keyboard.
                        switch (val)
                        {
                            case "Default":
                                entry.Keyboard = Keyboard.Default;
                                break;
                            case "Chat":
                                entry.Keyboard = Keyboard.Chat;
                                break;
                            case "Email":
                                entry.Keyboard = Keyboard.Email;
                                break;
                            case "Numeric":
                                entry.Keyboard = Keyboard.Numeric;
                                break;
                            case "Plain":
                                entry.Keyboard = Keyboard.Plain;
                                break;
                            case "Telephone":
                                entry.Keyboard = Keyboard.Telephone;
                                break;
                            case "Text":
                                entry.Keyboard = Keyboard.Text;
                                break;
                            case "Url":
                                entry.Keyboard = Keyboard.Url;
                                break;
                        }
                        break;
                    case "Placeholder":
                        entry.Placeholder = val;
                        break;
                    case "PlaceholderColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                entry.PlaceholderColor = Color.FromHex(val);
                            }
                        }
                        break;
                    // MaxLength must be an integer.
                    case "MaxLength":
                        {
                            int count = 0;

                            if (int.TryParse(val, out count))
                            {
                                entry.MaxLength = count;
                            }
                        }
                        break;
                    default:
                        PropertySet(entry, key, val);
                        break;
                }
            }

            return entry;

        }
        /// <summary>
        /// DatePicker keys include Format and the three dates. Dates are parsed with
        /// DateTime.TryParse in the current culture, and unparseable text is ignored.
        /// </summary>
        public static Xamarin.Forms.DatePicker PropertySet(this Xamarin.Forms.DatePicker datePicker, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return datePicker;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "FontSize":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                datePicker.FontSize = d;
                            }
                        }
                        break;
                    case "FontAttributes":
                        switch (val)
                        {
                            case "Bold":
                                datePicker.FontAttributes = FontAttributes.Bold;
                                break;
                            case "Italic":
                                datePicker.FontAttributes = FontAttributes.Italic;
                                break;
                            case "None":
                                datePicker.FontAttributes = FontAttributes.None;
                                break;
                        }
                        break;
                    case "BackgroundColor":
                        datePicker.BackgroundColor = Color.FromHex(val);
                        break;
                    case "TextColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                datePicker.TextColor = Color.FromHex(val);
                            }
                        }
                        break;
                    case "FontFamily":
                        datePicker.FontFamily = val;
                        break;
                    // Format is assigned as given and used as a .NET date format string.
                    case "Format":
                        datePicker.Format = val;
                        break;
                    case "MaximumDate":
                        {
                            DateTime dateTime;

                            if (DateTime.TryParse(val, out dateTime))
                            {
                                datePicker.MaximumDate = dateTime;
                            }
                        }
                        break;
                    case "MinimumDate":
                        {
                            DateTime dateTime;

                            if (DateTime.TryParse(val, out dateTime))
                            {
                                datePicker.MinimumDate = dateTime;
                            }
                        }
                        break;
                    case "Date":
                        {
                            DateTime dateTime;

                            if (DateTime.TryParse(val, out dateTime))
                            {
                                datePicker.Date = dateTime;
                            }
                        }
                        break;
                    default:
                        PropertySet(datePicker, key, val);
                        break;
                }
            }

            return datePicker;
        }
        /// <summary>
        /// Picker keys: font, background, text colour and font family; the rest go to the shared
        /// handler.
        /// </summary>
        public static Xamarin.Forms.Picker PropertySet(this Xamarin.Forms.Picker picker, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return picker;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "FontSize":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                picker.FontSize = d;
                            }
                        }
                        break;
                    case "FontAttributes":
                        switch (val)
                        {
                            case "Bold":
                                picker.FontAttributes = FontAttributes.Bold;
                                break;
                            case "Italic":
                                picker.FontAttributes = FontAttributes.Italic;
                                break;
                            case "None":
                                picker.FontAttributes = FontAttributes.None;
                                break;
                        }
                        break;
                    case "BackgroundColor":
                        picker.BackgroundColor = Color.FromHex(val);
                        break;
                    case "TextColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                picker.TextColor = Color.FromHex(val);
                            }
                        }
                        break;
                    case "FontFamily":
                        picker.FontFamily = val;
                        break;
                    default:
                        PropertySet(picker, key, val);
                        break;
                }
            }

            return picker;
        }
        /// <summary>
        /// Button keys: font, colours, Padding and Text; the rest go to the shared handler.
        /// </summary>
        public static Xamarin.Forms.Button PropertySet(this Xamarin.Forms.Button button, Dictionary<string, string> properties)
        {
            if (properties == null)
            {
                return button;
            }

            foreach (var key in properties.Keys)
            {
                var val = properties[key];

                switch (key)
                {
                    case "FontSize":
                        {
                            double d;

                            if (double.TryParse(val, out d))
                            {
                                button.FontSize = d;
                            }
                        }
                        break;
                    case "FontAttributes":
                        switch (val)
                        {
                            case "Bold":
                                button.FontAttributes = FontAttributes.Bold;
                                break;
                            case "Italic":
                                button.FontAttributes = FontAttributes.Italic;
                                break;
                            case "None":
                                button.FontAttributes = FontAttributes.None;
                                break;
                        }
                        break;
                    case "BackgroundColor":
                        button.BackgroundColor = Color.FromHex(val);
                        break;
                    case "TextColor":
                        {
                            if (val.StartsWith("#"))
                            {
                                button.TextColor = Color.FromHex(val);
                            }
                        }
                        break;
                    case "FontFamily":
                        button.FontFamily = val;
                        break;
                    case "Padding":
                        {
                            Thickness thickness;

                            if (ThicknessTryParse(val, out thickness))
                            {
                                button.Padding = thickness;
                            }
                        }
                        break;
                    case "Text":
                        button.Text = val;
                        break;
                    default:
                        PropertySet(button, key, val);
                        break;
                }
            }

            return button;
        }

        // Animations
        public static async Task AnimationRotate(this View i)
        {
            // Spins to 360 degrees around the Y axis in 500 ms, then bounces back to 0 over 1500
            // ms, about two seconds in all.
            await i.RotateYTo(360, 500);
            await i.RotateYTo(0, 1500, Easing.BounceOut);
        }
        public static async Task AnimationScale(this View i)
        {
            // A short press effect: shrink to 95 percent, then return to full size, each at the
            // default animation length.
            await i.ScaleTo(0.95, easing: Easing.BounceOut);
            await i.ScaleTo(1, easing: Easing.BounceOut);
        }
        public static async Task AnimationHide(this View view)
        {
            // Fades over 500 ms, then hides the view. Opacity stays at 0, so showing it again
            // needs Opacity restored as well as IsVisible.
            await view.FadeTo(0, 500);
            view.IsVisible = false;
        }

        // Events
        public static void TapEventAddOrReplace(this View i, Action action)
        {
            // Removes every existing tap recognizer, working from a copy of the list, so the view
            // ends up with exactly one. Other gesture types stay.
            foreach (var gesture in i.GestureRecognizers.Where(x => x is TapGestureRecognizer).ToList())
            {
                i.GestureRecognizers.Remove(gesture);
            }

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.NumberOfTapsRequired = 1;
            tap.Tapped += (s, e) =>
            {
                // Whenever TapTimeout() reports true the tap is dropped and the action does not
                // run.
                if (RenteRo.Views.Common.Methods.TapTimeout())
                {
                    return;
                }

                action();
            };
            i.GestureRecognizers.Add(tap);
        }
        /// <summary>
        /// Writes year-month-day and a 24-hour time with seconds, with no fractional seconds and no
        /// time zone.
        /// </summary>
        public static string SQLFormat(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        // PopupPage
        public async static Task CloseAsync(this PopupPage popupPage)
        {
            // A null page is ignored.
            if (popupPage == null)
            {
                return;
            }

            // Works from a copy of the popup stack, because RemovePageAsync changes it. Every
            // entry equal to the page is removed with animation, and a page not on the stack
            // leaves nothing to do.
            foreach (var item in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.ToList())
            {
                if (item.Equals(popupPage))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(item, animate: true);
                }
            }
        }
    }
}
