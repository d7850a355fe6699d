// Stand-in for the PrileRel web API, which can't be had here: a small working replacement with only
// the routes that DataService and EventAPI call. Its state is kept in memory, seeded from seed.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using PrileRel.Model;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PrileRel.StubApi
{
    public class Seed
    {
        public string client_name { get; set; }
        public List<EmployeeModel> employees { get; set; }
        public List<ProductModel> products { get; set; }
        public List<PrinterModel> printers { get; set; }
    }

    public static class PrileRelApi
    {
        public static WebApplication Create(string[] args)
        {
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var tokens = new Dictionary<string, EmployeeModel>();
            var cashins = new List<CashinModel>();
            var sales = new List<ProductSaleModel>();
            var state = new object();
            int lastDetailKey = 0;

            Func<int, CashinModel> openCashin = employeeId => cashins.LastOrDefault(c => c.EmployeeId == employeeId && c.DateOut == null);
            Func<Func<ProductSaleModel, bool>, int> linesSold = match =>
                sales.Where(s => s.IsActive && match(s)).Sum(s => s.Details.Count(d => !d.Refunded));
            Func<int, int> thisCashier = employeeId =>
            {
                var cashin = openCashin(employeeId);
                return cashin == null ? 0 : linesSold(s => s.EmployeeID == employeeId && s.CashinID == cashin.RemoteKey);
            };
            Func<string> now = () => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            // a repeated form field (DataService sends credit_rendered twice) counts once, by its last value
            Func<StringValues, decimal> money = values => decimal.Parse(values.Last(), CultureInfo.InvariantCulture);

            var app = WebApplication.CreateBuilder(args).Build();

            // every route but login needs the Bearer token that login issued
            app.Use(async (context, next) =>
            {
                string token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
                bool known;
                lock (state)
                {
                    known = tokens.ContainsKey(token);
                }
                if (!known && context.Request.Path != "/api/auth/login")
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(new { status = "fail", message = "Unknown token" }));
                    return;
                }
                await next();
            });

            app.MapPost("/api/auth/login", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (state)
                {
                    var employee = seed.employees.FirstOrDefault(e => e.Pin.ToString() == form["pin"]);
                    if (employee == null)
                    {
                        return Answer(new { status = "fail", message = "Incorrect PIN" });
                    }
                    string token = Guid.NewGuid().ToString("N");
                    tokens[token] = employee;
                    var last = cashins.LastOrDefault(c => c.EmployeeId == employee.RemoteKey && c.DateOut != null);
                    var details = sales.SelectMany(s => s.Details).ToList();
                    return Answer(new
                    {
                        status = "ok",
                        token,
                        employee,
                        cashin = openCashin(employee.RemoteKey),
                        last_cashin = last,
                        last_cashin_id = last == null ? 0 : last.RemoteKey,
                        seed.client_name,
                        seed.products,
                        seed.printers,
                        sales_last_id = sales.Select(s => s.LocalKey).DefaultIfEmpty().Max(),
                        sale_details_last_id = details.Select(d => d.LocalKey).DefaultIfEmpty().Max(),
                        this_cashier = thisCashier(employee.RemoteKey),
                        all_cashier = linesSold(s => true)
                    });
                }
            });

            app.MapPost("/api/do-new-cashin", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (state)
                {
                    int employeeId = int.Parse(form["employee_id"]);
                    var open = openCashin(employeeId);
                    if (open != null)
                    {
                        return Answer(new { status = "fail", cashin = open });
                    }
                    var cashin = new CashinModel
                    {
                        RemoteKey = cashins.Count + 1,
                        DateIn = now(),
                        AmountIn = money(form["amount_in"]),
                        AmountOut = money(form["amount_out"]),
                        StationId = int.Parse(form["station_id"]),
                        EmployeeId = employeeId
                    };
                    cashins.Add(cashin);
                    return Answer(new { status = "ok", cashin });
                }
            });

            app.MapPost("/api/do-new-cashout", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (state)
                {
                    var cashin = cashins.FirstOrDefault(c => c.RemoteKey.ToString() == form["cashin_id"]);
                    if (cashin == null || cashin.DateOut != null)
                    {
                        return Answer(new { status = "fail", cashin });
                    }
                    cashin.DateOut = now();
                    cashin.AmountOut = money(form["amount_out"]);
                    return Answer(new { status = "ok", cashin });
                }
            });

            app.MapPost("/api/record-ticket-transaction", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (state)
                {
                    try
                    {
                        var lines = JsonConvert.DeserializeObject<List<ProductSaleDetailModel>>(form["products"]);
                        if (lines == null)
                        {
                            throw new FormatException("products is missing");
                        }
                        int remoteKey = int.Parse(form["remote_key"]);
                        var sale = sales.FirstOrDefault(s => remoteKey > 0 && s.RemoteKey == remoteKey);
                        var recorded = new ProductSaleModel
                        {
                            RemoteKey = sale == null ? sales.Count + 1 : sale.RemoteKey,
                            LocalKey = int.Parse(form["local_key"]),
                            Name = form["name"],
                            Date = int.Parse(form["date"]),
                            CashRendered = money(form["cash_rendered"]),
                            CreditRendered = money(form["credit_rendered"]),
                            ChangeAmount = money(form["change_amount"]),
                            TransactionMethod = form["transaction_method"],
                            TransactionType = form["transaction_type"],
                            TransactionID = form["transaction_id"],
                            StationID = int.Parse(form["station_id"]),
                            CashinID = int.Parse(form["cashin_id"]),
                            EmployeeID = int.Parse(form["employee_id"]),
                            IsActive = bool.Parse(form["is_active"]),
                            Details = sale == null ? new List<ProductSaleDetailModel>() : sale.Details
                        };
                        var keys = new List<object>();
                        foreach (var line in lines)
                        {
                            int index = recorded.Details.FindIndex(d => line.RemoteKey > 0 && d.RemoteKey == line.RemoteKey);
                            line.ProductSaleID = recorded.RemoteKey;
                            if (index < 0)
                            {
                                line.RemoteKey = ++lastDetailKey;
                                recorded.Details.Add(line);
                            }
                            else
                            {
                                recorded.Details[index] = line;
                            }
                            keys.Add(new { local_key = line.LocalKey, remote_key = line.RemoteKey });
                        }
                        sales.Remove(sale);
                        sales.Add(recorded);
                        return Answer(new
                        {
                            status = "ok",
                            data = new
                            {
                                this_cashier = thisCashier(recorded.EmployeeID),
                                all_cashier = linesSold(s => true),
                                product_sale = new { remote_key = recorded.RemoteKey, is_deleted = recorded.IsActive ? 0 : 1 },
                                products = keys
                            }
                        });
                    }
                    catch (Exception exception)
                    {
                        return Answer(new { status = "fail", data = exception.Message });
                    }
                }
            });

            app.MapGet("/api/show-transactions", (string id, string date, string cashin_id, string employee_id) =>
            {
                lock (state)
                {
                    IEnumerable<ProductSaleModel> found = sales;
                    if (!string.IsNullOrEmpty(id))
                    {
                        found = found.Where(s => s.TransactionID == id);
                    }
                    if (!string.IsNullOrEmpty(cashin_id))
                    {
                        found = found.Where(s => s.CashinID.ToString() == cashin_id);
                    }
                    if (!string.IsNullOrEmpty(employee_id))
                    {
                        found = found.Where(s => s.EmployeeID.ToString() == employee_id);
                    }
                    DateTime day;
                    if (DateTime.TryParse(date, out day))
                    {
                        found = found.Where(s => s.Date >= day.ConvertToUnixTimestamp() && s.Date < day.AddDays(1).ConvertToUnixTimestamp());
                    }
                    return Answer(new { status = "ok", data = found.ToList() });
                }
            });

            app.MapGet("/api/validate-ticket", (string barcode_number) =>
            {
                lock (state)
                {
                    var line = sales.SelectMany(s => s.Details).FirstOrDefault(d => !d.Refunded && d.CodeNumber.ToString() == barcode_number);
                    if (line == null)
                    {
                        return Answer(new { status = "fail", message = "Ticket not found or refunded" });
                    }
                    return Answer(new { status = "ok", data = line });
                }
            });

            app.MapGet("/api/event-tickets", () => Answer(new { status = "ok", data = new { tickets = seed.products } }));

            return app;
        }

        private static IResult Answer(object body)
        {
            return Results.Content(JsonConvert.SerializeObject(body), "application/json");
        }
    }
}
