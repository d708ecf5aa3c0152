/*
 * Holds the sign-up flow that the other tests reuse, together with its own checks. ChooseOffice
 * goes through region, city and office lists from the server to reach registration. SignUp then
 * enters the number, reads the SMS code that the server prints, and types it in to reach the home
 * page. One check restarts the phone and expects the home page directly; another checks that a
 * short number and a wrong code are refused.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace RenteRo.Tests
{
    public class SignUpTests
    {
        // Region → city → office list of the server; tapping the office opens registration.
        internal static void ChooseOffice(Proc phone, string office)
        {
            phone.Do("wait Найти в списке 20", "Найти в списке");
            phone.Do("tap Найти в списке", "== end");
            phone.Do("wait Москва 10", "Row: Москва");
            phone.Do("tap Москва", "== Page City");
            phone.Do("tap Москва", "== Page Offices");
            phone.Do("tap " + office, "== Page HomePage: Регистрация");
        }

        // New flow: phone with the server's mask, SMS handler, the code the server printed; ends on the home page.
        internal static void SignUp(Rig rig, string number, string office = "Офис на Ленина")
        {
            var phone = rig.Phone;
            ChooseOffice(phone, office);
            phone.Do("wait Entry 10", "Entry");
            phone.Do("type 2 " + number, "Получить код в SMS");
            rig.Server.Send("");
            // Send, not Do: the tap goes out without waiting, so the server's SMS line can be read
            // first and the code screen is awaited afterwards.
            phone.Send("tap Получить код в SMS");
            // The code is cut from the server's "SMS +7<number> code N" line.
            var code = Regex.Match(rig.Server.Expect(@"SMS \+7" + number + @" code \d+"), @"code (\d+)").Groups[1].Value;
            phone.Expect("Введите код из SMS");
            phone.Do("type 2 " + code, "== end");
            phone.Do("wait главное меню 20", "== Page Detail");
        }

        [Fact]
        public void NewFlowSignsUpThenRestartOpensHome()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUp(rig, "9123456789");
            phone.Send("quit");
            // A second StartPhone after "quit" must land on the home page, so the sign-up survived
            // the restart.
            rig.StartPhone().Do("wait главное меню 30", "== Page Detail");
        }

        [Fact]
        public void ShortPhoneDoesNotGoOnAndWrongCodeStaysOnCodeStep()
        {
            using var rig = new Rig();
            // Stores a Registration entry whose header holds one Xaml item with a null Obj.
            rig.Admin("data", "key", "Registration", "json", "{\"UniversalItemStack_CommonInfo_Header\":{\"Items\":[{\"Type\":\"Xaml\",\"Model\":{\"Obj\":null}}]}}");
            var phone = rig.StartPhone();
            ChooseOffice(phone, "Офис на Ленина");
            Assert.Contains("Укажите номер телефона", phone.Do("show", "== end")); // the header's item without markup adds nothing
            // With only five digits, the button for getting the code is not offered.
            Assert.DoesNotContain("Получить код", phone.Do("type 2 91234", "== end"));
            phone.Do("type 2 9123456780", "Получить код в SMS");
            phone.Do("tap Получить код в SMS", "Введите код из SMS");
            // "0000" is a wrong code, and the page must stay on the code step with an error.
            var screen = phone.Do("type 2 0000", "== end");
            Assert.Contains("Неверный код", screen);
            Assert.Contains("Введите код из SMS", screen);
        }
    }
}
