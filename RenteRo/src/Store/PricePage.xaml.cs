/*
 * Shows a department's price list as PriceItemView rows in STACK, loaded one page at a time.
 * Update builds a request key from the department id, the current row count, the search text and
 * the sort index, then passes the PriceResponse to the toolbar helpers and to _render, which posts
 * every UI change to the main thread. Scrolling near the bottom starts the next Update. Refresh,
 * search and sort changes first clear STACK and reset scrollingSpace, so the next key starts again
 * from a row count of zero.
 */
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.Common;
using RenteRo.Views.Common.Models;
using RenteRo.Views.Store.Controls;
using RenteRo.Views.Store.Models;
using Plugin.DeviceInfo;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenteRo.Views.Store
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class PricePage: ContentPage, ISearch, IPage, ISorted
  {
    /// <summary>
    /// Scroll border at which the last page load was started, so one content height starts only one
    /// load; set back to 0 whenever STACK is cleared.
    /// </summary>
    private double scrollingSpace;

    public Command RefreshCommand { get; set; }

    private DepartamentModel Departament { get; set; }

    public PricePage (DepartamentModel departament)
    {
      Departament    = departament;
      Title          = departament.Name;
      RefreshCommand = new Command (RefreshExecute);
      this.StyleSetter ();
      InitializeComponent ();
      refreshView.Command = RefreshCommand;
      // The activity indicator stays visible exactly while the page's IsBusy is true.
      activityIndicator.SetBinding (VisualElement.IsVisibleProperty, new Binding { Source = this, Path = nameof (IsBusy) });
      searchBar.TextChanged += SearchBar_TextChanged;
      this.ToolButtonHome ();
      this.ToolButtonSearch ();
      Update ();
    }

    void ISearch.SearchBarToggle ()
    {
      // Clearing the text raises TextChanged, which also schedules a Reload through the search
      // handler.
      searchBar.Text                   = string.Empty;
      searchBarContainer.IsVisible = !searchBarContainer.IsVisible;
    }

    void IPage.Update() { Update(); }

    public void Clean ()
    {
      // Cast throws if STACK holds any child that is not a PriceItemView; ToList copies the rows
      // so removing them does not change the collection being enumerated.
      foreach (var item in STACK.Children.Cast<PriceItemView> ()
                                  .ToList ()) {
        STACK.Children.Remove (item);
      }
    }

    string IPage.TitleExternal {
      get => Title;

      // The setter discards the value, so outside code can read the title but not change it.
      set {
      }
    }

    string IPage.Title {
      get => Title;

      set => Title = value;
    }

    /// <summary>
    /// Starts at 0; ResetSorted sets it to -1.
    /// </summary>
    int ISorted.SortedIndex { get; set; } = 0;

    void ISorted.Update ()
    {
      RefreshCommand.Execute (null);
    }

    private async void Update()
    {
      IsBusy                 = true;
      string message         = null;
      // The row count acts as the paging offset in the key: an empty stack sends 0, and a stack
      // holding 20 rows sends 20.
      var itemCount    =
        STACK.Children.Where (x => x is PriceItemView)
             .Count ();

      var key = new Tuple<string, int, int, string, int> ("Store.Price",
                                             Departament.Id,
                                             itemCount,
                                             searchBar.Text,
                                             ( this as ISorted ).SortedIndex);

      // The callback gets the response, a cache flag and the key string k, which _render stamps
      // onto the items.
      message =
        await HTTP.REQUEST<PriceResponse> ("Model",
                            key,
                            (
                             response,
                             cache,
                             k) =>
                            {
                              Device.BeginInvokeOnMainThread (
                               () =>
                               {
                                 this.ToolButtonSorted (response.Sorted);
                                 this.ToolButtonStoreCard (response.OrderResultResponse);
                               });

                              _render (response.Items,
                                       cache,
                                       k);
                            },
                            false);

      // Runs after the await whatever the outcome, so the busy state and the pull-to-refresh
      // spinner always end.
      Device.BeginInvokeOnMainThread (() =>
                                      {
                                        IsBusy                 = false;
                                        refreshView.IsRefreshing = false;
                                      });

      if (!(message is null))
        DEVICE.ToastLong (message,
                          this);
    }

    private void _render (System.Collections.Generic.List<PriceListItem> items,
                          bool cache,
                          string key)
    {
      // An empty page returns before Scrolled is attached again, so paging stops until a refresh,
      // reload or sort change.
      if (items is null || items.Count() == 0)
        return;

      Device.BeginInvokeOnMainThread (() =>
                                      {
                                        IsBusy                 = false;
                                        refreshView.IsRefreshing = false;
                                      });

      items.ToList<IItem>()
           .SetKey (key);

      // Only non-cached data prunes rows with this key that are absent from the new items.
      if (!cache)
        Device.BeginInvokeOnMainThread (
        () =>
        {
          STACK.ChildrenRemoveNotExists<PriceItemView> (items.ToList<IItem>(),
                                                              key);
        });

      foreach (var i in items)
      {
        Device.BeginInvokeOnMainThread (
         () =>
         {
           STACK.AddItem (new
                          PriceItemView (i, this));
         });
      }

      Device.BeginInvokeOnMainThread (
       () =>
       {
         // Detaching before attaching leaves exactly one Scrolled handler, however many pages
         // render.
         SCROLL.Scrolled -= Scrolled;
         SCROLL.Scrolled += Scrolled;
       });
    }

    private void Scrolled (object    sender,
                           ScrolledEventArgs e)
    {
      var sc               = sender as ScrollView;
      // For example, content 2000 high in an 800-high view gives a border of 1190; scrolling past
      // 1190 loads the next page, and only once for that border.
      var scrolling_border = sc.ContentSize.Height - sc.Height - 10;

      if (scrolling_border < e.ScrollY &&
          scrollingSpace != scrolling_border)
      {
        scrollingSpace        = scrolling_border;
        // Detached so scrolling during the load starts no second request; _render attaches it
        // again when data arrives.
        sc.Scrolled -= Scrolled;
        Update();
      }
    }

    protected override bool OnBackButtonPressed ()
    {
      // Back closes an open search bar instead of leaving the page.
      if (searchBarContainer.IsVisible)
      {
        ( this as ISearch ).SearchBarToggle();

        return true;
      }
      else
      {
        return base.OnBackButtonPressed();
      }
    }

    private void RefreshExecute (object parameter)
    {
      SCROLL.Scrolled -= Scrolled;
      STACK.Children.Clear ();
      scrollingSpace = 0;
      Update ();
      refreshView.IsRefreshing = false;
    }

    private void ResetSorted ()
    {
      SCROLL.Scrolled -= Scrolled;
      STACK.Children.Clear ();
      scrollingSpace = 0;
      ( this as ISorted ).SortedIndex = -1;
      Update ();
    }

    private void Reload ()
    {
      // Keeps the current sort index and search text and restarts paging from zero.
      STACK.Children.Clear ();
      scrollingSpace = 0;
      Update ();
    }

    private void OnUpdateRequested (object    sender,
                                    EventArgs e)
    {
      Update ();
    }

    private void SearchBar_TextChanged (object               sender,
                                        TextChangedEventArgs e)
    {
      // Each keystroke passes Reload to Common.Methods.TimerKeyPress instead of reloading
      // directly.
      Common.Methods.TimerKeyPress (() =>
                             {
                               Reload ();
                             });
    }
  }
}
