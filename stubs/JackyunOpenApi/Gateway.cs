// Stand-in for the ERP platform's open API gateway: a small web service on 127.0.0.1 that knows
// one appkey and secret, checks each call's signature, and answers erp.sales.get,
// oms.trade.fullinfoget, erp.serialno.add and erp.serialno.get from a JSON data file
// (salesChannels, trades, goods, serials). Serial numbers added are kept in memory. Trades come
// back with the fields asked for only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DF.Open.SDKService;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JackyunOpenApi
{
    public sealed class Gateway
    {
        /// <summary>The most codes that one erp.serialno.add takes.</summary>
        private const int SerialnoBatchLimit = 2000;

        private readonly JObject data;
        private readonly string appkey;
        private readonly string secret;
        private readonly object gate = new object();

        private Gateway(JObject data, string appkey, string secret)
        {
            this.data = data;
            this.appkey = appkey;
            this.secret = secret;
        }

        /// <summary>
        /// Starts the gateway at http://127.0.0.1:port/ (0 takes a free port: see app.Urls).
        /// </summary>
        public static WebApplication Start(int port, string dataFile, string appkey, string secret)
        {
            Gateway gateway = new Gateway(JObject.Parse(File.ReadAllText(dataFile)), appkey, secret);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.MapPost("/{**path}", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Content(gateway.Handle(form.ToDictionary(p => p.Key, p => p.Value.ToString())).ToString(Formatting.None), "application/json");
            });
            app.Start();
            return app;
        }

        private JObject Handle(Dictionary<string, string> form)
        {
            if (!form.TryGetValue("appkey", out string key) || key != appkey)
            {
                return Refuse(401, "gateway.appkey", "appkey不存在");
            }
            if (!form.TryGetValue("sign", out string sign) || sign != JackyunOpenClientService.Sign(form, secret))
            {
                return Refuse(401, "gateway.sign", "签名不正确");
            }
            JObject biz = JObject.Parse(form.GetValueOrDefault("bizcontent") ?? "{}");
            string method = form.GetValueOrDefault("method");
            lock (gate)
            {
                switch (method)
                {
                    case "erp.sales.get": return SalesGet(biz);
                    case "oms.trade.fullinfoget": return TradeGet(biz);
                    case "erp.serialno.add": return SerialnoAdd(biz);
                    case "erp.serialno.get": return SerialnoGet(biz);
                    default: return Refuse(404, "gateway.method", $"方法{method}不存在");
                }
            }
        }

        private static JObject Success(JObject result)
        {
            return new JObject { ["code"] = 200, ["msg"] = "success", ["subCode"] = "", ["result"] = result };
        }

        private static JObject Refuse(int code, string subCode, string msg)
        {
            return new JObject { ["code"] = code, ["subCode"] = subCode, ["msg"] = msg };
        }

        private JArray List(string name)
        {
            return data[name] as JArray ?? (JArray)(data[name] = new JArray());
        }

        private static JArray Page(IEnumerable<JToken> rows, JObject biz)
        {
            int size = (int?)biz["pageSize"] ?? 50;
            int index = (int?)biz["pageIndex"] ?? 0;
            return new JArray(rows.Skip(index * size).Take(size));
        }

        private JObject SalesGet(JObject biz)
        {
            JArray channels = List("salesChannels");
            return Success(new JObject
            {
                ["pageInfo"] = new JObject { ["total"] = channels.Count },
                ["data"] = new JObject { ["salesChannelInfo"] = Page(channels, biz) }
            });
        }

        // By gmtModified between startModified and endModified, or by gmtCreate when startCreated is given.
        private JObject TradeGet(JObject biz)
        {
            bool byCreated = !string.IsNullOrEmpty((string)biz["startCreated"]);
            string field = byCreated ? "gmtCreate" : "gmtModified";
            DateTime? start = (DateTime?)biz[byCreated ? "startCreated" : "startModified"];
            DateTime? end = (DateTime?)biz[byCreated ? "endCreated" : "endModified"];
            List<JToken> trades = List("trades").Where(t => (DateTime?)t[field] >= start && (DateTime?)t[field] <= end).ToList();
            return Success(new JObject
            {
                ["data"] = new JObject { ["totalResults"] = trades.Count, ["trades"] = new JArray(Page(trades, biz).Select(t => Fields(t, (string)biz["fields"]))) }
            });
        }

        // Keeps of a trade its tradeId and the fields named: "name", or "list.member" for that
        // member of each row of a nested list. No names keep the whole trade.
        private static JToken Fields(JToken trade, string fields)
        {
            if (string.IsNullOrEmpty(fields))
            {
                return trade;
            }
            JObject kept = new JObject { ["tradeId"] = trade["tradeId"] };
            foreach (string[] name in fields.Split(',').Select(f => f.Split('.', 2)))
            {
                JToken value = trade[name[0]];
                if (value == null)
                {
                    continue;
                }
                if (name.Length == 1)
                {
                    kept[name[0]] = value;
                    continue;
                }
                JArray rows = kept[name[0]] as JArray ?? (JArray)(kept[name[0]] = new JArray(value.Select(_ => new JObject())));
                for (int i = 0; i < rows.Count; i++)
                {
                    if (value[i][name[1]] != null)
                    {
                        rows[i][name[1]] = value[i][name[1]];
                    }
                }
            }
            return kept;
        }

        private JToken Serial(string code)
        {
            return List("serials").FirstOrDefault(s => (string)s["serialNo"] == code);
        }

        private static string[] Codes(JToken list)
        {
            return ((string)list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        private JObject SerialnoAdd(JObject biz)
        {
            string goodsNo = (string)biz["goodsNo"];
            string[] codes = Codes(biz["serialNoList"]);
            if (!List("goods").Any(g => (string)g["goodsNo"] == goodsNo))
            {
                return Refuse(400, "erp.serialno.goods", $"商品编号{goodsNo}不存在");
            }
            if (codes.Length > SerialnoBatchLimit)
            {
                return Refuse(400, "erp.serialno.limit", $"一次不能超过{SerialnoBatchLimit}个唯一码");
            }
            string stored = codes.FirstOrDefault(c => Serial(c) != null) ?? codes.GroupBy(c => c).FirstOrDefault(g => g.Count() > 1)?.Key;
            if (stored != null)
            {
                return Refuse(400, "erp.serialno.exists", $"唯一码{stored}已存在，不能重复添加");
            }
            foreach (string code in codes)
            {
                List("serials").Add(new JObject { ["serialNo"] = code, ["goodsNo"] = goodsNo, ["skuName"] = biz["skuName"] });
            }
            return Success(new JObject { ["data"] = new JObject { ["count"] = codes.Length } });
        }

        private JObject SerialnoGet(JObject biz)
        {
            JArray found = new JArray();
            foreach (string code in Codes(biz["serialNos"]))
            {
                JToken serial = Serial(code);
                if (serial == null)
                {
                    return Refuse(400, "erp.serialno.unknown", $"唯一码{code}不存在");
                }
                found.Add(serial);
            }
            return Success(new JObject { ["data"] = new JObject { ["serialNoInfo"] = found } });
        }
    }
}
