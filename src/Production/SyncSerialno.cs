/*
 * Pushes traced serial codes for manufacturing work orders of one site, year and month to Jackyun.
 * Exec first pages through the work order list through ManufacturingManager and keeps only orders
 * not yet flagged as synced. For each such order, sync rebuilds its code range from the quantity
 * and last trace code, looks up the ERP product code through ErpMappingManager, writes the codes
 * through SerialnoManager, and then flags the order as synced. Per-order results are gathered into
 * one response message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using JackyunService.Entity;
using JackyunService.Entity.Manufacturing;
using DF.Open.SDKService;

namespace JackyunService.Business.Production
{
    /// <summary>
    /// 将Modbus采集的唯一码写入吉客云
    /// 
    /// 流程：
    /// 1，获取采集过但未同步的制造工单列表
    /// 2，按产品型号ID
    ///    获取规格表中对应的产品型号编码
    /// 3，调用开放接口写入唯一码
    /// </summary>
    public class SyncSerialno
    {
        public async Task<AsyncResponse> Exec(
        string site, ushort year, byte month,
        JackyunOpenClientService cli, string appkey, string appsecret, string token
        ){
            // Starts as success and turns false if any order fails, but the loop still goes on to
            // the remaining orders.
            AsyncResponse rsp = new AsyncResponse(true);

            // 1.获取采集过但未同步的制造工单列表
            AsyncResponse woRet = await retrieveWorkOrder(site, year, month);
            // A listing failure aborts the run before any order is written.
            if (!woRet.success)
            {
                rsp.success = false;
                rsp.msg = woRet.msg;
                return rsp;
            }
            List<WorkOrder> wos = (List<WorkOrder>) woRet.entity;
            foreach (WorkOrder wo in wos)
            {
                // retrieveWorkOrder already filters on SyncErp, so this check passes every order
                // it returns.
                if (!wo.SyncErp)
                { 
                    var ret = await sync(site, cli, appkey, appsecret, token, wo);
                    if (! ret.success)
                    {
                        rsp.success = false;
                        // Each line of msg is one order's result, separated by CRLF.
                        rsp.msg += "同步制造工单" + wo.ManufacturingId + "失败-" + ret.msg + "\r\n";
                    }
                    else{
                        rsp.msg += "同步制造工单" + wo.ManufacturingId + "成功\r\n";
                    } 
                }
            }
            return rsp;
        }

        /// <summary>
        /// 根据生成数量与最后一个编码，生成下一个制造工单内的编码范围
        /// </summary>
        /// <param name="qty"></param>
        /// <param name="lastCode"></param>
        /// <returns></returns>
        private List<string> generateSequentialCodes(int qty, string lastCode)
        {
            // 参数验证
            if (string.IsNullOrEmpty(lastCode) || lastCode.Length != 8)
            {
                throw new ArgumentException("最后一个编号必须为8位数字字符串");
            }

            // Only the parsed value is used from here on; the eight-character check above fixes
            // the output width.
            if (!int.TryParse(lastCode, out int lastNum))
            {
                throw new ArgumentException("最后一个编号必须为纯数字");
            }

            if (qty <= 0)
            {
                throw new ArgumentException("生成数量必须大于0");
            }

            // 计算起始编号
            int startNum = lastNum - qty + 1;

            // 检查是否溢出
            if (startNum < 0)
            {
                throw new ArgumentException($"生成的编号超出范围，起始编号不能为负数");
            }

            // 生成序列
            return Enumerable.Range(startNum, qty)
                .Select(num => num.ToString("D8")) // 补足8位，前面补0
                .ToList();
        }


        /// <summary>
        /// 获得指定年月的待同步工单记录(SyncErp=false)
        /// </summary>
        private async Task<AsyncResponse> retrieveWorkOrder(string site, ushort year, byte month){
            // Stays false unless every page loads, so a partial list is never returned.
            AsyncResponse rsp = new AsyncResponse(false);

            // 分页循环拉取制造工单列表，拼接其entity.collection
            uint size = 10;             // 当前页条数(offset+size<=列表总条数)
            List<WorkOrder> orders = new List<WorkOrder>();
            uint offset = 0;            // 当前页起始下标(间隔size)
            var retCollection = new List<WorkOrder>();  // 原始entity.collection
            uint listTotal = 0;         // 制造工单总数(即列表总条数)
            do
            {
                // listTotal is 0 until the first page arrives. With RowCount 23 and size 10,
                // offsets 0, 10 and 20 are fetched, and the loop stops when offset reaches 30.
                if (listTotal > 0 && offset >= listTotal)
                    break;

                AsyncResponse ret = await ManufacturingManager.RetrieveList(site, year, month, offset, size);
                if(!ret.success){
                    rsp.msg = $"获取制造工单列表(年{year},月{month},退{offset},宽{size})出错-{ret.msg}";
                    return rsp;
                }

                var retEntity = (WorkOrders)ret.entity;
                // RowCount is read again on every page, so the stop condition follows the latest
                // total.
                listTotal = retEntity.RowCount;
                retCollection = retEntity.Collection;
                if (retCollection.Count > 0)
                {
                    orders.AddRange(retCollection);
                }

                offset += size;
            } while (retCollection.Count > 0);
            rsp.success = true;
            // The SyncErp filter runs after every page is loaded, so offsets count all orders,
            // synced or not.
            rsp.entity = orders.Where(o => o.SyncErp.Equals(false)).ToList();
            return rsp;
        }

        private async Task<AsyncResponse> sync(
        string site, JackyunOpenClientService clientService, string appkey, string appsecret, string token, WorkOrder wo
        ){
            AsyncResponse rsp = new AsyncResponse(false);
            AsyncResponse ret = new AsyncResponse(false);

            // 1.构造唯一码集合
            List<string> codes;
            try
            {
                codes = generateSequentialCodes(wo.Quantity, wo.LastTraceCode);
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "构造唯一码集合出错：" + ex.Message;
                return rsp;
            }

            // 2.按产品型号ID，获取规格表中对应的产品型号编码
            string skuCode = "";        // 产品编码
            // Every write uses this fixed spec name; only skuCode comes from the mapping.
            string skuName = "默认规格";  // 规格名称
            ret = await ErpMappingManager.RetrieveSpecItemById(site, wo.ProductSpecificationId);
            if (!ret.success)
            {
                rsp.msg = $"按产品型号ID获取对应的“ERP映射的产品型号信息”(号{wo.ProductSpecificationId})出错-{ret.msg}";
                return rsp;
            }
            // The mapping entity arrives as a JObject and is converted to read its ErpCode.
            skuCode = ((JObject)ret.entity).ToObject<ErpMappingSpecItem>().ErpCode;

            // 3.吉客云-入库单-同步入库打印唯一码接口
            string msg = string.Empty;
            // This call is synchronous and reports its error text through msg.
            if (! SerialnoManager.Add(clientService, appkey, appsecret, token, skuCode, skuName, codes, ref msg))
            {
                rsp.msg = "写入吉客云出错-" + msg;
                return rsp;
            }

            // 4.保存结果
            ret = await ManufacturingManager.SyncComplete(site, wo.ManufacturingId);
            if (! ret.success)
            {
                rsp.msg = "打标记表示同步完成(制造工单号=" + wo.ManufacturingId + ")出错-" + ret.msg;            
                return rsp;                
            }
            rsp.success = true;

            return rsp;
        }
    }
}
