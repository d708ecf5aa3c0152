/*
 * Drives the services reservation in the app through a phone process and checks each step against
 * the screen text that Do returns. Open signs a fresh user up and enters a department. ToDays then
 * picks a service and a specialist, and Book books a slot from the days page and returns its
 * "dd.MM HH:mm". The helpers must run in that order, because each one starts on the page the
 * previous one ends on. Each test creates its own Rig and uses its own phone number. One test
 * posts bookings straight to the server with the user's token, so that the journal holds more rows
 * than one page.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace RenteRo.Tests
{
    // Services reservation: departments, services and specialists, days and times, booking, journal, info card.
    public class ServicesTests
    {
        // Signs a new user up and opens the department from the menu "Запись на услуги"; ends on its Specialists tab.
        static Proc Open(Rig rig, string number, string departament)
        {
            // The phone is started here, before SignUp, because SignUp reaches the same phone
            // through rig.Phone instead of taking it as an argument.
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, number);
            Menu(phone);
            // The department list must show the requested name as a Row before it can be tapped.
            phone.Do("tap Запись на услуги", "Row: " + departament);
            phone.Do("tap " + departament, "== Page EmployeePage");
            return phone;
        }

        // Opens the side menu (it may still be open from before).
        static void Menu(Proc phone)
        {
            // "show" returns the current screen up to "== end". The "menu" command is sent only
            // when that text lacks "Menu: open", so the menu is never toggled when it is already
            // open.
            if (!phone.Do("show", "== end").Contains("Menu: open")) phone.Do("menu", "Menu: open");
        }

        // Service "Массаж спины" then "Иванова Анна"; ends on the days.
        static void ToDays(Proc phone)
        {
            // Waits for the row to be present before tapping it, because the service list may
            // still be loading.
            phone.Do("wait Массаж спины", "== end");
            phone.Do("tap Массаж спины", "Перейти к выбору специалиста");
            phone.Do("tap ДА", "Укажите специалиста");
            // Waits the same way for the specialist row that the confirmation opens.
            phone.Do("wait Иванова Анна", "== end");
            phone.Do("tap Иванова Анна", "Доступные дни");
        }

        // From the days: the second day (a whole working day), its interval, its first slot, "Запись"; returns the booked "dd.MM HH:mm".
        static string Book(Proc phone)
        {
            // A "| Пн" day label shows that the day list has loaded, so the index taps that follow
            // hit day rows.
            phone.Do("wait \"| Пн\"", "== end");
            phone.Do("tap 3", @"Row: \d\d:\d\d - ");
            phone.Do("tap 2", "Уточните время в интервале");
            var popup = phone.Do("tap 2", "Button: Запись");
            Assert.Contains("Иванова Анна", popup);
            Assert.Contains("60 мин.", popup);
            // The expected pattern makes sure the confirmation carries a date and a time; the next
            // line cuts out exactly that part.
            var done = phone.Do("tap Запись", @"Вы записаны на \d\d\.\d\d \d\d:\d\d");
            return Regex.Match(done, @"\d\d\.\d\d \d\d:\d\d").Value;
        }

        [Fact]
        public void DepartmentListOpensMainPageOfTappedDepartment()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9310000001");
            phone.Do("menu", "Запись на услуги");
            // The department list must contain Диагностика and Массаж but not Групповые занятия.
            var list = phone.Do("tap Запись на услуги", "Row: Диагностика");
            Assert.Contains("Row: Массаж", list);
            Assert.DoesNotContain("Групповые занятия", list);
            // Консультации lists only its own specialists: Смирнова and Петров appear, Иванова
            // does not.
            var specialists = phone.Do("tap Консультации", "Смирнова Ольга");
            Assert.Contains("Петров Олег", specialists);
            Assert.DoesNotContain("Иванова Анна", specialists);
        }

        [Fact]
        public void ServicesTabPagesAndSearches()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000002", "Диагностика");
            // The first page ends at "Анализ 20", and "Анализ 21" only arrives after a scroll.
            var first = phone.Do("tap 2", "Анализ 20");
            Assert.DoesNotContain("Анализ 21", first);
            phone.Do("scroll", "Анализ 21");
            phone.Do("tap Поиск", "SearchBar");
            // The typed text "21" must narrow the list to "Анализ 21" and drop "Анализ 01".
            phone.Do("type SearchBar 21", "== end");
            System.Threading.Thread.Sleep(1500); // the search runs a second after the last key
            var found = phone.Do("show", "== end");
            Assert.Contains("Анализ 21", found);
            Assert.DoesNotContain("Анализ 01", found);
            // The journal tab must not offer the search toolbar item.
            Assert.DoesNotContain("ToolbarItem: Поиск", phone.Do("tap 3", "== Page JournalPage"));
            phone.Do("tap 2", "ToolbarItem: Поиск"); // back on a tab loaded before, the search is offered again
        }

        [Fact]
        public void ServiceThenSpecialistAndSpecialistThenServiceReachDays()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000003", "Массаж");
            phone.Do("tap 2", "Массаж шеи");
            phone.Do("tap Массаж шеи", "Перейти к выбору специалиста");
            // The specialists offered after choosing a service are filtered by that service.
            var who = phone.Do("tap ДА", "Иванова Анна");
            Assert.DoesNotContain("Петров Олег", who); // only who does the service
            phone.Do("tap Иванова Анна", "Доступные дни");
            phone.Do("back", "Укажите специалиста");
            // After two backs the phone is on the tab strip again, so the specialist-first path
            // can begin from the same department.
            phone.Do("back", "Tab:  \\*");
            phone.Do("tap 1", "Петров Олег");
            phone.Do("tap Петров Олег", "Перейти к выбору услуги");
            // For Петров, the service list offers "Массаж спины" but not "Массаж шеи", so the
            // service choice is filtered by the specialist.
            var what = phone.Do("tap ДА", "Массаж спины");
            Assert.DoesNotContain("Массаж шеи", what);
            phone.Do("tap Массаж спины", "Доступные дни");
        }

        [Fact]
        public void DaysThenIntervalSlotsAndNoFreeDays()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000004", "Массаж");
            phone.Do("tap 2", "Массаж спины");
            ToDays(phone);
            var days = phone.Do("wait \"| Пн\"", "== end");
            // The day list is checked for the absence of any "| Вс" label.
            Assert.DoesNotContain("| Вс", days); // Иванова does not work on Sundays
            var times = phone.Do("tap 3", @"Row: \d\d:\d\d - \d\d:\d\d");
            Assert.Contains("Доступное время", times);
            // Slot rows have the form "dd | : | 15", with minutes shown separately under the hour.
            var slots = phone.Do("tap 2", @"Row: \d\d \| : \| 15");
            Assert.Contains("Уточните время в интервале", slots);
            // A specialist without a schedule: no free day
            phone.Do("tap home.png", "== end");
            Menu(phone);
            phone.Do("tap Запись на услуги", "Row: Диагностика");
            phone.Do("tap Диагностика", "Кузнецов Павел");
            phone.Do("tap Кузнецов Павел", "Перейти к выбору услуги");
            phone.Do("tap ДА", "Анализ 01");
            // Кузнецов has no schedule, so the page reports that there are no free dates instead
            // of listing days.
            phone.Do("tap Анализ 01", "К сожалению свободных дат нет");
        }

        [Fact]
        public void BookingTakesTheTimeAndShowsInJournal()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000005", "Массаж");
            phone.Do("tap 2", "Массаж спины");
            ToDays(phone);
            var at = Book(phone);
            // One back returns to the time list of the same day, where the booked slot must be
            // gone.
            phone.Do("back", "Доступное время");
            var times = phone.Do("show", "Доступное время");
            // For a result "dd.MM HH:mm", Substring(6) is the "HH:mm" part, which is the start of
            // a time Row.
            Assert.DoesNotContain("Row: " + at.Substring(6) + " -", times); // the booked start is no longer free
            phone.Do("back", "Доступные дни");
            phone.Do("back", "Укажите специалиста");
            phone.Do("back", "Массаж спины");
            // Three backs reach the service list, where tab 3 opens the journal.
            var journal = phone.Do("tap 3", "Номер");
            // Substring(0, 5) is "dd.MM", and the journal must show it followed by a dot.
            Assert.Contains(at.Substring(0, 5) + ".", journal);
            Assert.Contains(at.Substring(6), journal);
            Assert.Contains("Массаж спины", journal);
        }

        [Fact]
        public void JournalFromMenuRatesSpecialistAndDeletesBooking()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000006", "Массаж");
            phone.Do("tap 2", "Массаж спины");
            ToDays(phone);
            Book(phone);
            phone.Do("tap home.png", "== end");
            Menu(phone);
            // The journal opened from the menu starts on its tab list, with "Групповые" present.
            phone.Do("tap Мои записи", "Tab: Групповые");
            // Waits until a booking row and its context-menu icon are loaded.
            phone.Do("wait Номер", "menu_context.png");
            phone.Do("tap emp1.png", "Оставьте оценку");
            // The vote is given on the specialist's card from the booking row, not on the booking.
            phone.Do("tap smile5.png", @"Ваша оценка принята![\s\S]*== end"); // the specialist's card: the vote is the specialist's
            // Personal bookings must not appear on the group tab.
            Assert.DoesNotContain("Номер", phone.Do("tap Групповые", "Tab: Групповые \\*"));
            // The booking row must now show the user's rating of 5 for the specialist.
            var row = phone.Do("tap Персональные", @"Ваша оценка:\r?\n\s*Label: 5");
            // Pulls the bracketed index of the Tap whose image is menu_context.png and taps by
            // that index to open the row's menu.
            phone.Do("tap " + Regex.Match(row, @"\[(\d+)\] Tap: \r?\n\s*Image: menu_context.png").Groups[1].Value, "Удалить");
            phone.Do("answer Удалить", "Удалить запись\\?");
            phone.Do("tap ДА", "Удаление выполнено!");
            Assert.DoesNotContain("Номер", phone.Do("show", "== end"));
            // gone on the server too: a fresh load shows nothing
            phone.Do("tap Групповые", "== end");
            Assert.DoesNotContain("Номер", phone.Do("tap Персональные", "== end"));
        }

        [Fact]
        public void JournalPagesOnScroll()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000009", "Массаж");
            // The server logs the sign-in with the token, and the token is cut out of that line to
            // authorise the direct posts.
            var token = Regex.Match(rig.Server.Expect(@"SIGNED IN \+79310000009 token \w+"), @"token (\w+)").Groups[1].Value;
            // 21 bookings of "Массаж шеи" with Иванова, sent as the app sends them (the same user on another phone)
            int booked = 0;
            // Starts tomorrow at 09:00 and steps 30 minutes at a time. It stops after 21
            // successful bookings or when it reaches 14 days ahead, whichever comes first.
            for (var at = System.DateTime.Today.AddDays(1).AddHours(9); booked < 21 && at < System.DateTime.Today.AddDays(14); at = at.AddMinutes(30))
            {
                var form = new System.Collections.Generic.Dictionary<string, string> {
                    ["__letter"] = "Index.ServicesReservation.Menu.AvailableTime_Submit", ["employee_id"] = "1", ["nomenclature_id"] = "11", ["datetime"] = at.ToString("yyyy-MM-dd HH:mm:ss") };
                // Only a response containing "Error":0 counts as booked, so refused slots are
                // skipped and the loop goes on to the next time.
                if (rig.Post("/MobileAPP/Model", form, token).Contains("\"Error\":0")) booked++;
            }
            var journal = phone.Do("tap 3", "Номер");
            // The first Do only waits for one row, so the wait reads the screen again once the
            // whole first page is shown.
            journal = phone.Do("wait Номер", "== end");
            // The first page holds 20 bookings, and the scroll loads the 21st.
            Assert.Equal(20, Regex.Matches(journal, "Label: Номер").Count);
            Assert.Equal(21, Regex.Matches(phone.Do("scroll", "== end"), "Label: Номер").Count);
        }

        [Fact]
        public void InfoCardShowsLinksAndStoresRating()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000007", "Массаж");
            phone.Do("wait emp1.png", "== end");
            // Tapping the specialist's photo opens the info card titled with her name.
            phone.Do("tap emp1.png", "== Page InfoPage: Иванова Анна");
            phone.Do("wait \"Массаж шеи\" 5", "Массаж шеи"); // the services of the specialist, from the server
            phone.Do("tap smile4.png", "Ваша оценка принята!");
            // After the vote of 4, the card shows the rating, the vote count and "Ваша: 4" once
            // the reload is done.
            phone.Do("wait Голосов 5", @"Иванова Анна \| Рейтинг: \| 4.5 \| Голосов: \| 13 \| Ваша: \| 4");
            phone.Do("back", "DepartamentsPage");
            // Reopening the department shows the same values, so the vote is stored on the server
            // and not only on the card.
            phone.Do("tap Массаж", @"Иванова Анна \| Рейтинг: \| 4.5 \| Голосов: \| 13 \| Ваша: \| 4");
        }

        [Fact]
        public void AfterBackTheOtherOrderBooksTheNewChoice()
        {
            using var rig = new Rig();
            var phone = Open(rig, "9310000008", "Массаж");
            phone.Do("tap 2", "Массаж спины");
            ToDays(phone);
            phone.Do("back", "Укажите специалиста");
            phone.Do("back", "Tab:  \\*");
            phone.Do("tap 1", "Петров Олег");
            phone.Do("tap Петров Олег", "Перейти к выбору услуги"); // the service chosen before is not kept
            // After the back steps, the service list is asked for again instead of jumping to the
            // days.
            phone.Do("tap ДА", "Укажите Услугу");
            phone.Do("tap Массаж спины", "Доступные дни");
            phone.Do("wait \"| Пн\"", "== end");
            phone.Do("tap 3", @"Row: \d\d:\d\d - ");
            phone.Do("tap 2", "Уточните время в интервале");
            var popup = phone.Do("tap 2", "Button: Запись");
            // The booking popup carries the new specialist together with the service picked the
            // second time.
            Assert.Contains("Петров Олег", popup);
            Assert.Contains("Массаж спины", popup);
        }
    }
}
