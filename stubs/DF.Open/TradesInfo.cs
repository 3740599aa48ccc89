// Stand-in for the ERP platform's C# SDK: the business content and the answer of
// oms.trade.fullinfoget (a sales order with its goods lines, payments and other fees, the last
// under the answer's name "expense", the name the library asks its fields by).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DF.Open.SDKData.Data.Bizdata.order.ordertradefullinfogetcustomized
{
    public class OrderTradeFullInfoGetCustomizedRequestBizData
    {
        public byte hasTotal { get; set; }
        public int pageSize { get; set; }
        public int pageIndex { get; set; }
        public byte isTableSwitch { get; set; }
        public string fields { get; set; }
        public string startCreated { get; set; }
        public string endCreated { get; set; }
        public string startModified { get; set; }
        public string endModified { get; set; }
    }

    public class TradesInfo
    {
        public string tradeId { get; set; }
        public string abnormalDescription { get; set; }
        public string accountName { get; set; }
        public DateTime? activationTime { get; set; }
        public string address { get; set; }
        public string appendMemo { get; set; }
        public string auditor { get; set; }
        public DateTime? auditTime { get; set; }
        public int? blackList { get; set; }
        public string buyerMemo { get; set; }
        public string buyerOpenUid { get; set; }
        public string chargeCurrency { get; set; }
        public string chargeCurrencyCode { get; set; }
        public decimal? chargeExchangeRate { get; set; }
        public decimal? checkTotal { get; set; }
        public string city { get; set; }
        public string cityCode { get; set; }
        public string companyName { get; set; }
        public DateTime? completeTime { get; set; }
        public DateTime? confirmTime { get; set; }
        public DateTime? consignTime { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
        public decimal? couponFee { get; set; }
        public string customerAccount { get; set; }
        public string customerCode { get; set; }
        public decimal? customerDiscount { get; set; }
        public string customerGradeName { get; set; }
        public string customerName { get; set; }
        public decimal? customerPayment { get; set; }
        public decimal? customerPostFee { get; set; }
        public string customerTags { get; set; }
        public string customerTypeName { get; set; }
        public string departName { get; set; }
        public decimal? discountFee { get; set; }
        public string district { get; set; }
        public decimal? estimateVolume { get; set; }
        public decimal? estimateWeight { get; set; }
        public decimal? finalPayment { get; set; }
        public DateTime? finalPaytime { get; set; }
        public decimal? firstPayment { get; set; }
        public DateTime? firstPaytime { get; set; }
        public string freezeReason { get; set; }
        public DateTime? gmtCreate { get; set; }
        public DateTime? gmtModified { get; set; }
        public string goodslist { get; set; }
        public int? goodsTypeCount { get; set; }
        public decimal? grossProfit { get; set; }
        public string identityCardName { get; set; }
        public string identityCardNo { get; set; }
        public string invoiceCode { get; set; }
        public string invoiceNo { get; set; }
        public byte? invoiceStatus { get; set; }
        public byte? invoiceType { get; set; }
        public byte? isBillCheck { get; set; }
        public byte? isDelete { get; set; }
        public byte? isTableSwitch { get; set; }
        public DateTime? lastShipTime { get; set; }
        public string localCurrencyCode { get; set; }
        public decimal? localExchangeRate { get; set; }
        public decimal? localPayment { get; set; }
        public string logisticName { get; set; }
        public byte? logisticType { get; set; }
        public string mainPostid { get; set; }
        public string mobile { get; set; }
        public DateTime? notifyPickTime { get; set; }
        public string onlineTradeNo { get; set; }
        public string orderNo { get; set; }
        public decimal? otherFee { get; set; }
        public decimal? packageWeight { get; set; }
        public string payerAddress { get; set; }
        public string payerBankAccount { get; set; }
        public string payerBankName { get; set; }
        public string payerName { get; set; }
        public string payerPhone { get; set; }
        public string payerRegno { get; set; }
        public decimal? payment { get; set; }
        public string payNo { get; set; }
        public byte? payStatus { get; set; }
        public DateTime? payTime { get; set; }
        public byte? payType { get; set; }
        public string phone { get; set; }
        public DateTime? platCompleteTime { get; set; }
        public decimal? postFee { get; set; }
        public string preTypedetail { get; set; }
        public string qq { get; set; }
        public decimal? receivedPostFee { get; set; }
        public decimal? receivedTotal { get; set; }
        public string receiverName { get; set; }
        public string register { get; set; }
        public string reviewer { get; set; }
        public DateTime? reviewTime { get; set; }
        public string seller { get; set; }
        public string sellerMemo { get; set; }
        public DateTime? settleAuditTime { get; set; }
        public string shopCode { get; set; }
        public string shopId { get; set; }
        public string shopName { get; set; }
        public DateTime? signingTime { get; set; }
        public string specialReminding { get; set; }
        public string state { get; set; }
        public string stockoutNo { get; set; }
        public decimal? taxFee { get; set; }
        public decimal? totalFee { get; set; }
        public string town { get; set; }
        public decimal? tradeCount { get; set; }
        public byte? tradeFrom { get; set; }
        public string tradeNo { get; set; }
        public DateTime? tradeOrderRefundTime { get; set; }
        public int? tradeStatus { get; set; }
        public DateTime? tradeTime { get; set; }
        public byte? tradeType { get; set; }
        public string warehouseCode { get; set; }
        public string warehouseName { get; set; }
        public string zip { get; set; }
        public List<GoodsDetail> goodsDetail { get; set; } = new List<GoodsDetail>();
        public List<TradeOrderPay> tradeOrderPayList { get; set; } = new List<TradeOrderPay>();
        [JsonProperty("expense")]
        public List<OtherPaymentFee> otherPaymentFees { get; set; } = new List<OtherPaymentFee>();
    }

    public class GoodsDetail
    {
        public string subTradeId { get; set; }
        public decimal? actualSendCount { get; set; }
        public string barcode { get; set; }
        public string batchNo { get; set; }
        public string brandName { get; set; }
        public string cateName { get; set; }
        public decimal? cost { get; set; }
        public decimal? customerPrice { get; set; }
        public string customerSubtradeNo { get; set; }
        public decimal? customerTotal { get; set; }
        public string customerTradeNo { get; set; }
        public decimal? discountFee { get; set; }
        public string discountName { get; set; }
        public int? discountPoint { get; set; }
        public decimal? discountTotal { get; set; }
        public decimal? divideSellTotal { get; set; }
        public decimal? estimateGoodsVolume { get; set; }
        public decimal? estimateWeight { get; set; }
        public DateTime? expirationDate { get; set; }
        public long? goodsId { get; set; }
        public string goodsMemo { get; set; }
        public string goodsName { get; set; }
        public string goodsNo { get; set; }
        public decimal? goodsPlatDiscountFee { get; set; }
        public string goodsTags { get; set; }
        public long? id { get; set; }
        public byte? isFit { get; set; }
        public byte? isGift { get; set; }
        public byte? isPlatGift { get; set; }
        public byte? isPresell { get; set; }
        public byte? isSerialGoods { get; set; }
        public string outerId { get; set; }
        public string platAuthorId { get; set; }
        public string platAuthorName { get; set; }
        public string platCode { get; set; }
        public string platGoodsId { get; set; }
        public DateTime? productionDate { get; set; }
        public decimal? sellCount { get; set; }
        public decimal? sellPrice { get; set; }
        public decimal? sellTotal { get; set; }
        public decimal? sendCount { get; set; }
        public decimal? shareFavourableAfterFee { get; set; }
        public decimal? shareFavourableFee { get; set; }
        public decimal? shareOrderDiscountFee { get; set; }
        public decimal? shareOrderPlatDiscountFee { get; set; }
        public string sourceSubtradeNo { get; set; }
        public string sourceTradeNo { get; set; }
        public long? specId { get; set; }
        public string specName { get; set; }
        public decimal? taxFee { get; set; }
        public string tradeGoodsName { get; set; }
        public string tradeGoodsNo { get; set; }
        public string tradeGoodsSpec { get; set; }
        public string tradeGoodsUnit { get; set; }
        public string unit { get; set; }
    }

    public class TradeOrderPay
    {
        public string accountName { get; set; }
        public string barcodePayNo { get; set; }
        public string chargeAccount { get; set; }
        public string chargeCurrency { get; set; }
        public string chargeCurrencyCode { get; set; }
        public decimal? chargeExchangeRate { get; set; }
        public byte? chargeType { get; set; }
        public decimal? payment { get; set; }
        public string payNo { get; set; }
        public byte? payType { get; set; }
        public string payTypeExplain { get; set; }
    }

    public class OtherPaymentFee
    {
        public decimal? expenseFee { get; set; }
        public string expenseItemName { get; set; }
    }
}
