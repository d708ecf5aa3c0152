/*
 * Covers the store through the same phone process: the price list with paging, search and sort,
 * the item page with rating, the cart, checkout, gift recipient and deposit top-up. Shop signs up
 * a fresh user and opens the Абонементы price list. Settled waits a fixed time and then reads the
 * screen, for steps whose result only shows after a reload. Add adds a row's item to the cart and
 * answers the follow-up question. The tests tap screen indices and check the counts, sums and URLs
 * that the server sends back.
 */
using System.Threading;
using Xunit;

namespace RenteRo.Tests
{
    public class StoreTests
    {
        // Signs a new user up, then menu "Магазин" → the department's price list (first page: 103, 101, 104 by name).
        static Proc Shop(Rig rig, string number)
        {
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, number);
            phone.Do("menu", "Магазин");
            phone.Do("tap Магазин", "Row: Абонементы");
            phone.Do("tap Абонементы", "артикул: 104");
            return phone;
        }

        // Waits for the page's reload, then returns the screen.
        static string Settled(Proc phone) { Thread.Sleep(2500); return phone.Do("show", "== end"); }

        // Confirms the add popup on the row's cart icon N, then answers "Перейти в корзину?".
        static string Add(Proc phone, string n, string go) { phone.Do("tap " + n, "Добавить в корзину"); phone.Do("tap ДА", "Перейти в корзину"); return phone.Do("answer " + go, "== end"); }

        [Fact]
        public void PriceListPagesSearchesAndSortsOnServer()
        {
            using var rig = new Rig();
            var phone = Shop(rig, "9640010001");
            // Article 102 is not on the first page.
            Assert.DoesNotContain("артикул: 102", phone.Do("show", "== end"));
            phone.Do("scroll", "артикул: 102");
            // After a refresh, the list is back to its first page without 102.
            phone.Send("refresh");
            Assert.DoesNotContain("артикул: 102", Settled(phone));
            phone.Do("scroll", "артикул: 102"); // the refreshed list pages on again
            phone.Do("tap Поиск", "SearchBar");
            Settled(phone);
            phone.Send("type SearchBar сертиф");
            var s = Settled(phone);
            Assert.Contains("Подарочный сертификат", s);
            Assert.DoesNotContain("артикул: 101", s);
            phone.Do("tap Поиск", "== end");
            Settled(phone);
            phone.Do("tap Упорядочить", "Сначала дешевле");
            phone.Send("answer Сначала дешевле");
            // Sorting cheapest-first puts 102, then 104, then 101 in that order.
            Assert.Matches(@"артикул: 102[\s\S]*артикул: 104[\s\S]*артикул: 101", Settled(phone));
        }

        [Fact]
        public void StoreLinkOpensItemWithAsyncPartAndRating()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9640010002");
            phone.Do("tap Абонемент на месяц", @"== Page PriceItemPage[\s\S]*артикул: 101[\s\S]*30 дней");
            phone.Do("tap p101.png", "Оставьте оценку");
            phone.Do("tap smile4.png", @"Ваша оценка принята[\s\S]*Голосов:\s+Label: 13\s+Label: Ваша:\s+Label: 4");
        }

        [Fact]
        public void CartAddRemoveCleanWithServerCountAndTotal()
        {
            using var rig = new Rig();
            var phone = Shop(rig, "9640010003");
            // Declining to go to the cart leaves the list, where the toolbar shows a count of 1.
            Assert.Contains("ToolbarItem: 1", Add(phone, "5", "НЕТ"));
            Add(phone, "8", "ДА");
            phone.Expect(@"товаров:\s+Label: 2\s+Label: СУММА:\s+Label: 28,000.00");
            phone.Do("tap 4", "Удалить");
            phone.Do("answer Удалить", "Удалить из корзины");
            // Deleting one row makes the server's count and sum drop to one item.
            var s = phone.Do("tap ДА", @"товаров:\s+Label: 1\s+Label: СУММА:\s+Label: 3,000.00");
            Assert.DoesNotContain("артикул: 103", s);
            phone.Do("tap Очистить корзину", "Очистить корзину?");
            // Clearing the cart returns to the department list.
            phone.Do("tap ДА", "== Page DepartamentsPage");
        }

        [Fact]
        public void ReservationShowsBannerAndEmptiesCartPurchaseOpensUnpaidPayment()
        {
            using var rig = new Rig();
            var phone = Shop(rig, "9640010004");
            phone.Do("tap Упорядочить", "Сначала дешевле");
            phone.Send("answer Сначала дешевле");
            Assert.Matches(@"\[4\] Image: p102.png", Settled(phone));
            Add(phone, "5", "ДА");
            phone.Do("tap ОФОРМИТЬ", "Продолжить оформление");
            // The first checkout reserves the order, pays in the office, and shows a banner over
            // the department list.
            phone.Do("tap ДА", @"== Page DepartamentsPage[\s\S]*== Popup BannerPage[\s\S]*забронирован, оплата в офисе");
            Thread.Sleep(3500);
            phone.Do("tap Абонементы", "артикул: 104");
            Add(phone, "5", "ДА");
            phone.Do("tap ОФОРМИТЬ", "Продолжить оформление");
            rig.Server.Send("");
            // The second checkout opens the payment URL in a web page instead.
            phone.Do("tap ДА", @"== Page WebBrowserPage\s+WebView: http://127.0.0.1:\d+/pay/\d+");
            // The server reports the order as unpaid, and back returns to the order with its item
            // still there.
            rig.Server.Expect("Не оплачен");
            phone.Do("back", @"== Page OrderPage[\s\S]*товаров:\s+Label: 1");
        }

        [Fact]
        public void OwnerFoundByPhoneIsSetAndRemovedUnknownPhoneShowsMessage()
        {
            using var rig = new Rig();
            var phone = Shop(rig, "9640010005");
            Add(phone, "9", "ДА");
            phone.Do("tap 4", "Сделать подарок");
            phone.Do("answer Сделать подарок", "Сделать подарок?");
            phone.Do("tap ДА", "== Page OwnerBrowserPage");
            // An unknown phone number raises a "Клиент не найден" alert; a known number shows the
            // client's name.
            phone.Do("type 1 9111111111", "Alert: Уведомление Клиент не найден");
            phone.Do("answer ОK", "== end");
            phone.Do("type 1 9000000001", "Сидоров Иван");
            phone.Do("tap продолжить", @"== Page OrderPage[\s\S]*gift.png\s+Label: Сидоров Иван");
            phone.Do("tap 4", "Отменить получателя");
            // Cancelling the recipient removes the name from the order page.
            Assert.DoesNotContain("Сидоров", phone.Do("answer Отменить получателя", "== Page OrderPage"));
        }

        [Fact]
        public void DepositTopUpPaysInBrowserAndBalanceStaysUnpaid()
        {
            using var rig = new Rig();
            var phone = rig.StartPhone();
            SignUpTests.SignUp(rig, "9640010006");
            phone.Do("wait 0,00 ₽ 10", @"Tap: 0,00 ₽ \| пополнить");
            phone.Do("tap пополнить", "== Page DepositEntryPage");
            // With 50 the Продолжить button is absent; with 500 it appears.
            Assert.DoesNotContain("Продолжить", phone.Do("type 1 50", "== end"));
            phone.Do("type 1 500", "Button: Продолжить");
            phone.Do("tap Продолжить", "Добавить в корзину");
            phone.Do("tap ДА", "Перейти в корзину");
            phone.Do("answer ДА", @"Пополнение депозита[\s\S]*500,00 ₽");
            phone.Do("tap ОФОРМИТЬ", "Продолжить оформление");
            phone.Do("tap ДА", @">> View: http://127.0.0.1:\d+/pay/\d+");
            // Back at home, the balance still reads 0,00 ₽ after the payment page.
            phone.Do("tap home.png", @"Tap: 0,00 ₽ \| пополнить");
        }
    }
}
