// Plain stand-in for the back-office web service: an HTTP listener on loopback that answers each
// posted operation ({url}/{operation}, JSON parameters) with JSON. Reads come from its data file;
// posted and suspended transactions are kept in memory. Registration is a licence answer and is
// always refused (an empty reply).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    public class BackOfficeService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly Dictionary<string, Func<JObject, JToken>> operations;
        private readonly Dictionary<string, JObject> posted = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> suspended = new Dictionary<string, JObject>();
        private int lastReceiptNumber;

        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "Servers", "backoffice.json");

        /// <summary>Port 0 takes a free port.</summary>
        public BackOfficeService(int port, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}";
            operations = new Dictionary<string, Func<JObject, JToken>>
            {
                ["MemberContactSearch"] = p => new JArray(Table("Contacts").Where(c => c.Values().Any(v => v.ToString().Contains((string)p["search"], StringComparison.OrdinalIgnoreCase))).Take((int)p["numberOfRowsReturned"])),
                ["ContactGetByCardId"] = p => Find("Contacts", ("Id", p["cardId"])),
                ["POSPublishedOffersGetByCardId"] = p => new JArray(Table("PublishedOffers").Where(o => Equal(o["CardId"], p["cardId"]) && (string.IsNullOrEmpty((string)p["itemId"]) || Equal(o["ItemId"], p["itemId"])))),
                ["SalesEntriesGetByCardId"] = p => new JArray(Table("SalesEntries").Where(e => Equal(e["CardId"], p["cardId"])).Take((int)p["maxNumberOfEntries"])),
                ["SalesEntryGet"] = p => Find("SalesEntries", ("Id", p["entryId"]), ("IdType", p["type"])),
                ["RecommendedItemsGet"] = p => new JArray(Table("Recommendations").Where(r => ((string)p["itemIds"]).Split(',').Contains((string)r["ForItem"]))),
                ["RecommendedActive"] = p => data["RecommendedActive"],
                ["Registration"] = p => "",
                ["ReceiptNumberGetLast"] = p => posted.Values.LastOrDefault(t => Equal(t["Terminal"]?["Id"], p["TerminalId"]))?["ReceiptNumber"] ?? Find("Terminals", ("Id", p["TerminalId"]))["LastReceiptNumber"],
                ["ReplicateTransaction"] = p =>
                {
                    foreach (JObject transaction in p["list"]["Transactions"])
                    {
                        Post(transaction);
                    }
                    return true;
                },
                ["TransactionCalc"] = p => Result(p["retailTransaction"]),
                ["TransactionRefund"] = p =>
                {
                    foreach (var line in p["retailTransaction"]["SaleLines"])
                    {
                        line["Quantity"] = -(decimal)line["Quantity"];
                    }
                    return Result(p["retailTransaction"]);
                },
                ["TransactionPost"] = p => Result(Post((JObject)p["retailTransaction"])),
                ["TransactionPostPreCalc"] = p => Result(Post((JObject)p["retailTransaction"])),
                ["TransactionSuspend"] = p =>
                {
                    suspended[(string)p["retailTransaction"]["Id"]] = p;
                    return Result(p["retailTransaction"]);
                },
                ["SuspendedTransactionsByStoreId"] = p => new JArray(suspended.Values.Where(s => Equal(s["retailTransaction"]["Terminal"]?["Store"]?["Id"], p["storeId"])).Select(s => new JObject
                {
                    ["Id"] = s["retailTransaction"]["Id"],
                    ["StoreId"] = p["storeId"],
                    ["Identifier"] = s["identifier"],
                    ["Amount"] = s["retailTransaction"]["GrossAmount"],
                })),
                ["TransactionGetSuspended"] = p =>
                {
                    // Resumed: no longer suspended. The service gives the id in braces.
                    var id = (string)p["id"];
                    var transaction = suspended[id]["retailTransaction"];
                    suspended.Remove(id);
                    transaction["Id"] = "{" + id + "}";
                    return Result(transaction);
                },
                ["TransactionByReceiptNumber"] = p => posted.Values.FirstOrDefault(t => Equal(t["ReceiptNumber"], p["receiptNumber"]) && Equal(t["Terminal"]?["Id"], p["terminalId"]))
                    ?? throw new KeyNotFoundException($"No transaction {p["receiptNumber"]} on terminal {p["terminalId"]}"),
                ["PrintReceipt"] = p => $"Receipt {p["request"]["TransactionNo"]} printed",
                ["PrintTender"] = p => $"Tender receipt {p["request"]["TenderLine"]["TransactionId"]} printed",
                ["PrintSettlement"] = p => $"Settlement of terminal {p["request"]["TerminalId"]} printed",
                ["EodReport"] = p => data["EodReport"],
                ["ShiftEntry"] = p => true,
                ["EmailReceipt"] = p => true,
                ["PrintBuffer"] = p => data["PrintBuffers"][(string)p["transactionNumber"]] ?? throw new KeyNotFoundException($"No print buffer for {p["transactionNumber"]}"),
                ["CustomerGetByCustomerId"] = p => Find("Customers", ("Id", p["customerId"])),
                // The image service answers null where it has no image.
                ["ImagePrinterLogoGetByStoreId"] = p => Table("Images").FirstOrDefault(i => Equal(i["StoreId"], p["storeId"])),
                ["ImageGetByMediaId"] = p => Table("Images").FirstOrDefault(i => Equal(i["Id"], p["id"])),
            };
            foreach (var table in ((JObject)data["Replication"]).Properties())
            {
                operations[table.Name] = p => Page((JArray)table.Value, p);
            }
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>Every operation posted so far, with its parameters.</summary>
        public List<(string Operation, JObject Parameters)> Requests { get; } = new List<(string, JObject)>();

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var operation = context.Request.Url.AbsolutePath.Trim('/');
                var status = 200;
                string reply;
                try
                {
                    var parameters = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    lock (operations)
                    {
                        Requests.Add((operation, parameters));
                        if (!operations.TryGetValue(operation, out var answer))
                        {
                            throw new KeyNotFoundException("Unknown operation " + operation);
                        }
                        reply = (answer(parameters) ?? JValue.CreateNull()).ToString(Newtonsoft.Json.Formatting.None);
                    }
                }
                catch (Exception ex)
                {
                    status = ex is KeyNotFoundException ? 404 : 400;
                    reply = ex.Message;
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private IEnumerable<JObject> Table(string name)
        {
            return ((JArray)data[name]).Cast<JObject>();
        }

        private static bool Equal(JToken a, JToken b)
        {
            return a != null && b != null && a.ToString() == b.ToString();
        }

        private JObject Find(string table, params (string Field, JToken Value)[] keys)
        {
            return Table(table).FirstOrDefault(record => keys.All(key => Equal(record[key.Field], key.Value)))
                ?? throw new KeyNotFoundException($"No {table} record with {string.Join(", ", keys.Select(key => key.Field + " " + key.Value))}");
        }

        /// <summary>
        /// One page of BatchSize records after the position LastKey (all when no BatchSize is sent);
        /// keys are record positions, MaxKey the table's last.
        /// </summary>
        private static JObject Page(JArray table, JObject parameters)
        {
            int.TryParse((string)parameters["LastKey"], out var start);
            var batchSize = (int?)parameters["BatchSize"] ?? table.Count;
            var records = table.Skip(start).Take(batchSize).ToList();
            return new JObject
            {
                ["LastKey"] = (start + records.Count).ToString(),
                ["MaxKey"] = table.Count.ToString(),
                ["RecordsRemaining"] = Math.Max(0, table.Count - start - records.Count),
                ["Records"] = new JArray(records),
            };
        }

        private static JObject Result(JToken transaction)
        {
            return new JObject { ["Transaction"] = transaction };
        }

        private JObject Post(JObject transaction)
        {
            if (string.IsNullOrEmpty((string)transaction["ReceiptNumber"]))
            {
                transaction["ReceiptNumber"] = (++lastReceiptNumber).ToString("D9");
            }
            posted[(string)transaction["Id"]] = transaction;
            return transaction;
        }
    }
}
