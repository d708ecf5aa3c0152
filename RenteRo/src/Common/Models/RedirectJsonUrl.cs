/*
 * Deserialized JSON command that names an in-app action and carries that action's argument.
 * GetTask looks up a private instance method of this class whose name equals MethodName and that
 * bears the Redirect marker, binds it as Func<Task> and runs it. JsonObject holds the raw payload,
 * which each handler converts into its own nested model. Most handlers return null when the
 * payload cannot be converted or the main page is not a NavigationPage, so a null task means
 * nothing was shown. SubmitCommandModel sends a command back to the server.
 */
using RenteRo.Views.Common.Static;
using RenteRo.Views.Home;
using RenteRo.Views.NTA.History;
using RenteRo.Views.NTA.History.Models;
using RenteRo.Views.NTA.Models;
using RenteRo.Views.OfficeSelection;
using RenteRo.Views.ROOM;
using RenteRo.Views.ServicesReservation;
using RenteRo.Views.ServicesReservation.Departaments;
using RenteRo.Views.ServicesReservation.Departaments.Models;
using RenteRo.Views.ServicesReservation.Employee;
using RenteRo.Views.ServicesReservation.Employee.Models;
using RenteRo.Views.ServicesReservation.Journal;
using RenteRo.Views.ServicesReservation.Nomenclature;
using RenteRo.Views.ServicesReservation.Nomenclature.Models;
using RenteRo.Views.ServicesReservation.Popup;
using RenteRo.Views.Store;
using RenteRo.Views.Store.Models;
using RenteRo.Views.User.PersonalData;
using RenteRo.Views.VisitReservation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Models
{
    public class RedirectJsonUrl
    {
        /// <summary>
        /// Must match a handler name exactly, for example HomePage or PricePage.
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// Raw payload as deserialized by Newtonsoft.Json. Handlers use either its string form or
        /// JsonNewtonTools.ConvertToObject on it.
        /// </summary>
        public object JsonObject { get; set; }

        public Task GetTask()
        {
            // Only non-public instance methods declared in this class that carry RedirectAttribute
            // qualify, so public members and unmarked helpers cannot be reached by name. Example:
            // a JSON object whose MethodName is HomePage selects the HomePage handler. An unknown
            // name returns null, and RedirectURL then skips the await.
            var method = GetType().GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == MethodName && x.GetCustomAttributes(typeof(RedirectAttribute), false).FirstOrDefault() != null);
            if (method == null)
                return null;
            // Every handler takes no arguments and returns Task, which is what lets CreateDelegate
            // bind it to Func<Task>. A handler with any other signature would make CreateDelegate
            // throw, and RedirectURL's catch would absorb that.
            var handler = method.CreateDelegate(typeof(Func<Task>), this) as Func<Task>;
            if (handler != null)
                return handler();


            return null;
        }


        [Redirect]
        Task ImagePopup()
        {
            // The payload's string form is used directly as the image source, so a "uri:" prefix
            // is stripped by Methods.ImagePopup.
            return Methods.ImagePopup(JsonObject.ToString());
        }


        [Redirect]
        Task ImagePopupExtend()
        {
            Dictionary<string, string> properties = null;
            try
            {
                properties = JsonNewtonTools.ConvertToObject<Dictionary<string, string>>(JsonObject);
            }
            catch
            {
                return null;
            }
            return Methods.ImagePopup(properties: properties);
        }

        [Redirect]
        Task NTADetailPage()
        {
            // The payload must parse to a non-zero id. The detail page opens modally inside its
            // own NavigationPage, which gives it a navigation bar of its own.
            long.TryParse(JsonObject.ToString(), out long id);
            if (id == default(long))
                return null;
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushModalAsync(new NavigationPage(new NTA.History.Detail(new BrowserHistoryModel.Item { Id = id })));
            return null;
        }

        [Redirect]
        Task StoreOrderPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(new OrderPage());
            return null;
        }

        [Redirect]
        Task UserPersonalDataEditPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(new PersonalDataEditPage());
            return null;
        }


        [Redirect]
        Task ToastLong()
        {
            // Shows the payload text as a long toast and returns a task that does nothing, so
            // callers still have something to await.
            DEVICE.ToastLong(JsonObject.ToString(), Application.Current.MainPage);
            return Task.Run(() => { });
        }


        [Redirect]
        Task Alert()
        {
            // The payload is a TextItem: Name becomes the alert title and Value its body. A
            // conversion exception is not caught here and surfaces in RedirectURL's catch.
            var tex = JsonNewtonTools.ConvertToObject<TextItem>(JsonObject);
            return Application.Current.MainPage.DisplayAlert(tex.Name, tex.Value, "OK");
        }

        [Redirect]
        Task BrowserPage()
        {
            // The payload's string form is the address. Both callbacks passed to the page are
            // empty, and the binding context is cleared before the push.
            var result = new WebBrowserPage(JsonObject.ToString(), (ww, w) => { }, (w, ee) => { });
            result.BindingContext = null;
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(result);
            return null;
        }

        [Redirect]
        Task NTAHistoryBrowserPage()
        {
            NTAHistoryBrowserPageModel page;
            try
            {
                // The payload carries the filter and sort indices, which are copied onto the
                // history browser before it is pushed.
                page = JsonNewtonTools.ConvertToObject<NTAHistoryBrowserPageModel>(JsonObject);
            }
            catch (Exception)
            {
                return null;
            }

            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                var p = new HistoryBrowser();
                p.FilterIndex = page.FilterIndex;
                p.SortedIndex = page.SortedIndex;
                return navigationPage.Navigation.PushAsync(p);
            }

            return null;
        }

        [Redirect]
        Task ServicesReservationJournalPage()
        {
            JournalPage.JournalType journalType = JournalPage.JournalType.BOTH;
            try
            {
                // The payload is an integer: 0 means personal, 1 means group and 2 means both. Any
                // other integer keeps the BOTH default, and a non-integer returns null.
                switch (JsonConvert.DeserializeObject<int>(JsonObject.ToString()))
                {
                    case 0:
                        journalType = JournalPage.JournalType.PERSONAL;
                        break;
                    case 1:
                        journalType = JournalPage.JournalType.GROUP;
                        break;
                    case 2:
                        journalType = JournalPage.JournalType.BOTH;
                        break;
                }
            }
            catch
            {
                return null;
            }

            // BOTH takes the master page's journal route when the main page is a NavigationPage.
            // BOTH with any other main page falls through to the generic push below.
            if (journalType == JournalPage.JournalType.BOTH && Application.Current.MainPage is NavigationPage navigationPage)
                return Home.Master.Go_ServicesReservationJournal(navigationPage.Navigation);

            // The page is built and pushed on the main thread, and Update runs only after the
            // push. The returned task completes once the work is queued, not when the page
            // appears.
            return Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var GP = new JournalPage(journalType);
                    await Application.Current.MainPage.Navigation.PushAsync(GP, false);
                    GP.Update();
                });
            });
        }

        [Redirect]
        Task ROOMDepartamentsPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(new ROOM.DepartamentsPage());
            return null;
        }
        [Redirect]
        Task ROOMPage()
        {
            ROOMPageModel page;
            try
            {
                // The payload supplies the department for the schedule page and the page's title.
                page = JsonNewtonTools.ConvertToObject<ROOMPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                var pg = new Scheduled(page.Departament);
                pg.Title = page.Title;

                return navigationPage.Navigation.PushAsync(pg);
            }
            return null;
        }

        [Redirect]
        Task ServicesReservationDepartamentsPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(new ServicesReservation.Departaments.DepartamentsPage());
            return null;
        }

        [Redirect]
        Task VisitReservationPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
                return navigationPage.Navigation.PushAsync(new VisitReservationPage());
            return null;
        }

        [Redirect]
        Task VisitReservationSelectedPage()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                // A null payload becomes an empty string. Anything that does not parse as a
                // boolean means false, so the page opens as a normal window.
                bool.TryParse((JsonObject ?? string.Empty).ToString(), out bool isSubwindow);
                return navigationPage.Navigation.PushAsync(new VisitReservationSelectedPage(isSubwindow));
            }

            return null;
        }

        [Redirect]
        Task ServicesReservationEmployeePage()
        {
            ServicesReservationEmployeePageModel page;
            try
            {
                page = JsonNewtonTools.ConvertToObject<ServicesReservationEmployeePageModel>(JsonObject);
            }
            catch
            {
                return null;
            }
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                if (page.Nomenclature != null)
                {
                    // A nomenclature in the payload is also stored on Router before the page is
                    // built. The page is updated before it is pushed so its data starts loading.
                    Router.NomenclatureModel = page.Nomenclature;
                }

                var GP = new EmployeePage(page.Departament, page.Nomenclature);
                if (!string.IsNullOrEmpty(page.Title))
                {
                    GP.Title = page.Title;
                }
                ((IPage)GP).Update();
                return navigationPage.Navigation.PushAsync(GP);
            }
            return null;
        }

        [Redirect]
        Task ServicesReservationNomenclaturePage()
        {
            ServicesReservationNomenclaturePageModel page;
            try
            {
                page = JsonNewtonTools.ConvertToObject<ServicesReservationNomenclaturePageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                if (page.Employee != null)
                {
                    // Mirrors the employee handler: a given employee is stored on Router, and the
                    // page is updated before the push.
                    Router.EmployeeModel = page.Employee;
                }

                var GP = new NomenclaturePage(page.Departament, page.Employee);
                if (!string.IsNullOrEmpty(page.Title))
                {
                    GP.Title = page.Title;
                }
                ((IPage)GP).Update();
                return navigationPage.Navigation.PushAsync(GP);
            }
            return null;
        }

        [Redirect]
        Task ServicesReservationMainPage()
        {
            ServicesReservationMainPageModel page;
            try
            {
                page = JsonNewtonTools.ConvertToObject<ServicesReservationMainPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                var mainPage = new MainPage(page.Departament);
                // The title overrides the page's default only when it is non-empty.
                if (!string.IsNullOrEmpty(page.Title))
                {
                    mainPage.Title = page.Title;
                }
                return navigationPage.Navigation.PushAsync(mainPage);
            }
            return null;
        }

        [Redirect]
        Task PricePage()
        {
            PricePageModel page;
            try
            {
                page = JsonNewtonTools.ConvertToObject<PricePageModel>(JsonObject);
            }
            catch
            {
                return null;
            }
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                // The price list page is built for the payload's department and updated before the
                // push.
                var pricePage = new PricePage(page.Departament);

                if (!string.IsNullOrEmpty(page.Title))
                {
                    pricePage.Title = page.Title;
                }
                ((IPage)pricePage).Update();
                return navigationPage.Navigation.PushAsync(pricePage);
            }
            return null;
        }

        [Redirect]
        Task PopupInfoPage()
        {
            PopupInfoPageModel window;
            try
            {
                // A payload that converts to null returns null, just as a conversion failure does.
                window = JsonNewtonTools.ConvertToObject<PopupInfoPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (window == null)
            {
                return null;
            }

            IPopupInfo item = null;
            // Type selects which model Obj is converted into, and all four models share
            // IPopupInfo. UNKNOW or any other value leaves item null, yet the info page still
            // opens with it. Conversion errors in this switch are not caught here.
            switch (window.Type)
            {
                case PopupInfoPageModel.Types.Nomenclature:
                    item = JsonNewtonTools.ConvertToObject<NomenclatureModel>(window.Obj);
                    break;
                case PopupInfoPageModel.Types.Employee:
                    item = JsonNewtonTools.ConvertToObject<EmployeeModel>(window.Obj);
                    break;
                case PopupInfoPageModel.Types.NTA:
                    item = JsonNewtonTools.ConvertToObject<NTAModel>(window.Obj);
                    break;
                case PopupInfoPageModel.Types.PriceItem:
                    item = JsonNewtonTools.ConvertToObject<PriceListItem>(window.Obj);
                    break;
            }

            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                // The info page opens modally inside its own NavigationPage.
                return navigationPage.Navigation.PushModalAsync(new NavigationPage(new InfoPage(item)));
            }

            return null;
        }

        [Redirect]
        Task HomePage()
        {
            // Pops the main page's navigation stack back to its root page.
            return Application.Current.MainPage.Navigation.PopToRootAsync();
        }

        [Redirect]
        Task CommonControlsUniversalListPage()
        {
            CommonControlsUniversalListPageModel window;
            try
            {
                window = JsonNewtonTools.ConvertToObject<CommonControlsUniversalListPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (window == null)
            {
                return null;
            }

            // Builds the list page from the method name, cache flag and parameters, then applies
            // the indices and title. The page is updated before it is shown.
            var page = new Controls.UniversalListPage(window.Method, window.Cache, window.Parameters);
            page.SortedIndex = window.SortedIndex;
            page.FilterIndex = window.FilterIndex;
            if (!string.IsNullOrEmpty(window.Title))
            {
                page.Title = window.Title;
            }
            ((IPage)page).Update();
            // HomeButtonVisible defaults to true, so a payload that omits it still gets the home
            // button.
            if (window.HomeButtonVisible)
            {
                page.ToolButtonHome();
            }

            // A modal page gets a modal back button and is pushed modally inside a new
            // NavigationPage. Otherwise it goes onto the main page's stack.
            if (window.IsModal)
            {
                page.ToolButtonModalPageBack();
                return Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(page));
            }
            return Application.Current.MainPage.Navigation.PushAsync(page);
        }

        [Redirect]
        Task OfficeSelectionRegionPage()
        {
            OfficeSelectionRegionPageModel window;
            try
            {
                window = JsonNewtonTools.ConvertToObject<OfficeSelectionRegionPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (window == null)
            {
                return null;
            }

            // True pushes the region page onto the current stack. False replaces the whole main
            // page with a new NavigationPage around it, done on the main thread.
            if (window.IsNavigationPage)
            {
                return Application.Current.MainPage.Navigation.PushAsync(new OfficeSelection.Region());
            }

            return Device.InvokeOnMainThreadAsync(() =>
            {
                Application.Current.MainPage = new NavigationPage(new OfficeSelection.Region());
            });
        }

        [Redirect]
        Task SubmitCommand()
        {
            SubmitCommandModel submitControllerModel;
            try
            {
                submitControllerModel = JsonNewtonTools.ConvertToObject<SubmitCommandModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (submitControllerModel == null)
            {
                return null;
            }

            // Runs on a background task. Both the confirmation and the action sheet switch to the
            // main thread themselves, so the returned task ends before the user answers.
            return Task.Run(() =>
            {
                // Parameters is made non-null here so that the chosen button can be added to it
                // below.
                if (submitControllerModel.Parameters == null)
                {
                    submitControllerModel.Parameters = new Dictionary<string, string>();
                }
                //Если комманде нужно выбрать подфункцию, она перечисляется в кнопагх и выполнение идет после
                if (submitControllerModel.DisplayActionSheet == null)
                {
                    // The command is sent only after OK. Confirm returns at once, without asking
                    // or sending, when ConfirmTitle is null or blank.
                    Methods.Confirm(submitControllerModel.ConfirmTitle, async (x) =>
                    {
                        if (!x)
                            return;
                        await submitControllerModel.Exec();
                    });
                }
                else
                {
                    // The chosen button text is added as DisplayActionSheetResult and the command
                    // is sent. Choosing Cancel or Destruction sends nothing. A payload that
                    // already has that key makes Add throw.
                    Methods.DisplayActionSheet(
                        Application.Current.MainPage,
                        submitControllerModel.DisplayActionSheet.Title,
                        submitControllerModel.DisplayActionSheet.Cancel,
                        submitControllerModel.DisplayActionSheet.Destruction,
                        async (x) =>
                        {
                            if (x == submitControllerModel.DisplayActionSheet.Cancel || x == submitControllerModel.DisplayActionSheet.Destruction)
                                return;
                            submitControllerModel.Parameters.Add("DisplayActionSheetResult", x);
                            await submitControllerModel.Exec();
                        },
                        submitControllerModel.DisplayActionSheet.Buttons);
                }

            }
            );



        }


        [Redirect]
        Task ConfirmPopupPage()
        {
            Controls.ConfirmPopupPage.RouterPageModel model;
            try
            {
                // The payload becomes the popup's model, and the handler returns the popup's
                // OpenAsync task.
                model = JsonNewtonTools.ConvertToObject<Controls.ConfirmPopupPage.RouterPageModel>(JsonObject);
            }
            catch
            {
                return null;
            }

            if (model == null)
            {
                return null;
            }

            var popup = new Controls.ConfirmPopupPage(model);
            return popup.OpenAsync();
        }





        /// <summary>
        /// The nested classes below give the JSON shape that the handler of the same name expects
        /// in JsonObject.
        /// </summary>
        class ROOMPageModel
        {
            public string Title { get; set; }
            public DepartamentModel Departament { get; set; }
        }

        /// <summary>
        /// GetTask requires this marker on a method before that method may be invoked by name.
        /// </summary>
        class RedirectAttribute : Attribute
        {
        }

        class NTAHistoryBrowserPageModel
        {
            public int FilterIndex { get; set; }
            public int SortedIndex { get; set; }
        }

        class ServicesReservationEmployeePageModel
        {
            public string Title { get; set; }
            public DepartamentModel Departament { get; set; }
            public NomenclatureModel Nomenclature { get; set; }
        }

        class ServicesReservationNomenclaturePageModel
        {
            public string Title { get; set; }
            public DepartamentModel Departament { get; set; }
            public EmployeeModel Employee { get; set; }
        }

        class ServicesReservationMainPageModel
        {
            public string Title { get; set; }
            public DepartamentModel Departament { get; set; }
        }

        class PricePageModel
        {
            public string Title { get; set; }
            public DepartamentModel Departament { get; set; }
        }

        class PopupInfoPageModel
        {
            public enum Types
            {
                UNKNOW,
                Nomenclature,
                Employee,
                NTA,
                PriceItem,
            }
            /// <summary>
            /// Stays UNKNOW when the JSON omits Type, which makes the handler open the info page
            /// with no item.
            /// </summary>
            public Types Type { get; set; } = Types.UNKNOW;
            public object Obj { get; set; }
        }

        class CommonControlsUniversalListPageModel
        {
            public string Method { get; set; }
            public bool Cache { get; set; }
            public string Title { get; set; }
            public int FilterIndex { get; set; }
            public int SortedIndex { get; set; }
            public Dictionary<string, string> Parameters { get; set; }

            /// <summary>
            /// Будет ли страница модальной
            /// </summary>
            public bool IsModal { get; set; }

            /// <summary>
            /// Видимость верхней кнопки - Домик. По умолчанию визуализация включена
            /// </summary>
            public bool HomeButtonVisible { get; set; } = true;
        }

        class OfficeSelectionRegionPageModel
        {
            public bool IsNavigationPage { get; set; }
        }

        /// <summary>
        /// Payload for SubmitCommand. The whole model, including the action-sheet choice added to
        /// Parameters, is serialized and sent back.
        /// </summary>
        class SubmitCommandModel
        {
            public string UriPath { get; set; }
            public string Method { get; set; }
            public Dictionary<string, string> Parameters { get; set; }

            /// <summary>
            /// Если хотябы пустая строка, то вывод диалоографа с подтверждением нужен. Если пустая - выоводится дефолтный текст
            /// </summary>
            public string ConfirmTitle { get; set; }

            public DisplayActionSheetModel DisplayActionSheet { get; set; }

            public class DisplayActionSheetModel
            {
                public string[] Buttons { get; set; }
                public string Title { get; set; }
                public string Cancel { get; set; }
                public string Destruction { get; set; }
            }

            /// <summary>
            /// Serializes this model as the Json field of a request whose Method is SubmitCommand,
            /// posts it to UriPath, and hands the ResultResponse to ResultAsync against the main
            /// page.
            /// </summary>
            public async Task Exec()
            {
                var api = new { Method = "SubmitCommand", Json = JsonConvert.SerializeObject(this) };
                await HTTP.REQUEST<ResultResponse>(this.UriPath, api, async (result, cash, key) =>
                {
                    await result.ResultAsync(Application.Current.MainPage);
                }, false);
            }
        }
    }
}
