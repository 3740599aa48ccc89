/*
 * Plain data shapes for sales channels: a channel category, the paging content sent with
 * erp.sales.get, the data node of its answer, and one flat channel record of ids, codes, names,
 * contacts and address parts. The types hold no logic. The answer's list is filled with channel
 * records, and each record carries its category only as the cateId and cateName values.
 */
using System.Collections.Generic;

namespace JackyunService.Entity.BasicInfo
{
    /// <summary>
    /// A sales channel category; the two times are millisecond timestamps.
    /// </summary>
    public class SalesChannelCategory
    {
        public int CateId { get; set; }
        public string CateCode { get; set; }
        public string CateName { get; set; }
        public int ParentCateId { get; set; }
        public int OrderIndex { get; set; }
        public int IsDelete { get; set; }
        public int IsLeaf { get; set; }
        /// <summary>
        /// Kept as long because a count of milliseconds passes the int maximum of 2,147,483,647
        /// after about 24.8 days.
        /// </summary>
        public long GmtCreate { get; set; }
        public long GmtModified { get; set; }
    }
}

namespace JackyunService.Entity.SalesChannel
{
    /// <summary>
    /// The business content of erp.sales.get.
    /// </summary>
    public class SalesGetRequestBizData
    {
        public int pageSize { get; set; }
        public int pageIndex { get; set; }
    }

    /// <summary>
    /// The data node of erp.sales.get's answer.
    /// </summary>
    public class SalesGetResponseBizData
    {
        /// <summary>
        /// Starts as an empty list, so code that reads an answer whose data node never sets it can
        /// loop over it without a null check.
        /// </summary>
        public List<SalesChannelInfo> salesChannelInfo { get; set; } = new List<SalesChannelInfo>();
    }

    /// <summary>
    /// One sales channel, as saved into JY_SalesChannelInfo.
    /// </summary>
    public class SalesChannelInfo
    {
        public long channelId { get; set; }
        /// <summary>
        /// cateId and groupId are nullable, unlike the other numeric ids, so a channel without a
        /// category or group can hold null rather than a made-up 0.
        /// </summary>
        public int? cateId { get; set; }
        public string cateName { get; set; }
        public string channelCode { get; set; }
        public long channelDepartId { get; set; }
        public string channelDepartName { get; set; }
        public string channelName { get; set; }
        /// <summary>
        /// channelType and chargeType are bytes, so they can only hold values from 0 to 255.
        /// </summary>
        public byte channelType { get; set; }
        public byte chargeType { get; set; }
        public int cityId { get; set; }
        public string cityName { get; set; }
        public string companyCode { get; set; }
        public long companyId { get; set; }
        public string companyName { get; set; }
        public int countryId { get; set; }
        public string countryName { get; set; }
        public string departCode { get; set; }
        public string email { get; set; }
        public long? groupId { get; set; }
        public string linkMan { get; set; }
        public string linkTel { get; set; }
        public string memo { get; set; }
        public string officeAddress { get; set; }
        public string onlinePlatTypeCode { get; set; }
        public string onlinePlatTypeName { get; set; }
        public string postcode { get; set; }
        public int provinceId { get; set; }
        public string provinceName { get; set; }
        public int streetId { get; set; }
        public string streetName { get; set; }
        public int townId { get; set; }
        public string townName { get; set; }
        public string warehouseCode { get; set; }
        public string warehouseName { get; set; }
    }
}
