/*
 * Builds a tabbed screen for one department with employee, nomenclature and personal journal tabs.
 * Each tab is refreshed through IPage.Update: the employee and nomenclature tabs only on first
 * display, the journal on every selection. Switching tabs also sets the title from the tab's
 * TitleExternal and toggles the search button.
 */
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.ServicesReservation.Employee;
using RenteRo.Views.ServicesReservation.Journal;
using RenteRo.Views.ServicesReservation.Nomenclature;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenteRo.Views.ServicesReservation
{
    public class MainPage : TabbedPage
    {
        public DepartamentModel Departament { get; private set; }
        public static MainPage Ref { get; private set; }
        public EmployeePage EmployeePage { get; private set; }
        public NomenclaturePage NomenclaturePage { get; private set; }
        public JournalPage JournalPage { get; private set; }

        public MainPage(DepartamentModel departament)
        {
            // Each new MainPage replaces the static Ref.
            Ref = this;

            this.StyleSetter();

            this.ToolButtonHome();
            var toolbarItem_search = this.ToolButtonSearch();
            toolbarItem_search.Order = ToolbarItemOrder.Secondary;

            this.Departament = departament;
            this.EmployeePage = new EmployeePage(departament, null);
            this.NomenclaturePage = new NomenclaturePage(departament, null);
            this.JournalPage = new JournalPage(JournalPage.JournalType.PERSONAL);

            Children.Add(this.EmployeePage);
            Children.Add(this.NomenclaturePage);
            Children.Add(this.JournalPage);

            // Shared by both handlers. The first tab is shown without a tab switch, so its
            // Appearing handler updates it, and this list stops a second update later.
            var _pageIsUpdated = new List<Common.Models.IPage>();
            this.EmployeePage.Appearing += (sen, ev) =>
            {
                #region [UPDATE]
                var page = (Common.Models.IPage)this.EmployeePage;
                if (_pageIsUpdated.Contains(page))
                    return;
                _pageIsUpdated.Add(page);
                page.Update();
                #endregion
            };
            this.CurrentPageChanged += (sen, ev) =>
            {
                var page = (Common.Models.IPage)this.CurrentPage;
                Title = page.TitleExternal;

                #region [UPDATE]
                // The Contains check stops the search item from being added twice.
                if (page == JournalPage)
                    ToolbarItems.Remove(toolbarItem_search);
                else if (!ToolbarItems.Contains(toolbarItem_search))
                    ToolbarItems.Add(toolbarItem_search);

                // The journal skips this check, so it refreshes on every switch to it.
                if (_pageIsUpdated.Contains(page) && page != JournalPage)
                    return;
                _pageIsUpdated.Add(page);
                page.Update();
                #endregion
            };
        }
    }
}
