/*
 * Runs the manufacturing and ERP-mapping managers and the SyncSerialno job against local servers
 * started through StandIn. One server is a production site that serves work orders, trackings and
 * spec-to-ERP-code mappings from the JSON each test builds. The other is a gateway that serves
 * goods. Each test starts its servers in a using block so they are disposed, passes their Url to
 * the managers, and checks the returned success, msg and entity. The sync test then reads back the
 * gateway's serial numbers and the site's SyncErp flags to see what the job changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DF.Open.SDKService;
using JackyunService.Business.Production;
using JackyunService.Entity.Erp;
using JackyunService.Entity.Manufacturing;
using Newtonsoft.Json.Linq;
using Xunit;
using static JackyunService.Tests.StandIn;

namespace JackyunService.Tests
{
    public class ProductionJobTests
    {
        /// <summary>
        /// Spec is the only spec id that Site maps to an ERP code, so lookups for UnmappedSpec find
        /// nothing.
        /// </summary>
        private const string Spec = "5f1c2a7e-3b4d-4c8e-9a10-2b3c4d5e6f70";
        private const string UnmappedSpec = "00000000-0000-0000-0000-000000000001";

        /// <summary>
        /// Builds one work-order row for the site's data, with the spec defaulting to the mapped
        /// Spec and the order unsynced.
        /// </summary>
        private static JObject Order(string id, string date, int quantity, string lastCode, string spec = Spec, bool synced = false)
        {
            return new JObject
            {
                ["ManufacturingId"] = id, ["Date"] = date, ["Quantity"] = quantity, ["LastTraceCode"] = lastCode,
                ["ProductSpecificationId"] = spec, ["SyncErp"] = synced
            };
        }

        /// <summary>
        /// Every site gets the same single tracking (order 26120001, code 00000105) and the single
        /// Spec to SPEC-A100 mapping; only the work orders vary. Port 0 lets the server choose a
        /// free port.
        /// </summary>
        private static StandIn Site(params JObject[] orders)
        {
            JObject data = new JObject
            {
                ["workOrders"] = new JArray(orders),
                ["trackings"] = new JArray(new JObject { ["ManufacturingId"] = "26120001", ["TraceCode"] = "00000105" }),
                ["erpMappings"] = new JArray(new JObject { ["SpecId"] = Spec, ["ErpCode"] = "SPEC-A100" })
            };
            return new StandIn(data, file => ProductionSite.Site.Start(0, file));
        }

        [Fact]
        public async Task WorkOrdersAreListedReadAndMarkedSynced()
        {
            using (StandIn site = Site(Order("26120001", "2026-12-01", 3, "00000105"), Order("26120002", "2026-12-31", 1, "00000106"),
                Order("26120003", "2026-12-15", 1, "00000107"), Order("26110001", "2026-11-30", 1, "00000001"), Order("25120001", "2026-12-02", 1, "00000002")))
            {
                // Only three rows count for December 2026: 26110001 is dated November, and
                // 25120001 is left out even though it is dated December.
                WorkOrders page = (WorkOrders)(await ManufacturingManager.RetrieveList(site.Url, 2026, 12, 0, 2)).entity;
                Assert.Equal(3u, page.RowCount);
                // 26120002, dated the 31st, comes before 26120003, dated the 15th, so the page is
                // ordered by id rather than by date.
                Assert.Equal(new[] { "26120001", "26120002" }, page.Collection.Select(o => o.ManufacturingId));
                Assert.Equal((3, "00000105", Guid.Parse(Spec)), (page.Collection[0].Quantity, page.Collection[0].LastTraceCode, page.Collection[0].ProductSpecificationId));
                // Starting at row 2 with room for two leaves only the third matching order.
                page = (WorkOrders)(await ManufacturingManager.RetrieveList(site.Url, 2026, 12, 2, 2)).entity;
                Assert.Equal("26120003", Assert.Single(page.Collection).ManufacturingId);

                List<ProductTracking> trackings = (List<ProductTracking>)(await ManufacturingManager.RetrieveDetail(site.Url, "26120001")).entity;
                Assert.Equal("00000105", Assert.Single(trackings).TraceCode);

                // The change is kept by the site: a fresh one-row list then shows the order as
                // synced.
                Assert.True((await ManufacturingManager.SyncComplete(site.Url, "26120001")).success);
                page = (WorkOrders)(await ManufacturingManager.RetrieveList(site.Url, 2026, 12, 0, 1)).entity;
                Assert.True(page.Collection[0].SyncErp);
                // An unknown id fails, and msg is "Sync fail: " followed by the site's own
                // message.
                var unknown = await ManufacturingManager.SyncComplete(site.Url, "99999999");
                Assert.False(unknown.success);
                Assert.Equal("Sync fail: 制造工单99999999不存在", unknown.msg);
            }
        }

        [Fact]
        public async Task SpecItemGivesTheErpCodeOrFails()
        {
            using (StandIn site = Site())
            {
                // On success, entity is a JObject that the test converts with ToObject.
                var found = await ErpMappingManager.RetrieveSpecItemById(site.Url, Guid.Parse(Spec));
                Assert.True(found.success, found.msg);
                Assert.Equal("SPEC-A100", ((JObject)found.entity).ToObject<ErpMappingSpecItem>().ErpCode);
                var missing = await ErpMappingManager.RetrieveSpecItemById(site.Url, Guid.Parse(UnmappedSpec));
                Assert.False(missing.success);
                Assert.Equal("Unable to find the corresponding model in the ERP", missing.msg);
            }
        }

        [Fact]
        public async Task SyncSerialnoUploadsEachUnsyncedOrderAndGoesOnPastFailures()
        {
            // Twelve good orders (more than the page of 10), one synced, and three that fail alone.
            List<JObject> orders = Enumerable.Range(1, 12).Select(i => Order($"2612{i:D4}", "2026-12-10", 3, (i * 3 + 102).ToString("D8"))).ToList();
            // Already synced, so the job is expected to skip it and write no line for it.
            orders.Add(Order("26120100", "2026-12-10", 2, "00000002", synced: true));
            // This order and the next are each expected to fail while the trace-code set is built,
            // as asserted below.
            orders.Add(Order("26120101", "2026-12-11", 3, "123"));
            orders.Add(Order("26120102", "2026-12-11", 5, "00000002"));
            // Has no ERP mapping, so it is expected to fail with the mapping lookup's message.
            orders.Add(Order("26120103", "2026-12-11", 1, "00000900", UnmappedSpec));
            using (StandIn site = Site(orders.ToArray()))
            using (StandIn gateway = Gateway(new JObject { ["goods"] = new JArray(new JObject { ["goodsNo"] = "SPEC-A100" }) }))
            {
                JackyunOpenClientService client = new JackyunOpenClientService(gateway.Url);
                var result = await new SyncSerialno().Exec(site.Url, 2026, 12, client, AppKey, Secret, Token);
                Assert.False(result.success);
                string[] lines = result.msg.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                // There is one line per unsynced order: 12 successes and 3 failures. Because of
                // the failures, success is false overall.
                Assert.Equal(15, lines.Length);
                Assert.Equal(12, lines.Count(l => l.EndsWith("成功")));
                Assert.Contains(lines, l => l.StartsWith("同步制造工单26120101失败-构造唯一码集合出错"));
                Assert.Contains(lines, l => l.StartsWith("同步制造工单26120102失败-构造唯一码集合出错"));
                Assert.Contains(lines, l => l.StartsWith("同步制造工单26120103失败-") && l.Contains("Unable to find the corresponding model in the ERP"));

                SerialnoGetResponseBizData codes = null;
                string debug = "";
                // Order i uploads the codes that end at i*3+102 and number its quantity of 3. So
                // order 1 uploads 00000103 to 00000105, and order 12 ends at 00000138.
                Assert.True(SerialnoManager.Get(client, AppKey, Secret, Token, new List<string> { "00000103", "00000105", "00000138" }, ref codes, ref debug), debug);
                Assert.All(codes.serialNoInfo, c => Assert.Equal("SPEC-A100", c.goodsNo));
                // 00000102 falls before order 1's first code, so the gateway does not know it.
                Assert.False(SerialnoManager.Get(client, AppKey, Secret, Token, new List<string> { "00000102" }, ref codes, ref debug));

                WorkOrders listed = (WorkOrders)(await ManufacturingManager.RetrieveList(site.Url, 2026, 12, 0, 20)).entity;
                // The 13 synced orders are the 12 new successes plus 26120100. The three failed
                // orders stay unsynced.
                Assert.Equal(13, listed.Collection.Count(o => o.SyncErp));

                // A second run retries only the three still-unsynced orders, giving three lines.
                var again = await new SyncSerialno().Exec(site.Url, 2026, 12, client, AppKey, Secret, Token);
                Assert.Equal(3, again.msg.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length);
            }
        }
    }
}
