using System;
using System.Collections.Generic;

namespace JackyunService.Entity.Manufacturing
{
    /// <summary>
    /// One page of work orders and the count of all that match.
    /// </summary>
    public class WorkOrders
    {
        public uint RowCount { get; set; }
        public List<WorkOrder> Collection { get; set; } = new List<WorkOrder>();
    }

    /// <summary>
    /// A work order of the production web site.
    /// </summary>
    public class WorkOrder
    {
        public string ManufacturingId { get; set; }
        public int Quantity { get; set; }
        public string LastTraceCode { get; set; }
        public Guid ProductSpecificationId { get; set; }
        public bool SyncErp { get; set; }
    }

    /// <summary>
    /// One unique code collected for a work order.
    /// </summary>
    public class ProductTracking
    {
        public string ManufacturingId { get; set; }
        public string TraceCode { get; set; }
    }

    /// <summary>
    /// The ERP model that a local spec maps to.
    /// </summary>
    public class ErpMappingSpecItem
    {
        public string ErpCode { get; set; }
    }
}

namespace JackyunService.Entity.Erp
{
    /// <summary>
    /// The business content of erp.serialno.add; serialNoList is comma-joined.
    /// </summary>
    public class SerialnoAddRequestBizData
    {
        public string goodsNo { get; set; }
        public string skuName { get; set; }
        public string serialNoList { get; set; }
    }

    /// <summary>
    /// The business content of erp.serialno.get; serialNos is comma-joined.
    /// </summary>
    public class SerialnoGetRequestBizData
    {
        public string serialNos { get; set; }
    }

    /// <summary>
    /// The data node of erp.serialno.get's answer, in the asked order.
    /// </summary>
    public class SerialnoGetResponseBizData
    {
        public List<SerialnoInfo> serialNoInfo { get; set; } = new List<SerialnoInfo>();
    }

    public class SerialnoInfo
    {
        public string serialNo { get; set; }
        public string goodsNo { get; set; }
        public string skuName { get; set; }
    }
}
