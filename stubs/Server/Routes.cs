// Stand-in for the rental office's server: the routes of /MobileAPP/Model, answered from the data and the state.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class Server
{
    static readonly Dictionary<string, Func<string>> Routes = new()
    {
        // ----- device, home, menu -----
        ["Device.Settings.Syncing"] = () => { if (Arg("Data") is string s && s.StartsWith("{")) U.Settings = JObject.Parse(s); Console.WriteLine($"SETTINGS {U.Phone} via {Via}"); return Ok(null); },
        ["HomePage.GeneralMenu"] = () => Ok(Clone("Menu")),
        ["HomePage.Detail"] = () => Ok(Clone("Home")),
        ["HomePage.LinksToAccordion"] = () => Ok(Clone("Accordion")),
        ["HomePage.LinksAsync"] = () => Ok(D["HomeLinks"].DeepClone()),
        ["HomePage.Controls.HomeUnivesalStackView"] = () => Ok(Clone("HomeStack")),
        ["HomePage.LastNotification"] = () => Ok(new JArray(NotesOf(U).Take(3))),
        ["HomePage.PercentChart"] = () =>
        {
            var entries = (U.Personal ?? D["PersonalData"])["EntryItems"].Where(e => (bool?)e["IsEnabled"] != false).ToList();
            int pct = entries.Count == 0 ? 100 : 100 * entries.Count(e => !string.IsNullOrWhiteSpace((string)e["Value"])) / entries.Count;
            return Ok(new JObject { ["XAML"] = $"<ContentView xmlns=\"http://xamarin.com/schemas/2014/forms\"><Label Text=\"Личные данные заполнены на {pct}%\" HorizontalOptions=\"Center\"/></ContentView>" });
        },
        ["HomePage.Detail.HorizontalScrollView"] = () => Ok(RR(D["HorizontalScroll"][Arg("Position") == "bottom" ? "bottom" : "top"].DeepClone())),
        ["HomePage.Detail.QuestionnaireView"] = () => { var q = Clone("Questionnaire"); if (U.Answers != null) q["Items"] = new JArray(); return Ok(q); },
        ["HomePage.Detail.QuestionnairePage.Submit"] = () =>
        {
            var a = JToken.Parse(P(1) ?? "[]");
            if (!a.Any()) return Ok(Str("Нет ответов"));
            U.Answers = a; Console.WriteLine($"ANSWERS {U.Phone} {a.ToString(Formatting.None)}");
            return Ok("");
        },
        ["Notifications.History"] = () =>
        {
            var f = Arg("filter");
            return Ok(Page20(NotesOf(U).Where(n => string.IsNullOrEmpty(f) || (string)n["TargetType"] == f), Int(Arg("lastElem"))));
        },
        ["User.Notifications"] = () =>
        {
            var s = U.Settings["Nonifications"];
            var list = NotesOf(U).Where(n => !U.Delivered.Contains((long)n["Id"])).ToList();
            foreach (var n in list) U.Delivered.Add((long)n["Id"]);
            return Ok(new JArray(list.Where(n => (bool?)s?["Notification_" + n["TargetType"]] != false)));
        },
        ["TextContent.Get"] = () =>
        {
            long? id = string.IsNullOrEmpty(P(1)) ? null : Long(P(1));
            var parent = id == null ? null : ById("Texts", id.Value);
            if (id != null && parent == null) return Err("Раздел не найден");
            var items = D["Texts"].Where(t => (long?)t["ParentId"] == id || t == parent && !(bool)t["IsGroup"]).OrderBy(t => (int)t["Sequence"]);
            return Ok(new JObject { ["Parent"] = parent, ["Items"] = Page20(items, Int(P(2))) });
        },
        ["SubmissionForm.Instance"] = () => Ok(RR(Clone("SubmissionForm"))),
        ["SubmissionForm.Comment"] = () =>
        {
            if (string.IsNullOrWhiteSpace(P(2))) return Ok(Str("Отсутствует текст сообщения!"));
            U.Comments.Add(new JObject { ["Type"] = P(1), ["Text"] = P(2), ["Date"] = Dt(DateTime.Now) });
            Console.WriteLine($"COMMENT {U.Phone} [{P(1)}] {P(2)}");
            return Ok("");
        },
        ["User.PersonalData.PersonalDataEditPage.Get"] = () => Ok(PersonalData()),
        ["User.PersonalData.PersonalDataEditPage.Set"] = () =>
        {
            var m = JObject.Parse(P(1) ?? "{}");
            if (m["EntryItems"] == null) return Ok(RR(null, 1, "Нет данных"));
            bool bad = false;
            foreach (var e in m["EntryItems"] ?? new JArray())
            {
                bool miss = (bool?)e["IsRequired"] == true && string.IsNullOrWhiteSpace((string)e["Value"]);
                e["ErrorDescription"] = miss ? "Поле обязательно" : null; bad |= miss;
            }
            if (bad) return Ok(RR(m, 1, "Заполните обязательные поля"));
            U.Personal = m;
            return Ok(RR(null, 0, "Данные сохранены"));
        },
        // ----- services reservation -----
        ["Index.ServicesReservation.Menu.Employees"] = () =>
        {
            int dep = Int(Arg("Departament")), svc = Int(Arg("Nomenclature")); var q = Arg("SearchBar") ?? "";
            var s = svc == 0 ? null : ById("Services", svc);
            var list = D["Employees"].Where(e => e["Departaments"].Any(x => (int)x == dep) && (s == null || s["Employees"].Any(x => (int)x == (int)e["Id"]))
                && ((string)e["FIO"]).Contains(q, StringComparison.OrdinalIgnoreCase)).Select(e => Emp((JObject)e));
            return Ok(Page20(list, Int(Arg("Pagenation"))));
        },
        ["Index.ServicesReservation.Menu.Nomenclatures"] = () =>
        {
            int dep = Int(Arg("ParentId")), emp = Int(Arg("EmployeeId")); var q = Arg("Search") ?? "";
            var list = D["Services"].Where(s => (int)s["Departament"] == dep && (emp == 0 || s["Employees"].Any(x => (int)x == emp))
                && ((string)s["Name"]).Contains(q, StringComparison.OrdinalIgnoreCase)).Select(s => Svc((JObject)s));
            return Ok(Page20(list, Int(Arg("Pagenation"))));
        },
        ["Index.ServicesReservation.Menu.AvailableDays"] = () =>
        {
            int emp = Int(Arg("param1")), svc = Int(Arg("param2"));
            string[] months = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
            var days = Enumerable.Range(0, 14).Select(i => DateTime.Today.AddDays(i)).Where(d => FreeTimes(emp, svc, d).Count > 0)
                .Select(d => new JObject { ["Date"] = Dt(d), ["Month"] = months[d.Month - 1], ["Day"] = d.Day, ["Week"] = WeekNames[(int)d.DayOfWeek] });
            return Ok(new JArray(days));
        },
        ["Index.ServicesReservation.Menu.AvailableTime"] = () =>
            Ok(new JObject { ["Interval"] = 15, ["Items"] = new JArray(FreeTimes(Int(Arg("EmployeeId")), Int(Arg("NomenclatureId")), Date(Arg("Date")).Date)
                .Select(t => new JObject { ["Begin"] = Dt(t.Begin), ["End"] = Dt(t.End) })) }),
        ["Index.ServicesReservation.Menu.AvailableTime_Submit"] = () =>
        {
            int emp = Int(Arg("employee_id")), svc = Int(Arg("nomenclature_id")); var at = Date(Arg("datetime"));
            if (!FreeTimes(emp, svc, at.Date).Any(t => at >= t.Begin && at <= t.End && (at - t.Begin).TotalMinutes % 15 == 0))
                return Ok(RR(null, 1, "Это время уже занято", true));
            var b = new JObject { ["Id"] = ++NextId, ["Employee"] = emp, ["Service"] = svc, ["Date"] = Dt(at) };
            U.Bookings.Add(b);
            var s = ById("Services", svc);
            Notify(U, "Запись на услугу", $"{s["Name"]}: {at:dd.MM.yyyy HH:mm}", "PERSONAL", null);
            return Ok(RR(null, 0, $"Вы записаны на {at:dd.MM HH:mm}", true));
        },
        ["Index.ServicesReservation.Browser.Journal"] = () =>
        {
            var type = P(1) ?? "BOTH";
            var rows = new List<(DateTime At, JObject Row)>();
            if (type != "GROUP") foreach (var b in U.Bookings) rows.Add(((DateTime)b["Date"], Journal(b, "ServicesReservation", ById("Services", (int)b["Service"]), (int)b["Employee"])));
            if (type != "PERSONAL") foreach (var r in U.Rooms) { var room = ById("Rooms", (long)r["Room"]); rows.Add(((DateTime)r["Date"], Journal(r, "RoomScheduleReservation", ById("Services", (int)room["Service"]), (int)room["Employee"]))); }
            return Ok(Page20(rows.OrderByDescending(x => x.At).Select(x => x.Row), Int(P(2))));
        },
        ["Index.ServicesReservation.Browser.Journal.Delete"] = () =>
        {
            var ids = JArray.Parse(Arg("Parameters") ?? "[]").Select(x => (long)x).ToList();
            int n = U.Bookings.RemoveAll(b => ids.Contains((long)b["Id"])) + U.Rooms.RemoveAll(b => ids.Contains((long)b["Id"]));
            return Ok(n == 0 ? RR(null, 1, "Запись не найдена") : RR(null));
        },
        ["Controls.CardInfo.Rating"] = () =>
        {
            int rate = Math.Clamp(Int(Arg("rate")), 1, 5);
            var key = Arg("Rel") + ":" + Arg("Id");
            if (!Rates.TryGetValue(key, out var r)) Rates[key] = r = new();
            r[U.Id.ToString()] = rate;
            return Ok(Rating(Arg("Rel"), Long(Arg("Id")), BaseRating(Arg("Rel"), Long(Arg("Id")))));
        },
        ["InfoPage.Controls.Link"] = () => // a specialist's card lists the services, a service's card its specialists
        {
            long id = Long(P(1)); var svc = P(2) == "Employees" ? null : ById("Services", id);
            var rows = P(2) == "Employees" ? D["Services"].Where(s => s["Employees"].Any(x => (long)x == id)).Select(s => ((string)s["Name"], Money((decimal)s["Price"])))
                : D["Employees"].Where(e => svc != null && svc["Employees"].Any(x => (int)x == (int)e["Id"])).Select(e => ((string)e["FIO"], "Специалист"));
            return Ok(new JArray(rows.Select((r, i) => new JObject { ["Id"] = i + 1, ["Items"] = new JArray(TextRow("title", r.Item1), TextRow("text", r.Item2)) })));
        },
        // ----- visit reservation -----
        ["VisitReservation.VisitReservationPage"] = () => Ok(Clone("VisitPage")),
        ["VisitReservation.VisitReservationPage.ReservationActual"] = () =>
        {
            var items = U.Visits.Where(v => (DateTime)v["Date"] >= DateTime.Now).Select(v => ((DateTime)v["Date"], 1, v, (string)ById("Departaments", (int)v["Departament"])["Name"]))
                .Concat(U.Rooms.Where(v => (DateTime)v["Date"] >= DateTime.Now).Select(v => ((DateTime)v["Date"], 2, v, (string)ById("Rooms", (long)v["Room"])["RoomName"])))
                .OrderBy(x => x.Item1).Select(x =>
                {
                    var st = Stack(TextRow("Дата", x.Item1.ToString("dd.MM.yyyy HH:mm")), TextRow(x.Item2 == 1 ? "Зал" : "Занятие", x.Item4));
                    st["Id"] = x.v["Id"]; st["ReservationType"] = x.Item2; st["Date"] = Dt(x.Item1);
                    return st;
                });
            return Ok(RR(new JArray(items)));
        },
        ["VisitReservation.VisitReservationPage.ReservationActual.Delete"] = () =>
        {
            long id = Long(Arg("Id")); var t = (Arg("ReservationType") ?? "").Trim('"');
            int n = t == "2" || t == "RoomScheduleReservation" ? U.Rooms.RemoveAll(v => (long)v["Id"] == id) : U.Visits.RemoveAll(v => (long)v["Id"] == id);
            return Ok(n == 0 ? RR(null, 1, "Запись не найдена", true) : RR(null, 0, "Запись отменена", true));
        },
        ["VisitReservation.VisitReservationSelectionPage"] = () => { var p = Clone("VisitSelectionPage"); p["Departaments"] = Departaments("visit"); return Ok(p); },
        ["VisitReservation.VisitReservationSelectionPage.GetItems"] = () =>
        {
            var day = Date(Arg("date")).Date; int dep = Int(Arg("departament_id"));
            var rows = D["VisitSlots"]["Times"].Select(t => day + TimeSpan.Parse((string)t)).Select(at =>
            {
                int cap = (int)D["VisitSlots"]["Capacity"], free = cap - VisitCount(dep, at);
                bool mine = U.Visits.Any(v => (int)v["Departament"] == dep && (DateTime)v["Date"] == at);
                return new JObject { ["Name"] = at.ToString("HH:mm"), ["Value"] = mine ? "Вы записаны" : $"Свободно {free} из {cap}", ["ImageSource"] = "clock.png",
                    ["Date"] = Dt(at), ["DepartamentId"] = dep, ["Enabled"] = !mine && free > 0 && at > DateTime.Now };
            });
            return Ok(RR(new JArray(rows)));
        },
        ["VisitReservation.VisitReservationSelectionPage.AddReservation"] = () =>
        {
            var at = Date(Arg("date")); int dep = Int(Arg("departament_id"));
            var d = ById("Departaments", dep);
            if (d == null || (string)d["Kind"] != "visit" || !D["VisitSlots"]["Times"].Any(t => at.TimeOfDay == TimeSpan.Parse((string)t)) || at <= DateTime.Now)
                return Ok(RR(null, 1, "Время недоступно"));
            if (U.Visits.Any(v => (int)v["Departament"] == dep && (DateTime)v["Date"] == at)) return Ok(RR(null, 1, "Вы уже записаны на это время"));
            if (VisitCount(dep, at) >= (int)D["VisitSlots"]["Capacity"]) return Ok(RR(null, 1, "Мест нет"));
            U.Visits.Add(new JObject { ["Id"] = ++NextId, ["Departament"] = dep, ["Date"] = Dt(at) });
            Notify(U, "Запись на посещение", $"{d["Name"]}: {at:dd.MM.yyyy HH:mm}", "PERSONAL", null);
            return Ok(RR(null, 0, $"Вы записаны на {at:dd.MM HH:mm}", true));
        },
        // ----- group rooms -----
        ["ROOM.GetWeekDay"] = () =>
        {
            int w = Int(Arg("W")), dep = Int(Arg("I"));
            var items = D["Rooms"].Where(r => (int)r["WeekDay"] == w && (int)r["Departament"] == dep).Select(r =>
            {
                long id = (long)r["Id"]; var next = NextRoomDate((JObject)r);
                var mine = U.Rooms.Where(x => (long)x["Room"] == id && (DateTime)x["Date"] >= DateTime.Now).Select(x => (DateTime?)(DateTime)x["Date"]).Min();
                var svc = ById("Services", (int)r["Service"]);
                return new JObject
                {
                    ["RoomID"] = dep, ["RoomScheduleId"] = id, ["ReservEnabled"] = true, ["IsReserv"] = mine == null ? null : Dt(mine.Value),
                    ["ButtonImage"] = "add.png", ["ButtonLabelProperties"] = new JObject { ["Text"] = mine == null ? "" : $"Вы записаны на {mine:dd.MM}" },
                    ["ButtonLabelRedirect"] = "{\"MethodName\":\"ServicesReservationJournalPage\",\"JsonObject\":1}",
                    ["LimitDescriptionLabelProperty"] = new JObject { ["Text"] = next == null ? "Мест нет" : $"Свободно мест: {(int)r["Limit"] - RoomCount(id, next.Value)} из {r["Limit"]}" },
                    ["WeekIndex"] = w, ["RoomName"] = r["RoomName"], ["TimeBegin"] = r["TimeBegin"], ["TimeEnd"] = r["TimeEnd"],
                    ["Nomenclature"] = Svc(svc), ["Employee"] = Emp(ById("Employees", (int)r["Employee"])), ["Rating"] = Rating("Nomenclature", (int)svc["Id"], (JObject)svc["Rating"]),
                    ["Description"] = r["Description"]
                };
            });
            return Ok(new JObject { ["Name"] = WeekNames[w], ["Sequence"] = w == 0 ? 7 : w, ["Index"] = w, ["Items"] = new JArray(items) });
        },
        ["ROOM.FindNextDate"] = () =>
        {
            var r = ById("Rooms", Long(Arg("I")));
            var next = r == null ? null : NextRoomDate(r);
            return Ok(next == null ? RR(null, 1, "Свободных мест нет") : RR(Str(Dt(next.Value))));
        },
        ["ROOM.AddReservation"] = () =>
        {
            var at = Date(Arg("D")); var j = JObject.Parse(Arg("J") ?? "{}");
            var r = ById("Rooms", (long?)j["RoomScheduleId"] ?? 0);
            if (r == null || at <= DateTime.Now || (int)at.DayOfWeek != (int)r["WeekDay"] || at.TimeOfDay != TimeSpan.Parse((string)r["TimeBegin"]))
                return Ok(RR(null, 1, "Дата недоступна"));
            if (U.Rooms.Any(x => (long)x["Room"] == (long)r["Id"] && (DateTime)x["Date"] == at)) return Ok(RR(null, 1, "Вы уже записаны"));
            if (RoomCount((long)r["Id"], at) >= (int)r["Limit"]) return Ok(RR(null, 1, "Мест нет"));
            U.Rooms.Add(new JObject { ["Id"] = ++NextId, ["Room"] = r["Id"], ["Date"] = Dt(at) });
            Notify(U, "Запись на занятие", $"{r["Description"]}: {at:dd.MM.yyyy HH:mm}", "ROOM", null);
            return Ok(RR(null, 0, $"Вы записаны на {at:dd.MM HH:mm}", true));
        },
        // ----- universal list -----
        ["Controls.UniversalListPage"] = () =>
        {
            if (Arg("method") != "Orders") return Ok(RR(null, 1, "Список не найден"));
            int filter = Int(Arg("filter")), sort = Int(Arg("sort"));
            var orders = U.Orders.Where(o => filter <= 0 || (filter == 1 ? (string)o["Status"] == "Не оплачен" : (string)o["Status"] == "Отменён"));
            orders = sort == 1 ? orders.OrderBy(o => (long)o["Id"]) : orders.OrderByDescending(o => (long)o["Id"]);
            var items = orders.Select(o =>
            {
                var st = Stack(TextRow("Заказ", "№" + o["Id"]), TextRow("Дата", ((DateTime)o["Date"]).ToString("dd.MM.yyyy HH:mm")), TextRow("Сумма", Money((decimal)o["Amount"])), TextRow("Статус", (string)o["Status"]));
                var cancel = JsonConvert.SerializeObject(new { MethodName = "SubmitCommand", JsonObject = new { UriPath = "Model", Method = "Store.Order.Cancel", Parameters = new { Id = o["Id"].ToString() }, ConfirmTitle = "Отменить заказ?" } });
                var sheet = new JObject { ["Title"] = "Заказ №" + o["Id"], ["Cancel"] = "Закрыть", ["Redirect"] = new JObject { ["Состав заказа"] = JsonConvert.SerializeObject(new { MethodName = "Alert",
                    JsonObject = new { Name = "Заказ №" + o["Id"], Value = string.Join("\n", o["Items"].Select(l => $"{l["Name"]} {l["PriceString"]}")) } }) } };
                if ((string)o["Status"] == "Не оплачен")
                {
                    ((JArray)st["Items"]).Add(new JObject { ["Type"] = "Link", ["Render"] = null, ["Model"] = new JObject { ["Obj"] = new JArray(new JObject {
                        ["Id"] = o["Id"], ["Items"] = new JArray(TextRow("text", "Отменить заказ")), ["RedirectUrl"] = cancel }) } });
                    sheet["Redirect"]["Отменить заказ"] = cancel;
                }
                return new JObject { ["Id"] = o["Id"], ["StackProperties"] = null, ["DefaultDisplayActionSheet"] = sheet, ["Items"] = new JArray(st) };
            });
            return Ok(RR(new JObject { ["Title"] = "Мои заказы", ["StackProperties"] = null, ["Filters"] = new JArray("Все", "Не оплачены", "Отменены"),
                ["Sort"] = new JArray("Сначала новые", "Сначала старые"), ["Items"] = Page20(items, Int(Arg("offset"))) }));
        },
    };

    static string SubmitCommand(JObject cmd)
    {
        // a refusal comes as an alert: a plain Description is not shown by the client after a command
        static string No(string text) { var r = RR(null, 1, text); r["Alert"] = new JObject { ["Description"] = "Уведомление", ["Text"] = text, ["ButtonText"] = "OK" }; return Ok(r); }
        if ((string)cmd["Method"] != "Store.Order.Cancel") return No("Команда не поддерживается");
        var o = U.Orders.FirstOrDefault(x => (string)x["Id"] == (string)cmd["Parameters"]?["Id"]);
        if (o == null || (string)o["Status"] != "Не оплачен") return No("Заказ не найден");
        o["Status"] = "Отменён";
        return Ok(RR(null, 0, $"Заказ №{o["Id"]} отменён", true));
    }

    static readonly string[] WeekNames = { "Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб" };

    static JObject PersonalData()
    {
        if (U.Personal != null) return (JObject)U.Personal.DeepClone();
        var m = Clone("PersonalData");
        foreach (var e in m["EntryItems"]) if ((string)e["Key"] == "Phone") e["Value"] = U.Phone;
        return m;
    }

    // ----- ratings -----
    static JObject BaseRating(string rel, long id) => (JObject)(rel switch
    {
        "Employees" => ById("Employees", id), "Nomenclature" => ById("Services", id), "NomenclatureToAccounts" => ById("History", id),
        _ => (JObject)D["PriceList"].FirstOrDefault(p => (long)p["NomenclatureId"] == id)
    })?["Rating"];
    static JObject Rating(string rel, long id, JObject b)
    {
        decimal rate = (decimal?)b?["Rate"] ?? 0; int count = (int?)b?["Count"] ?? 0;
        Rates.TryGetValue(rel + ":" + id, out var r);
        decimal sum = rate * count + (r?.Values.Sum() ?? 0); count += r?.Count ?? 0;
        return new JObject { ["Rate"] = count == 0 ? 0 : Math.Round(sum / count, 1), ["Count"] = count, ["Last"] = r != null && r.TryGetValue(U.Id.ToString(), out var l) ? l : null, ["Rel"] = rel };
    }

    // ----- models as the client reads them -----
    static JObject Emp(JObject e) => new()
    {
        ["Id"] = e["Id"], ["FIO"] = e["FIO"], ["IMG"] = e["IMG"], ["Type"] = "Employees", ["DescriptionFull"] = e["DescriptionFull"],
        ["Rating"] = Rating("Employees", (long)e["Id"], (JObject)e["Rating"])
    };
    static JObject Svc(JObject s) => new()
    {
        ["Id"] = s["Id"], ["Name"] = s["Name"], ["IMG"] = s["IMG"], ["Type"] = s["Type"], ["Price"] = s["Price"], ["PriceString"] = Money((decimal)s["Price"]),
        ["SessionTime"] = s["SessionTime"], ["DescriptionFull"] = s["DescriptionFull"], ["Rating"] = Rating("Nomenclature", (long)s["Id"], (JObject)s["Rating"])
    };
    static JObject Journal(JObject b, string type, JObject svc, int emp)
    {
        var employee = Emp(ById("Employees", emp)); // the row's photo card and its rating are the specialist's
        return new()
        {
            ["Id"] = b["Id"], ["Type"] = type, ["Name"] = ((DateTime)b["Date"]).ToString("dd.MM.yyyy HH:mm"), ["IsDeleted"] = false, ["PaidStatus"] = 0, ["NTAId"] = null,
            ["RelationType"] = type, ["Departament"] = ById("Departaments", (int)svc["Departament"])["Name"], ["Employee"] = employee,
            ["Nomenclature"] = Svc(svc), ["Rating"] = employee["Rating"]
        };
    }

    // ----- free times: the weekly schedule minus the bookings of everybody -----
    static List<(DateTime Begin, DateTime End)> FreeTimes(int emp, int svc, DateTime day)
    {
        var res = new List<(DateTime, DateTime)>();
        var s = ById("Services", svc);
        var hours = D["Schedules"][emp.ToString()]?[((int)day.DayOfWeek).ToString()];
        if (s == null || hours == null || !s["Employees"].Any(x => (int)x == emp)) return res;
        int dur = (int)s["SessionTime"];
        DateTime from = day + TimeSpan.Parse((string)hours[0]), to = day + TimeSpan.Parse((string)hours[1]);
        var now = DateTime.Now;
        if (from < now) from = now.Date.AddMinutes(Math.Ceiling(now.TimeOfDay.TotalMinutes / 15) * 15);
        var busy = Users.Values.SelectMany(u => u.Bookings).Where(b => (int)b["Employee"] == emp)
            .Select(b => ((DateTime)b["Date"], ((DateTime)b["Date"]).AddMinutes((int)ById("Services", (int)b["Service"])["SessionTime"])))
            .Where(b => b.Item2 > from && b.Item1 < to).OrderBy(b => b.Item1);
        foreach (var (b, e) in busy.Append((to, to)))
        {
            var end = (b < to ? b : to).AddMinutes(-dur);
            if (end >= from) res.Add((from, end));
            if (e > from) from = day.AddMinutes(Math.Ceiling((e - day).TotalMinutes / 15) * 15);
        }
        return res;
    }
    static int VisitCount(int dep, DateTime at) => Users.Values.Sum(u => u.Visits.Count(v => (int)v["Departament"] == dep && (DateTime)v["Date"] == at));
    static int RoomCount(long room, DateTime at) => Users.Values.Sum(u => u.Rooms.Count(v => (long)v["Room"] == room && (DateTime)v["Date"] == at));
    static DateTime? NextRoomDate(JObject r)
    {
        for (int i = 0; i < 28; i++)
        {
            var at = DateTime.Today.AddDays(i) + TimeSpan.Parse((string)r["TimeBegin"]);
            if ((int)at.DayOfWeek == (int)r["WeekDay"] && at > DateTime.Now && RoomCount((long)r["Id"], at) < (int)r["Limit"]) return at;
        }
        return null;
    }
}
