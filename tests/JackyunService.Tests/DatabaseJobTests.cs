/*
 * Exercises the managers that write to the database, each test against its own fresh server, since
 * xUnit builds a new instance, and so a new Database, per test and disposes it afterwards.
 * Collection tasks, an account login, sales channels with their categories and a sales order with
 * its child rows are each written and read back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using DF.Open.SDKData.Data.Bizdata.order.ordertradefullinfogetcustomized;
using JackyunService.Business.BasicInfo;
using JackyunService.Business.System;
using JackyunService.Business.Trade;
using JackyunService.Entity.BasicInfo;
using JackyunService.Entity.SalesChannel;
using JackyunService.Entity.System;
using Xunit;

namespace JackyunService.Tests
{
    public class DatabaseJobTests : IDisposable
    {
        private readonly Database db = new Database();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// The condition window is the day ending at conditionEnd, and both execution times and the
        /// update time are set to updated; Progress keeps its default, and a fresh Guid keeps every
        /// call distinct.
        /// </summary>
        private static CollectionItem Task(byte type, DateTime updated, DateTime conditionEnd)
        {
            return new CollectionItem
            {
                CollectionId = Guid.NewGuid(), CollectionType = type, ConditionStartTime = conditionEnd.AddDays(-1),
                ConditionEndTime = conditionEnd, IntervalDayCount = 1, ExecutionStartTime = updated, ExecutionEndTime = updated,
                Memo = "", Available = true, UpdateTime = updated
            };
        }

        /// <summary>
        /// Reads a property by name for result objects whose type the test cannot name; a misspelt
        /// name makes GetProperty return null and the call throw.
        /// </summary>
        private static object Member(object entity, string name)
        {
            return entity.GetType().GetProperty(name).GetValue(entity);
        }

        [Fact]
        public async Task CollectionTasksAreCreatedProgressedAndListed()
        {
            DateTime day = new DateTime(2026, 12, 1, 8, 0, 0);
            // Three type-2 tasks and one type-1 task, each updated an hour after the last; the
            // condition end times of older, newer and started are base, base plus three days and
            // base plus one day.
            CollectionItem older = Task(2, day, day), newer = Task(2, day.AddHours(1), day.AddDays(3)), started = Task(2, day.AddHours(2), day.AddDays(1)), other = Task(1, day.AddHours(3), day.AddDays(9));
            foreach (CollectionItem item in new[] { older, newer, started, other })
            {
                Assert.True((await CollectionManager.Create(db.ConnectionString, item)).success);
            }
            // Saving older again reuses its CollectionId, so the insert fails on the unique
            // constraint and reports it in msg instead of throwing.
            var duplicate = await CollectionManager.Create(db.ConnectionString, older);
            Assert.False(duplicate.success);
            Assert.Contains("UNIQUE constraint failed", duplicate.msg);
            started.Progress = 1;
            started.Memo = "进行中";
            Assert.True((await CollectionManager.UpdateProgress(db.ConnectionString, started)).success);

            List<CollectionItem> pending = (List<CollectionItem>)(await CollectionManager.Retrieve(db.ConnectionString, 2)).entity;
            Assert.Equal(new[] { older.CollectionId, newer.CollectionId }, pending.ConvertAll(i => i.CollectionId));
            Assert.Equal(older.ConditionEndTime, pending[0].ConditionEndTime);
            Assert.Equal((short)1, pending[0].IntervalDayCount);
            Assert.True(pending[0].Available);
            // With the extra arguments 1 and 1 the call yields one row, newer, the second of the
            // two pending tasks; started is left out because its progress was moved to 1.
            List<CollectionItem> second = (List<CollectionItem>)(await CollectionManager.Retrieve(db.ConnectionString, 2, 1, 1)).entity;
            Assert.Equal(newer.CollectionId, Assert.Single(second).CollectionId);

            // Lists tasks of every type and progress: totalrowcount counts all four, while the
            // page of two holds other then started, the two created with the latest update times.
            object all = (await CollectionManager.RetrieveAll(db.ConnectionString, 0, 2)).entity;
            Assert.Equal(4u, Member(all, "totalrowcount"));
            List<CollectionItem> page = (List<CollectionItem>)Member(all, "list");
            Assert.Equal(new[] { other.CollectionId, started.CollectionId }, page.ConvertAll(i => i.CollectionId));
            Assert.Equal("进行中", page[1].Memo);
            Assert.Equal((byte)1, page[1].Progress);

            // Among type-2 tasks the latest condition end time is newer's, base plus three days;
            // type 3 has no tasks, so entity is null.
            Assert.Equal(newer.ConditionEndTime, (await CollectionManager.GetLatestTaskByConditionEndTime(db.ConnectionString, 2)).entity);
            Assert.Null((await CollectionManager.GetLatestTaskByConditionEndTime(db.ConnectionString, 3)).entity);

            // Switching newer off drops it from the pending list, hands the latest condition end
            // time to started, base plus one day, even though started is in progress, and lowers
            // RetrieveAll's total to three.
            newer.Available = false;
            Assert.True((await CollectionManager.UpdateAvailable(db.ConnectionString, newer)).success);
            pending = (List<CollectionItem>)(await CollectionManager.Retrieve(db.ConnectionString, 2)).entity;
            Assert.Equal(older.CollectionId, Assert.Single(pending).CollectionId);
            Assert.Equal(started.ConditionEndTime, (await CollectionManager.GetLatestTaskByConditionEndTime(db.ConnectionString, 2)).entity);
            Assert.Equal(3u, Member((await CollectionManager.RetrieveAll(db.ConnectionString)).entity, "totalrowcount"));
        }

        [Fact]
        public void AuthenticatePasswordChecksTheHash()
        {
            db.Scalar("insert into Account (AccountId, AccountName, LoginName, LoginPasswordHash, Available, UpdateTime) values (7, @name, 'admin', @hash, 1, @time)",
                new SqlParameter("@name", "管理员"), new SqlParameter("@hash", Hasher.GetHash("secret")), new SqlParameter("@time", DateTime.Now));
            bool authResult = false;
            string log = "";

            Account acc = new Account { LoginName = "admin", LoginPasswordHash = Hasher.GetHash("secret") };
            // A matching hash fills in the stored id and name and blanks the hash on the account
            // passed by ref.
            Assert.True(AccountManager.AuthenticatePassword(db.ConnectionString, ref authResult, ref acc, ref log));
            Assert.True(authResult);
            Assert.Equal(7, acc.AccountId);
            Assert.Equal("管理员", acc.AccountName);
            Assert.Equal("", acc.LoginPasswordHash);

            acc = new Account { LoginName = "admin", LoginPasswordHash = Hasher.GetHash("wrong") };
            // A wrong hash still returns true, since the check itself ran; the refusal shows only
            // in authResult and the log text.
            Assert.True(AccountManager.AuthenticatePassword(db.ConnectionString, ref authResult, ref acc, ref log));
            Assert.False(authResult);
            Assert.Equal("账户不存在或密码错误", log);

            // A null account makes the call itself return false.
            acc = null;
            Assert.False(AccountManager.AuthenticatePassword(db.ConnectionString, ref authResult, ref acc, ref log));
        }

        [Fact]
        public async Task SalesChannelsAreUpsertedAndCategoriesReplaced()
        {
            SalesChannelInfo channel = new SalesChannelInfo { channelId = 9001, cateId = 3, channelName = "天猫旗舰店", channelType = 1, groupId = 5 };
            SalesGetResponseBizData data = new SalesGetResponseBizData { salesChannelInfo = new List<SalesChannelInfo> { channel } };
            // Creating the same channelId twice updates the one row: the later name wins, a null
            // cateId is stored as 0 and the unset Email column holds an empty string.
            Assert.True((await SalesChannelManager.Create(db.ConnectionString, data)).success);
            channel.channelName = "京东店";
            channel.cateId = null;
            Assert.True((await SalesChannelManager.Create(db.ConnectionString, data)).success);
            Assert.Equal(1L, db.Scalar("select count(*) from JY_SalesChannelInfo"));
            Assert.Equal("京东店", db.Scalar("select ChannelName from JY_SalesChannelInfo where ChannelId=9001"));
            Assert.Equal(0, db.Scalar("select CateId from JY_SalesChannelInfo where ChannelId=9001"));
            Assert.Equal("", db.Scalar("select Email from JY_SalesChannelInfo where ChannelId=9001"));

            SalesChannelCategory first = new SalesChannelCategory { CateId = 1, CateName = "线上", GmtCreate = 86400000 };
            // Each import replaces the whole category table, so the second import, with only
            // first, leaves one row.
            Assert.True((await SalesChannelManager.ImportCategory(db.ConnectionString, new[] { first, new SalesChannelCategory { CateId = 2, CateName = "旧" } })).success);
            Assert.True((await SalesChannelManager.ImportCategory(db.ConnectionString, new[] { first })).success);
            Assert.Equal(1L, db.Scalar("select count(*) from JY_SalesChannelCategory"));
            // GmtCreate arrives as milliseconds since the Unix epoch: 86400000 ms is 86400 s, one
            // day, stored as local time, so the expected value is the local epoch plus a day.
            DateTime localEpoch = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
            Assert.Equal(localEpoch.AddDays(1), db.Scalar("select GmtCreate from JY_SalesChannelCategory"));

            // An empty list is refused with a message and leaves the earlier category in place.
            var refused = await SalesChannelManager.ImportCategory(db.ConnectionString, new SalesChannelCategory[0]);
            Assert.False(refused.success);
            Assert.Equal("分类数不能为零", refused.msg);
            Assert.Equal(1L, db.Scalar("select count(*) from JY_SalesChannelCategory"));
        }

        [Fact]
        public async Task SalesOrderIsSavedWithItsChildRowsReplaced()
        {
            // One order with two goods lines, one payment and one other fee; the payment and fee
            // rows are numbered from 1 under the order's TradeId.
            TradesInfo trade = new TradesInfo
            {
                tradeId = "100200300", tradeNo = "JY0001", payment = 128.50m, gmtModified = new DateTime(2026, 12, 2, 10, 30, 0), address = "杭州",
                goodsDetail = new List<GoodsDetail> { new GoodsDetail { subTradeId = "1", goodsNo = "G1", sellCount = 2 }, new GoodsDetail { subTradeId = "2", goodsNo = "G2", sellCount = 1 } },
                tradeOrderPayList = new List<TradeOrderPay> { new TradeOrderPay { payment = 128.50m, payType = 1 } },
                otherPaymentFees = new List<OtherPaymentFee> { new OtherPaymentFee { expenseFee = 5m, expenseItemName = "运费" } }
            };
            Assert.True((await OmsTradeFullinfogetCustomizedManager.Create(db.ConnectionString, trade)).success);
            Assert.Equal(2L, db.Scalar("select count(*) from JY_GoodsDetailInfo where TradeId='100200300'"));
            Assert.Equal(128.5m, db.Scalar("select Payment from JY_TradeOrderPayInfo where TradeId='100200300' and TradePayId=1"));
            Assert.Equal("运费", db.Scalar("select ExpenseItemName from JY_OtherPaymentFeesInfo where TradeId='100200300' and TradeOtherPayId=1"));
            Assert.Equal("杭州", db.Scalar("select [Address] from JY_TradeInfo"));

            // Saving the same tradeId again updates the order row and replaces its child rows
            // rather than adding to them, so each count is one.
            trade.goodsDetail.RemoveAt(1);
            trade.payment = 99m;
            Assert.True((await OmsTradeFullinfogetCustomizedManager.Create(db.ConnectionString, trade)).success);
            Assert.Equal(1L, db.Scalar("select count(*) from JY_TradeInfo"));
            Assert.Equal(99m, db.Scalar("select Payment from JY_TradeInfo"));
            Assert.Equal("G1", db.Scalar("select GoodsNo from JY_GoodsDetailInfo"));
            Assert.Equal(1L, db.Scalar("select count(*) from JY_GoodsDetailInfo"));
            Assert.Equal(1L, db.Scalar("select count(*) from JY_TradeOrderPayInfo"));

            // A resave whose later goods line cannot be written leaves the order as it was.
            trade.payment = 50m;
            // Unlike G1 and G2, this line carries no subTradeId; after the failed save the payment
            // is still 99 and the child counts are unchanged.
            trade.goodsDetail.Add(new GoodsDetail { goodsNo = "G3" });
            Assert.False((await OmsTradeFullinfogetCustomizedManager.Create(db.ConnectionString, trade)).success);
            Assert.Equal(99m, db.Scalar("select Payment from JY_TradeInfo"));
            Assert.Equal(1L, db.Scalar("select count(*) from JY_GoodsDetailInfo"));
            Assert.Equal(1L, db.Scalar("select count(*) from JY_TradeOrderPayInfo"));
        }
    }
}
