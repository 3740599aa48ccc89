using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JackyunService.Business.BasicInfo;
using JackyunService.Business.Production;
using JackyunService.Business.Trade;
using JackyunService.Entity.Erp;
using Newtonsoft.Json.Linq;
using Xunit;
using DF.Open.SDKService;
using static JackyunService.Tests.StandIn;

namespace JackyunService.Tests
{
    public class GatewayJobTests : IDisposable
    {
        /// <summary>
        /// An HTML page where a JSON answer is expected, so parsing the response fails.
        /// </summary>
        private const string ErrorPage = "<html><body><h1>502 Bad Gateway</h1></body></html>";

        private readonly Database db = new Database();

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public async Task SalesChannelsArePulledPageByPageIntoACollectionTask()
        {
            // 120 channels; each run is expected to write them in three batches, as the three 写入
            // entries in msg show.
            JArray channels = new JArray(Enumerable.Range(1, 120).Select(i => new JObject { ["channelId"] = i, ["channelName"] = "渠道" + i }));
            using (StandIn gateway = Gateway(new JObject { ["salesChannels"] = channels }))
            {
                JackyunOpenClientService client = new JackyunOpenClientService(gateway.Url);
                // A second run upserts rather than duplicates: the channel count stays 120 while
                // one more finished, successful CollectionTask row is added, so that count equals
                // run.
                for (int run = 1; run <= 2; run++)
                {
                    var result = await SalesChannelManager.Request(client, AppKey, Secret, Token, db.ConnectionString);
                    Assert.True(result.success, result.msg);
                    Assert.Equal(120, result.entity);
                    Assert.Equal(3, Regex.Matches(result.msg, "写入").Count);
                    Assert.Equal(120L, db.Scalar("select count(*) from JY_SalesChannelInfo"));
                    Assert.Equal((long)run, db.Scalar("select count(*) from CollectionTask where CollectionType=2 and Progress=2 and Result=1"));
                }
                Assert.Equal("渠道120", db.Scalar("select ChannelName from JY_SalesChannelInfo where ChannelId=120"));

                // A wrong secret is refused on the first call with a signature error, and the task
                // row is closed with Progress 2, Result 0 and a memo naming the first call.
                var refused = await SalesChannelManager.Request(client, AppKey, "wrong-secret", Token, db.ConnectionString);
                Assert.False(refused.success);
                Assert.Contains("签名不正确", refused.msg);
                Assert.Equal("首次调用吉客云接口报错", db.Scalar("select Memo from CollectionTask where Progress=2 and Result=0"));
            }

            // An error page in place of an answer, on the first page or a later one, fails the run
            // and marks its record done.
            using (StandIn proxy = Answering(biz => ErrorPage))
            {
                Assert.False((await SalesChannelManager.Request(new JackyunOpenClientService(proxy.Url), AppKey, Secret, Token, db.ConnectionString)).success);
            }
            string firstOfTwoPages = "{\"code\":200,\"result\":{\"pageInfo\":{\"total\":60},\"data\":{\"salesChannelInfo\":[{\"channelId\":1}]}}}";
            // Page index 0 gets a page whose total of 60 calls for a second page, and that request
            // gets the error page, so this run's memo names the second parse rather than the
            // first.
            using (StandIn proxy = Answering(biz => biz.Contains("\"pageIndex\":0") ? firstOfTwoPages : ErrorPage))
            {
                Assert.False((await SalesChannelManager.Request(new JackyunOpenClientService(proxy.Url), AppKey, Secret, Token, db.ConnectionString)).success);
            }
            Assert.Equal(1L, db.Scalar("select count(*) from CollectionTask where Progress=2 and Memo='首次解析响应发生异常'"));
            Assert.Equal(1L, db.Scalar("select count(*) from CollectionTask where Progress=2 and Memo='第2次解析响应发生异常'"));
        }

        /// <summary>
        /// One raw trade as the gateway returns it: two goods lines, only the first with a tax fee,
        /// one payment and one fee under expense, which the counts below show stored as other
        /// payment fees.
        /// </summary>
        private static JObject Trade(string id, string created, string modified)
        {
            return new JObject
            {
                ["tradeId"] = id, ["tradeNo"] = "JY" + id, ["gmtCreate"] = created, ["gmtModified"] = modified, ["payment"] = 10.5,
                ["goodsDetail"] = new JArray(new JObject { ["subTradeId"] = "1", ["goodsNo"] = "G1", ["taxFee"] = 0.6 }, new JObject { ["subTradeId"] = "2", ["goodsNo"] = "G2" }),
                ["tradeOrderPayList"] = new JArray(new JObject { ["payment"] = 10.5 }),
                ["expense"] = new JArray(new JObject { ["expenseFee"] = 1, ["expenseItemName"] = "运费" })
            };
        }

        [Fact]
        public async Task SalesOrdersOfAWindowArePulledPageByPage()
        {
            // By modification time trades 1 to 3 fall inside the window and trade 4 after its end;
            // by creation time trade 1 falls before its start and trades 2 to 4 inside.
            JArray trades = new JArray(
                Trade("1", "2026-11-20 08:00:00", "2026-12-01 08:00:00"),
                Trade("2", "2026-12-02 08:00:00", "2026-12-02 09:00:00"),
                Trade("3", "2026-12-03 08:00:00", "2026-12-30 08:00:00"),
                Trade("4", "2026-12-04 08:00:00", "2027-01-02 08:00:00"));
            DateTime start = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 31, 23, 59, 59);
            using (StandIn gateway = Gateway(new JObject { ["trades"] = trades }))
            {
                JackyunOpenClientService client = new JackyunOpenClientService(gateway.Url);
                // Two runs, each with the extra argument 2, both report three trades and leave no
                // duplicate rows: three orders, six goods lines, three payments and three fees.
                for (int run = 0; run < 2; run++)
                {
                    var result = await OmsTradeFullinfogetCustomizedManager.Request(client, AppKey, Secret, Token, db.ConnectionString, start, end, 2);
                    Assert.True(result.success, result.msg);
                    Assert.Equal(3, result.entity);
                }
                Assert.Equal(3L, db.Scalar("select count(*) from JY_TradeInfo"));
                Assert.Equal(0L, db.Scalar("select count(*) from JY_TradeInfo where TradeId='4'"));
                Assert.Equal(6L, db.Scalar("select count(*) from JY_GoodsDetailInfo"));
                Assert.Equal(3L, db.Scalar("select count(*) from JY_TradeOrderPayInfo"));
                Assert.Equal(3L, db.Scalar("select count(*) from JY_OtherPaymentFeesInfo"));
                Assert.Equal(0.6m, db.Scalar("select TaxFee from JY_GoodsDetailInfo where TradeId='2' and SubTradeId='1'"));

                // With the extra arguments 50 and 2 the match follows creation time: the run again
                // reports three, and trade 4 is now stored.
                var byCreation = await OmsTradeFullinfogetCustomizedManager.Request(client, AppKey, Secret, Token, db.ConnectionString, start, end, 50, 2);
                Assert.True(byCreation.success, byCreation.msg);
                Assert.Equal(3, byCreation.entity);
                Assert.Equal(1L, db.Scalar("select count(*) from JY_TradeInfo where TradeId='4'"));

                // A window a year earlier matches nothing, which counts as success with zero
                // trades.
                var none = await OmsTradeFullinfogetCustomizedManager.Request(client, AppKey, Secret, Token, db.ConnectionString, start.AddYears(-1), end.AddYears(-1));
                Assert.True(none.success, none.msg);
                Assert.Equal(0, none.entity);
            }

            using (StandIn proxy = Answering(biz => ErrorPage))
            {
                // When the answer cannot be parsed, msg starts with the parse-failure prefix.
                var failed = await OmsTradeFullinfogetCustomizedManager.Request(new JackyunOpenClientService(proxy.Url), AppKey, Secret, Token, db.ConnectionString, start, end);
                Assert.False(failed.success);
                Assert.StartsWith("解析响应发生异常-", failed.msg);
            }
        }

        [Fact]
        public void SerialnosAreAddedInBatchesAndReadInOrder()
        {
            List<string> codes = Enumerable.Range(1, 2500).Select(i => i.ToString("D8")).ToList();
            using (StandIn gateway = Gateway(new JObject { ["goods"] = new JArray(new JObject { ["goodsNo"] = "SPEC-A100" }) }))
            {
                JackyunOpenClientService client = new JackyunOpenClientService(gateway.Url);
                string debug = "";
                // The gateway takes at most 2000 codes a call, so 2500 pass only in two calls.
                Assert.True(SerialnoManager.Add(client, AppKey, Secret, Token, "SPEC-A100", "默认规格", codes, ref debug), debug);

                SerialnoGetResponseBizData data = null;
                // Reading back returns the codes in the order asked for, each tied to the goods
                // number and sku name given when it was added.
                Assert.True(SerialnoManager.Get(client, AppKey, Secret, Token, new List<string> { "00002500", "00000001" }, ref data, ref debug), debug);
                Assert.Equal(new[] { "00002500", "00000001" }, data.serialNoInfo.Select(s => s.serialNo));
                Assert.All(data.serialNoInfo, s => Assert.Equal(("SPEC-A100", "默认规格"), (s.goodsNo, s.skuName)));

                // Adding a code that already exists, 00000001, fails with the exception prefix in
                // debug; an unknown goods number also fails.
                Assert.False(SerialnoManager.Add(client, AppKey, Secret, Token, "SPEC-A100", "默认规格", new List<string> { "00009999", "00000001" }, ref debug));
                Assert.StartsWith("调用吉客云接口触发异常-", debug);
                Assert.False(SerialnoManager.Add(client, AppKey, Secret, Token, "NO-SUCH", "默认规格", new List<string> { "00009999" }, ref debug));
                // Get fails once any requested code is unknown; 00009999 was carried only by the
                // two refused Add calls.
                Assert.False(SerialnoManager.Get(client, AppKey, Secret, Token, new List<string> { "00000001", "00009999" }, ref data, ref debug));
            }
            using (StandIn proxy = Answering(biz => ErrorPage))
            {
                SerialnoGetResponseBizData data = null;
                string debug = "";
                Assert.False(SerialnoManager.Get(new JackyunOpenClientService(proxy.Url), AppKey, Secret, Token, new List<string> { "00000001" }, ref data, ref debug));
                Assert.StartsWith("解析响应发生异常-", debug);
            }
        }
    }
}
