/*
 * Pulls sales channel records page by page from the remote erp.sales.get method and upserts them
 * into JY_SalesChannelInfo; a separate routine replaces the JY_SalesChannelCategory table from a
 * supplied array. Request first stores a collection record marked as in progress, then fetches
 * page 0 to learn the total row count, saves it, and fetches the remaining pages. Every exit after
 * the record is created, success or failure, goes through _updateTaskEnd so the record ends marked
 * done, and only the success paths set its result to success. Saving flows from _save into Create,
 * which writes each channel with its own exists-then-update-or-insert batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using DF.Open.SDKData;
using DF.Open.SDKService;
using DF.Open.SDKService.core;
using JackyunService.Business.System;
using JackyunService.Entity;
using JackyunService.Entity.BasicInfo;
using JackyunService.Entity.Core;
using JackyunService.Entity.SalesChannel;
using JackyunService.Entity.System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tudao.Core.Db.MsSqlServer;
using Tudao.Core.General.Text;

namespace JackyunService.Business.BasicInfo
{
    /// <summary>
    /// 销售渠道管理
    /// </summary>
    public class SalesChannelManager
    {
        /// <summary>
        /// Placeholder for time fields that have no real value yet: the condition window and the
        /// execution end time of a new collection record. It is parsed once, when the type is
        /// initialised.
        /// </summary>
        static DateTime _defaultDate = DateTime.Parse("1970-1-1");


        /// <summary>
        /// 初始化收集队列并开始收集动作
        /// </summary>
        /// <param name="clientService">吉客云客户端</param>
        /// <param name="appkey">吉客云AppKey</param>
        /// <param name="appsecret">吉客云AppSecret</param>
        /// <param name="token">吉客云会话密钥</param>
        /// <param name="connstr">数据库连接串</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns>处理结果</returns>
        public static async Task<AsyncResponse> Request(JackyunOpenClientService clientService, string appkey, string appsecret, string token, string connstr, int  pageSize = 50)
        {
            // Starts as a failure and only the success paths set success to true, so each early
            // return reports failure, with msg describing the step that failed.
            AsyncResponse asyncResponse = new AsyncResponse(false);

            // One timestamp serves as both the execution start and the update time, so the two
            // match on creation.
            DateTime dt = DateTime.Now;
            CollectionItem collectionItem = new CollectionItem();
            // The generated CollectionId is what _updateTaskEnd later reports when it cannot mark
            // this same record as done.
            collectionItem.CollectionId = Guid.NewGuid();
            collectionItem.CollectionType = (byte)CollectionType.SalesChannel;
            collectionItem.ConditionStartTime = _defaultDate;
            collectionItem.ConditionEndTime = _defaultDate;
            collectionItem.ExecutionStartTime = dt;
            collectionItem.ExecutionEndTime = _defaultDate;
            collectionItem.ExecutionType = (byte)ExecutionType.Schedule;
            collectionItem.IntervalDayCount = 1;
            // Progress stays Doing and Result stays None until an exit path calls _updateTaskEnd;
            // Result is switched to Success only just before the successful exits.
            collectionItem.Progress = (byte)Progress.Doing;
            collectionItem.Result = (byte)TaskResult.None;
            collectionItem.Memo = string.Empty;
            collectionItem.Available = true;
            collectionItem.UpdateTime = dt;

            // The record must exist before any API call, because every later exit updates it; if
            // creation fails, nothing has been fetched and the record is not touched again.
            DbResponse dbRsp = await CollectionManager.Create(connstr, collectionItem);
            if (!dbRsp.success)
            {
                asyncResponse.msg = $"创建收集单失败: {dbRsp.msg}";
                return asyncResponse;
            }

            // Start of the run log. Each saved page appends its line after this, but any later
            // failure overwrites msg with only the error text.
            asyncResponse.msg = $"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")}]创建收集单(2)完成\r\n";

            string version = "v1.0";
            SalesGetRequestBizData requestBizData = new SalesGetRequestBizData();
            requestBizData.pageSize = pageSize;
            // Page indexes start at 0. This first call both returns data and reports the total row
            // count that decides how many more pages are requested.
            requestBizData.pageIndex = 0;

            string strSDKErrMsg = string.Empty;
            string strResponse = string.Empty;
            // call reports SDK or transport failures through its bool result and strSDKErrMsg; the
            // response body comes back through strResponse.
            if (!clientService.call(appkey, appsecret, "erp.sales.get", version, token, JsonUtils.ToJson(requestBizData), ref strSDKErrMsg, ref strResponse))
            {
                asyncResponse.msg = $"调用吉客云接口触发异常-{strSDKErrMsg}";
                // Memo records which fetch failed: first-page failures use the 首次 wording, later
                // pages use the ordinal i+1.
                collectionItem.Memo = "首次获取失败";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // A response that is not JSON makes Parse throw. That exception is caught here, and
            // the run record is marked done like every other failure.
            JObject apiRsp;
            try
            {
                apiRsp = JObject.Parse(strResponse);
            }
            catch (Exception ex)
            {
                asyncResponse.msg = $"解析响应发生异常-{ex.Message}\r\n{strResponse}";
                collectionItem.Memo = "首次解析响应发生异常";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }
            // The call counts as an API error unless the JSON has a code field whose text is
            // exactly 200. subCode and msg are echoed into the message as they are, and print
            // empty when absent.
            if (!apiRsp.ContainsKey("code") || !apiRsp["code"].ToString().Equals("200"))
            {
                asyncResponse.msg = $"调用吉客云接口报错: 返回码-{apiRsp["code"]}, 子级错误码-{apiRsp["subCode"]}, 错误消息-{apiRsp["msg"]}";
                collectionItem.Memo = "首次调用吉客云接口报错";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // The total comes from result.pageInfo.total of the first page and is read only once,
            // so the number of pages is fixed here and later pages do not re-check it.
            string totalCount = apiRsp["result"]["pageInfo"]["total"].ToString();
            // An empty total and a non-integer total are reported separately, and each ends the
            // run as a failure.
            if (string.IsNullOrWhiteSpace(totalCount))
            {
                asyncResponse.msg = "获取总行数失败";
                collectionItem.Memo = "首次获取总行数失败";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            int rowQty;
            if (!int.TryParse(totalCount, out rowQty))
            {
                asyncResponse.msg = "解析总行数失败";
                collectionItem.Memo = "首次解析总行数失败";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }
            
            // A total of zero ends the run successfully with entity 0, before any data is parsed
            // or saved.
            if (rowQty.Equals(0))
            {
                //表示没数据需要收集了
                asyncResponse.success = true;
                asyncResponse.entity = 0;

                collectionItem.Result = (byte)TaskResult.Success;
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            SalesGetResponseBizData rspData;
            try
            {
                // result.data is turned back into JSON text and deserialised into the typed page
                // model; a null outcome is handled by the check below.
                rspData = JsonConvert.DeserializeObject<SalesGetResponseBizData>(apiRsp["result"]["data"].ToString());
            }
            catch (Exception ex)
            {
                // The raw data text is appended to the message so the payload that failed to parse
                // can be seen.
                asyncResponse.msg = $"解析数据发生异常-{ex.Message}\r\n{apiRsp["result"]["data"].ToString()}";
                collectionItem.Memo = "首次解析数据发生异常";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // A data value that deserialises to nothing yields null rather than an exception, and
            // this branch reports it as a parse failure.
            if (rspData == null)
            {
                asyncResponse.msg = "解析数据失败";
                collectionItem.Memo = "首次解析数据失败";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // _save treats an empty channel list as success without writing, so a page with no
            // rows does not stop the run.
            AsyncResponse saveRsp = await _save(connstr, rspData);
            if (!saveRsp.success)
            {
                asyncResponse.msg = $"保存出错-{saveRsp.msg}";
                collectionItem.Memo = "首次保存出错";
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // Appends the page's save log line; for an empty page _save sets no message, so only a
            // line break is added.
            asyncResponse.msg = $"{asyncResponse.msg}{saveRsp.msg}\r\n";

            // If the first page already covers the total, no further requests are made. Example:
            // with pageSize 50, a total of 50 stops here, while a total of 51 goes on to the loop.
            if (rowQty <= pageSize)
            {
                asyncResponse.success = true;
                asyncResponse.entity = rowQty;

                collectionItem.Result = (byte)TaskResult.Success;
                dbRsp = await _updateTaskEnd(connstr, collectionItem);
                if (!dbRsp.success)
                {
                    asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                }

                return asyncResponse;
            }

            // Fetches further pages while the rows before page i are fewer than the total.
            // Example: total 120 and pageSize 50 runs i = 1 and i = 2 (50 and 100 are below 120)
            // and stops at i = 3 (150), so pages 0, 1 and 2 are read.
            for (int i = 1; i * pageSize < rowQty; i++)
            {
                // requestBizData is reused with only pageIndex changed, and both ref strings are
                // reset before each call.
                requestBizData.pageIndex = i;
                strSDKErrMsg = string.Empty;
                strResponse = string.Empty;
                if (!clientService.call(appkey, appsecret, "erp.sales.get", version, token, JsonUtils.ToJson(requestBizData), ref strSDKErrMsg, ref strResponse))
                {
                    asyncResponse.msg = $"调用吉客云接口触发异常-{strSDKErrMsg}";
                    // i+1 makes the memo count calls rather than page indexes: page index 1 is the
                    // second call.
                    collectionItem.Memo = $"第{i+1}次调用吉客云接口触发异常";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }

                try
                {
                    apiRsp = JObject.Parse(strResponse);
                }
                catch (Exception ex)
                {
                    asyncResponse.msg = $"解析响应发生异常-{ex.Message}\r\n{strResponse}";
                    collectionItem.Memo = $"第{i+1}次解析响应发生异常";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }
                // Same status check as for the first page; the total is not read again from later
                // responses.
                if (!apiRsp.ContainsKey("code") || !apiRsp["code"].ToString().Equals("200"))
                {
                    asyncResponse.msg = $"调用吉客云接口报错--返回码-{apiRsp["code"]}, 子级错误码-{apiRsp["subCode"]}, 错误消息-{apiRsp["msg"]}";
                    collectionItem.Memo = $"第{i+1}次调用吉客云接口报错";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }

                try
                {
                    rspData = JsonConvert.DeserializeObject<SalesGetResponseBizData>(apiRsp["result"]["data"].ToString());
                }
                catch (Exception ex)
                {
                    asyncResponse.msg = $"解析数据发生异常-{ex.Message}\r\n{apiRsp["result"]["data"].ToString()}";
                    collectionItem.Memo = $"第{i+1}次解析数据发生异常";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }

                if (rspData == null)
                {
                    asyncResponse.msg = "解析数据失败";
                    collectionItem.Memo = $"第{i+1}次{asyncResponse.msg}";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }

                // Each page is saved before the next one is fetched, so a failure on a later page
                // leaves earlier pages already written while the run is marked done without a
                // success result.
                saveRsp = await _save(connstr, rspData);
                if (!saveRsp.success)
                {
                    asyncResponse.msg = $"保存出错-{saveRsp.msg}";
                    collectionItem.Memo = $"第{i+1}次保存出错";
                    dbRsp = await _updateTaskEnd(connstr, collectionItem);
                    if (!dbRsp.success)
                    {
                        asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
                    }

                    return asyncResponse;
                }

                asyncResponse.msg = $"{asyncResponse.msg}{saveRsp.msg}\r\n";
            }

            // Reached only after every page was fetched and saved. entity reports the total taken
            // from the first page, not a count of rows actually written.
            asyncResponse.success = true;
            asyncResponse.entity = rowQty;

            collectionItem.Result = (byte)TaskResult.Success;
            dbRsp = await _updateTaskEnd(connstr, collectionItem);
            if (!dbRsp.success)
            {
                asyncResponse.msg = $"{asyncResponse.msg}\r\n{dbRsp.msg}";
            }

            return asyncResponse;
        }


        /// <summary>
        /// Wraps Create for one page. It builds a log line naming the first channel of the page and
        /// how many channels the page holds, and on failure appends the database message and the
        /// whole page serialised as JSON so the rejected data is visible in the result.
        /// </summary>
        static async Task<AsyncResponse> _save(string connstr, SalesGetResponseBizData data)
        {
            AsyncResponse asyncResponse = new AsyncResponse(false);

            // An empty page is a success with no log line and no database work.
            if (data.salesChannelInfo.Count == 0)
            {
                asyncResponse.success = true;
                return asyncResponse;
            }

            asyncResponse.msg = $"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")}]写入{data.salesChannelInfo[0].channelName}等{data.salesChannelInfo.Count}个对象";

            DbResponse dbRsp = await Create(connstr, data);
            if (!dbRsp.success)
            {
                // The JSON dump follows the error text, so msg can grow long for a full page.
                asyncResponse.msg += $"失败-{dbRsp.msg}\r\n" + JsonConvert.SerializeObject(data);
                return asyncResponse;
            }

            asyncResponse.success = true;
            return asyncResponse;
        }


        /// <summary>
        /// Closes a collection record: the end time and update time get the same timestamp,
        /// progress becomes Done, and CollectionManager.UpdateProgress is called with the record.
        /// Callers set Result and Memo before calling, so the record passed in carries them. When
        /// the update fails, the database message is replaced by one naming the CollectionId.
        /// </summary>
        static async Task<DbResponse> _updateTaskEnd(string connstr, CollectionItem ci)
        {
            // A null record yields a failed response instead of an exception.
            if (ci == null)
            {
                return new DbResponse(false, "参数有误");
            }

            DateTime dt = DateTime.Now;
            ci.ExecutionEndTime = dt;
            ci.Progress = (byte)Progress.Done;
            ci.UpdateTime = dt;
            DbResponse dbRsp = await CollectionManager.UpdateProgress(connstr, ci);
            if (!dbRsp.success)
            {
                dbRsp.msg = $"标记收集项为已完成失败-{ci.CollectionId}";
            }

            return dbRsp;
        }


        /// <summary>
        /// Turns a millisecond Unix timestamp into local time: the epoch is converted to the local
        /// zone first and the milliseconds are added afterwards. Example: at UTC+8 the epoch
        /// becomes 1970-01-01 08:00, so 86,400,000 gives 1970-01-02 08:00.
        /// </summary>
        static DateTime _timestampToDateTime(long timestamp)
        {
            // new DateTime(1970, 1, 1) has Kind Unspecified, which ConvertTimeFromUtc treats as
            // UTC.
            DateTime dt = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(1970, 1, 1), TimeZoneInfo.Local);
            return dt.AddMilliseconds(timestamp);
        }


        /// <summary>
        /// Upserts every channel of one page into JY_SalesChannelInfo, keyed by ChannelId, over one
        /// shared connection. Each channel gets its own parameter list and its own update-or-insert
        /// batch, sent through DbWriterAsync.Begin; the first failing channel stops the loop and is
        /// returned with its JSON in msg, after the channels before it have already been sent. Null
        /// data fails, and an empty list succeeds without opening a connection.
        /// </summary>
        public static async Task<DbResponse> Create(string connstr, SalesGetResponseBizData data)
        {
            DbResponse dbRsp = new DbResponse(false);

            if (data == null)
            {
                dbRsp.msg = "参数有误";
                return dbRsp;
            }

            if (data.salesChannelInfo.Count == 0)
            {
                dbRsp.success = true;
                return dbRsp;
            }

            Strings sql = new Strings();
            List<SqlParameter> parameters = new List<SqlParameter>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Closing a newly created connection has no effect; the connection is then opened
                // once and used by every statement below.
                await conn.CloseAsync();
                await conn.OpenAsync();

                foreach (var c in data.salesChannelInfo)
                {
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelId, "@ChannelId", SqlDbType.BigInt));
                    // Nullable cateId and groupId are sent as 0 when missing, and null strings are
                    // sent as empty text.
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.cateId.GetValueOrDefault(), "@CateId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.cateName ?? "", "@CateName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelCode ?? "", "@ChannelCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelDepartId, "@ChannelDepartId", SqlDbType.BigInt));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelDepartName ?? "", "@ChannelDepartName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelName ?? "", "@ChannelName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.channelType, "@ChannelType", SqlDbType.TinyInt));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.chargeType, "@ChargeType", SqlDbType.TinyInt));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.cityId, "@CityId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.cityName ?? "", "@CityName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.companyCode ?? "", "@CompanyCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.companyId, "@CompanyId", SqlDbType.BigInt));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.companyName ?? "", "@CompanyName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.countryId, "@CountryId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.countryName ?? "", "@CountryName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.departCode ?? "", "@DepartCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.email ?? "", "@Email", SqlDbType.NVarChar, 500));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.groupId.GetValueOrDefault(), "@GroupId", SqlDbType.BigInt));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.linkMan ?? "", "@LinkMan", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.linkTel ?? "", "@LinkTel", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.memo ?? "", "@Memo", SqlDbType.NVarChar, 500));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.officeAddress ?? "", "@OfficeAddress", SqlDbType.NVarChar, 300));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.onlinePlatTypeCode ?? "", "@OnlinePlatTypeCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.onlinePlatTypeName ?? "", "@OnlinePlatTypeName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.postcode ?? "", "@Postcode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.provinceId, "@ProvinceId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.provinceName ?? "", "@ProvinceName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.streetId, "@StreetId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.streetName ?? "", "@StreetName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.townId, "@TownId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.townName ?? "", "@TownName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.warehouseCode ?? "", "@WarehouseCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.warehouseName ?? "", "@WarehouseName", SqlDbType.NVarChar, 50));

                    // The existence test makes the batch an upsert: a re-run updates the row with
                    // the same ChannelId and only unseen channels are inserted. ChannelId itself
                    // is never changed by the update.
                    sql.Add("if exists(select * from JY_SalesChannelInfo where ChannelId=@ChannelId)");
                    sql.Add("begin");
                    sql.Add("\tUPDATE JY_SalesChannelInfo");
                    sql.Add("\tSET CateId = @CateId");
                    sql.Add("\t\t,CateName = @CateName");
                    sql.Add("\t\t,ChannelCode = @ChannelCode");
                    sql.Add("\t\t,ChannelDepartId = @ChannelDepartId");
                    sql.Add("\t\t,ChannelDepartName = @ChannelDepartName");
                    sql.Add("\t\t,ChannelName = @ChannelName");
                    sql.Add("\t\t,ChannelType = @ChannelType");
                    sql.Add("\t\t,ChargeType = @ChargeType");
                    sql.Add("\t\t,CityId = @CityId");
                    sql.Add("\t\t,CityName = @CityName");
                    sql.Add("\t\t,CompanyCode = @CompanyCode");
                    sql.Add("\t\t,CompanyId = @CompanyId");
                    sql.Add("\t\t,CompanyName = @CompanyName");
                    sql.Add("\t\t,CountryId = @CountryId");
                    sql.Add("\t\t,CountryName = @CountryName");
                    sql.Add("\t\t,DepartCode = @DepartCode");
                    sql.Add("\t\t,Email = @Email");
                    sql.Add("\t\t,GroupId = @GroupId");
                    sql.Add("\t\t,LinkMan = @LinkMan");
                    sql.Add("\t\t,LinkTel = @LinkTel");
                    sql.Add("\t\t,Memo = @Memo");
                    sql.Add("\t\t,OfficeAddress = @OfficeAddress");
                    sql.Add("\t\t,OnlinePlatTypeCode = @OnlinePlatTypeCode");
                    sql.Add("\t\t,OnlinePlatTypeName = @OnlinePlatTypeName");
                    sql.Add("\t\t,Postcode = @Postcode");
                    sql.Add("\t\t,ProvinceId = @ProvinceId");
                    sql.Add("\t\t,ProvinceName = @ProvinceName");
                    sql.Add("\t\t,StreetId = @StreetId");
                    sql.Add("\t\t,StreetName = @StreetName");
                    sql.Add("\t\t,TownId = @TownId");
                    sql.Add("\t\t,TownName = @TownName");
                    sql.Add("\t\t,WarehouseCode = @WarehouseCode");
                    sql.Add("\t\t,WarehouseName = @WarehouseName");
                    sql.Add("\tWHERE ChannelId=@ChannelId");
                    sql.Add("end");
                    sql.Add("else begin");
                    sql.Add("\tINSERT INTO JY_SalesChannelInfo");
                    sql.Add("\t(ChannelId");
                    sql.Add("\t,CateId");
                    sql.Add("\t,CateName");
                    sql.Add("\t,ChannelCode");
                    sql.Add("\t,ChannelDepartId");
                    sql.Add("\t,ChannelDepartName");
                    sql.Add("\t,ChannelName");
                    sql.Add("\t,ChannelType");
                    sql.Add("\t,ChargeType");
                    sql.Add("\t,CityId");
                    sql.Add("\t,CityName");
                    sql.Add("\t,CompanyCode");
                    sql.Add("\t,CompanyId");
                    sql.Add("\t,CompanyName");
                    sql.Add("\t,CountryId");
                    sql.Add("\t,CountryName");
                    sql.Add("\t,DepartCode");
                    sql.Add("\t,Email");
                    sql.Add("\t,GroupId");
                    sql.Add("\t,LinkMan");
                    sql.Add("\t,LinkTel");
                    sql.Add("\t,Memo");
                    sql.Add("\t,OfficeAddress");
                    sql.Add("\t,OnlinePlatTypeCode");
                    sql.Add("\t,OnlinePlatTypeName");
                    sql.Add("\t,Postcode");
                    sql.Add("\t,ProvinceId");
                    sql.Add("\t,ProvinceName");
                    sql.Add("\t,StreetId");
                    sql.Add("\t,StreetName");
                    sql.Add("\t,TownId");
                    sql.Add("\t,TownName");
                    sql.Add("\t,WarehouseCode");
                    sql.Add("\t,WarehouseName)");
                    sql.Add("\tVALUES");
                    sql.Add("\t(@ChannelId");
                    sql.Add("\t,@CateId");
                    sql.Add("\t,@CateName");
                    sql.Add("\t,@ChannelCode");
                    sql.Add("\t,@ChannelDepartId");
                    sql.Add("\t,@ChannelDepartName");
                    sql.Add("\t,@ChannelName");
                    sql.Add("\t,@ChannelType");
                    sql.Add("\t,@ChargeType");
                    sql.Add("\t,@CityId");
                    sql.Add("\t,@CityName");
                    sql.Add("\t,@CompanyCode");
                    sql.Add("\t,@CompanyId");
                    sql.Add("\t,@CompanyName");
                    sql.Add("\t,@CountryId");
                    sql.Add("\t,@CountryName");
                    sql.Add("\t,@DepartCode");
                    sql.Add("\t,@Email");
                    sql.Add("\t,@GroupId");
                    sql.Add("\t,@LinkMan");
                    sql.Add("\t,@LinkTel");
                    sql.Add("\t,@Memo");
                    sql.Add("\t,@OfficeAddress");
                    sql.Add("\t,@OnlinePlatTypeCode");
                    sql.Add("\t,@OnlinePlatTypeName");
                    sql.Add("\t,@Postcode");
                    sql.Add("\t,@ProvinceId");
                    sql.Add("\t,@ProvinceName");
                    sql.Add("\t,@StreetId");
                    sql.Add("\t,@StreetName");
                    sql.Add("\t,@TownId");
                    sql.Add("\t,@TownName");
                    sql.Add("\t,@WarehouseCode");
                    sql.Add("\t,@WarehouseName");
                    sql.Add("\t)");
                    sql.Add("end");

                    // Runs this channel's batch with its own parameters. All channels use the same
                    // parameter names, so one batch per channel keeps each statement bound to its
                    // own values.
                    dbRsp = await DbWriterAsync.Begin(conn, parameters, sql.Detail);
                    if (!dbRsp.success)
                    {
                        // The database message is replaced by the failing channel serialised as
                        // JSON.
                        dbRsp.msg = $"写入销售渠道分类出错-{JsonConvert.SerializeObject(c)}";
                        return dbRsp;
                    }

                    // Both lists are cleared so the next channel starts with fresh parameters and
                    // SQL; otherwise the previous statement and its parameter names would be sent
                    // again.
                    parameters.Clear();
                    sql.Clear();
                }
            }

            dbRsp.success = true;
            return dbRsp;
        }

        /// <summary>
        /// Replaces the contents of JY_SalesChannelCategory with the given categories: the table is
        /// truncated and each category is inserted with its own statement on one connection. An
        /// empty array fails before anything is touched. The first failed insert stops the loop and
        /// returns the database message with a prefix, after the categories before it have already
        /// been sent.
        /// </summary>
        public static async Task<DbResponse> ImportCategory(string connstr, SalesChannelCategory[] cates)
        {
            DbResponse dbrsp = new DbResponse(false);
            if (cates.Length == 0)
            {
                dbrsp.msg = "分类数不能为零";
                return dbrsp;
            }

            Strings sql = new Strings();
            List<SqlParameter> parameters = new List<SqlParameter>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                await conn.CloseAsync();
                await conn.OpenAsync();

                // The truncate is added once, before the loop, so it runs in the same batch as the
                // first category's insert; the Clear at the end of that first pass drops it for
                // the remaining categories.
                sql.Add("truncate table JY_SalesChannelCategory");
                foreach (var c in cates)
                {
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.CateId, "@CateId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.CateCode, "@CateCode", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.CateName, "@CateName", SqlDbType.NVarChar, 50));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.ParentCateId, "@ParentCateId", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.OrderIndex, "@OrderIndex", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.IsDelete, "@IsDelete", SqlDbType.Int));
                    parameters.Add(DbBaseAsync.ConvertToParameter(c.IsLeaf, "@IsLeaf", SqlDbType.Int));
                    // GmtCreate and GmtModified arrive as millisecond timestamps and are stored as
                    // local DateTime values through _timestampToDateTime.
                    parameters.Add(DbBaseAsync.ConvertToParameter(_timestampToDateTime(c.GmtCreate), "@GmtCreate", SqlDbType.DateTime));
                    parameters.Add(DbBaseAsync.ConvertToParameter(_timestampToDateTime(c.GmtModified), "@GmtModified", SqlDbType.DateTime));

                    sql.Add("INSERT INTO JY_SalesChannelCategory");
                    sql.Add("    (CateId");
                    sql.Add("    ,CateCode");
                    sql.Add("    ,CateName");
                    sql.Add("    ,ParentCateId");
                    sql.Add("    ,OrderIndex");
                    sql.Add("    ,IsDelete");
                    sql.Add("    ,IsLeaf");
                    sql.Add("    ,GmtCreate");
                    sql.Add("    ,GmtModified)");
                    sql.Add("VALUES");
                    sql.Add("    (@CateId");
                    sql.Add("    ,@CateCode");
                    sql.Add("    ,@CateName");
                    sql.Add("    ,@ParentCateId");
                    sql.Add("    ,@OrderIndex");
                    sql.Add("    ,@IsDelete");
                    sql.Add("    ,@IsLeaf");
                    sql.Add("    ,@GmtCreate");
                    sql.Add("    ,@GmtModified)");

                    // Unlike Create, a failure here keeps the database message and only adds a
                    // prefix.
                    DbResponse writeRsp = await DbWriterAsync.Begin(conn, parameters, sql.Detail);
                    if (!writeRsp.success)
                    {
                        writeRsp.msg = $"写入销售渠道分类出错-{writeRsp.msg}";
                        return writeRsp;
                    }

                    parameters.Clear();
                    sql.Clear();
                }
            }

            // Reached only when every category insert succeeded.
            dbrsp.success = true;
            return dbrsp;
        }
    }
}
