using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace RenteRo.Tests
{
    // History browser, room schedule, visit reservation, the universal list page and server-driven redirects.
    public class BrowseTests
    {
        static readonly HttpClient Http = new HttpClient();

        // Sends the server a form (admin data for the office, or a request as a signed-up user).
        static string Post(Rig rig, string path, Dictionary<string, string> form, string token = null)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, rig.Address + path) { Content = new FormUrlEncodedContent(form) };
            if (token != null) req.Headers.Add("x-user-token", token);
            return Http.Send(req).Content.ReadAsStringAsync().Result;
        }

        // Adds entries to what the office serves (lists are appended).
        static void Data(Rig rig, string key, object json) =>
            Post(rig, "/admin/data", new Dictionary<string, string> { ["key"] = key, ["json"] = JsonConvert.SerializeObject(json) });

        static Proc Start(Rig rig, string number)
        {
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, number);
            return phone;
        }

        // Opens the side menu (if closed) and taps an item.
        static string Menu(Proc phone, string item, string expect)
        {
            if (!phone.Do("show", "== end").Contains("Menu: open")) phone.Do("menu", "Menu: open");
            return phone.Do("tap " + item, expect);
        }

        static string Redirect(string method, object arg = null) => JsonConvert.SerializeObject(new { MethodName = method, JsonObject = arg });

        [Fact]
        public void HistoryItemOpensDetailWhereBlockingChangesServerState()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000101");
            var list = Menu(phone, "История покупок", "Абонемент на год.*Статус \\| Активен");
            Assert.Contains("Абонемент на месяц | 3 000,00 ₽", list);
            phone.Do("tap Абонемент на год", "== Page Detail: Подробности");
            phone.Do("wait Заблокировать", "Действует до");
            phone.Do("tap Заблокировать", "Alert: Предупреждение!");
            phone.Do("answer ДА", "Выполнено!");
            var detail = phone.Do("answer OK", "Button: Разблокировать");
            Assert.Contains("Label: Заблокирован", detail);
            phone.Do("tap back.png", "== Page HistoryBrowser");
            phone.Do("tap Фильтр", "Button: Заблокированные");
            var blocked = phone.Do("answer Заблокированные", "Tap: Абонемент на год");
            Assert.DoesNotContain("Абонемент на месяц", blocked);
        }

        [Fact]
        public void HistoryPagesSortsAndSearchesOnServer()
        {
            using var rig = new Rig();
            Data(rig, "History", Enumerable.Range(0, 20).Select(i => new { Id = 600 + i, Name = $"Посещение {i:00}", Amount = 100 + i, Icon = "v.png",
                Date = $"2024-02-{i + 1:00}T10:00:00", ValidTo = "2024-03-01", Barcode = "b.png", Active = false }));
            var phone = Start(rig, "9650000102");
            var first = Menu(phone, "История покупок", "Посещение 02");
            Assert.DoesNotContain("Посещение 01", first);
            Assert.Contains("Посещение 00", phone.Do("scroll", "Абонемент на год"));
            phone.Do("tap Упорядочить", "Button: По цене");
            var byPrice = phone.Do("answer По цене", "Посещение 19");
            Assert.True(byPrice.IndexOf("Посещение 00") < byPrice.IndexOf("Посещение 19"));
            phone.Do("tap Поиск", "SearchBar");
            phone.Do("type SearchBar год", "== end");
            System.Threading.Thread.Sleep(1500); // the search runs a second after the last key
            var found = phone.Do("show", "== end");
            Assert.Contains("Абонемент на год", found);
            Assert.DoesNotContain("Посещение", found);
        }

        [Fact]
        public void RoomReservationIsStoredAndShownOnTheDay()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000103");
            Menu(phone, "Расписание", "Row: Групповые занятия");
            phone.Do("tap Групповые занятия", "Tab: Пн");
            phone.Do("tap Пн", "Свободно мест: 3 из 3");
            phone.Do("tap add.png", "Ближайшая дата");
            phone.Do("answer ДА", "== end");
            phone.Do("tap Вт", "Tab: Вт \\*");
            var day = phone.Do("tap Пн", @"Вы записаны на \d\d\.\d\d");
            Assert.Contains("Свободно мест: 2 из 3", day);
        }

        [Fact]
        public void FullRoomAndDeclinedDateStoreNothing()
        {
            using var rig = new Rig();
            Data(rig, "Rooms", new[] { new { Id = 37, Departament = 4, WeekDay = 2, TimeBegin = "08:00:00", TimeEnd = "09:00:00", RoomName = "Зал 3", Service = 20, Employee = 3, Limit = 0, Description = "Закрытая группа" } });
            var phone = Start(rig, "9650000104");
            Menu(phone, "Расписание", "Row: Групповые занятия");
            phone.Do("tap Групповые занятия", "Tab: Пн");
            phone.Do("tap Вт", "Мест нет");
            phone.Do("tap add.png", "Свободных мест нет");
            phone.Do("tap Пн", "Tab: Пн \\*");
            phone.Do("wait add.png", "== end");
            phone.Do("tap add.png", "Ближайшая дата");
            phone.Do("answer НЕТ", "== end");
            Assert.DoesNotContain("Вы записаны", phone.Do("refresh", "Свободно мест: 3 из 3"));
        }

        [Fact]
        public void VisitSlotIsBookedShownAndDeleted()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000105");
            var page = Menu(phone, "Запись на визит", "Tap: Выбрать время");
            Assert.DoesNotContain("close.png", page);
            phone.Do("tap Выбрать время", "Picker: Зал 1");
            var day = System.DateTime.Today.AddDays(1);
            phone.Do("pick 2 Зал 2", "Picker: Зал 2");
            phone.Do($"pick 1 {day:dd.MM.yyyy}", $"DatePicker: {day:dd.MM.yyyy}");
            phone.Do("tap 12:00", "Выполнить запись?");
            var back = phone.Do("tap ДА", "== Page VisitReservationPage");
            back = phone.Do("wait close.png", "Label: Зал 2");
            Assert.Contains($"{day:dd.MM.yyyy} 12:00", back);
            phone.Do("tap close.png", "Выполнить удаление записи?");
            phone.Do("tap ДА", "== end");
            System.Threading.Thread.Sleep(1500); // the page reloads after the card fades out
            Assert.DoesNotContain("Зал 2", phone.Do("show", "== end"));
        }

        [Fact]
        public void UniversalListPagesFiltersSortsAndItemSheetCancelsOrder()
        {
            using var rig = new Rig();
            var phone = Start(rig, "9650000106");
            var token = Regex.Match(rig.Server.Output, @"SIGNED IN \+79650000106 token (\w+)").Groups[1].Value;
            var model = new Dictionary<string, string> { ["controller_sub_name"] = "Store.Order.Add", ["nomenclature_id"] = "101", ["nomenclature_type"] = "abonement", ["price"] = "3000" };
            Post(rig, "/MobileAPP/Model", model, token);
            var ids = Enumerable.Range(0, 21).Select(_ => Regex.Match(Post(rig, "/MobileAPP/Model", new Dictionary<string, string> { ["controller_sub_name"] = "Store.Order.Submit" }, token), @"""MobilAppOrdersId"":(\d+)").Groups[1].Value).ToList();
            var first = Menu(phone, "Мои заказы", "№" + ids[1]);
            Assert.DoesNotContain("№" + ids[0], first);
            phone.Do("scroll", "№" + ids[0]);
            phone.Do("tap Упорядочить", "Сначала старые");
            var old = phone.Do("answer Сначала старые", "№" + ids[20]);
            Assert.True(old.IndexOf("№" + ids[0]) < old.IndexOf("№" + ids[1]));
            phone.Do("tap №" + ids[0], "ActionSheet: Заказ №" + ids[0]);
            phone.Do("answer Отменить заказ", "Отменить заказ\\?");
            phone.Do("answer ОK", "== end");
            phone.Do("tap Фильтр", "Button: Отменены");
            var cancelled = phone.Do("answer Отменены", "Статус \\| Отменён");
            Assert.Contains("№" + ids[0], cancelled);
            Assert.DoesNotContain("№" + ids[1] + " ", cancelled);
        }

        // Menu items whose UrlRedirect is each route, added to the office's menu before the user signs up.
        static void MenuRedirects(Rig rig, params (string Text, string Url)[] items) =>
            Data(rig, "Menu", new { Items = items.Select(x => new { Name = "Any", DisplayText = x.Text, UrlRedirect = x.Url }) });

        [Fact]
        public void RedirectsShowPopupsAlertsAndRunCommands()
        {
            using var rig = new Rig();
            var cancel = Redirect("SubmitCommand", new { UriPath = "Model", Method = "Store.Order.Cancel", Parameters = new { Id = "1" }, ConfirmTitle = "Отменить заказ?" });
            MenuRedirects(rig, ("R Image", Redirect("ImagePopup", "uri:banner.png")), ("R ImageExt", Redirect("ImagePopupExtend", new { Source = "banner2.png" })),
                ("R Alert", Redirect("Alert", new { Name = "Внимание", Value = "Текст офиса" })),
                ("R Confirm", Redirect("ConfirmPopupPage", new { Description = "Точно отменить?", Action_OK_Redirect = cancel })),
                ("R Sheet", Redirect("SubmitCommand", new { UriPath = "Model", Method = "Nope", DisplayActionSheet = new { Title = "Действие", Cancel = "Закрыть", Buttons = new[] { "Выполнить" } } })),
                ("R Unknown", Redirect("NoSuchRoute", 1)), ("R Http", "Сайт https://example.org/x"), ("R Toast", Redirect("ToastLong", "Привет от офиса")));
            var phone = Start(rig, "9650000107");
            Assert.Contains("Image: banner.png", Menu(phone, "R Image", "== Popup PopupPage"));
            phone.Do("back", "== Page Master");
            Assert.Contains("Image: banner2.png", Menu(phone, "R ImageExt", "== Popup PopupPage"));
            phone.Do("back", "== Page Master");
            Assert.Contains("Текст офиса", Menu(phone, "R Alert", "Alert: Внимание"));
            phone.Do("answer OK", "== end");
            Menu(phone, "R Confirm", "Точно отменить?");
            phone.Do("tap ДА", "Message: Отменить заказ\\?");
            phone.Do("answer ОK", "Message: Заказ не найден");
            phone.Do("answer OK", "== end");
            Menu(phone, "R Sheet", "ActionSheet: Действие");
            phone.Do("answer Выполнить", "Message: Команда не поддерживается");
            phone.Do("answer OK", "== end");
            var same = Menu(phone, "R Unknown", "== end");
            Assert.DoesNotContain("!!", same);
            Assert.Contains("== Page Master", same);
            Menu(phone, "R Http", ">> View: https://example.org/x");
            Menu(phone, "R Toast", "Snackbar: Привет от офиса");
            phone.Do("menu", "== end");
            phone.Do("tap Контакты", "Позвонить");
            phone.Do("tap Позвонить", ">> Dial: tel:\\+79990000007");
            phone.Do("tap Правила офиса", "== Page TextContentPage: Правила");
            phone.Do("back", "== Page Master");
            phone.Do("tap Абонемент на месяц", "== Page PriceItemPage");
            phone.Do("wait артикул", "артикул: 101");
        }

        [Fact]
        public void RedirectsOpenServiceRoomAndVisitPagesWithServerArguments()
        {
            using var rig = new Rig();
            var dep2 = new { Id = 2, Name = "Массаж" };
            MenuRedirects(rig, ("R SRDeps", Redirect("ServicesReservationDepartamentsPage")), ("R SRMain", Redirect("ServicesReservationMainPage", new { Title = "Массаж!", Departament = dep2 })),
                ("R SREmp", Redirect("ServicesReservationEmployeePage", new { Title = "Спецы", Departament = dep2, Nomenclature = new { Id = 11, Name = "Массаж шеи" } })),
                ("R SRNom", Redirect("ServicesReservationNomenclaturePage", new { Title = "Услуги", Departament = dep2, Employee = new { Id = 2, FIO = "Петров Олег" } })),
                ("R Journal1", Redirect("ServicesReservationJournalPage", 1)), ("R Journal2", Redirect("ServicesReservationJournalPage", 2)),
                ("R ROOMDeps", Redirect("ROOMDepartamentsPage")), ("R ROOMPage", Redirect("ROOMPage", new { Title = "Йога", Departament = new { Id = 4 } })),
                ("R Visit", Redirect("VisitReservationPage")), ("R VisitSel", Redirect("VisitReservationSelectedPage", true)));
            Data(rig, "VisitPage", new { StackBottom = new[] { new { Items = new[] { new { Type = "Link", Model = new { Obj = new[] { new { Id = 2, RedirectUrl = Redirect("HomePage"), Items = new[] { new { Name = "title", Value = "На главную" } } } } } } } } } });
            var phone = Start(rig, "9650000108");
            var deps = Menu(phone, "R SRDeps", "Row: Диагностика");
            Assert.DoesNotContain("Групповые занятия", deps);
            phone.Do("back", "== Page Master");
            Assert.Contains("Петров Олег", Menu(phone, "R SRMain", "Иванова Анна"));
            phone.Do("back", "== Page Master");
            var emp = Menu(phone, "R SREmp", "== Page EmployeePage: Спецы");
            emp = phone.Do("wait Иванова", "Иванова Анна");
            Assert.DoesNotContain("Петров Олег", emp);
            phone.Do("back", "== Page Master");
            Menu(phone, "R SRNom", "== Page NomenclaturePage: Услуги");
            Assert.DoesNotContain("Массаж шеи", phone.Do("wait \"Массаж спины\"", "Массаж спины"));
            phone.Do("back", "== Page Master");
            Menu(phone, "R Journal1", "== Page JournalPage");
            phone.Do("back", "== Page Master");
            Menu(phone, "R Journal2", "Tab: Групповые");
            phone.Do("back", "== Page Master");
            Menu(phone, "R ROOMDeps", "Row: Групповые занятия");
            phone.Do("back", "== Page Master");
            Menu(phone, "R ROOMPage", "Tab: Пн");
            phone.Do("tap Пн", "Йога для начинающих");
            phone.Do("back", "== Page Master");
            Menu(phone, "R VisitSel", "Picker: Зал 1");
            phone.Do("back", "== Page Master");
            Menu(phone, "R Visit", "Tap: На главную");
            phone.Do("tap На главную", "== Page Master");
        }

        [Fact]
        public void RedirectsOpenStoreHistoryAndCommonPagesWithServerArguments()
        {
            using var rig = new Rig();
            MenuRedirects(rig, ("R NTADetail", Redirect("NTADetailPage", 502)), ("R NTAHistory", Redirect("NTAHistoryBrowserPage", new { FilterIndex = 1, SortedIndex = 2 })),
                ("R Price", Redirect("PricePage", new { Title = "Абонементы!", Departament = new { Id = 1 } })), ("R StoreOrder", Redirect("StoreOrderPage")),
                ("R Info", Redirect("PopupInfoPage", new { Type = "PriceItem", Obj = new { NomenclatureId = 104, Name = "Подарочный сертификат", PriceString = "2 000 ₽", IMG = "p104.png", Type = "Price", Rating = new { Rate = 5, Count = 2, Rel = "Price" } } })),
                ("R Browser", Redirect("BrowserPage", rig.Address + "/pay/7")),
                ("R List", Redirect("CommonControlsUniversalListPage", new { Method = "Orders", IsModal = true, HomeButtonVisible = false })),
                ("R Region", Redirect("OfficeSelectionRegionPage", new { IsNavigationPage = true })));
            var phone = Start(rig, "9650000109");
            Menu(phone, "R NTADetail", "Label: Разовое посещение");
            phone.Do("tap back.png", "== Page Master");
            var active = Menu(phone, "R NTAHistory", "Tap: Абонемент на год");
            Assert.DoesNotContain("Разовое посещение", active);
            Assert.True(active.IndexOf("Абонемент на год") < active.IndexOf("Абонемент на месяц"));
            phone.Do("tap home.png", "== Page Master");
            Menu(phone, "R Price", "== Page PricePage: Абонементы!");
            phone.Do("wait артикул", "артикул: 103");
            phone.Do("back", "== Page Master");
            Menu(phone, "R StoreOrder", "Row: Абонементы"); // an empty cart sends the user to the store
            phone.Do("back", "== Page Master");
            Menu(phone, "R Info", "Label: Подарочный сертификат");
            phone.Do("tap back.png", "== Page Master");
            Menu(phone, "R Browser", "WebView: " + Regex.Escape(rig.Address) + "/pay/7");
            phone.Do("back", "== Page Master");
            Menu(phone, "R List", "== Page UniversalListPage: Мои заказы");
            phone.Do("tap back.png", "== Page Master");
            Menu(phone, "Личные данные", "== Page PersonalDataEditPage");
            phone.Do("back", "== Page Master");
            Menu(phone, "R Region", "== Page Region: Регион");
        }
    }
}
