/*
 * Builds the app's side menu from a "HomePage.GeneralMenu" model fetched through HTTP.REQUEST and
 * turns each item into a tappable row that navigates or opens a URL. Render serializes each
 * delivered menu and compares it with a static copy, so an identical menu over an already-built
 * list is skipped. Clearing and adding rows are queued on the main thread in order, so the clear
 * always runs before the new rows appear. Static helpers let other pages open the reservation
 * journal and visit reservation screens with their own INavigation, and Dialer calls the office
 * phone from the detail page's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceInfo;
using RenteRo.Views.Store;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Journal;
using RenteRo.Views.Notification;
using RenteRo.Views.SubmissionForm;
using Xamarin.Essentials;
using Newtonsoft.Json;
using RenteRo.Views.NTA.History;
using RenteRo.Views.VisitReservation;

namespace RenteRo.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Master
    {
        /// <summary>
        /// JSON of the last menu that was rendered. Being static, it is shared by every Master
        /// instance, but the skip in Render also needs item rows already in body, so a fresh
        /// instance still builds its list.
        /// </summary>
        private static string _stringfyGenerelMenu;

        public Master()
        {
            // Set before InitializeComponent so XAML bindings resolve against the detail page's
            // view model; it stays null if no detail page exists yet.
            BindingContext = Detail.Ref?.viewModel;
            this.StyleSetter();
            InitializeComponent();

            BackgroundColor = Color.Transparent;

            if (Device.RuntimePlatform == Device.Android)
            {
                this.Opacity = 0.75;
            }

            // Hidden until Render receives a non-empty menu and shows it again while clearing the
            // list.
            image_phoneDialer.IsVisible = false;
            labelSettings.TapEventAddOrReplace(() => { Go_Settings(null, null); });

            // Render is async void, so the constructor returns before the menu arrives.
            Render();
        }

        public async void Render()
        {
            Tuple<string> parametr = new Tuple<string>("HomePage.GeneralMenu");
            await HTTP.REQUEST<GeneralMenu>("Model", parametr, (generalMenu, cache, key) =>
            {
                // A missing or empty menu leaves the current rows, background and hidden dialer
                // exactly as they were.
                if (generalMenu == null || generalMenu.Items == null || generalMenu.Items.Count() == 0)
                {
                    return;
                }

                string stringfyGenerelMenu = JsonConvert.SerializeObject(generalMenu);

                // Rows are recognised by a GeneralMenu.Item BindingContext. Example: a second
                // delivery with the same JSON while rows exist returns here, with no clearing or
                // flicker.
                if (body.Children.Where(x => x.BindingContext is GeneralMenu.Item).Count() > 0)
                {
                    if (_stringfyGenerelMenu != null && _stringfyGenerelMenu == stringfyGenerelMenu)
                    {
                        return;
                    }
                }

                // Stored before any UI work, so the next comparison uses this menu even if the
                // queued UI updates have not run yet.
                _stringfyGenerelMenu = stringfyGenerelMenu;

                //UICleaning
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Queued on the main thread ahead of every row addition below, so old rows are
                    // removed before new ones are added.
                    body.Children.Clear();
                    image_phoneDialer.IsVisible = true;
                });

                //UIUpdate
                //BackgroundImage
                if (!string.IsNullOrWhiteSpace(generalMenu.BackgroundImage))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.BackgroundImageSource = generalMenu.BackgroundImage;
                    });
                }

                // Only Android applies the server opacity; a value of 0 is treated as not set and
                // keeps the 0.75 from the constructor.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        break;
                    case Device.Android:
                        {
                            if (generalMenu.Opacity != 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.Opacity = generalMenu.Opacity;
                                });
                            }
                            break;
                        }
                }

                foreach (var i in generalMenu.Items)
                {
                    // A Price item adds the store-card toolbar button. The handler is removed
                    // before being added, so repeated renders keep a single Appearing subscription
                    // that restores the button each time the detail page reappears.
                    if (i.Name == GeneralMenu.ItemNames.Price.ToString())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ToolButtonStoreCard();
                            if (Detail.Ref != null)
                            {
                                Detail.Ref.Appearing -= DetailAppearing;
                                Detail.Ref.Appearing += DetailAppearing;
                            }
                        });
                    }

                    // A non-empty UrlRedirect overrides built-in navigation. A name with no
                    // matching case and no URL leaves SelectAction null, so a tap only animates
                    // and highlights the row.
                    if (string.IsNullOrWhiteSpace(i.UrlRedirect))
                    {
                        switch (i.Name)
                        {
                            // Labels come from nameof, so a server Name must match the enum member
                            // spelling exactly, including case.
                            case nameof(GeneralMenu.ItemNames.Price):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Navigation.PushAsync(new DepartamentsPage());
                                    };
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.ServicesReservation):
                                {
                                    i.SelectAction = Go_ServicesReservation;
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.ServicesReservationJournal):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Go_ServicesReservationJournal(Navigation);
                                    };
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.RoomSchedule):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Navigation.PushAsync(new RenteRo.Views.ROOM.DepartamentsPage());
                                    };
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.NTA):
                                {
                                    i.SelectAction = Go_NTA;
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.Notifications):
                                {
                                    i.SelectAction = Go_NotificationHistory;
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.Feedback):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Navigation.PushAsync(new CommentRouter());
                                    };
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.InformationContent):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Navigation.PushAsync(new TextContent.TextContentPage());
                                    };
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.Settings):
                                {
                                    i.SelectAction = Go_Settings;
                                    break;
                                }
                            case nameof(GeneralMenu.ItemNames.VisitReservationPage):
                                {
                                    i.SelectAction = async (sen, ev) =>
                                    {
                                        await Go_VisitReservationPage(Navigation);
                                    };
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // The lambda captures the loop variable, which C# creates fresh for each
                        // iteration, so every row opens its own item's URL.
                        i.SelectAction = async (sen, ev) =>
                        {
                            await Common.Methods.RedirectURL(i.UrlRedirect);
                        };
                    }

                    // Each row is a padded StackLayout holding a centred grid with a 70-unit icon
                    // column and a text column in one 34-unit row.
                    var stack = new StackLayout { Padding = new Thickness(10) };
                    {
                        Grid grid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(70) },
                            new ColumnDefinition()
                        },
                            RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(34) },
                        }
                        };

                        // IsDark picks a white icon and white text on dark backgrounds and black
                        // ones otherwise. The same file is the error placeholder, so a failing
                        // Icon source falls back to it.
                        var iconName = "genegal_menu_icon_" + ((generalMenu.IsDark) ? "white" : "black") + ".png";
                        FFImageLoading.Forms.CachedImage image = Common.Methods.CachedImage(32, iconName);
                        image.ErrorPlaceholder = iconName;
                        image.PropertySet(i.ImageProperties);

                        if (!string.IsNullOrWhiteSpace(i.Icon))
                        {
                            image.Source = i.Icon;
                        }

                        Label label = new Label { Text = i.DisplayText, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = (generalMenu.IsDark) ? Color.White : Color.Black };
                        label.PropertySet(i.LabelProperties);

                        grid.Children.Add(image, 0, 0);
                        grid.Children.Add(label, 1, 0);

                        stack.Children.Add(grid);

                        // Ignores the tap when TapTimeout returns true. Rotation is reset to 0
                        // after the spin because RotateTo animates to an absolute angle, and a row
                        // already at 360 would not spin again. The highlight changes only after
                        // SelectAction's task finishes: every StackLayout in body is made
                        // transparent, then this row turns orange.
                        Action action = async () =>
                        {
                            if (Common.Methods.TapTimeout()) { return; }
                            await image.RotateTo(360, 300);
                            image.Rotation = 0;
                            if (i.SelectAction != null) await i.SelectAction(stack, null);

                            var sls = body.Children.Where(x => x is StackLayout).ToList();

                            foreach (var stl in sls)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    stl.BackgroundColor = Color.Transparent;
                                });
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                stack.BackgroundColor = Color.Orange;
                            });
                        };

                        stack.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(action), NumberOfTapsRequired = 1 });
                    }

                    // This BindingContext is what the check near the top of Render uses to detect
                    // rows that are already built.
                    stack.BindingContext = i;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Rows are queued in item order after the clear, so they appear in the
                        // server's order.
                        body.Children.Add(stack);
                    });

                }
            }, true);
        }

        /// <summary>
        /// Used as a SelectAction; the sender and event args are not read.
        /// </summary>
        private Task Go_ServicesReservation(object sender, EventArgs e)
        {
            return Navigation.PushAsync(new RenteRo.Views.ServicesReservation.Departaments.DepartamentsPage());
        }

        /// <summary>
        /// Re-adds the store-card toolbar button each time the detail page appears.
        /// </summary>
        private void DetailAppearing(object sender, EventArgs e)
        {
            this.ToolButtonStoreCard();
        }

        private Task Go_Settings(object sender, EventArgs e)
        {
            return Navigation.PushAsync(new Settings());
        }

        private Task Go_NotificationHistory(object sender, EventArgs e)
        {
            return Navigation.PushAsync(new RenteRo.Views.Notification.History());
        }

        /// <summary>
        /// Static so any page can open the journal with its own navigation stack. It builds a
        /// two-tab page, Personal and Group, with no tab icons.
        /// </summary>
        public static Task Go_ServicesReservationJournal(INavigation navigation)
        {
            TabbedPage tabbedPage = new TabbedPage();

            //Personal
            {
                JournalPage personal = new JournalPage(JournalPage.JournalType.PERSONAL);
                personal.Title = "Персональные";
                personal.IconImageSource = null;
                // Update runs on every Appearing, so the list refreshes each time the tab is
                // selected or shown again, not only once.
                personal.Appearing += (sen, ev) =>
                {
                    ((IPage)personal).Update();
                };

                tabbedPage.Children.Add(personal);
            }

            {
                JournalPage group = new JournalPage(JournalPage.JournalType.GROUP);
                group.Title = "Групповые";
                group.IconImageSource = null;
                group.Appearing += (sen, ev) =>
                {
                    ((IPage)group).Update();
                };
                tabbedPage.Children.Add(group);
            }

            return navigation.PushAsync(tabbedPage);
        }

        public static Task Go_VisitReservationPage(INavigation navigation)
        {
            return navigation.PushAsync(new VisitReservationPage());
        }

        private Task Go_NTA(object sender, EventArgs e)
        {
            return Navigation.PushAsync(new HistoryBrowser());
        }

        /// <summary>
        /// Returns without doing anything when there is no detail page or the office phone is empty
        /// or whitespace.
        /// </summary>
        private void Dialer(object sender, EventArgs e)
        {
            var detail = Detail.Ref;

            if (detail == null)
            {
                return;
            }

            string phone = detail.viewModel?.Item?.OfficePhone;

            if (string.IsNullOrWhiteSpace(phone))
            {
                return;
            }

            // Dialing is started on the thread pool and is not awaited, so the handler returns at
            // once and any failure is not seen here.
            Task.Run(() => { DEVICE.DialPhoneNumber(phone); });
        }

        /// <summary>
        /// Menu model deserialized from the server response. Render fills in each item's
        /// SelectAction after deserialization.
        /// </summary>
        public class GeneralMenu
        {
            /// <summary>
            /// Member names are compared with Item.Name through nameof and ToString in Render.
            /// </summary>
            public enum ItemNames
            {
                Price,
                ServicesReservation,
                ServicesReservationJournal,
                RoomSchedule,
                NTA,
                Notifications,
                Feedback,
                InformationContent,
                Settings,
                VisitReservationPage
            }

            public string BackgroundImage         { get; set; }
            /// <summary>
            /// Used only on Android; 0 means the page keeps its default opacity.
            /// </summary>
            public double Opacity                 { get; set; }
            /// <summary>
            /// Chooses white icons and text when true and black ones when false.
            /// </summary>
            public bool IsDark                    { get; set; }

            public List<Item> Items              { get; set; }

            public class Item 
            {
                public string Name                     { get; set; }
                public string DisplayText              { get; set; }
                public string Icon                     { get; set; }

                /// <summary>
                /// Assigned in Render, not taken from the response; null when the name matches no
                /// case and there is no UrlRedirect.
                /// </summary>
                public Func<object, EventArgs, Task> SelectAction       { get; set; }

                /// <summary>
                /// Passed to PropertySet on the row label; ImageProperties goes the same way to the
                /// icon.
                /// </summary>
                public Dictionary<string, string> LabelProperties { get; set; }
                public Dictionary<string, string> ImageProperties { get; set; }
                /// <summary>
                /// When non-empty, the row opens this URL instead of the built-in page for its
                /// name.
                /// </summary>
                public string UrlRedirect                         { get; set; }

            }


        }
    }
}
