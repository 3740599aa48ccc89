// Stand-in for the production web site: a small web service on 127.0.0.1 that answers the work
// order and ERP mapping calls of the library from a JSON data file (workOrders, trackings,
// erpMappings). SyncComplete marks an order SyncErp in memory.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ProductionSite
{
    public sealed class Site
    {
        private readonly JsonObject data;
        private readonly object gate = new object();

        private Site(JsonObject data)
        {
            this.data = data;
        }

        /// <summary>
        /// Starts the site at http://127.0.0.1:port/ (0 takes a free port: see app.Urls).
        /// </summary>
        public static WebApplication Start(int port, string dataFile)
        {
            Site site = new Site(JsonNode.Parse(File.ReadAllText(dataFile)).AsObject());
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.MapGet("api/ManufacturingManager/RetrieveList", (string ManufacturingId, DateTime DateBegin, DateTime DateEnd, int offset, int limit) => site.RetrieveList(ManufacturingId, DateBegin, DateEnd, offset, limit));
            app.MapGet("api/ManufacturingManager/RetrieveDetail", (string ManufacturingId) => site.RetrieveDetail(ManufacturingId));
            app.MapPost("api/ManufacturingManager/SyncComplete", async (HttpRequest request) => site.SyncComplete((await request.ReadFormAsync())["ManufacturingId"]));
            app.MapGet("api/ErpMappingManager/RetrieveSpecItemById/{id}", (Guid id) => site.RetrieveSpecItemById(id));
            app.Start();
            return app;
        }

        private JsonArray List(string name)
        {
            return data[name] as JsonArray ?? (JsonArray)(data[name] = new JsonArray());
        }

        private static string Text(JsonNode node, string name)
        {
            return node[name]?.GetValue<string>();
        }

        private static JsonObject Answer(bool success, string msg, JsonNode entity)
        {
            return new JsonObject { ["success"] = success, ["msg"] = msg, ["entity"] = entity };
        }

        // Orders whose id starts with the two-digit year and whose Date lies in the days given.
        private JsonObject RetrieveList(string year, DateTime begin, DateTime end, int offset, int limit)
        {
            lock (gate)
            {
                var orders = List("workOrders").Where(o => Text(o, "ManufacturingId").StartsWith(year)
                    && DateTime.Parse(Text(o, "Date"), CultureInfo.InvariantCulture) is DateTime date && date >= begin && date < end.AddDays(1)).ToList();
                return Answer(true, "", new JsonObject
                {
                    ["RowCount"] = orders.Count,
                    ["Collection"] = new JsonArray(orders.Skip(offset).Take(limit).Select(o => o.DeepClone()).ToArray())
                });
            }
        }

        private JsonObject RetrieveDetail(string id)
        {
            return Answer(true, "", new JsonArray(List("trackings").Where(t => Text(t, "ManufacturingId") == id).Select(t => t.DeepClone()).ToArray()));
        }

        private JsonObject SyncComplete(string id)
        {
            lock (gate)
            {
                JsonNode order = List("workOrders").FirstOrDefault(o => Text(o, "ManufacturingId") == id);
                if (order == null)
                {
                    return Answer(false, $"制造工单{id}不存在", null);
                }
                order["SyncErp"] = true;
                return Answer(true, "", null);
            }
        }

        private JsonObject RetrieveSpecItemById(Guid id)
        {
            JsonNode mapping = List("erpMappings").FirstOrDefault(m => Guid.Parse(Text(m, "SpecId")) == id);
            return Answer(true, "", new JsonObject
            {
                ["exist"] = mapping != null,
                ["erpMapping"] = mapping?.DeepClone()
            });
        }
    }
}
