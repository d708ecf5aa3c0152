/*
 * Drives the signed-up home screen and the pages reached from its menu, checking both the phone's
 * output and what the server records. Each test starts its own rig and uses Home to start a phone
 * and sign up a distinct number. rig.Admin changes what the server returns, with keys such as
 * data, notify and fail. rig.Server.Send("") comes just before an action whose server log line is
 * checked, to move the server's mark so only newer lines are matched. Fixed sleeps before show
 * checks give late refreshes time to print.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenteRo.Tests
{
    public class HomeTests
    {
        static Proc Home(Rig rig, string number)
        {
            // The phone is started first, then SignUpTests signs the number up. The phone returned
            // is on the signed-up app.
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, number);
            return phone;
        }

        [Fact]
        public void MenuOpensEveryKindRedirectsAndDialsOffice()
        {
            using var rig = new Rig();
            // Adds a menu entry whose kind the app has no page for. It is tapped at the end of the
            // test.
            rig.Admin("data", "key", "Menu", "json", "{\"Items\":[{\"Name\":\"Unknown\",\"DisplayText\":\"Новый раздел\"}]}");
            var phone = Home(rig, "9200000001");
            phone.Do("menu", "Tap: Настройки");
            // Each pair is a menu label and a pattern from the page it opens. Back must return to
            // the open menu before the next tap.
            foreach (var (item, page) in new[] {
                ("Магазин", "Row: Абонементы"), ("Запись на услуги", "Row: Массаж"), ("Мои записи", "Tab: Групповые"),
                ("Расписание", "Row: Групповые занятия"), ("Запись на визит", "== Page VisitReservationPage"),
                ("История покупок", "== Page HistoryBrowser"), ("Оповещения", "== Page History: Оповещения"),
                ("Обратная связь", "== Page CommentRouter"), ("Информация", "== Page TextContentPage: Разделы"),
                ("Настройки", "== Page Settings"), ("Личные данные", "== Page PersonalDataEditPage") })
            {
                phone.Do("tap " + item, page);
                phone.Do("back", "Menu: open");
            }
            phone.Do("tap phoneDialer.png", @">> Dial: tel:\+79990000007");
            phone.Do("tap Новый раздел", "== end"); // a kind this app does not know: the tap does nothing
            // After a pause, the whole output must hold no exception line, including the output of
            // every page opened above.
            Thread.Sleep(1500);
            Assert.DoesNotContain("!! exception", phone.Output);
        }

        [Fact]
        public void HomeShowsSectionsAndRefreshShowsNewDataAndUpdatePromptOnce()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000002");
            // Waits for the last home section, then checks that every section's text is in that
            // same screen.
            var screen = phone.Do("wait Абонемент на месяц 10", "== end");
            foreach (var part in new[] { "Добро пожаловать!", "Личные данные заполнены на 0%", "пополнить...", "Tap: Запись на визит", "Оцените наш офис",
                "Мы открылись", "Правила офиса", "Tap: Контакты", "Абонемент на месяц", "Офис на Ленина, ул. Ленина, 1" })
                Assert.Contains(part, screen);
            rig.Admin("notify", "phone", "79200000002", "title", "Свежая новость", "text", "Сегодня");
            // New Home data turns the chart off and adds an update notice, so the next refresh
            // must show the update alert.
            rig.Admin("data", "key", "Home", "json", "{\"PercentChartIsEnabled\":false,\"ObjectCollection\":{\"AppVersionUpdateInfo\":{\"title\":\"Обновление\",\"text\":\"Вышла новая версия\",\"url\":\"https://example.org/app\"}}}");
            phone.Do("refresh", "== Alert: Обновление");
            // Accepting the alert opens the update url.
            phone.Do("answer ДА", @">> View: https://example.org/app");
            screen = phone.Do("wait Свежая новость 10", "== end");
            // With PercentChartIsEnabled false, the fill-percentage line is gone.
            Assert.DoesNotContain("заполнены на", screen);
            // Home data is replaced by a version with no update info. Three seconds after a
            // refresh, no alert may be on screen.
            rig.Admin("data", "key", "Home", "json", "{\"OfficeName\":\"Офис 2\"}");
            phone.Do("refresh", "== end");
            Thread.Sleep(3000);
            Assert.DoesNotContain("Alert", phone.Do("show", "== end"));
        }

        [Fact]
        public void QuestionnaireSendsOnlyGivenAnswersAndHidesCard()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000003");
            phone.Do("tap Оцените наш офис", "== Page QuestionnairePage");
            phone.Do("tap 2", "Button: ОТПРАВИТЬ");
            // A second tap of 2 withdraws that answer, and the send button goes away.
            Assert.DoesNotContain("ОТПРАВИТЬ", phone.Do("tap 2", "== end"));
            phone.Do("tap 5", "Button: ОТПРАВИТЬ");
            rig.Server.Send("");
            phone.Do("tap ОТПРАВИТЬ", "Message: Отправлено!");
            // The server must get a one-item array for question Id 5 with Result false, so
            // withdrawn answers are not sent.
            Assert.Contains("[{\"Id\":5,\"Question\":\"Порекомендуете нас друзьям?\",\"Result\":false}]", rig.Server.Expect("ANSWERS"));
            // After OK the card leaves home and stays gone after a refresh.
            Assert.DoesNotContain("Оцените наш офис", phone.Do("answer ОK", "== Page Detail"));
            phone.Do("refresh", "== end");
            Thread.Sleep(2000);
            Assert.DoesNotContain("Оцените наш офис", phone.Do("show", "== end"));
        }

        [Fact]
        public void NotificationsPageFilterAndHiddenCardStaysHiddenAfterRestart()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000004");
            // Closing a card asks for confirmation. After yes it is hidden, and a restart with the
            // same data folder must keep it hidden.
            phone.Do("tap close.png", "скрыть уведомление");
            phone.Do("answer ДА", "== end");
            Assert.DoesNotContain("Мы открылись", phone.Do("show", "== end"));
            phone.Send("quit");
            phone = rig.StartPhone();
            Assert.DoesNotContain("Мы открылись", phone.Do("wait Абонемент на месяц 30", "== end"));
            // 21 personal notifications plus one with target ROOM. The "all" first page is
            // Групповое plus Личное 21 down to 3, which is 20 rows, without the older Мы открылись
            // row. The trailing space in the patterns stops "Личное 1" from matching Личное 10 to
            // 19.
            for (int i = 1; i <= 21; i++) rig.Admin("notify", "phone", "79200000004", "title", "Личное " + i, "text", "т");
            rig.Admin("notify", "phone", "79200000004", "title", "Групповое", "text", "т", "target", "ROOM");
            phone.Do("menu", "Menu: open");
            var screen = phone.Do("tap Оповещения", "Row: Л .* Личное 3 ");
            Assert.DoesNotContain("Мы открылись", screen);
            phone.Do("scroll", "Row: О .* Мы открылись");
            phone.Do("tap Фильтр", "== ActionSheet");
            // The group filter shows only the ROOM notification.
            screen = phone.Do("answer По групповым программам", "Row: Г .* Групповое");
            Assert.DoesNotContain("Личное", screen);
            phone.Do("tap Фильтр", "== ActionSheet");
            // The personal filter starts over at Личное 21, and a scroll reaches Личное 1.
            screen = phone.Do("answer Персональные оповещения", "Row: Л .* Личное 21 ");
            Assert.DoesNotContain("Групповое", screen);
            phone.Do("scroll", "Row: Л .* Личное 1 ");
            phone.Do("tap Фильтр", "== ActionSheet");
            // Choosing the same filter again reloads only the first page, ending at Личное 2.
            Assert.DoesNotContain("Личное 1 ", phone.Do("answer Персональные оповещения", "Row: Л .* Личное 2 "));
            phone.Do("scroll", "Row: Л .* Личное 1 "); // the same first page again: the next page still loads
        }

        [Fact]
        public void SettingsSwitchSyncsAndClearedCacheLeavesOfflineHomeEmpty()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000005");
            phone.Do("menu", "Menu: open");
            // Switch 2 starts on. Turning it off reaches the server at once, shown in the admin
            // state as Notification_PERSONAL false.
            phone.Do("tap Настройки", @"\[2\] Switch: on");
            phone.Do("tap 2", @"\[2\] Switch: off");
            Assert.Contains("\"Notification_PERSONAL\":false", rig.Admin("state"));
            phone.Do("tap Очистить кеш", "Message: Кеш очищен");
            phone.Do("answer ОK", "== Page Settings");
            phone.Send("quit");
            // With the cache cleared and the server stopped, the restarted phone has no stored
            // home to show, so the welcome section is missing.
            rig.Server.Dispose();
            phone = rig.StartPhone();
            phone.Do("wait главное меню 40", "== Page Detail", 40);
            Thread.Sleep(1000);
            Assert.DoesNotContain("Добро пожаловать!", phone.Do("show", "== end"));
            phone.Do("menu", "Menu: open");
            phone.Do("tap открыть настройки", "== Page Settings");
            // Even with the server down, the switch is still off after the restart.
            phone.Do("show", @"\[2\] Switch: off");
        }

        [Fact]
        public void AddRegistrationOpensRegionsAndDeleteAccountSignsOut()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000006");
            phone.Do("menu", "Menu: open");
            phone.Do("tap Настройки", "== Page Settings");
            // Adding a registration goes back to region choice, and picking the office again
            // returns to home.
            phone.Do("tap Добавить регистрацию", "Row: Москва");
            phone.Do("tap Москва", "== Page City");
            phone.Do("tap Москва", "== Page Offices");
            phone.Do("tap Офис на Ленина", "== Page Detail");
            phone.Do("menu", "Menu: open");
            phone.Do("tap Настройки", "== Page Settings");
            // Deleting the account asks to reset the registration. Afterwards the app is at
            // location choice, and a restart starts there too.
            phone.Do("tap Удалить аккаунт", "Сбросить регистрацию");
            phone.Do("answer ДА", "Message: Регистрация сброшена");
            phone.Do("answer ОK", "== Page LocationPage");
            phone.Send("quit");
            rig.StartPhone().Do("wait Найти в списке 30", "== Page LocationPage");
        }

        [Fact]
        public void PersonalDataRejectedThenSavedAndReloaded()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000007");
            phone.Do("menu", "Menu: open");
            phone.Do("tap Личные данные", "Button: Сохранить");
            // The first save opens a privacy-policy popup. Отмена closes it without saving.
            phone.Do("tap Сохранить", "== Popup PrivacyPolicyPopupPage");
            Assert.DoesNotContain("== Popup", phone.Do("tap Отмена", "== end"));
            phone.Do("type 1 Иванов", "Entry: Иванов");
            // The next save call on this path is made to fail, with Error 1 and a description the
            // phone shows.
            rig.Admin("fail", "path", "User.PersonalData.PersonalDataEditPage.Set", "data", "{\"Error\":1,\"Description\":\"Сервер занят\"}");
            phone.Do("tap Сохранить", "Button: Продолжить");
            phone.Do("tap Продолжить", "Message: Сервер занят");
            phone.Do("answer ОK", "Button: Сохранить"); // a refusal without the form's data leaves the form to send again
            phone.Do("tap Сохранить", "Button: Продолжить");
            // The second try gets the required-field reply instead, and the form marks the field
            // that is still empty.
            phone.Do("tap Продолжить", "Message: Заполните обязательные поля");
            phone.Do("answer ОK", "Label: Поле обязательно");
            phone.Do("type 2 Пётр", "Entry: Пётр");
            phone.Do("tap Сохранить", "Button: Продолжить");
            phone.Do("tap Продолжить", "Message: Данные сохранены");
            phone.Do("answer ОK", "Menu: open");
            phone.Do("tap Личные данные", "== Page PersonalDataEditPage");
            // The reopened page loads both saved values.
            Assert.Contains("Entry: Иванов", phone.Do("wait Пётр 10", "Entry: Пётр"));
        }

        [Fact]
        public void TextContentRootPagesByIdAndImageCarousel()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000008");
            // Twenty root texts with Ids 201 to 220 and Sequence 3 to 22, each titled "Заметка i".
            rig.Admin("data", "key", "Texts", "json", "[" + string.Join(",", Enumerable.Range(1, 20).Select(i =>
                $"{{\"Id\":{200 + i},\"ParentId\":null,\"IsGroup\":false,\"Name\":\"N\",\"Sequence\":{2 + i},\"Items\":[{{\"Name\":\"title\",\"Value\":\"Заметка {i}.\"}}]}}")) + "]");
            phone.Do("tap Правила офиса", "Label: Приходите за 10 минут до начала.");
            phone.Do("back", "== Page Detail");
            phone.Do("menu", "Menu: open");
            // The Information page shows up to Заметка 18 at first. Only a scroll brings 19 and
            // 20.
            var screen = phone.Do("tap Информация", "Label: Заметка 18.");
            Assert.DoesNotContain("Заметка 19.", screen);
            phone.Do("scroll", "Label: Заметка 20.");
            phone.Do("tap подробнее...", "Image: map.png");
            // The image opens a carousel that also holds rules.png. Tapping the image again
            // returns to the Об офисе text page.
            screen = phone.Do("tap map.png", "== Page ImageCarouselPage");
            Assert.Contains("Image: rules.png", screen);
            phone.Do("tap map.png", "== Page TextContentPage: Об офисе");
        }

        [Fact]
        public void FeedbackSendsTextButNotEmpty()
        {
            using var rig = new Rig();
            var phone = Home(rig, "9200000009");
            phone.Do("menu", "Menu: open");
            phone.Do("tap Обратная связь", "Tap: Жалоба");
            phone.Do("tap Жалоба", "== Page Comment: Жалоба");
            rig.Server.Send("");
            // With no text the app refuses to send and shows a message.
            phone.Do("tap Отправить сообщение", "Message: Отсутствует текст сообщения!");
            phone.Do("answer ОK", "== Page Comment");
            phone.Do("type 3 Грязно в зале", "Грязно в зале");
            phone.Do("tap Отправить сообщение", "Message: Сообщение отправлено!");
            var said = rig.Server.Expect(@"COMMENT \+79200000009 \[Жалоба\] Грязно в зале");
            // Only one COMMENT line is logged since the mark, so the empty try sent nothing.
            Assert.Single(Regex.Matches(said, "COMMENT"));
        }
    }
}
