/*
 * Shows a list whose content, layout and toolbar come from a server response, loaded in pages as
 * the user scrolls. Update sends the method name, filter index, sort index, offset and extra
 * parameters through HTTP.REQUEST. Its callback shows any returned action sheet and hands the
 * response to _render on the main thread. _render builds one StackLayout per item and attaches the
 * scroll handler. Near the bottom, that handler detaches itself and calls Update for the next
 * page. The toolbar reset clears the list and sets filter and sort back to -1. Pull-to-refresh
 * clears the list but keeps them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using RenteRo.Views.Common.Models;
using Newtonsoft.Json;

namespace RenteRo.Views.Common.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UniversalListPage : ContentPage, IPage, IFilter, ISorted
    {
        public string TitleExternal { get; set; }
        private string MethodName { get; set; }
        private Dictionary<string, string> Parameters { get; set; }
        private bool Cache { get; set; }

        public UniversalListPage(string methodName, bool cache, Dictionary<string, string> parameters)
        {
            this.MethodName = methodName;
            this.Cache = cache;
            this.Parameters = parameters;
            // The lambda runs only when invoked, so it can refer to SCROLL and STACK before
            // InitializeComponent creates them.
            this.ResetAction = () =>
            {
                // Detaching the handler first stops a scroll event from starting a second load
                // while the list is rebuilt. _render attaches it again.
                SCROLL.Scrolled -= Scrolled;
                STACK.Children.Clear();
                scrollingSpace = 0;
                FilterIndex = -1;
                SortedIndex = -1;
                Update();
            };

            this.StyleSetter();
            InitializeComponent();

            refreshView.Command = new Command(() =>
            {
                SCROLL.Scrolled -= Scrolled;
                STACK.Children.Clear();
                scrollingSpace = 0;
                Update();
                refreshView.IsRefreshing = false;
            });

            this.ToolButtonRefresh(() => { this.ResetAction(); });
        }

        public Action ResetAction { get; set; }

        public int FilterIndex { get; set; }
        public int SortedIndex { get; set; }

        /// <summary>
        /// All three interface Update members route to the same private loader.
        /// </summary>
        void IFilter.Update()
        {
            Update();
        }

        void ISorted.Update()
        {
            Update();
        }

        void IPage.Update()
        {
            Update();
        }

        public void Clean()
        {
            // Cast requires every child of STACK to be a StackLayout.
            var items = STACK.Children.Cast<StackLayout>().ToList();

            foreach (var item in items)
            {
                STACK.Children.Remove(item);
            }

            scrollingSpace = 0;
        }

        private double scrollingSpace = 0;

        private async void Update()
        {
            activityIndicator.IsVisible = true;
            IsBusy = true;

            string result = null;
            // The offset is derived from the number of item stacks already shown before this
            // request, so each scroll-triggered call asks for the page after them.
            int offset = STACK.Children.Where(x => x is StackLayout).Count().Pagenation();

            var MyDictionary = new Dictionary<string, string>();

            MyDictionary["controller_sub_name"] = "Controls.UniversalListPage";
            MyDictionary["method"] = MethodName;
            MyDictionary["filter"] = FilterIndex.ToString();
            MyDictionary["sort"] = SortedIndex.ToString();
            MyDictionary["offset"] = offset.ToString();

            if (Parameters != null)
            {
                foreach (var key in Parameters.Keys)
                {
                    // Dictionary.Add throws if a caller's parameter repeats one of the five keys
                    // set above.
                    MyDictionary.Add(key, Parameters[key]);
                }
            }

            // The callback receives the response, a flag passed to _render as its cache argument,
            // and a key. The action sheet is shown before rendering is queued on the main thread.
            result = await HTTP.REQUEST<ResultResponse>("Model", MyDictionary, (x, y, z) =>
            {
                var displayActionSheet = x.DisplayActionSheet;

                displayActionSheet?.Show(this);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _render(x, y, z);
                });
            },
            Cache
            );

            // The busy state is cleared on the main thread after the request finishes, whether or
            // not anything was rendered.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                activityIndicator.IsVisible = false;
            });

            if (result != null)
            {
                result.ToastLong(this);
            }
        }

        /// <summary>
        /// Shape that ResultAsync deserializes the response into. It holds page-level layout
        /// properties, filter and sort labels, and items that each carry their own layout, tap
        /// action sheet and child views.
        /// </summary>
        [JsonObject]
        public class PageModel
        {
            [JsonObject]
            public class Item : IItem
            {
                public long Id { get; set; }
                public string SyncKey { get; set; }
                public Dictionary<string, string> StackProperties { get; set; }
                public DisplayActionSheet DefaultDisplayActionSheet { get; set; }
                public List<UniversalItemStack> Items { get; set; }
            }
            public string Title { get; set; }
            public Dictionary<string, string> StackProperties { get; set; }
            public List<string> Filters { get; set; }
            public List<string> Sort { get; set; }
            public List<Item> Items { get; set; }
        }

        /// <summary>
        /// Page properties, toolbar filter and sort buttons and the title are applied even when the
        /// response has no items. Only the item-building part is skipped then.
        /// </summary>
        private async void _render(ResultResponse resultResponse, bool cache, string key)
        {
            if (resultResponse == null)
            {
                return;
            }

            var data = await resultResponse.ResultAsync<PageModel>(this);

            if (data == null)
            {
                return;
            }

            var resultResponseJson = JsonConvert.SerializeObject(resultResponse);

            STACK.PropertySet(data.StackProperties);
            this.ToolButtonFilter(data.Filters);
            this.ToolButtonSorted(data.Sort);
            Title = data.Title;


            if (data.Items == null)
            {
                return;
            }

            if (!String.IsNullOrWhiteSpace(data.Title))
            {
                Title = data.Title;
            }

            data.Items.ToList<IItem>().SetKey(key);

            // Stacks that are not among the new items are removed only when the response is not
            // from the cache.
            if (!cache)
            {
                STACK.ChildrenRemoveNotExists<StackLayout>(data.Items.ToList<IItem>(), key);
            }
                

            foreach (var item in data.Items)
            {

                var Stack_1 = new StackLayout();
                Stack_1.PropertySet(item.StackProperties);
                // The handler reads BindingContext at tap time, not the loop variable. It does
                // nothing unless that is a PageModel.Item with a default action sheet.
                Stack_1.TapEventAddOrReplace(() => (Stack_1.BindingContext as PageModel.Item)?.DefaultDisplayActionSheet?.Show(this));

                foreach (var _item in item.Items)
                {
                    Stack_1.Children.Add(_item.GetView(this));
                }

                STACK.AddReplaceItem(Stack_1, item);

            }

            // Removing before adding keeps at most one subscription, however many times _render
            // runs.
            SCROLL.Scrolled -= Scrolled;
            SCROLL.Scrolled += Scrolled;

        }

        private void Scrolled(object sender, ScrolledEventArgs e)
        {
            var scrollView = sender as ScrollView;

            // The threshold is 10 units above the bottom. With content height 1000 and view height
            // 600, temp is 390, so a ScrollY of 395 triggers a load.
            double temp = (scrollView.ContentSize.Height - scrollView.Height) - 10;

            if (temp < e.ScrollY)
            {
                // scrollingSpace blocks a second load at the same threshold. New items grow the
                // content height, which moves the threshold so loading can resume.
                if (scrollingSpace != temp)
                {
                    scrollingSpace = temp;
                    scrollView.Scrolled -= Scrolled;
                    Update();
                }
            }
        }
    }
}
