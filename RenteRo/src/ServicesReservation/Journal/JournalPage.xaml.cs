/*
 * Shows a paged, pull-to-refresh list of journal entries. Update asks the server for the next
 * page, keyed by the journal type and the number of rows already shown, and _render merges the
 * returned models into STACK as JournalItemView rows on the main thread. The Scrolled handler is
 * attached only after a render and detached before each load, so reaching the bottom starts only
 * one request at a time. _fullUpdate clears the rows and the scroll marker and starts again from
 * the first page; both refresh and the IPage update use it.
 */
using RenteRo.Views.Common.Models;
using RenteRo.Views.ServicesReservation.Journal.Controls;
using RenteRo.Views.ServicesReservation.Journal.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace RenteRo.Views.ServicesReservation.Journal
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class JournalPage : ContentPage, IPage
    {
        /// <summary>
        /// The bottom threshold (content height minus viewport height minus 10) that last started a
        /// load. Keeping it means a new load starts only after the content height changes; a full
        /// reload resets it to 0.
        /// </summary>
        private double scrollingSpace;
        private JournalType journalType;

        private void _fullUpdate()
        {
            // Detached first so that no scroll event can start a page load while the rows are
            // being cleared and reloaded.
            SCROLL.Scrolled -= Scrolled;
            STACK.Children.Clear();
            scrollingSpace = 0;
            Update();
        }

        void IPage.Update()
        {
            _fullUpdate();
        }

        string IPage.TitleExternal
        {
            get => "Журнал";
            // Assignments are ignored, so the title is always the fixed string.
            set { }
        }

        public JournalPage(JournalType journalType)
        {
            this.journalType = journalType;
            Extensions.StyleSetter(this);
            InitializeComponent();
            // Pull-to-refresh reloads from scratch and stops the spinner at once; Update also
            // clears the spinner when the request ends.
            refreshView.Command = new Command(() =>
            {
                _fullUpdate();
                refreshView.IsRefreshing = false;
            });
        }

        public async void Update()
        {
            activityIndicator.IsVisible = true;
            string error = null;
            // The page position comes from how many rows are already in STACK. After _fullUpdate
            // it starts from zero, and each later call asks for what follows the rows already
            // shown.
            var request = new Tuple<string, string, int>(
                "Index.ServicesReservation.Browser.Journal",
                journalType.ToString(),
                Common.Methods.Pagenation(STACK.Children.Cast<JournalItemView>().Count()));
            // Rendering is marshalled to the main thread because it changes views. A non-null
            // returned string is an error message and is shown as a toast.
            error = await HTTP.REQUEST<ObservableCollection<JournalModel>>("Model", request, (x, y, z) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _render(x, y, z);
                });
            }, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = false;
                refreshView.IsRefreshing = false;
            });
            if (error != null)
            {
                DEVICE.ToastLong(error, this);
            }
        }

        private void _render(ObservableCollection<JournalModel> items, bool cache, string key)
        {
            refreshView.IsRefreshing = false;
            Extensions.SetKey(items.ToList<IItem>(), key);
            // Rows absent from the response are removed only when the data is not flagged as
            // cached.
            if (!cache)
            {
                Extensions.ChildrenRemoveNotExists<JournalItemView>(STACK, items.ToList<IItem>(), key);
            }
            foreach (JournalModel item in items)
            {
                Extensions.AddReplaceItem(STACK, new JournalItemView(item, this, journalType, STACK));
            }
            // Removing the handler before adding it keeps exactly one subscription however many
            // times _render runs. It also re-arms the paging that Scrolled disarmed.
            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled;
        }

        private void Scrolled(object sender, ScrolledEventArgs e)
        {
            var scroll = sender as ScrollView;
            // Example: content 1000 high in a 600-high viewport gives 390, so scrolling past 390
            // loads the next page. Further scrolling with the same content size matches
            // scrollingSpace and does nothing.
            double space = scroll.ContentSize.Height - scroll.Height - 10;
            if (space < e.ScrollY && scrollingSpace != space)
            {
                scrollingSpace = space;
                scroll.Scrolled -= Scrolled;
                Update();
            }
        }

        public class ItemsViewModel : RenteRo.ViewModels.BaseViewModel
        {
            private ObservableCollection<JournalModel> _Items;
            public ObservableCollection<JournalModel> Items
            {
                get => _Items;
                set
                {
                    _Items = value;
                    OnPropertyChanged("Items");
                }
            }

            public ItemsViewModel()
            {
                Title = "Журнал";
                Items = new ObservableCollection<JournalModel>();
            }
        }

        /// <summary>
        /// The member name, not its number, is sent as the request argument through ToString.
        /// </summary>
        public enum JournalType
        {
            PERSONAL = 0,
            GROUP = 1,
            BOTH = 2,
        }
    }
}
