// Stand-in for the rental office's server: store, cart, orders, owners, deposit and the purchase history (NTA).
using Newtonsoft.Json.Linq;

public static partial class Server
{
    static void StoreRoutes()
    {
        Routes["Store.Departaments"] = () => Ok(Departaments("store"));
        Routes["Index.ServicesReservation.Menu.Departaments"] = () => Ok(Departaments("services"));
        Routes["ROOM.Departaments"] = () => Ok(Departaments("room"));
        Routes["Store.Price"] = () =>
        {
            int dep = Int(P(1)), offset = Int(P(2)), sort = Int(P(4)); var q = P(3) ?? "";
            var items = D["PriceList"].Where(p => (int)p["Departament"] == dep && ((string)p["Name"]).Contains(q, StringComparison.OrdinalIgnoreCase));
            items = sort switch { 1 => items.OrderBy(p => (decimal)p["Price"]), 2 => items.OrderByDescending(p => (decimal)p["Price"]), _ => items.OrderBy(p => (string)p["Name"]) };
            return Ok(new JObject { ["OrderResultResponse"] = CartResult(null), ["Items"] = new JArray(items.Skip(offset).Take(3).Select(p => PriceItem((JObject)p))), // pages of 3
                ["Sorted"] = new JArray("По названию", "Сначала дешевле", "Сначала дороже") });
        };
        Routes["Store.PriceItem"] = () =>
        {
            var p = D["PriceList"].FirstOrDefault(x => (long)x["NomenclatureId"] == Long(P(1)));
            return Ok(new JObject { ["OrderResultResponse"] = CartResult(null), ["Items"] = new JArray(p == null ? Array.Empty<JObject>() : new[] { PriceItem((JObject)p) }), ["Sorted"] = new JArray() });
        };
        Routes["Store.Controls.PriceItemAsyncPartView"] = () =>
        {
            var p = D["PriceList"].FirstOrDefault(x => (long)x["NomenclatureId"] == Long(P(1)));
            var rows = new JArray(((JArray)p?["Details"] ?? new JArray()).Select(d => new JObject { ["Name"] = d["Name"], ["Value"] = d["Value"] }));
            int inCart = U.Cart.Count(l => (long)l["NomenclatureId"] == Long(P(1)));
            if (inCart > 0) rows.Add(TextRow("В корзине", inCart.ToString()));
            return Ok(new JObject { ["TextItemImagesPositions"] = new JArray(new JObject { ["PositionKey"] = "bottom", ["TextItemImages"] = rows }) });
        };
        Routes["Store.DepositControlView"] = () =>
        {
            decimal paid = U.Orders.Where(o => (string)o["Status"] == "Оплачен").SelectMany(o => o["Items"]).Where(l => (string)l["NomenclatureType"] == "deposit").Sum(l => (decimal)l["Price"]);
            return Ok(RR(Money(paid)));
        };
        Routes["Store.Order"] = () => Ok(Cart());
        Routes["Store.Order.Add"] = () =>
        {
            long id = Long(Arg("nomenclature_id")); var type = Arg("nomenclature_type") ?? ""; decimal price = Dec(Arg("price"));
            JObject line;
            if (type == "deposit")
            {
                if (price < 100) return Ok(CartResult("Минимальная сумма 100 ₽", 1));
                line = new JObject { ["NomenclatureId"] = -1, ["Name"] = "Пополнение депозита", ["IMG"] = "deposit.png", ["Type"] = "Deposit", ["NomenclatureType"] = "deposit", ["CardEnabled"] = false };
            }
            else if (!string.IsNullOrEmpty(Arg("relation_type")))
            {
                var b = U.Bookings.Concat(U.Rooms).FirstOrDefault(x => (long)x["Id"] == Long(Arg("relation_id")));
                var s = ById("Services", id);
                if (b == null || s == null) return Ok(CartResult("Запись не найдена", 1));
                if (U.Cart.Any(l => (long?)l["RelationId"] == (long)b["Id"])) return Ok(CartResult("Запись уже в корзине", 1));
                price = (decimal)s["Price"];
                line = new JObject { ["NomenclatureId"] = id, ["Name"] = $"{s["Name"]} {(DateTime)b["Date"]:dd.MM HH:mm}", ["IMG"] = s["IMG"], ["Type"] = "Nomenclature", ["NomenclatureType"] = type, ["CardEnabled"] = false, ["RelationId"] = b["Id"] };
            }
            else
            {
                var p = D["PriceList"].FirstOrDefault(x => (long)x["NomenclatureId"] == id);
                if (p == null) return Ok(CartResult("Товар не найден", 1));
                line = PriceItem((JObject)p); line["CardEnabled"] = false; price = (decimal)p["Price"];
            }
            line["MobileAppOrderItemsId"] = ++NextId; line["Price"] = price; line["PriceString"] = Money(price);
            U.Cart.Add(line);
            return Ok(CartResult("Товар добавлен в корзину"));
        };
        Routes["Store.Order.Remove"] = () =>
            Ok(U.Cart.RemoveAll(l => (long)l["MobileAppOrderItemsId"] == Long(Arg("mobile_app_order_items_id"))) == 0 ? CartResult("Позиция не найдена", 1) : CartResult("Позиция удалена"));
        Routes["Store.Order.Clean"] = () => { U.Cart.Clear(); return Ok(CartResult("Корзина очищена")); };
        Routes["Store.Order.Submit"] = () =>
        {
            if (U.Cart.Count == 0) return Ok(new JObject { ["Error"] = 1, ["Description"] = "Корзина пуста" });
            var cart = Cart();
            // single visits ("services") are reserved and paid at the office; anything else is bought now
            bool reserve = U.Cart.All(l => (string)l["NomenclatureType"] == "services"), deposit = U.Cart.Any(l => (string)l["NomenclatureType"] == "deposit");
            var o = new JObject { ["Id"] = ++NextId, ["Date"] = Dt(DateTime.Now), ["Amount"] = cart["Amount"], ["Status"] = reserve ? "Забронирован" : "Не оплачен", ["Items"] = new JArray(U.Cart.Select(l => l.DeepClone())) };
            U.Orders.Add(o);
            if (reserve) U.Cart.Clear();
            Console.WriteLine($"ORDER {U.Phone} №{o["Id"]} {Money((decimal)o["Amount"])} {o["Status"]}");
            return Ok(new JObject { ["Error"] = 0, ["Description"] = reserve ? $"Заказ №{o["Id"]} забронирован, оплата в офисе" : null, ["MobilAppOrdersId"] = o["Id"], ["ErrorRedirectUrl"] = null,
                ["SubmitType"] = reserve ? 0 : 1, ["BannerTimeout"] = 3000, // a deposit is paid on the bank's page in the phone's browser, goods in the app
                ["BrowserType"] = deposit ? 0 : 1, ["BrowserUrl"] = $"http://127.0.0.1:{Port}/pay/{o["Id"]}", ["BrowserUrlForExit"] = $"http://127.0.0.1:{Port}/pay/exit" });
        };
        Routes["Store.OwnerBrowser.Find"] = () =>
        {
            var ph = Digits(Arg("phone")); if (ph.Length == 10) ph = "7" + ph;
            var people = People(ph);
            return Ok(people == null ? new JObject { ["Error"] = 1, ["Description"] = "Клиент не найден" } : new JObject { ["Error"] = 0, ["Description"] = null, ["PeopleInformation"] = people });
        };
        Routes["Store.Order.Item.SetOwner"] = () =>
        {
            var line = U.Cart.FirstOrDefault(l => (long)l["MobileAppOrderItemsId"] == Long(P(1)));
            var people = Users.Values.Where(u => u.Id == Int(P(2))).Select(u => People(Digits(u.Phone))).FirstOrDefault()
                ?? D["People"].Where(p => (int)p["Id"] == Int(P(2))).Select(p => People("7" + p["Phone"])).FirstOrDefault();
            if (line == null || people == null) return Ok(RR(null, 1, "Получатель не найден"));
            line["Contragent"] = people; line["OwnerIconSet"] = D["Order"]["OwnerIconSet"];
            return Ok(RR(null));
        };
        Routes["Store.Order.Item.RemoveOwner"] = () =>
        {
            var line = U.Cart.FirstOrDefault(l => (long)l["MobileAppOrderItemsId"] == Long(P(1)));
            if (line == null) return Ok(RR(null, 1, "Позиция не найдена"));
            line["Contragent"] = null; line["OwnerIconSet"] = null;
            return Ok(RR(null));
        };
        // ----- purchase history -----
        Routes["NTA.History"] = () =>
        {
            int filter = Int(P(1)), sort = Int(P(2)); var q = P(3) ?? "";
            var items = D["History"].Where(h => ((string)h["Name"]).Contains(q, StringComparison.OrdinalIgnoreCase)
                && (filter <= 0 || (filter == 1 ? Active(h) : U.Blocked.Contains((long)h["Id"]))));
            items = sort switch { 1 => items.OrderBy(h => (decimal)h["Amount"]), 2 => items.OrderBy(h => (string)h["Name"]), _ => items.OrderByDescending(h => (DateTime)h["Date"]) };
            return Ok(new JObject { ["Title"] = "История покупок", ["Filters"] = new JArray("Все", "Активные", "Заблокированные"), ["Sort"] = new JArray("По дате", "По цене", "По названию"),
                ["DefaultDisplayActionSheet"] = null,
                ["Items"] = Page20(items.Select(h => new JObject { ["Id"] = h["Id"], ["Name"] = h["Name"], ["Price"] = Money((decimal)h["Amount"]), ["Icon"] = h["Icon"],
                    ["Rating"] = Rating("NomenclatureToAccounts", (long)h["Id"], (JObject)h["Rating"]), ["IsEmpty"] = false }), Int(P(4))) });
        };
        Routes["NTA.History.HistoryItem.HistoryItemAsyncPartView"] = () =>
        {
            var h = ById("History", Long(P(1)));
            if (h == null) return Ok(new JObject());
            return Ok(new JObject { ["TextItemImagesPositions"] = new JArray(new JObject { ["PositionKey"] = "bottom", ["TextItemImages"] = new JArray(
                TextRow("Куплено", ((DateTime)h["Date"]).ToString("dd.MM.yyyy")), TextRow("Статус", Status(h))) }) });
        };
        Routes["NTA.History.Detail"] = () =>
        {
            var h = ById("History", Long(Arg("id")));
            if (h == null) return Err("Запись не найдена");
            return Ok(new JObject { ["Id"] = h["Id"], ["Type"] = "NomenclatureToAccounts", ["Amount"] = h["Amount"], ["Status"] = Status(h), ["BarcodeIMG"] = h["Barcode"], ["BarcodeIMGProperties"] = null,
                ["TextItemsPrimary"] = new JArray(TextRow("Наименование", (string)h["Name"]), TextRow("Действует до", (string)h["ValidTo"]), TextRow("Статус", Status(h))),
                ["SysVar"] = new JObject { ["_ISBLOCKING"] = U.Blocked.Contains((long)h["Id"]), ["_BLOCKING_BUTTON_TEXT1"] = "Заблокировать", ["_BLOCKING_BUTTON_TEXT2"] = "Разблокировать" } });
        };
        Routes["NTA.History.Detail.Blocking"] = () =>
        {
            var h = ById("History", Long(Arg("id")));
            if (h == null) return Ok(Str("Запись не найдена"));
            bool now = string.Equals(Arg("state"), "True", StringComparison.OrdinalIgnoreCase);
            if (now != U.Blocked.Contains((long)h["Id"])) return Ok(Str("Состояние уже изменено"));
            if (now) U.Blocked.Remove((long)h["Id"]); else U.Blocked.Add((long)h["Id"]);
            return Ok(Str("success"));
        };
    }

    static bool Active(JToken h) => (bool)h["Active"] && !U.Blocked.Contains((long)h["Id"]);
    static string Status(JToken h) => U.Blocked.Contains((long)h["Id"]) ? "Заблокирован" : (bool)h["Active"] ? "Активен" : "Завершён";

    static JObject PriceItem(JObject p) => new()
    {
        ["NomenclatureId"] = p["NomenclatureId"], ["MobileAppOrderItemsId"] = 0, ["Name"] = p["Name"], ["LabelNameProperties"] = null, ["PriceString"] = Money((decimal)p["Price"]),
        ["Price"] = p["Price"], ["IMG"] = p["IMG"], ["CardEnabled"] = true, ["Type"] = "Price", ["NomenclatureType"] = p["NomenclatureType"],
        ["Rating"] = Rating("Price", (long)p["NomenclatureId"], (JObject)p["Rating"]), ["Contragent"] = null, ["Employee"] = null, ["OwnerIconSet"] = null
    };
    static JObject Cart()
    {
        var o = Clone("Order"); o.Remove("OwnerIconSet");
        o["Id"] = U.Id; o["Amount"] = U.Cart.Sum(l => (decimal)l["Price"]); o["Description"] = null; o["SubmitType"] = 1; o["IconSubmit"] = null;
        o["Items"] = new JArray(U.Cart.Select(l => l.DeepClone()));
        return o;
    }
    static JObject CartResult(string description, int error = 0) =>
        new() { ["Error"] = error, ["Description"] = description, ["OrderCount"] = U.Cart.Count, ["OrderAmount"] = U.Cart.Sum(l => (decimal)l["Price"]) };
    static JObject People(string digits)
    {
        if (Users.TryGetValue(digits, out var u))
        {
            var e = (u.Personal?["EntryItems"] ?? new JArray()).ToDictionary(x => (string)x["Key"], x => (string)x["Value"]);
            var fio = $"{e.GetValueOrDefault("LastName")} {e.GetValueOrDefault("Name")}".Trim();
            return new JObject { ["ContragentType"] = "clients", ["Id"] = u.Id, ["FIO"] = fio == "" ? u.Phone : fio };
        }
        var p = D["People"].FirstOrDefault(x => "7" + (string)x["Phone"] == digits);
        return p == null ? null : new JObject { ["ContragentType"] = "clients", ["Id"] = p["Id"], ["FIO"] = p["FIO"] };
    }
}
