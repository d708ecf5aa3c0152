/*
 * End-to-end checks of the phone's Android side: notification polling, push messages and device
 * actions. Each test starts a server and a phone through Rig, signs up a number of its own, then
 * drives the phone with typed commands and reads the phone's output or the server log. Notify
 * posts a message for a number through the admin endpoint. After reads what the phone printed for
 * one command, so a test can assert that a line did not appear. Notify gets the number with a
 * leading 7, while SignUp gets the ten digits without it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenteRo.Tests
{
    // The Android head: notification polling, push messages, the device services.
    public class DroidTests
    {
        /// <summary>
        /// The redirect key is added only when a link is given. Any reply without "error":0 fails
        /// the test at once.
        /// </summary>
        static void Notify(Rig rig, string phone, string title, string text, string redirect = null)
        {
            var form = new Dictionary<string, string> { ["phone"] = phone, ["title"] = title, ["text"] = text };
            if (redirect != null) form["redirect"] = redirect;
            Assert.Contains("\"error\":0", rig.Post("/admin/notify", form));
        }

        // What the phone shows in a moment after the command.
        static string After(Proc phone, string command)
        {
            phone.Send(command);
            Thread.Sleep(1500);
            return phone.Expect("== end");
        }

        [Fact]
        public void PollingPostsEachNewNotificationOnceWithOfficeTitle()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            phone.Do("wait Найти в списке 20", "Найти в списке");
            // Before anyone signs up, a polling job must post nothing.
            Assert.DoesNotContain(">> Notification", After(phone, "job"));
            SignUpTests.SignUp(rig, "9660000101");
            Notify(rig, "79660000101", "Запись", new string('х', 80));
            Notify(rig, "79660000101", "Скидка", "Только сегодня");
            // One job posts both notifications, each under the office's name, and the match waits
            // for the later one.
            phone.Do("job", @"Notification: Офис на Ленина \| Скидка Только сегодня");
            // 80 characters are sent, and the pattern needs exactly 70 followed by a line end, so
            // the shown text must be cut to 70.
            Assert.Matches(@"Notification: Офис на Ленина \| Запись х{70}\r?\n", phone.Expect(@"Запись х+\r?\n"));
            // A second job must not post either notification again.
            Assert.DoesNotContain(">> Notification", After(phone, "job"));
            Notify(rig, "79660000101", "Тик", "Раз в минуту");
            phone.Do("tick", @"Notification: Офис на Ленина \| Тик Раз в минуту");
        }

        [Fact]
        public void OldApiLevelPollsByAlarmAfterBoot()
        {
            using var rig = new Rig();
            // "--api 19" starts the phone as an old API level, where the notification is expected
            // only after a boot command followed by an alarm.
            var phone = rig.StartPhone("--api 19");
            SignUpTests.SignUp(rig, "9660000102");
            phone.Do("boot", "== end");
            Notify(rig, "79660000102", "Будильник", "Старый телефон");
            phone.Do("alarm", @"Notification: Офис на Ленина \| Будильник Старый телефон");
        }

        [Fact]
        public void PushPostsNotificationAndNewTokenGoesToServerOnce()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9660000103");
            // Sign-up alone already sends one token for this number.
            rig.Server.Expect(@"FCM \+79660000103 token fcm-\w+");
            phone.Do("push Акция|Скидка 10%", @"Notification: Акция \| Скидка 10%");
            // A push command with no title and text must post no notification.
            Assert.DoesNotContain(">> Notification", After(phone, "push"));
            phone.Do("token", "== end");
            // Waits until the server log holds two token lines for this number. After a pause, the
            // count must still be exactly two, with different tokens.
            rig.Server.Expect(@"(FCM \+79660000103 token fcm-\w+[\s\S]*){2}");
            Thread.Sleep(1500);
            var sent = Regex.Matches(rig.Server.Output, @"FCM \+79660000103 token (fcm-\w+)");
            Assert.Equal(2, sent.Count);
            Assert.NotEqual(sent[0].Groups[1].Value, sent[1].Groups[1].Value);
        }

        [Fact]
        public void ToastDialLinkAndInAppBrowserGoThroughTheHead()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9660000104");
            // Sign-up leaves this snackbar in the phone output.
            Assert.Contains(">> Snackbar: Выберите клуб", phone.Output);
            Notify(rig, "79660000104", "Сайт", "Новости офиса", "http://example.org/news");
            phone.Do("menu", "Оповещения");
            phone.Do("tap Оповещения", "подробнее");
            // The notification's link opens in an outside viewer, not in the app.
            phone.Do("tap подробнее", ">> View: http://example.org/news");
            phone.Do("back", "phoneDialer.png");
            phone.Do("tap phoneDialer.png", @">> Dial: tel:\+79990000007");
            phone.Do("menu", "== Page Detail");
            phone.Do("tap Абонемент на месяц", "card_add.png");
            phone.Do("tap card_add.png", "Добавить в корзину");
            phone.Do("tap ДА", "Перейти в корзину");
            phone.Do("answer ДА", "ОФОРМИТЬ");
            phone.Do("tap ОФОРМИТЬ", "Продолжить оформление");
            // Checkout ends in the in-app web view on the rig's loopback pay path. The same output
            // must also report that the view's cache was cleared.
            var screen = phone.Do("tap ДА", @"WebView: http://127\.0\.0\.1:\d+/pay/");
            Assert.Contains(">> WebView: cache cleared", screen);
        }
    }
}
