/*
 * Runs the phone app against a live server and checks what it shows. Each test makes a Rig and
 * puts extra office data or injected failures into the server before the phone signs up. It then
 * sends text commands to the phone process and matches regexes against the screen dumps that come
 * back. Until is the core step: pages fill in only after their requests, so it keeps asking for
 * the screen until the expected text appears. Menu items whose UrlRedirect is a serialized
 * redirect let each server-driven page or action be reached from the side menu.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace RenteRo.Tests
{
    // History browser, room schedule, visit reservation, the universal list page and server-driven redirects.
    public class BrowseTests
    {
        // Adds entries to what the office serves (lists are appended).
        static void Data(Rig rig, string key, object json) =>
            rig.Post("/admin/data", new Dictionary<string, string> { ["key"] = key, ["json"] = JsonConvert.SerializeObject(json) });

        /// <summary>
        /// Starts the phone first, then runs the sign-up flow with this number, so the phone
        /// returned is already signed in. Any Data or MenuRedirects call must come before this,
        /// which is why every test seeds the office first.
        /// </summary>
        static Proc Start(Rig rig, string number)
        {
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, number);
            return phone;
        }

        // Opens the side menu (if closed) and taps an item.
        static string Menu(Proc phone, string item, string expect)
        {
            // The screen dump is checked for "Menu: open", so the menu button is pressed only when
            // the menu is closed. Pressing it while open could close the menu and make the tap
            // miss.
            if (!phone.Do("show", "== end").Contains("Menu: open")) phone.Do("menu", "Menu: open");
            return Until(phone, "tap " + item, expect);
        }

        // Sends a command, then looks again until the screen matches (pages open after their request).
        static string Until(Proc phone, string command, string expect)
        {
            // The command is sent only once. Later rounds only ask for "show", so a slow page is
            // never tapped or answered twice.
            var screen = phone.Do(command, "== end");
            // At most 40 extra looks, 500 ms apart, so a page has about 20 seconds to appear.
            // expect is a .NET regex, so callers escape literal characters such as |, ? and * (for
            // example "Статус \\| Активен").
            for (int i = 0; i < 40 && !Regex.IsMatch(screen, expect); i++)
            {
                System.Threading.Thread.Sleep(500);
                screen = phone.Do("show", "== end");
            }
            // Fails with the last screen seen if the pattern never matched, so a timeout shows
            // what the phone was showing.
            Assert.Matches(expect, screen);
            return screen;
        }

        /// <summary>
        /// Builds the redirect string the app reads: MethodName is the target, and JsonObject is
        /// its argument, which is null when none is given. The result is a JSON string, so a nested
        /// redirect such as Action_OK_Redirect below is JSON inside a string.
        /// </summary>
        static string Redirect(string method, object arg = null) => JsonConvert.SerializeObject(new { MethodName = method, JsonObject = arg });

        /// <summary>
        /// Blocking an entry from its detail page must change what the server holds, not just the
        /// label on the page: the blocked filter afterwards lists only that entry.
        /// </summary>
        [Fact]
        public void HistoryItemOpensDetailWhereBlockingChangesServerState()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000101");
            var list = Menu(phone, "История покупок", "Абонемент на год.*Статус \\| Активен");
            Assert.Contains("Абонемент на месяц | 3 000,00 ₽", list);
            Until(phone, "tap Абонемент на год", "== Page Detail: Подробности");
            Until(phone, "wait Заблокировать", "Действует до");
            // Blocking goes through two dialogs: a warning that is confirmed with ДА, then a
            // success message that is closed with OK. Only after both does the detail page offer
            // the reverse button.
            Until(phone, "tap Заблокировать", "Alert: Предупреждение!");
            Until(phone, "answer ДА", "Выполнено!");
            var detail = Until(phone, "answer OK", "Button: Разблокировать");
            Assert.Contains("Label: Заблокирован", detail);
            Until(phone, "tap back.png", "== Page HistoryBrowser");
            Until(phone, "tap Фильтр", "Button: Заблокированные");
            // Абонемент на месяц was never blocked, so it must be missing under the blocked filter
            // while Абонемент на год is listed.
            var blocked = Until(phone, "answer Заблокированные", "Tap: Абонемент на год");
            Assert.DoesNotContain("Абонемент на месяц", blocked);
        }

        [Fact]
        public void HistoryPagesSortsAndSearchesOnServer()
        {
            using var rig = new Rig();
            // Seeds 20 inactive visits: Id 600 to 619, Amount 100 to 119, dated 1 to 20 February
            // in name order. For example, i = 5 gives "Посещение 05" at 105 on 2024-02-06. Their
            // ordering by date, by price and by name is therefore known in advance.
            Data(rig, "History", Enumerable.Range(0, 20).Select(i => new { Id = 600 + i, Name = $"Посещение {i:00}", Amount = 100 + i, Icon = "v.png",
                Date = $"2024-02-{i + 1:00}T10:00:00", ValidTo = "2024-03-01", Barcode = "b.png", Active = false }));
            var phone = Start(rig, "9650000102");
            // The default order is newest first, so the first page ends at Посещение 02, and 01
            // and 00 arrive only with the next page.
            var first = Menu(phone, "История покупок", "Посещение 02");
            Assert.DoesNotContain("Посещение 01", first);
            // Scrolling must bring the oldest seeded visit and Абонемент на год, which is missing
            // from the first page.
            Assert.Contains("Посещение 00", Until(phone, "scroll", "Абонемент на год"));
            Until(phone, "tap Упорядочить", "Button: По цене");
            var byPrice = Until(phone, "answer По цене", "Посещение 19");
            // By price, 00 (100) must come before 19 (119). IndexOf compares where each appears in
            // the dump.
            Assert.True(byPrice.IndexOf("Посещение 00") < byPrice.IndexOf("Посещение 19"));
            Assert.DoesNotContain("Абонемент на год", byPrice);
            Until(phone, "scroll", "Абонемент на год"); // the sorted list pages on, though its first page is as long as before
            Until(phone, "tap Поиск", "SearchBar");
            Until(phone, "type SearchBar год", "== end");
            System.Threading.Thread.Sleep(1500); // the search runs a second after the last key
            var found = Until(phone, "show", "== end");
            Assert.Contains("Абонемент на год", found);
            // The search word "год" appears in no seeded name, so any "Посещение" left on screen
            // would mean the filter was not applied.
            Assert.DoesNotContain("Посещение", found);
        }

        /// <summary>
        /// Booking a group class must count against its limit: after the booking, Пн shows 2 of 3
        /// free places, where it showed 3 of 3 before.
        /// </summary>
        [Fact]
        public void RoomReservationIsStoredAndShownOnTheDay()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000103");
            Menu(phone, "Расписание", "Row: Групповые занятия");
            Until(phone, "tap Групповые занятия", "Tab: Пн");
            Until(phone, "tap Пн", "Свободно мест: 3 из 3");
            Until(phone, "tap add.png", "Ближайшая дата");
            Until(phone, "answer ДА", "== end");
            // The escaped \\* matches a literal asterisk after the tab name. The test waits for it
            // on Вт before tapping Пн again, so that the Пн tap loads the day anew and does not
            // just match the screen that was already there.
            Until(phone, "tap Вт", "Tab: Вт \\*");
            var day = Until(phone, "tap Пн", @"Вы записаны на \d\d\.\d\d");
            Assert.Contains("Свободно мест: 2 из 3", day);
        }

        [Fact]
        public void FullRoomAndDeclinedDateStoreNothing()
        {
            using var rig = new Rig();
            // Room 37 (WeekDay 2, shown under Вт) has Limit 0, so it is full from the start. Room
            // 38 (WeekDay 4, under Чт) has employee 2, whose picture opens his info page at the
            // end of the test.
            Data(rig, "Rooms", new[] { new { Id = 37, Departament = 4, WeekDay = 2, TimeBegin = "08:00:00", TimeEnd = "09:00:00", RoomName = "Зал 3", Service = 20, Employee = 3, Limit = 0, Description = "Закрытая группа" },
                new { Id = 38, Departament = 4, WeekDay = 4, TimeBegin = "18:00:00", TimeEnd = "19:00:00", RoomName = "Зал 3", Service = 23, Employee = 2, Limit = 5, Description = "Стретчинг" } });
            Data(rig, "Services", new[] { new { Id = 23, Departament = 4, Name = "Стретчинг", IMG = "svc23.png", Type = "servicestack", Price = 400, SessionTime = 60, Employees = new[] { 2 } } }); // no description list
            var phone = Start(rig, "9650000104");
            Menu(phone, "Расписание", "Row: Групповые занятия");
            Until(phone, "tap Групповые занятия", "Tab: Пн");
            Until(phone, "tap Вт", "Мест нет");
            // Adding to a full room must be refused. None of the dialogs that follow may store a
            // booking, which the unchanged Пн count later confirms.
            Until(phone, "tap add.png", "Свободных мест нет");
            for (int i = 0; i < 3; i++) Until(phone, "answer 1", "== end"); // the refusal, its alert, and "no date"
            Until(phone, "tap Пн", "Tab: Пн \\*");
            Until(phone, "wait add.png", "== end");
            Until(phone, "tap add.png", "Ближайшая дата");
            // Declining the offered date must leave Пн at 3 of 3 with no booking line. "refresh"
            // reloads the day so the check does not rely on an old screen.
            Until(phone, "answer НЕТ", "== end");
            Assert.DoesNotContain("Вы записаны", Until(phone, "refresh", "Свободно мест: 3 из 3"));
            Until(phone, "tap Чт", "Стретчинг");
            Until(phone, "tap emp2.png", "== Page InfoPage: Петров Олег");
        }

        /// <summary>
        /// Books tomorrow at 12:00 in Зал 2, checks the booking card and deletes it. It then
        /// replays the booking through three injected failures before a booking that goes through.
        /// </summary>
        [Fact]
        public void VisitSlotIsBookedShownAndDeleted()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000105");
            var page = Menu(phone, "Запись на визит", "Tap: Выбрать время");
            Assert.DoesNotContain("close.png", page);
            Until(phone, "tap Выбрать время", "Picker: Зал 1");
            // Tomorrow keeps the 12:00 slot in the future whatever time the test runs.
            var day = System.DateTime.Today.AddDays(1);
            Until(phone, "pick 2 Зал 2", "Picker: Зал 2");
            Until(phone, $"pick 1 {day:dd.MM.yyyy}", $"DatePicker: {day:dd.MM.yyyy}");
            Until(phone, "tap 12:00", "Выполнить запись?");
            Until(phone, "tap ДА", "== Page VisitReservationPage");
            var back = Until(phone, "wait close.png", "Label: Зал 2");
            Assert.Contains($"{day:dd.MM.yyyy} 12:00", back);
            Until(phone, "tap 3", "Выполнить удаление записи?");
            Until(phone, "tap ДА", "== end");
            System.Threading.Thread.Sleep(1500); // the page reloads after the card fades out
            Assert.DoesNotContain("Зал 2", Until(phone, "show", "== end"));
            // Only the date changed: the slots and the booking are those of the hall the picker shows.
            Until(phone, "tap Выбрать время", "Picker: Зал 1");
            Until(phone, $"pick 1 {day:dd.MM.yyyy}", $"DatePicker: {day:dd.MM.yyyy}");
            // The server route the booking request goes to. Each fail below is tied to this path.
            const string add = "VisitReservation.VisitReservationSelectionPage.AddReservation";
            // The three cases are a transport error with a message, an Error with a Description
            // (shown as an alert) and an Error with a DisplayActionSheet (shown as a sheet). In
            // each case the phone must close the dialog and come back to the selection page.
            foreach (var (fail, shown, answer) in new[] {
                (new[] { "error", "1", "message", "Нет связи" }, "Message: Нет связи", "ОK"),
                (new[] { "data", "{\"Error\":1,\"Description\":\"Мест больше нет\"}" }, "Alert: Мест больше нет", "OK"),
                (new[] { "data", "{\"Error\":1,\"DisplayActionSheet\":{\"Title\":\"Выбор\",\"Cancel\":\"Закрыть\"}}" }, "ActionSheet: Выбор", "Закрыть") })
            {
                // Passes the failure fields followed by "path" and the booking route. The first
                // case, for example, sends error 1, message "Нет связи", path add.
                rig.Admin("fail", fail.Append("path").Append(add).ToArray());
                Until(phone, "tap 12:00", "Выполнить запись?");
                Until(phone, "tap ДА", shown);
                Until(phone, "answer " + answer, "== Page VisitReservationSelectedPage");
            }
            // After the three injected answers, a plain tap must book normally, and no exception
            // may appear anywhere in the phone's output.
            Until(phone, "tap 12:00", "Выполнить запись?");
            Until(phone, "tap ДА", "== Page VisitReservationPage");
            Until(phone, "wait close.png", "Label: Зал 1");
            Assert.DoesNotContain("!! exception", phone.Output);
        }

        [Fact]
        public void UniversalListPagesFiltersSortsAndItemSheetCancelsOrder()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000106");
            // The session token is read from the server log line written at sign-up. This lets the
            // test call the Model endpoint directly, as the phone would.
            var token = Regex.Match(rig.Server.Output, @"SIGNED IN \+79650000106 token (\w+)").Groups[1].Value;
            // Puts nomenclature 101 (an abonement at 3000) into the cart once. All 21 submits
            // below reuse it, so the cart must stay filled after each submit.
            var model = new Dictionary<string, string> { ["controller_sub_name"] = "Store.Order.Add", ["nomenclature_id"] = "101", ["nomenclature_type"] = "abonement", ["price"] = "3000" };
            rig.Post("/MobileAPP/Model", model, token);
            // Collects the order ids from the MobilAppOrdersId field of each submit reply. ids[0]
            // is the oldest and ids[20] the newest.
            var ids = Enumerable.Range(0, 21).Select(_ => Regex.Match(rig.Post("/MobileAPP/Model", new Dictionary<string, string> { ["controller_sub_name"] = "Store.Order.Submit" }, token), @"""MobilAppOrdersId"":(\d+)").Groups[1].Value).ToList();
            // Newest first, the first page must show ids[1] but not ids[0]. The oldest order is
            // reached only by scrolling.
            var first = Menu(phone, "Мои заказы", "№" + ids[1]);
            Assert.DoesNotContain("№" + ids[0], first);
            Until(phone, "scroll", "№" + ids[0]);
            Until(phone, "tap Упорядочить", "Сначала старые");
            // After switching to oldest first, ids[19] must be on screen, and ids[0] must be above
            // ids[1].
            var old = Until(phone, "answer Сначала старые", "№" + ids[19]);
            Assert.True(old.IndexOf("№" + ids[0]) < old.IndexOf("№" + ids[1]));
            Until(phone, "scroll", "№" + ids[20]); // the sorted list pages on, though its first page is as long as before
            Until(phone, "tap №" + ids[0], "ActionSheet: Заказ №" + ids[0]);
            Until(phone, "answer Отменить заказ", "Отменить заказ\\?");
            Until(phone, "answer ОK", "== end");
            Until(phone, "tap Фильтр", "Button: Отменены");
            var cancelled = Until(phone, "answer Отменены", "Статус \\| Отменён");
            Assert.Contains("№" + ids[0], cancelled);
            // The trailing space keeps, for example, "№12" from matching inside "№123".
            Assert.DoesNotContain("№" + ids[1] + " ", cancelled);
        }

        // Menu items whose UrlRedirect is each route, added to the office's menu before the user signs up.
        static void MenuRedirects(Rig rig, params (string Text, string Url)[] items) =>
            Data(rig, "Menu", new { Items = items.Select(x => new { Name = "Any", DisplayText = x.Text, UrlRedirect = x.Url }) });

        [Fact]
        public void RedirectsShowPopupsAlertsAndRunCommands()
        {
            using var rig = new Rig();
            // A command to cancel order 1, with a confirmation title. It is passed as the OK
            // action of the confirm popup below, so it runs only after ДА.
            var cancel = Redirect("SubmitCommand", new { UriPath = "Model", Method = "Store.Order.Cancel", Parameters = new { Id = "1" }, ConfirmTitle = "Отменить заказ?" });
            // One menu item per redirect kind. "R Http" is plain text with a URL, not JSON, and "R
            // Unknown" names a method that does not exist.
            MenuRedirects(rig, ("R Image", Redirect("ImagePopup", "uri:banner.png")), ("R ImageExt", Redirect("ImagePopupExtend", new { Source = "banner2.png" })),
                ("R Alert", Redirect("Alert", new { Name = "Внимание", Value = "Текст офиса" })),
                ("R Confirm", Redirect("ConfirmPopupPage", new { Description = "Точно отменить?", Action_OK_Redirect = cancel })),
                ("R Sheet", Redirect("SubmitCommand", new { UriPath = "Model", Method = "Nope", DisplayActionSheet = new { Title = "Действие", Cancel = "Закрыть", Buttons = new[] { "Выполнить" } } })),
                ("R Unknown", Redirect("NoSuchRoute", 1)), ("R Http", "Сайт https://example.org/x"), ("R Toast", Redirect("ToastLong", "Привет от офиса")));
            var phone = Start(rig, "9650000107");
            Assert.Contains("Image: banner.png", Menu(phone, "R Image", "== Popup PopupPage"));
            Until(phone, "back", "== Page Master");
            Assert.Contains("Image: banner2.png", Menu(phone, "R ImageExt", "== Popup PopupPage"));
            Until(phone, "back", "== Page Master");
            Assert.Contains("Текст офиса", Menu(phone, "R Alert", "Alert: Внимание"));
            Until(phone, "answer OK", "== end");
            Menu(phone, "R Confirm", "Точно отменить?");
            // ДА on the popup runs the cancel command, which first asks its own ConfirmTitle and
            // then shows the server's answer.
            Until(phone, "tap ДА", "Message: Отменить заказ\\?");
            Until(phone, "answer ОK", "Message: Заказ не найден");
            Until(phone, "answer OK", "== end");
            Menu(phone, "R Sheet", "ActionSheet: Действие");
            // The sheet's button sends method "Nope". The phone shows the server's refusal as a
            // message and does not fail.
            Until(phone, "answer Выполнить", "Message: Команда не поддерживается");
            Until(phone, "answer OK", "== end");
            // An unknown redirect method must change nothing: the phone stays on Master and prints
            // no "!!" error marker.
            var same = Menu(phone, "R Unknown", "== end");
            Assert.DoesNotContain("!!", same);
            Assert.Contains("== Page Master", same);
            // Text that contains a URL opens it outside the app. The ">> " lines record such
            // calls, and 402 records a dial the same way.
            Menu(phone, "R Http", ">> View: https://example.org/x");
            Menu(phone, "R Toast", "Snackbar: Привет от офиса");
            // The menu is closed first, so the Контакты tap goes to the page underneath.
            Until(phone, "menu", "== end");
            Until(phone, "tap Контакты", "Позвонить");
            Until(phone, "tap Позвонить", ">> Dial: tel:\\+79990000007");
            Until(phone, "tap Правила офиса", "== Page TextContentPage: Правила");
            Until(phone, "back", "== Page Detail");
            Until(phone, "tap Абонемент на месяц", "== Page PriceItemPage");
            Until(phone, "wait артикул", "артикул: 101");
        }

        [Fact]
        public void RedirectsOpenServiceRoomAndVisitPagesWithServerArguments()
        {
            using var rig = new Rig();
            // Department 2 is used by the main, employee and nomenclature pages. Each is opened
            // with server-given arguments that narrow what it lists.
            var dep2 = new { Id = 2, Name = "Массаж" };
            MenuRedirects(rig, ("R SRDeps", Redirect("ServicesReservationDepartamentsPage")), ("R SRMain", Redirect("ServicesReservationMainPage", new { Title = "Массаж!", Departament = dep2 })),
                ("R SREmp", Redirect("ServicesReservationEmployeePage", new { Title = "Спецы", Departament = dep2, Nomenclature = new { Id = 11, Name = "Массаж шеи" } })),
                ("R SRNom", Redirect("ServicesReservationNomenclaturePage", new { Title = "Услуги", Departament = dep2, Employee = new { Id = 2, FIO = "Петров Олег" } })),
                ("R Journal1", Redirect("ServicesReservationJournalPage", 1)), ("R Journal2", Redirect("ServicesReservationJournalPage", 2)),
                ("R ROOMDeps", Redirect("ROOMDepartamentsPage")), ("R ROOMPage", Redirect("ROOMPage", new { Title = "Йога", Departament = new { Id = 4 } })),
                ("R Visit", Redirect("VisitReservationPage")), ("R VisitSel", Redirect("VisitReservationSelectedPage", true)));
            // Seeds a link block on the visit page whose RedirectUrl goes home. Tapping "На
            // главную" must bring back Master.
            Data(rig, "VisitPage", new { StackBottom = new[] { new { Items = new[] { new { Type = "Link", Model = new { Obj = new[] { new { Id = 2, RedirectUrl = Redirect("HomePage"), Items = new[] { new { Name = "title", Value = "На главную" } } } } } } } } } });
            var phone = Start(rig, "9650000108");
            var deps = Menu(phone, "R SRDeps", "Row: Диагностика");
            // The services department list must not show room departments such as Групповые
            // занятия.
            Assert.DoesNotContain("Групповые занятия", deps);
            Until(phone, "back", "== Page Master");
            Assert.Contains("Петров Олег", Menu(phone, "R SRMain", "Иванова Анна"));
            Until(phone, "back", "== Page Master");
            Menu(phone, "R SREmp", "== Page EmployeePage: Спецы");
            // Opened for nomenclature 11, the employee page lists only Иванова Анна. Петров Олег,
            // who is shown for the whole department at 425, must be missing.
            var emp = Until(phone, "wait Иванова", "Иванова Анна");
            Assert.DoesNotContain("Петров Олег", emp);
            Until(phone, "back", "== Page Master");
            Menu(phone, "R SRNom", "== Page NomenclaturePage: Услуги");
            // Opened for employee 2, the nomenclature page lists Массаж спины but not Массаж шеи.
            // The quotes keep the two-word name as one argument to wait.
            Assert.DoesNotContain("Массаж шеи", Until(phone, "wait \"Массаж спины\"", "Массаж спины"));
            Until(phone, "back", "== Page Master");
            Menu(phone, "R Journal1", "== Page JournalPage");
            Until(phone, "back", "== Page Master");
            // Journal argument 2 opens on the Групповые tab, whereas argument 1 only needs the
            // page to open.
            Menu(phone, "R Journal2", "Tab: Групповые");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R ROOMDeps", "Row: Групповые занятия");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R ROOMPage", "Tab: Пн");
            Until(phone, "tap Пн", "Йога для начинающих");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R VisitSel", "Picker: Зал 1");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R Visit", "Tap: На главную");
            Until(phone, "tap На главную", "== Page Master");
        }

        [Fact]
        public void RedirectsOpenStoreHistoryAndCommonPagesWithServerArguments()
        {
            using var rig = new Rig();
            // FilterIndex 1 and SortedIndex 2 pick the second filter and the third sort. The test
            // expects the inactive single visit to be hidden and the names in alphabetical order.
            MenuRedirects(rig, ("R NTADetail", Redirect("NTADetailPage", 502)), ("R NTAHistory", Redirect("NTAHistoryBrowserPage", new { FilterIndex = 1, SortedIndex = 2 })),
                ("R Price", Redirect("PricePage", new { Title = "Абонементы!", Departament = new { Id = 1 } })), ("R StoreOrder", Redirect("StoreOrderPage")),
                ("R Info", Redirect("PopupInfoPage", new { Type = "PriceItem", Obj = new { NomenclatureId = 104, Name = "Подарочный сертификат", PriceString = "2 000 ₽", IMG = "p104.png", Type = "Price", Rating = new { Rate = 5, Count = 2, Rel = "Price" } } })),
                ("R Browser", Redirect("BrowserPage", rig.Address + "/pay/7")),
                ("R List", Redirect("CommonControlsUniversalListPage", new { Method = "Orders", IsModal = true, HomeButtonVisible = false })),
                ("R Region", Redirect("OfficeSelectionRegionPage", new { IsNavigationPage = true })));
            var phone = Start(rig, "9650000109");
            Menu(phone, "R NTADetail", "Label: Разовое посещение");
            Until(phone, "tap back.png", "== Page Master");
            var active = Menu(phone, "R NTAHistory", "Tap: Абонемент на год");
            Assert.DoesNotContain("Разовое посещение", active);
            // Sorted by name, "Абонемент на год" comes before "Абонемент на месяц" because "г"
            // sorts before "м".
            Assert.True(active.IndexOf("Абонемент на год") < active.IndexOf("Абонемент на месяц"));
            Until(phone, "tap home.png", "== Page Master");
            Menu(phone, "R Price", "== Page PricePage: Абонементы!");
            // The price page of department 1 must load the item whose article number is 103.
            Until(phone, "wait артикул", "артикул: 103");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R StoreOrder", "Row: Абонементы"); // an empty cart sends the user to the store
            Until(phone, "back", "== Page Master");
            Menu(phone, "R Info", "Label: Подарочный сертификат");
            Until(phone, "tap back.png", "== Page Master");
            // The address is escaped because its dots and port are literal text in the regex.
            Menu(phone, "R Browser", "WebView: " + Regex.Escape(rig.Address) + "/pay/7");
            Until(phone, "back", "== Page Master");
            // A list opened with Method "Orders" must take the title "Мои заказы" from the server.
            Menu(phone, "R List", "== Page UniversalListPage: Мои заказы");
            Until(phone, "tap back.png", "== Page Master");
            // Личные данные is one of the menu's own items, not a seeded redirect. It is checked
            // in the same run.
            Menu(phone, "Личные данные", "== Page PersonalDataEditPage");
            Until(phone, "back", "== Page Master");
            Menu(phone, "R Region", "== Page Region: Регион");
        }
    }
}
