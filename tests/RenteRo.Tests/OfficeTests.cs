/*
 * Covers choosing an office and signing up against it, and how the phone reacts to server error
 * codes. Admin wraps rig.Admin and fails unless the reply holds "error":0. Code returns the SMS
 * code that the server logs for a full number. Server.Send("") is called just before the step
 * whose log line is then awaited, so an older SMS or token line is not matched again.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenteRo.Tests
{
    public class OfficeTests
    {
        // Changes the server's state the way the office would (/admin/...).
        static void Admin(Rig rig, string what, params string[] pairs) => Assert.Contains("\"error\":0", rig.Admin(what, pairs));

        /// <summary>
        /// Waits for a log line such as "SMS +79161112233 code 1234" and returns the digits after
        /// "code".
        /// </summary>
        static string Code(Rig rig, string digits) =>
            Regex.Match(rig.Server.Expect(@"SMS \+" + digits + @" code \d+"), @"code (\d+)").Groups[1].Value;

        [Fact]
        public void LocateMeWithoutLocationServiceOpensRegionList()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            phone.Do("wait Найти по близости 20", "Найти по близости");
            // With no location service, the nearby search falls back to the region list.
            phone.Do("tap Найти по близости", "== Page Region");
            phone.Do("wait Москва 10", "Row: Москва");
        }

        [Fact]
        public void CountryChangesMaskAndConfirmedHandlerStoresWaitToken()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            // This AuthHandler data turns on a confirm popup whose buttons are Отправить and
            // Изменить.
            Admin(rig, "data", "key", "AuthHandler", "json", "{\"ActionInfo\":{\"ConfirmEnable\":true,\"Confirm_RouterPageModel\":{\"Action_OK_Text\":\"Отправить\",\"Action_CANCEL_Text\":\"Изменить\"}}}");
            SignUpTests.ChooseOffice(phone, "Офис на Ленина");
            phone.Do("wait flag_ru 10", "flag_ru");
            phone.Do("tap 3", "Row: Казахстан");
            // Choosing Kazakhstan changes the mask to +7(7__)___-__-__.
            phone.Do("tap Казахстан", @"Entry: \+7\(7__\)___-__-__");
            // The typed 012345678 fills the mask as +7(701)234-56-78 in the popup, and the SMS is
            // logged for 77012345678.
            phone.Do("type 2 012345678", "Получить код в SMS");
            rig.Server.Send("");
            phone.Do("tap Получить код в SMS", @"Popup ConfirmPopupPage[\s\S]*\+7\(701\)234-56-78");
            phone.Do("tap Отправить", "Введите код из SMS");
            var code = Code(rig, "77012345678");
            // Leaving and picking the office again goes straight back to code entry, and the
            // earlier code still completes sign-up.
            phone.Do("back", "== Page Offices");
            phone.Do("tap Офис на Ленина", "Введите код из SMS");
            phone.Do("type 2 " + code, "== end");
            phone.Do("wait главное меню 20", "== Page Detail");
        }

        [Fact]
        public void OldVersionOfficeSignsUpByAuthOneAndAuthTwo()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            phone.Do("wait Найти в списке 20", "Найти в списке");
            phone.Do("tap Найти в списке", "== end");
            phone.Do("wait Москва 10", "Row: Москва");
            phone.Do("tap Москва", "== Page City");
            phone.Do("tap Москва", "== Page Offices");
            // This office signs up through the older OLD_Phone and OLD_Code pages.
            phone.Do("tap Офис на Садовой", "== Page OLD_Phone");
            phone.Do("type 1 9161112233", "Button: Отправить");
            phone.Do("tap Отправить", "Popup PrivacyPolicyPopupPage");
            rig.Server.Send("");
            phone.Do("tap Продолжить", "== Page OLD_Code");
            phone.Do("type 2 " + Code(rig, "79161112233"), "Button: Отправить");
            phone.Do("tap Отправить", "== Page Detail");
        }

        [Fact]
        public void RestartFollowsMovedOfficeAndSyncsSettings()
        {
            using var rig = new Rig();
            rig.StartPhone();
            SignUpTests.SignUp(rig, "9005550101");
            rig.Phone.Do("quit", "App closed");
            Admin(rig, "move", "id", "7");
            rig.Server.Send("");
            var phone = rig.StartPhone();
            rig.Server.Expect(@"SETTINGS \+79005550101 via localhost:" + rig.Address.Split(':')[2]);
            phone.Do("wait главное меню 30", "== Page Detail");
        }

        [Fact]
        public void PushTokenSentOnceAfterSignUpAndAgainAfterClean()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9005550202");
            rig.Server.Expect(@"FCM \+79005550202 token fcm-");
            // After a pause, only one token line is logged for this number.
            Thread.Sleep(1500);
            Assert.Single(Regex.Matches(rig.Server.Output, @"FCM \+79005550202 token"));
            phone.Do("menu", "Настройки");
            phone.Do("tap Настройки", "Добавить регистрацию");
            // Adding a registration sends the token again.
            rig.Server.Send("");
            phone.Send("tap Добавить регистрацию");
            rig.Server.Expect(@"FCM \+79005550202 token fcm-");
        }

        [Fact]
        public void Error401SignsOutUnlessWaitingForCode()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.ChooseOffice(phone, "Офис на Ленина");
            phone.Do("wait Entry 10", "Entry");
            phone.Do("type 2 9005550303", "Получить код в SMS");
            rig.Server.Send("");
            phone.Do("tap Получить код в SMS", "Введите код из SMS");
            var code = Code(rig, "79005550303");
            // waiting for the code: the wait token stays
            Admin(rig, "fail", "error", "401", "message", "Сессия истекла", "path", "RegistrationPageModel");
            phone.Do("refresh", @"== Page LocationPage[\s\S]*Сессия истекла");
            phone.Do("answer 1", "== end");
            SignUpTests.ChooseOffice(phone, "Офис на Ленина");
            phone.Do("wait Введите 10", "Введите код из SMS");
            phone.Do("type 2 " + code, "== end");
            phone.Do("wait главное меню 20", "== Page Detail");
            // signed in: the office drops the token, the next call signs the phone out
            Admin(rig, "revoke", "phone", "79005550303");
            phone.Do("refresh", "== Page LocationPage");
            SignUpTests.ChooseOffice(phone, "Офис на Ленина");
            // After the revoke, the office shows the phone entry, not code entry.
            Assert.DoesNotContain("Введите код", phone.Do("wait Entry 10", @"Entry: \+7\("));
        }

        [Fact]
        public void ErrorCodesShowBannerOrRedirect()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            phone.Do("wait Найти в списке 20", "Найти в списке");
            // Error 80 shows a banner that closes on tap. Error 81 dials the number given as data.
            // Error 1000 opens its message as a URL.
            Admin(rig, "fail", "error", "80", "message", "Устройство заблокировано", "path", "Regions");
            phone.Do("tap Найти в списке", "Popup BannerPage");
            Assert.DoesNotContain("Popup", phone.Do("tap Устройство заблокировано", "== end"));
            Admin(rig, "fail", "error", "81", "message", "Доступ закрыт", "path", "Regions", "data", "+79990000007");
            phone.Do("refresh", "Popup BannerPage");
            phone.Do("tap Доступ закрыт", @"Dial: tel:\+79990000007");
            Admin(rig, "fail", "error", "1000", "message", rig.Address + "/pay/exit", "path", "Regions");
            phone.Do("refresh", "View: " + rig.Address + "/pay/exit");
        }
    }
}
