/*
 * Pulls sales orders with their goods lines, payments and other receivable fees from the Jackyun
 * open API page by page, and writes each order into SQL Server. Request builds the query and calls
 * the API for page 0. It reads the total count from that first response, requests the remaining
 * pages, and passes every page's trades to _save, which hands them one at a time to Create. Create
 * upserts the order header in JY_TradeInfo, clears that order's rows in the three child tables and
 * inserts the current child rows, all in one transaction per order. No state is kept between
 * calls, and each order opens its own connection, so orders committed before a failure stay
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using JackyunService.Entity;
using DF.Open.SDKData.Data.Bizdata.order.ordertradefullinfogetcustomized;
using DF.Open.SDKService;
using DF.Open.SDKService.core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tudao.Core.Db.MsSqlServer;
using Tudao.Core.General.Text;

namespace JackyunService.Business.Trade
{
    /// <summary>
    /// The class has no fields, so every call works only with its arguments and locals. Request is
    /// the batch entry point. Create is public as well and can store one already parsed trade with
    /// the same replace-the-children behaviour.
    /// </summary>
    public class OmsTradeFullinfogetCustomizedManager
    {
        /// <summary>
        /// 销售单保存
        /// </summary>
        /// <param name="connstr"></param>
        /// <param name="trades"></param>
        /// <returns></returns>
        private static async Task<AsyncResponse> _save(string connstr, List<TradesInfo> trades)
        {
            // Saves one page of trades in list order and stops at the first one that Create
            // rejects. Each Create commits its own transaction, so trades before the failing one
            // remain in the database, while the failing one and all after it are not written.
            // Running again over the same window rewrites the earlier ones as updates, because
            // Create matches on TradeId.
            AsyncResponse ar = new AsyncResponse(false);
            // An empty list succeeds without touching the database and without this method setting
            // a message. Request relies on this when a later page comes back empty.
            if (trades.Count == 0)
            {
                ar.success = true;
                return ar;
            }
            // The log line starts with a millisecond timestamp, then the first trade's number and
            // the batch size. For a page of 50 whose first tradeNo is T100 it reads
            // "写入T100等50个对象". Indexing trades[0] is possible only because the empty case returned
            // above.
            ar.msg = $"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")}]写入{trades[0].tradeNo}等{trades.Count}个对象";
            foreach (var t in trades)
            {
                // Trades are awaited one after another, never in parallel, and each call opens and
                // disposes its own connection.
                var dr = await Create(connstr, t);
                if (!dr.success)
                {
                    // On failure the database message and the whole trade serialized as JSON are
                    // appended, so the log shows the exact input that was refused. The success
                    // flag stays false.
                    ar.msg += $"失败-{dr.msg}\r\n{JsonConvert.SerializeObject(t)}";
                    return ar;
                }
            }
            ar.success = true;
            return ar;
        }

        /// <summary>
        /// 销售单保存
        /// </summary>
        /// <param name="connstr"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static async Task<DbResponse> Create(string connstr, TradesInfo t)
        {
            // rsp is what Create returns. dr only carries the result of each command run below,
            // and its message is copied into rsp when that command fails.
            DbResponse rsp = new DbResponse(false);
            // A null trade is refused before any connection is opened. For a non-null trade,
            // goodsDetail, tradeOrderPayList and otherPaymentFees have their Count read directly
            // further down, so those lists must be non-null.
            if (t == null)
            {
                rsp.msg = "参数有误";
                return rsp;
            }
            // sql collects the command text one line per Add and hands it over through Detail. It
            // and the parameters list are reused for every command this method runs, and both are
            // cleared before each child row.
            Strings sql = new Strings();
            DbResponse dr = new DbResponse(false);
            List<SqlParameter> parameters = new List<SqlParameter>();
            using (var conn = new SqlConnection(connstr))
            {
                await conn.CloseAsync();
                // The connection has to be open before BeginTransaction is called on the next
                // line. It is disposed when the using block ends, whether through Commit or an
                // early return.
                await conn.OpenAsync();
                // The header, the clearing of the child tables and the new child rows are one
                // transaction: a return before the commit below rolls all of them back.
                using SqlTransaction tran = conn.BeginTransaction();
                #region 参数
                // TradeId ties the header to all three child tables and is passed as it is,
                // without the empty-string fallback the optional text fields get. Text values
                // below use ?? "" so a missing field is stored as an empty string. Numbers, flags
                // and times go to ConvertToParameter unchanged. Each parameter name must match a
                // placeholder in the SQL text built after this region.
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeId, "@TradeId", SqlDbType.VarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.abnormalDescription ?? "", "@AbnormalDescription", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.accountName ?? "", "@AccountName", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.activationTime, "@ActivationTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.address ?? "", "@Address", SqlDbType.NVarChar, 300));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.appendMemo ?? "", "@AppendMemo", SqlDbType.NVarChar, 500));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.auditor ?? "", "@Auditor", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.auditTime, "@AuditTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.blackList, "@BlackList", SqlDbType.Int));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.buyerMemo ?? "", "@BuyerMemo", SqlDbType.NVarChar, 500));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.buyerOpenUid ?? "", "@BuyerOpenUid", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.chargeCurrency ?? "", "@ChargeCurrency", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.chargeCurrencyCode ?? "", "@ChargeCurrencyCode", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.chargeExchangeRate, "@ChargeExchangeRate", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.checkTotal, "@CheckTotal", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.city ?? "", "@City", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.cityCode ?? "", "@CityCode", SqlDbType.NVarChar, 30));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.companyName ?? "", "@CompanyName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.completeTime, "@CompleteTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.confirmTime, "@ConfirmTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.consignTime, "@ConsignTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.country ?? "", "@Country", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.countryCode ?? "", "@CountryCode", SqlDbType.NVarChar, 30));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.couponFee, "@CouponFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerAccount ?? "", "@CustomerAccount", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerCode ?? "", "@CustomerCode", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerDiscount, "@CustomerDiscount", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerGradeName ?? "", "@CustomerGradeName", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerName ?? "", "@CustomerName", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerPayment, "@CustomerPayment", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerPostFee, "@CustomerPostFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerTags ?? "", "@CustomerTags", SqlDbType.NVarChar, 255));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.customerTypeName ?? "", "@CustomerTypeName", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.departName ?? "", "@DepartName", SqlDbType.NVarChar, 255));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.discountFee, "@DiscountFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.district ?? "", "@District", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.estimateVolume, "@EstimateVolume", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.estimateWeight, "@EstimateWeight", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.finalPayment, "@FinalPayment", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.finalPaytime, "@FinalPaytime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.firstPayment, "@FirstPayment", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.firstPaytime, "@FirstPaytime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.freezeReason ?? "", "@FreezeReason", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.gmtCreate, "@GmtCreate", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.gmtModified, "@GmtModified", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.goodslist ?? "", "@Goodslist", SqlDbType.NVarChar, 200));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.goodsTypeCount, "@GoodsTypeCount", SqlDbType.Int));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.grossProfit, "@GrossProfit", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.identityCardName ?? "", "@identityCardName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.identityCardNo ?? "", "@identityCardNo", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.invoiceCode ?? "", "@InvoiceCode", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.invoiceNo ?? "", "@InvoiceNo", SqlDbType.NVarChar, 20));
                // Status, type and flag fields are declared TinyInt, whose SQL Server range is 0
                // to 255. TradeStatus and BlackList are declared Int instead.
                parameters.Add(DbBaseAsync.ConvertToParameter(t.invoiceStatus, "@InvoiceStatus", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.invoiceType, "@InvoiceType", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.isBillCheck, "@IsBillCheck", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.isDelete, "@IsDelete", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.isTableSwitch, "@IsTableSwitch", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.lastShipTime, "@LastShipTime", SqlDbType.DateTime));
                // LocalCurrencyCode is the only VarChar of size 3 here, sized for a three-letter
                // currency code such as CNY.
                parameters.Add(DbBaseAsync.ConvertToParameter(t.localCurrencyCode ?? "", "@LocalCurrencyCode", SqlDbType.VarChar, 3));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.localExchangeRate, "@localExchangeRate", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.localPayment, "@LocalPayment", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.logisticName ?? "", "@LogisticName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.logisticType, "@LogisticType", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.mainPostid ?? "", "@MainPostid", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.mobile ?? "", "@Mobile", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.notifyPickTime, "@NotifyPickTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.onlineTradeNo ?? "", "@OnlineTradeNo", SqlDbType.NVarChar, 500));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.orderNo ?? "", "@OrderNo", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.otherFee, "@OtherFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.packageWeight, "@PackageWeight", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerAddress ?? "", "@PayerAddress", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerBankAccount ?? "", "@PayerBankAccount", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerBankName ?? "", "@PayerBankName", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerName ?? "", "@PayerName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerPhone ?? "", "@PayerPhone", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payerRegno ?? "", "@PayerRegno", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payment, "@Payment", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payNo ?? "", "@PayNo", SqlDbType.NVarChar, 400));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payStatus, "@PayStatus", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payTime, "@PayTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.payType, "@PayType", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.phone ?? "", "@Phone", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.platCompleteTime, "@PlatCompleteTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.postFee, "@PostFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.preTypedetail ?? "", "@PreTypedetail", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.qq ?? "", "@Qq", SqlDbType.NVarChar, 500));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.receivedPostFee, "@ReceivedPostFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.receivedTotal, "@ReceivedTotal", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.receiverName ?? "", "@ReceiverName", SqlDbType.NVarChar, 100));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.register ?? "", "@Register", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.reviewer ?? "", "@Reviewer", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.reviewTime, "@ReviewTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.seller ?? "", "@Seller", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.sellerMemo ?? "", "@SellerMemo", SqlDbType.NVarChar, 500));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.settleAuditTime, "@SettleAuditTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.shopCode ?? "", "@ShopCode", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.shopId ?? "", "@ShopId", SqlDbType.NVarChar, 20));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.shopName ?? "", "@ShopName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.signingTime, "@SigningTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.specialReminding ?? "", "@SpecialReminding", SqlDbType.NVarChar, 255));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.state ?? "", "@State", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.stockoutNo ?? "", "@StockoutNo", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.taxFee, "@TaxFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.totalFee, "@TotalFee", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.town ?? "", "@Town", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeCount, "@TradeCount", SqlDbType.Decimal));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeFrom, "@TradeFrom", SqlDbType.TinyInt));
                // tradeNo is also what _save puts in its log line for the first trade of a page.
                // It is stored as a column but is not the key; matching is done on TradeId.
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeNo ?? "", "@TradeNo", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeOrderRefundTime, "@TradeOrderRefundTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeStatus, "@TradeStatus", SqlDbType.Int));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeTime, "@TradeTime", SqlDbType.DateTime));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeType, "@TradeType", SqlDbType.TinyInt));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.warehouseCode ?? "", "@WarehouseCode", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.warehouseName ?? "", "@WarehouseName", SqlDbType.NVarChar, 50));
                parameters.Add(DbBaseAsync.ConvertToParameter(t.zip ?? "", "@Zip", SqlDbType.NVarChar, 10));
                #endregion
                // One batch performs an upsert keyed on TradeId. If a header row exists, every
                // column except TradeId is overwritten from this trade; otherwise a new row is
                // inserted. A column added to JY_TradeInfo needs a parameter above, a SET line
                // here, and a matching entry in both the INSERT column list and its VALUES list.
                sql.Add("if exists (select * from JY_TradeInfo where TradeId=@TradeId)");
                sql.Add("begin");
                sql.Add("\tUPDATE JY_TradeInfo");
                sql.Add("\tSET AbnormalDescription = @AbnormalDescription");
                sql.Add("\t\t,AccountName = @AccountName");
                sql.Add("\t\t,ActivationTime = @ActivationTime");
                // Address and State are bracketed in both the UPDATE and the INSERT so the server
                // reads them as plain column identifiers. Keep the brackets if these lines are
                // rewritten.
                sql.Add("\t\t,[Address] = @Address");
                sql.Add("\t\t,AppendMemo = @AppendMemo");
                sql.Add("\t\t,Auditor = @Auditor");
                sql.Add("\t\t,AuditTime = @AuditTime");
                sql.Add("\t\t,BlackList = @BlackList");
                sql.Add("\t\t,BuyerMemo = @BuyerMemo");
                sql.Add("\t\t,BuyerOpenUid = @BuyerOpenUid");
                sql.Add("\t\t,ChargeCurrency = @ChargeCurrency");
                sql.Add("\t\t,ChargeCurrencyCode = @ChargeCurrencyCode");
                sql.Add("\t\t,ChargeExchangeRate = @ChargeExchangeRate");
                sql.Add("\t\t,CheckTotal = @CheckTotal");
                sql.Add("\t\t,City = @City");
                sql.Add("\t\t,CityCode = @CityCode");
                sql.Add("\t\t,CompanyName = @CompanyName");
                sql.Add("\t\t,CompleteTime = @CompleteTime");
                sql.Add("\t\t,ConfirmTime = @ConfirmTime");
                sql.Add("\t\t,ConsignTime = @ConsignTime");
                sql.Add("\t\t,Country = @Country");
                sql.Add("\t\t,CountryCode = @CountryCode");
                sql.Add("\t\t,CouponFee = @CouponFee");
                sql.Add("\t\t,CustomerAccount = @CustomerAccount");
                sql.Add("\t\t,CustomerCode = @CustomerCode");
                sql.Add("\t\t,CustomerDiscount = @CustomerDiscount");
                sql.Add("\t\t,CustomerGradeName = @CustomerGradeName");
                sql.Add("\t\t,CustomerName = @CustomerName");
                sql.Add("\t\t,CustomerPayment = @CustomerPayment");
                sql.Add("\t\t,CustomerPostFee = @CustomerPostFee");
                sql.Add("\t\t,CustomerTags = @CustomerTags");
                sql.Add("\t\t,CustomerTypeName = @CustomerTypeName");
                sql.Add("\t\t,DepartName = @DepartName");
                sql.Add("\t\t,DiscountFee = @DiscountFee");
                sql.Add("\t\t,District = @District");
                sql.Add("\t\t,EstimateVolume = @EstimateVolume");
                sql.Add("\t\t,EstimateWeight = @EstimateWeight");
                sql.Add("\t\t,FinalPayment = @FinalPayment");
                sql.Add("\t\t,FinalPaytime = @FinalPaytime");
                sql.Add("\t\t,FirstPayment = @FirstPayment");
                sql.Add("\t\t,FirstPaytime = @FirstPaytime");
                sql.Add("\t\t,FreezeReason = @FreezeReason");
                sql.Add("\t\t,GmtCreate = @GmtCreate");
                sql.Add("\t\t,GmtModified = @GmtModified");
                sql.Add("\t\t,Goodslist = @Goodslist");
                sql.Add("\t\t,GoodsTypeCount = @GoodsTypeCount");
                sql.Add("\t\t,GrossProfit = @GrossProfit");
                sql.Add("\t\t,identityCardName = @identityCardName");
                sql.Add("\t\t,identityCardNo = @identityCardNo");
                sql.Add("\t\t,InvoiceCode = @InvoiceCode");
                sql.Add("\t\t,InvoiceNo = @InvoiceNo");
                sql.Add("\t\t,InvoiceStatus = @InvoiceStatus");
                sql.Add("\t\t,InvoiceType = @InvoiceType");
                sql.Add("\t\t,IsBillCheck = @IsBillCheck");
                sql.Add("\t\t,IsDelete = @IsDelete");
                sql.Add("\t\t,IsTableSwitch = @IsTableSwitch");
                sql.Add("\t\t,LastShipTime = @LastShipTime");
                sql.Add("\t\t,LocalCurrencyCode = @LocalCurrencyCode");
                sql.Add("\t\t,localExchangeRate = @localExchangeRate");
                sql.Add("\t\t,LocalPayment = @LocalPayment");
                sql.Add("\t\t,LogisticName = @LogisticName");
                sql.Add("\t\t,LogisticType = @LogisticType");
                sql.Add("\t\t,MainPostid = @MainPostid");
                sql.Add("\t\t,Mobile = @Mobile");
                sql.Add("\t\t,NotifyPickTime = @NotifyPickTime");
                sql.Add("\t\t,OnlineTradeNo = @OnlineTradeNo");
                sql.Add("\t\t,OrderNo = @OrderNo");
                sql.Add("\t\t,OtherFee = @OtherFee");
                sql.Add("\t\t,PackageWeight = @PackageWeight");
                sql.Add("\t\t,PayerAddress = @PayerAddress");
                sql.Add("\t\t,PayerBankAccount = @PayerBankAccount");
                sql.Add("\t\t,PayerBankName = @PayerBankName");
                sql.Add("\t\t,PayerName = @PayerName");
                sql.Add("\t\t,PayerPhone = @PayerPhone");
                sql.Add("\t\t,PayerRegno = @PayerRegno");
                sql.Add("\t\t,Payment = @Payment");
                sql.Add("\t\t,PayNo = @PayNo");
                sql.Add("\t\t,PayStatus = @PayStatus");
                sql.Add("\t\t,PayTime = @PayTime");
                sql.Add("\t\t,PayType = @PayType");
                sql.Add("\t\t,Phone = @Phone");
                sql.Add("\t\t,PlatCompleteTime = @PlatCompleteTime");
                sql.Add("\t\t,PostFee = @PostFee");
                sql.Add("\t\t,PreTypedetail = @PreTypedetail");
                sql.Add("\t\t,Qq = @Qq");
                sql.Add("\t\t,ReceivedPostFee = @ReceivedPostFee");
                sql.Add("\t\t,ReceivedTotal = @ReceivedTotal");
                sql.Add("\t\t,ReceiverName = @ReceiverName");
                sql.Add("\t\t,Register = @Register");
                sql.Add("\t\t,Reviewer = @Reviewer");
                sql.Add("\t\t,ReviewTime = @ReviewTime");
                sql.Add("\t\t,Seller = @Seller");
                sql.Add("\t\t,SellerMemo = @SellerMemo");
                sql.Add("\t\t,SettleAuditTime = @SettleAuditTime");
                sql.Add("\t\t,ShopCode = @ShopCode");
                sql.Add("\t\t,ShopId = @ShopId");
                sql.Add("\t\t,ShopName = @ShopName");
                sql.Add("\t\t,SigningTime = @SigningTime");
                sql.Add("\t\t,SpecialReminding = @SpecialReminding");
                sql.Add("\t\t,[State] = @State");
                sql.Add("\t\t,StockoutNo = @StockoutNo");
                sql.Add("\t\t,TaxFee = @TaxFee");
                sql.Add("\t\t,TotalFee = @TotalFee");
                sql.Add("\t\t,Town = @Town");
                sql.Add("\t\t,TradeCount = @TradeCount");
                sql.Add("\t\t,TradeFrom = @TradeFrom");
                sql.Add("\t\t,TradeNo = @TradeNo");
                sql.Add("\t\t,TradeOrderRefundTime = @TradeOrderRefundTime");
                sql.Add("\t\t,TradeStatus = @TradeStatus");
                sql.Add("\t\t,TradeTime = @TradeTime");
                sql.Add("\t\t,TradeType = @TradeType");
                sql.Add("\t\t,WarehouseCode = @WarehouseCode");
                sql.Add("\t\t,WarehouseName = @WarehouseName");
                sql.Add("\t\t,Zip = @Zip");
                // The UPDATE is limited to the one row with this TradeId, the same row the exists
                // test found, so other orders are untouched.
                sql.Add("\twhere TradeId=@TradeId");
                sql.Add("end");
                sql.Add("else begin");
                // The column list and the VALUES list are written in the same order, with TradeId
                // first. A shift in either list would put values into the wrong columns, and it
                // raises no error whenever the types happen to convert.
                sql.Add("\tINSERT INTO JY_TradeInfo");
                sql.Add("\t(TradeId");
                sql.Add("\t,AbnormalDescription");
                sql.Add("\t,AccountName");
                sql.Add("\t,ActivationTime");
                sql.Add("\t,[Address]");
                sql.Add("\t,AppendMemo");
                sql.Add("\t,Auditor");
                sql.Add("\t,AuditTime");
                sql.Add("\t,BlackList");
                sql.Add("\t,BuyerMemo");
                sql.Add("\t,BuyerOpenUid");
                sql.Add("\t,ChargeCurrency");
                sql.Add("\t,ChargeCurrencyCode");
                sql.Add("\t,ChargeExchangeRate");
                sql.Add("\t,CheckTotal");
                sql.Add("\t,City");
                sql.Add("\t,CityCode");
                sql.Add("\t,CompanyName");
                sql.Add("\t,CompleteTime");
                sql.Add("\t,ConfirmTime");
                sql.Add("\t,ConsignTime");
                sql.Add("\t,Country");
                sql.Add("\t,CountryCode");
                sql.Add("\t,CouponFee");
                sql.Add("\t,CustomerAccount");
                sql.Add("\t,CustomerCode");
                sql.Add("\t,CustomerDiscount");
                sql.Add("\t,CustomerGradeName");
                sql.Add("\t,CustomerName");
                sql.Add("\t,CustomerPayment");
                sql.Add("\t,CustomerPostFee");
                sql.Add("\t,CustomerTags");
                sql.Add("\t,CustomerTypeName");
                sql.Add("\t,DepartName");
                sql.Add("\t,DiscountFee");
                sql.Add("\t,District");
                sql.Add("\t,EstimateVolume");
                sql.Add("\t,EstimateWeight");
                sql.Add("\t,FinalPayment");
                sql.Add("\t,FinalPaytime");
                sql.Add("\t,FirstPayment");
                sql.Add("\t,FirstPaytime");
                sql.Add("\t,FreezeReason");
                sql.Add("\t,GmtCreate");
                sql.Add("\t,GmtModified");
                sql.Add("\t,Goodslist");
                sql.Add("\t,GoodsTypeCount");
                sql.Add("\t,GrossProfit");
                sql.Add("\t,identityCardName");
                sql.Add("\t,identityCardNo");
                sql.Add("\t,InvoiceCode");
                sql.Add("\t,InvoiceNo");
                sql.Add("\t,InvoiceStatus");
                sql.Add("\t,InvoiceType");
                sql.Add("\t,IsBillCheck");
                sql.Add("\t,IsDelete");
                sql.Add("\t,IsTableSwitch");
                sql.Add("\t,LastShipTime");
                sql.Add("\t,LocalCurrencyCode");
                sql.Add("\t,localExchangeRate");
                sql.Add("\t,LocalPayment");
                sql.Add("\t,LogisticName");
                sql.Add("\t,LogisticType");
                sql.Add("\t,MainPostid");
                sql.Add("\t,Mobile");
                sql.Add("\t,NotifyPickTime");
                sql.Add("\t,OnlineTradeNo");
                sql.Add("\t,OrderNo");
                sql.Add("\t,OtherFee");
                sql.Add("\t,PackageWeight");
                sql.Add("\t,PayerAddress");
                sql.Add("\t,PayerBankAccount");
                sql.Add("\t,PayerBankName");
                sql.Add("\t,PayerName");
                sql.Add("\t,PayerPhone");
                sql.Add("\t,PayerRegno");
                sql.Add("\t,Payment");
                sql.Add("\t,PayNo");
                sql.Add("\t,PayStatus");
                sql.Add("\t,PayTime");
                sql.Add("\t,PayType");
                sql.Add("\t,Phone");
                sql.Add("\t,PlatCompleteTime");
                sql.Add("\t,PostFee");
                sql.Add("\t,PreTypedetail");
                sql.Add("\t,Qq");
                sql.Add("\t,ReceivedPostFee");
                sql.Add("\t,ReceivedTotal");
                sql.Add("\t,ReceiverName");
                sql.Add("\t,Register");
                sql.Add("\t,Reviewer");
                sql.Add("\t,ReviewTime");
                sql.Add("\t,Seller");
                sql.Add("\t,SellerMemo");
                sql.Add("\t,SettleAuditTime");
                sql.Add("\t,ShopCode");
                sql.Add("\t,ShopId");
                sql.Add("\t,ShopName");
                sql.Add("\t,SigningTime");
                sql.Add("\t,SpecialReminding");
                sql.Add("\t,[State]");
                sql.Add("\t,StockoutNo");
                sql.Add("\t,TaxFee");
                sql.Add("\t,TotalFee");
                sql.Add("\t,Town");
                sql.Add("\t,TradeCount");
                sql.Add("\t,TradeFrom");
                sql.Add("\t,TradeNo");
                sql.Add("\t,TradeOrderRefundTime");
                sql.Add("\t,TradeStatus");
                sql.Add("\t,TradeTime");
                sql.Add("\t,TradeType");
                sql.Add("\t,WarehouseCode");
                sql.Add("\t,WarehouseName");
                sql.Add("\t,Zip");
                sql.Add(")");
                sql.Add("\tVALUES");
                sql.Add("\t(@TradeId");
                sql.Add("\t,@AbnormalDescription");
                sql.Add("\t,@AccountName");
                sql.Add("\t,@ActivationTime");
                sql.Add("\t,@Address");
                sql.Add("\t,@AppendMemo");
                sql.Add("\t,@Auditor");
                sql.Add("\t,@AuditTime");
                sql.Add("\t,@BlackList");
                sql.Add("\t,@BuyerMemo");
                sql.Add("\t,@BuyerOpenUid");
                sql.Add("\t,@ChargeCurrency");
                sql.Add("\t,@ChargeCurrencyCode");
                sql.Add("\t,@ChargeExchangeRate");
                sql.Add("\t,@CheckTotal");
                sql.Add("\t,@City");
                sql.Add("\t,@CityCode");
                sql.Add("\t,@CompanyName");
                sql.Add("\t,@CompleteTime");
                sql.Add("\t,@ConfirmTime");
                sql.Add("\t,@ConsignTime");
                sql.Add("\t,@Country");
                sql.Add("\t,@CountryCode");
                sql.Add("\t,@CouponFee");
                sql.Add("\t,@CustomerAccount");
                sql.Add("\t,@CustomerCode");
                sql.Add("\t,@CustomerDiscount");
                sql.Add("\t,@CustomerGradeName");
                sql.Add("\t,@CustomerName");
                sql.Add("\t,@CustomerPayment");
                sql.Add("\t,@CustomerPostFee");
                sql.Add("\t,@CustomerTags");
                sql.Add("\t,@CustomerTypeName");
                sql.Add("\t,@DepartName");
                sql.Add("\t,@DiscountFee");
                sql.Add("\t,@District");
                sql.Add("\t,@EstimateVolume");
                sql.Add("\t,@EstimateWeight");
                sql.Add("\t,@FinalPayment");
                sql.Add("\t,@FinalPaytime");
                sql.Add("\t,@FirstPayment");
                sql.Add("\t,@FirstPaytime");
                sql.Add("\t,@FreezeReason");
                sql.Add("\t,@GmtCreate");
                sql.Add("\t,@GmtModified");
                sql.Add("\t,@Goodslist");
                sql.Add("\t,@GoodsTypeCount");
                sql.Add("\t,@GrossProfit");
                sql.Add("\t,@identityCardName");
                sql.Add("\t,@identityCardNo");
                sql.Add("\t,@InvoiceCode");
                sql.Add("\t,@InvoiceNo");
                sql.Add("\t,@InvoiceStatus");
                sql.Add("\t,@InvoiceType");
                sql.Add("\t,@IsBillCheck");
                sql.Add("\t,@IsDelete");
                sql.Add("\t,@IsTableSwitch");
                sql.Add("\t,@LastShipTime");
                sql.Add("\t,@LocalCurrencyCode");
                sql.Add("\t,@localExchangeRate");
                sql.Add("\t,@LocalPayment");
                sql.Add("\t,@LogisticName");
                sql.Add("\t,@LogisticType");
                sql.Add("\t,@MainPostid");
                sql.Add("\t,@Mobile");
                sql.Add("\t,@NotifyPickTime");
                sql.Add("\t,@OnlineTradeNo");
                sql.Add("\t,@OrderNo");
                sql.Add("\t,@OtherFee");
                sql.Add("\t,@PackageWeight");
                sql.Add("\t,@PayerAddress");
                sql.Add("\t,@PayerBankAccount");
                sql.Add("\t,@PayerBankName");
                sql.Add("\t,@PayerName");
                sql.Add("\t,@PayerPhone");
                sql.Add("\t,@PayerRegno");
                sql.Add("\t,@Payment");
                sql.Add("\t,@PayNo");
                sql.Add("\t,@PayStatus");
                sql.Add("\t,@PayTime");
                sql.Add("\t,@PayType");
                sql.Add("\t,@Phone");
                sql.Add("\t,@PlatCompleteTime");
                sql.Add("\t,@PostFee");
                sql.Add("\t,@PreTypedetail");
                sql.Add("\t,@Qq");
                sql.Add("\t,@ReceivedPostFee");
                sql.Add("\t,@ReceivedTotal");
                sql.Add("\t,@ReceiverName");
                sql.Add("\t,@Register");
                sql.Add("\t,@Reviewer");
                sql.Add("\t,@ReviewTime");
                sql.Add("\t,@Seller");
                sql.Add("\t,@SellerMemo");
                sql.Add("\t,@SettleAuditTime");
                sql.Add("\t,@ShopCode");
                sql.Add("\t,@ShopId");
                sql.Add("\t,@ShopName");
                sql.Add("\t,@SigningTime");
                sql.Add("\t,@SpecialReminding");
                sql.Add("\t,@State");
                sql.Add("\t,@StockoutNo");
                sql.Add("\t,@TaxFee");
                sql.Add("\t,@TotalFee");
                sql.Add("\t,@Town");
                sql.Add("\t,@TradeCount");
                sql.Add("\t,@TradeFrom");
                sql.Add("\t,@TradeNo");
                sql.Add("\t,@TradeOrderRefundTime");
                sql.Add("\t,@TradeStatus");
                sql.Add("\t,@TradeTime");
                sql.Add("\t,@TradeType");
                sql.Add("\t,@WarehouseCode");
                sql.Add("\t,@WarehouseName");
                sql.Add("\t,@Zip");
                sql.Add("\t)");
                sql.Add("end");
                // After the header, all existing child rows for this TradeId are deleted in the
                // same batch, so every save replaces the goods lines, payments and other fees with
                // exactly what this trade carries. A trade whose child list is empty therefore
                // ends up with no rows in that table, and lines dropped at the source do not
                // linger here.
                sql.Add("delete from JY_GoodsDetailInfo where TradeId=@TradeId");
                sql.Add("delete from JY_TradeOrderPayInfo where TradeId=@TradeId");
                sql.Add("delete from JY_OtherPaymentFeesInfo where TradeId=@TradeId");
                // The header upsert and the three deletes run as one command inside tran. Every
                // child insert below passes the same tran, since SqlClient requires commands on a
                // connection with a pending local transaction to be enlisted in it.
                dr = await DbWriterAsync.Begin(conn, parameters, sql.Detail, tran);
                if (!dr.success)
                {
                    // The header failure has its own tag, separate from the goods, payment and fee
                    // tags below, so the message shows which stage stopped the save.
                    rsp.msg = $"写入销售单主体出错-{dr.msg}";
                    return rsp;
                }
                //详情
                if (t.goodsDetail.Count > 0)
                {
                    // Each goods line is written with its own INSERT command, so a trade with N
                    // lines costs N round trips after the header batch, all inside the one
                    // transaction.
                    for (int i = 0; i < t.goodsDetail.Count; i++)
                    {
                        // Clearing both builders keeps the previous command's parameters and text
                        // out of this one. Without it the INSERT text would repeat and parameter
                        // names such as @TradeId would be added twice.
                        parameters.Clear();
                        sql.Clear();
                        #region 参数
                        var e = t.goodsDetail[i];
                        // Each line takes the parent's tradeId rather than a value of its own, so
                        // all lines link to the header row written above. SubTradeId, Id, GoodsId
                        // and SpecId are copied from the line unchanged, the last three declared
                        // BigInt.
                        parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeId, "@TradeId", SqlDbType.VarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.subTradeId, "@SubTradeId", SqlDbType.VarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.actualSendCount, "@ActualSendCount", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.barcode ?? "", "@Barcode", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.batchNo ?? "", "@BatchNo", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.brandName ?? "", "@BrandName", SqlDbType.NVarChar, 100));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.cateName ?? "", "@CateName", SqlDbType.NVarChar, 100));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.cost, "@Cost", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.customerPrice, "@CustomerPrice", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.customerSubtradeNo ?? "", "@CustomerSubtradeNo", SqlDbType.NVarChar, 200));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.customerTotal, "@CustomerTotal", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.customerTradeNo ?? "", "@CustomerTradeNo", SqlDbType.NVarChar, 200));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.discountFee, "@DiscountFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.discountName ?? "", "@DiscountName", SqlDbType.NVarChar, 200));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.discountPoint, "@DiscountPoint", SqlDbType.Int));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.discountTotal, "@DiscountTotal", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.divideSellTotal, "@DivideSellTotal", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.estimateGoodsVolume, "@EstimateGoodsVolume", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.estimateWeight, "@EstimateWeight", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.expirationDate, "@ExpirationDate", SqlDbType.DateTime));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsId, "@GoodsId", SqlDbType.BigInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsMemo ?? "", "@GoodsMemo", SqlDbType.NVarChar, 100));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsName ?? "", "@GoodsName", SqlDbType.NVarChar, 100));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsNo ?? "", "@GoodsNo", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsPlatDiscountFee, "@GoodsPlatDiscountFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.goodsTags ?? "", "@GoodsTags", SqlDbType.NVarChar, 1000));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.id, "@Id", SqlDbType.BigInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.isFit, "@IsFit", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.isGift, "@IsGift", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.isPlatGift, "@IsPlatGift", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.isPresell, "@IsPresell", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.isSerialGoods, "@IsSerialGoods", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.outerId ?? "", "@OuterId", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.platAuthorId ?? "", "@PlatAuthorId", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.platAuthorName ?? "", "@PlatAuthorName", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.platCode ?? "", "@PlatCode", SqlDbType.NVarChar, 10));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.platGoodsId ?? "", "@PlatGoodsId", SqlDbType.NVarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.productionDate, "@ProductionDate", SqlDbType.DateTime));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sellCount, "@SellCount", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sellPrice, "@SellPrice", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sellTotal, "@SellTotal", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sendCount, "@SendCount", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.shareFavourableAfterFee, "@ShareFavourableAfterFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.shareFavourableFee, "@ShareFavourableFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.shareOrderDiscountFee, "@ShareOrderDiscountFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.shareOrderPlatDiscountFee, "@ShareOrderPlatDiscountFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sourceSubtradeNo ?? "", "@SourceSubtradeNo", SqlDbType.NVarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.sourceTradeNo ?? "", "@SourceTradeNo", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.specId, "@SpecId", SqlDbType.BigInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.specName ?? "", "@SpecName", SqlDbType.NVarChar, 255));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.taxFee, "@TaxFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.tradeGoodsName ?? "", "@TradeGoodsName", SqlDbType.NVarChar, 200));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.tradeGoodsNo ?? "", "@TradeGoodsNo", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.tradeGoodsSpec ?? "", "@TradeGoodsSpec", SqlDbType.NVarChar, 200));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.tradeGoodsUnit ?? "", "@TradeGoodsUnit", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(e.unit ?? "", "@Unit", SqlDbType.NVarChar, 10));
                        #endregion
                        // The goods column list, the VALUES list and the parameter region follow
                        // the same order. Keep all three in step when adding a goods column.
                        sql.Add("INSERT INTO JY_GoodsDetailInfo");
                        sql.Add("(TradeId");
                        sql.Add(",SubTradeId");
                        sql.Add(",ActualSendCount");
                        sql.Add(",Barcode");
                        sql.Add(",BatchNo");
                        sql.Add(",BrandName");
                        sql.Add(",CateName");
                        sql.Add(",Cost");
                        sql.Add(",CustomerPrice");
                        sql.Add(",CustomerSubtradeNo");
                        sql.Add(",CustomerTotal");
                        sql.Add(",CustomerTradeNo");
                        sql.Add(",DiscountFee");
                        sql.Add(",DiscountName");
                        sql.Add(",DiscountPoint");
                        sql.Add(",DiscountTotal");
                        sql.Add(",DivideSellTotal");
                        sql.Add(",EstimateGoodsVolume");
                        sql.Add(",EstimateWeight");
                        sql.Add(",ExpirationDate");
                        sql.Add(",GoodsId");
                        sql.Add(",GoodsMemo");
                        sql.Add(",GoodsName");
                        sql.Add(",GoodsNo");
                        sql.Add(",GoodsPlatDiscountFee");
                        sql.Add(",GoodsTags");
                        sql.Add(",Id");
                        sql.Add(",IsFit");
                        sql.Add(",IsGift");
                        sql.Add(",IsPlatGift");
                        sql.Add(",IsPresell");
                        sql.Add(",IsSerialGoods");
                        sql.Add(",OuterId");
                        sql.Add(",PlatAuthorId");
                        sql.Add(",PlatAuthorName");
                        sql.Add(",PlatCode");
                        sql.Add(",PlatGoodsId");
                        sql.Add(",ProductionDate");
                        sql.Add(",SellCount");
                        sql.Add(",SellPrice");
                        sql.Add(",SellTotal");
                        sql.Add(",SendCount");
                        sql.Add(",ShareFavourableAfterFee");
                        sql.Add(",ShareFavourableFee");
                        sql.Add(",ShareOrderDiscountFee");
                        sql.Add(",ShareOrderPlatDiscountFee");
                        sql.Add(",SourceSubtradeNo");
                        sql.Add(",SourceTradeNo");
                        sql.Add(",SpecId");
                        sql.Add(",SpecName");
                        sql.Add(",TaxFee");
                        sql.Add(",TradeGoodsName");
                        sql.Add(",TradeGoodsNo");
                        sql.Add(",TradeGoodsSpec");
                        sql.Add(",TradeGoodsUnit");
                        sql.Add(",Unit)");
                        sql.Add("VALUES(@TradeId");
                        sql.Add(",@SubTradeId");
                        sql.Add(",@ActualSendCount");
                        sql.Add(",@Barcode");
                        sql.Add(",@BatchNo");
                        sql.Add(",@BrandName");
                        sql.Add(",@CateName");
                        sql.Add(",@Cost");
                        sql.Add(",@CustomerPrice");
                        sql.Add(",@CustomerSubtradeNo");
                        sql.Add(",@CustomerTotal");
                        sql.Add(",@CustomerTradeNo");
                        sql.Add(",@DiscountFee");
                        sql.Add(",@DiscountName");
                        sql.Add(",@DiscountPoint");
                        sql.Add(",@DiscountTotal");
                        sql.Add(",@DivideSellTotal");
                        sql.Add(",@EstimateGoodsVolume");
                        sql.Add(",@EstimateWeight");
                        sql.Add(",@ExpirationDate");
                        sql.Add(",@GoodsId");
                        sql.Add(",@GoodsMemo");
                        sql.Add(",@GoodsName");
                        sql.Add(",@GoodsNo");
                        sql.Add(",@GoodsPlatDiscountFee");
                        sql.Add(",@GoodsTags");
                        sql.Add(",@Id");
                        sql.Add(",@IsFit");
                        sql.Add(",@IsGift");
                        sql.Add(",@IsPlatGift");
                        sql.Add(",@IsPresell");
                        sql.Add(",@IsSerialGoods");
                        sql.Add(",@OuterId");
                        sql.Add(",@PlatAuthorId");
                        sql.Add(",@PlatAuthorName");
                        sql.Add(",@PlatCode");
                        sql.Add(",@PlatGoodsId");
                        sql.Add(",@ProductionDate");
                        sql.Add(",@SellCount");
                        sql.Add(",@SellPrice");
                        sql.Add(",@SellTotal");
                        sql.Add(",@SendCount");
                        sql.Add(",@ShareFavourableAfterFee");
                        sql.Add(",@ShareFavourableFee");
                        sql.Add(",@ShareOrderDiscountFee");
                        sql.Add(",@ShareOrderPlatDiscountFee");
                        sql.Add(",@SourceSubtradeNo");
                        sql.Add(",@SourceTradeNo");
                        sql.Add(",@SpecId");
                        sql.Add(",@SpecName");
                        sql.Add(",@TaxFee");
                        sql.Add(",@TradeGoodsName");
                        sql.Add(",@TradeGoodsNo");
                        sql.Add(",@TradeGoodsSpec");
                        sql.Add(",@TradeGoodsUnit");
                        sql.Add(",@Unit");
                        sql.Add(")");
                        // Runs this single line's insert in the same transaction as the header and
                        // the deletes, reusing the connection opened for the trade.
                        dr = await DbWriterAsync.Begin(conn, parameters, sql.Detail, tran);
                        if (!dr.success)
                        {
                            // A failure on any goods line returns at once, and the transaction
                            // rolls back the header and the lines written in this call.
                            rsp.msg = $"写入货物明细出错-{dr.msg}";
                            return rsp;
                        }
                    }
                }
                //付款
                if (t.tradeOrderPayList.Count > 0)
                {
                    // Payments are inserted one row per command, in list order, after all goods
                    // lines have succeeded.
                    for (int i = 0; i < t.tradeOrderPayList.Count; i++)
                    {
                        parameters.Clear();
                        sql.Clear();
                        #region 参数
                        var pay = t.tradeOrderPayList[i];
                        parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeId, "@TradeId", SqlDbType.VarChar, 20));
                        // TradePayId is the payment's position in tradeOrderPayList counted from
                        // 1, so three payments get 1, 2 and 3. The payment rows for this TradeId
                        // were deleted earlier in the transaction, so the numbering restarts on
                        // every save without meeting rows from an earlier one. The value is
                        // declared TinyInt, whose range ends at 255.
                        parameters.Add(DbBaseAsync.ConvertToParameter(i + 1, "@TradePayId", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.accountName ?? "", "@AccountName", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.barcodePayNo ?? "", "@BarcodePayNo", SqlDbType.NVarChar, 50));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.chargeAccount ?? "", "@ChargeAccount", SqlDbType.NVarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.chargeCurrency ?? "", "@ChargeCurrency", SqlDbType.NVarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.chargeCurrencyCode ?? "", "@ChargeCurrencyCode", SqlDbType.NVarChar, 20));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.chargeExchangeRate, "@ChargeExchangeRate", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.chargeType, "@ChargeType", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.payment, "@Payment", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.payNo ?? "", "@PayNo", SqlDbType.NVarChar, 400));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.payType, "@PayType", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(pay.payTypeExplain ?? "", "@PayTypeExplain", SqlDbType.NVarChar, 50));
                        #endregion
                        // A payment row stores the list entry's fields plus the generated
                        // TradePayId. No field of the payment itself is used to tell two payments
                        // of one trade apart.
                        sql.Add("INSERT INTO JY_TradeOrderPayInfo");
                        sql.Add("(TradeId");
                        sql.Add(",TradePayId");
                        sql.Add(",AccountName");
                        sql.Add(",BarcodePayNo");
                        sql.Add(",ChargeAccount");
                        sql.Add(",ChargeCurrency");
                        sql.Add(",ChargeCurrencyCode");
                        sql.Add(",ChargeExchangeRate");
                        sql.Add(",ChargeType");
                        sql.Add(",Payment");
                        sql.Add(",PayNo");
                        sql.Add(",PayType");
                        sql.Add(",PayTypeExplain)");
                        sql.Add("VALUES");
                        sql.Add("(@TradeId");
                        sql.Add(",@TradePayId");
                        sql.Add(",@AccountName");
                        sql.Add(",@BarcodePayNo");
                        sql.Add(",@ChargeAccount");
                        sql.Add(",@ChargeCurrency");
                        sql.Add(",@ChargeCurrencyCode");
                        sql.Add(",@ChargeExchangeRate");
                        sql.Add(",@ChargeType");
                        sql.Add(",@Payment");
                        sql.Add(",@PayNo");
                        sql.Add(",@PayType");
                        sql.Add(",@PayTypeExplain");
                        sql.Add(")");
                        dr = await DbWriterAsync.Begin(conn, parameters, sql.Detail, tran);
                        if (!dr.success)
                        {
                            // This tag lets the log tell a payment failure apart from a goods line
                            // or fee failure of the same trade.
                            rsp.msg = $"写入订单支付详情出错-{dr.msg}";
                            return rsp;
                        }
                    }
                }
                //其他应收
                if (t.otherPaymentFees.Count > 0)
                {
                    // Other receivable fees are written last, one row per command, only after
                    // every goods line and payment has been inserted.
                    for (int i = 0; i < t.otherPaymentFees.Count; i++)
                    {
                        parameters.Clear();
                        sql.Clear();
                        #region 参数
                        var fee = t.otherPaymentFees[i];
                        parameters.Add(DbBaseAsync.ConvertToParameter(t.tradeId, "@TradeId", SqlDbType.VarChar, 20));
                        // TradeOtherPayId numbers the fees by list position from 1, in the same
                        // way as TradePayId for payments, and is likewise declared TinyInt.
                        parameters.Add(DbBaseAsync.ConvertToParameter(i + 1, "@TradeOtherPayId", SqlDbType.TinyInt));
                        parameters.Add(DbBaseAsync.ConvertToParameter(fee.expenseFee, "@ExpenseFee", SqlDbType.Decimal));
                        parameters.Add(DbBaseAsync.ConvertToParameter(fee.expenseItemName ?? "", "@ExpenseItemName", SqlDbType.NVarChar, 50));
                        #endregion
                        sql.Add("INSERT INTO JY_OtherPaymentFeesInfo");
                        sql.Add("(TradeId");
                        sql.Add(",TradeOtherPayId");
                        sql.Add(",ExpenseFee");
                        sql.Add(",ExpenseItemName)");
                        sql.Add("VALUES");
                        sql.Add("(@TradeId");
                        sql.Add(",@TradeOtherPayId");
                        sql.Add(",@ExpenseFee");
                        sql.Add(",@ExpenseItemName");
                        sql.Add(")");
                        dr = await DbWriterAsync.Begin(conn, parameters, sql.Detail, tran);
                        if (!dr.success)
                        {
                            rsp.msg = $"写入其他应收出错-{dr.msg}";
                            return rsp;
                        }
                    }
                }
                // Commit is reached only after the header batch and every child insert have
                // succeeded, so the header and all its child rows become visible together.
                tran.Commit();
            }
            // Success is set only after the commit and after the connection has been disposed. Any
            // exception thrown inside the block propagates to the caller instead of producing a
            // failed response.
            rsp.success = true;
            return rsp;
        }

        /// <summary>
        /// 获取销售单
        /// </summary>
        /// <param name="clientService"></param>
        /// <param name="appkey"></param>
        /// <param name="appsecret"></param>
        /// <param name="token"></param>
        /// <param name="connstr"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageSize"></param>
        /// <param name="isTableSwitch">是否同步历史订单:1-否;2-是</param>
        /// <returns></returns>
        public async static Task<AsyncResponse> Request(JackyunOpenClientService clientService, string appkey, string appsecret, string token, string connstr
            , DateTime startTime, DateTime endTime, int pageSize = 50, byte isTableSwitch = 1)
        {
            // ar.entity ends as the total count reported by the first page, not the number of
            // trades written, and ar.msg collects each page's save log. Any failure returns at
            // once with msg replaced by the error text. Pages saved before the failure stay in the
            // database, but their log lines are dropped from the response.
            AsyncResponse ar = new AsyncResponse(false);
            // method, version and hasTotal are the same for every page request. Between requests
            // only pageIndex inside reqData changes.
            string method = "oms.trade.fullinfoget";
            byte hasTotal = 1;
            string version = "v1.0";
            // These are the field names the API is asked to return, joined into one
            // comma-separated string below; dotted names such as goodsDetail.cost select fields of
            // nested lists. By default Newtonsoft skips JSON properties with no matching member.
            // So a name listed here reaches the database only if TradesInfo has that member and
            // Create passes it on as a parameter.
            var fields = new List<string>() {"abnormalDescription","accountName","activationTime","address","appendMemo","auditor","auditTime",
                "billDate","blackList","buyerMemo","buyerOpenUid","chargeCurrency","chargeCurrencyCode","chargeExchangeRate","checkTotal",
                "city","cityCode","companyName","completeTime","confirmTime","consignTime","country","countryCode","couponFee","customerAccount",
                "customerCode","customerDiscount","customerGradeName","customerName","customerPayment","customerPostFee","customerTags",
                "customerTypeName","departName","discountFee","district","estimateVolume","estimateWeight","expense.expenseFee",
                "expense.expenseItemName","finalPayment","finalPaytime","firstPayment","firstPaytime","freezeReason",
                "gmtCreate","gmtModified","goodsDetail.actualSendCount","goodsDetail.batchNo","goodsDetail.barcode","goodsDetail.brandName",
                "goodsDetail.cateName","goodsDetail.cost","goodsDetail.customerPrice","goodsDetail.customerSubtradeNo","goodsDetail.customerTotal","goodsDetail.customerTradeNo",
                "goodsDetail.discountFee","goodsDetail.discountName","goodsDetail.discountPoint","goodsDetail.discountTotal","goodsDetail.divideSellTotal","goodsDetail.estimateGoodsVolume",
                "goodsDetail.estimateWeight","goodsDetail.expirationDate","goodsDetail.goodsId","goodsDetail.goodsName","goodsDetail.goodsMemo",
                "goodsDetail.goodsNo","goodsDetail.goodsPlatDiscountFee","goodsDetail.goodsTags","goodsDetail.id","goodsDetail.isFit","goodsDetail.isGift",
                "goodsDetail.isPlatGift","goodsDetail.isPresell","goodsDetail.isSerialGoods","goodsDetail.outerId","goodsDetail.platAuthorId","goodsDetail.platAuthorName",
                "goodsDetail.platCode","goodsDetail.platGoodsId","goodsDetail.productionDate","goodsDetail.sellCount","goodsDetail.sellPrice","goodsDetail.sellTotal",
                "goodsDetail.sendCount","goodsDetail.shareFavourableAfterFee","goodsDetail.shareFavourableFee","goodsDetail.shareOrderDiscountFee",
                "goodsDetail.shareOrderPlatDiscountFee","goodsDetail.specId","goodsDetail.specName","goodsDetail.sourceSubtradeNo","goodsDetail.sourceTradeNo",
                "goodsDetail.subTradeId","goodsDetail.taxFee","goodsDetail.tradeGoodsNo","goodsDetail.tradeGoodsName","goodsDetail.tradeGoodsSpec","goodsDetail.tradeGoodsUnit",
                "goodsDetail.unit","goodslist","goodsPlatDiscountFee","goodsTypeCount","grossProfit","identityCardName","identityCardNo","invoiceCode",
                "invoiceNo","invoiceStatus","invoiceType","isBillCheck","isDelete","isTableSwitch","lastShipTime","localCurrencyCode","localExchangeRate",
                "localPayment","logisticName","logisticType","mainPostid","mobile","notifyPickTime","onlineTradeNo","orderNo","otherFee","packageWeight",
                "payerAddress","payerBankAccount","payerBankName","payerName","payerPhone","payerRegno","payment","payNo","payStatus","payTime","payType",
                "phone","pickUpCode","platCompleteTime","postFee","preTypedetail","qq","receivedPostFee","receivedTotal","receiverName","register","reviewer",
                "reviewTime","seller","sellerMemo","settleAuditTime","shopId","shopCode","shopName","signingTime","specialReminding","state","stockoutNo",
                "taxFee","totalFee","town","tradeCount","tradeFrom","tradeNo",
                "tradeOrderPayList.accountName","tradeOrderPayList.barcodePayNo","tradeOrderPayList.chargeAccount","tradeOrderPayList.chargeCurrency",
                "tradeOrderPayList.chargeCurrencyCode","tradeOrderPayList.chargeExchangeRate","tradeOrderPayList.chargeType","tradeOrderPayList.payment",
                "tradeOrderPayList.payNo","tradeOrderPayList.payType","tradeOrderPayList.payTypeExplain","tradeOrderRefundTime","tradeStatus","tradeTime","tradeType","warehouseCode","warehouseName","zip"
            };
            // pageIndex starts at 0 for the first request. The same reqData object is serialized
            // again for each later page after its pageIndex is changed.
            var reqData = new OrderTradeFullInfoGetCustomizedRequestBizData()
            {
                hasTotal = hasTotal,
                pageSize = pageSize,
                pageIndex = 0,
                isTableSwitch = isTableSwitch,
                fields = string.Join(',', fields)
            };

            // isTableSwitch 2 filters by creation time, and any other value filters by
            // modification time; only the chosen pair is set. Times are formatted to whole
            // seconds, so 10:15:30.900 is sent as 10:15:30.
            if (isTableSwitch == 2)//同步历史订单
            {
                reqData.startCreated = startTime.ToString("yyyy-MM-dd HH:mm:ss");
                reqData.endCreated = endTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                reqData.startModified = startTime.ToString("yyyy-MM-dd HH:mm:ss");
                reqData.endModified = endTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // call reports failure through its bool result and fills req and rsp through ref. On
            // failure the request text in req, not the response, goes into the message.
            string req = string.Empty;
            string rsp = string.Empty;
            //第一页
            if (!clientService.call(appkey, appsecret, method, version, token, JsonUtils.ToJson(reqData), ref req, ref rsp))
            {
                ar.msg = $"调用吉客云接口触发异常-{req}";
                return ar;
            }
            JObject jrsp;
            try
            {
                // A body that is not a JSON object fails here. On this first page the raw body is
                // appended to the message so the unexpected response can be seen.
                jrsp = JObject.Parse(rsp);
            }
            catch (Exception ex)
            {
                ar.msg = $"解析响应发生异常-{ex.Message}\r\n{rsp}";
                return ar;
            }
            // A response counts as successful only when code is present and its text equals "200"
            // exactly. When subCode or msg is absent, it appears as empty text in the interpolated
            // message.
            if (!jrsp.ContainsKey("code") || !jrsp["code"].ToString().Equals("200"))
            {
                ar.msg = $"调用吉客云接口报错: 返回码-{jrsp["code"]}, 子级错误码-{jrsp["subCode"]}, 错误消息-{jrsp["msg"]}";
                return ar;
            }
            // The total comes from the first page alone and fixes how many further pages are
            // requested. Records that appear in or leave the window while paging do not change it.
            var totalCount = jrsp["result"]["data"]["totalResults"].ToString();
            if (string.IsNullOrWhiteSpace(totalCount))
            {
                ar.msg = "总行数获取失败";
                return ar;
            }
            // The text must parse as an int, so a non-numeric or out-of-range value fails the run
            // before anything is saved.
            if (!int.TryParse(totalCount, out int total))
            {
                ar.msg = "解析销售单总数失败";
                return ar;
            }
            // Zero matching trades is reported as success with entity 0 and no database work.
            if (total.Equals(0))
            {
                ar.success = true;
                ar.entity = 0;
                return ar;
            }
            List<TradesInfo> trades;
            try
            {
                // The trades array is bound to a list of TradesInfo by property name, and nested
                // lists fill the goods, payment and fee collections that Create writes.
                trades = JsonConvert.DeserializeObject<List<TradesInfo>>(jrsp["result"]["data"]["trades"].ToString());
            }
            catch (Exception ex)
            {
                // The raw trades JSON is added to the message so a record that does not fit
                // TradesInfo can be found.
                ar.msg = $"销售单集合解析发生异常-{ex.Message}\r\n{jrsp["result"]["data"]["trades"].ToString()}";
                return ar;
            }
            // On the first page a null or empty list is an error, because total is already known
            // to be above zero. Later pages accept an empty list.
            if (trades == null || trades.Count.Equals(0))
            {
                ar.msg = "销售单集合解析失败";
                return ar;
            }
            // _save stops at the first trade that fails. Its own message, with the timestamp line
            // and the refused trade's JSON, is wrapped into this run's error.
            var saveRsp = await _save(connstr, trades);
            if (!saveRsp.success)
            {
                ar.msg = $"保存销售单出错-{saveRsp.msg}";
                return ar;
            }
            // Each saved page appends its log line followed by a line break, so a full success
            // holds one line per page.
            ar.msg += $"{saveRsp.msg}\r\n";
            // If everything fits in the first page the run ends here. For example, total 50 with
            // pageSize 50 needs no second request.
            if (total <= pageSize)
            {
                ar.success = true;
                ar.entity = total;
                return ar;
            }
            //后续页
            for (int i = 1; i * pageSize < total; i++)
            {
                // The loop runs while i * pageSize is below total. With total 120 and pageSize 50
                // it requests page 1 (50 < 120) and page 2 (100 < 120), then stops at i = 3 (150),
                // so three pages are fetched counting page 0.
                reqData.pageIndex = i;
                // Both strings are reset before each page, so a failed call cannot report text
                // left over from the previous page.
                req = string.Empty;
                rsp = string.Empty;
                //第i页数据
                if (!clientService.call(appkey, appsecret, method, version, token, JsonUtils.ToJson(reqData), ref req, ref rsp))
                {
                    ar.msg = $"调用吉客云接口触发异常-{req}";
                    return ar;
                }
                try
                {
                    // Unlike the first page, a parse error here carries only the exception
                    // message, not the raw body.
                    jrsp = JObject.Parse(rsp);
                }
                catch (Exception ex)
                {
                    ar.msg = $"解析响应发生异常-{ex.Message}";
                    return ar;
                }
                // As on the first page, a missing code is treated as an error.
                if (!jrsp.ContainsKey("code") || !jrsp["code"].ToString().Equals("200"))
                {
                    ar.msg = $"调用吉客云接口报错--返回码-{jrsp["code"]}, 子级错误码-{jrsp["subCode"]}, 错误消息-{jrsp["msg"]}";
                    return ar;
                }
                try
                {
                    // Later pages are deserialized the same way, and totalResults is not read
                    // again, so the page count stays as fixed on page 0.
                    trades = JsonConvert.DeserializeObject<List<TradesInfo>>(jrsp["result"]["data"]["trades"].ToString());
                }
                catch (Exception ex)
                {
                    ar.msg = $"销售单集合解析发生异常-{ex.Message}";
                    return ar;
                }
                // Only null is refused here. An empty page passes to _save, which returns success
                // with nothing written.
                if (trades == null)
                {
                    ar.msg = "销售单集合解析失败";
                    return ar;
                }
                // Pages are saved strictly one after another. A failure on page i leaves pages 0
                // to i-1 committed, together with any trades of page i that came before the
                // failing one.
                saveRsp = await _save(connstr, trades);
                if (!saveRsp.success)
                {
                    ar.msg = $"保存销售单出错-{saveRsp.msg}";
                    return ar;
                }
                ar.msg += $"{saveRsp.msg}\r\n";
            }
            // entity reports the first page's total, which can differ from the number of trades
            // actually written if the later pages returned fewer.
            ar.success = true;
            ar.entity = total;
            return ar;
        }
    }
}
