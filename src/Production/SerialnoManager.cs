/*
 * Sends serial numbers to the ERP open API through JackyunOpenClientService and reads their
 * business records back. Both methods return a bool and report problems through the ref debug
 * string. Add uploads in fixed-size batches, while Get makes one call and unwraps result.data into
 * SerialnoGetResponseBizData.
 */
using System.Collections.Generic;
using DF.Open.SDKService;
using DF.Open.SDKService.core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using JackyunService.Entity.Erp;

namespace JackyunService.Business.Production
{
    public class SerialnoManager
    {
        /// <summary>
        /// 将搜集的唯一码同步到吉客云
        /// </summary>
        public static bool Add(JackyunOpenClientService clientService, string appkey, string appsecret, string token, string goodsNo, string skuName, List<string> serialnos, ref string debug)
        {
            // An empty list returns before the loop; otherwise the do-while would still make one
            // call with an empty batch.
            if(serialnos.Count.Equals(0))
            {
                //如果搜集的唯一码为空，则不做任何处理
                return true;
            }

            //每次上传条目数
            int limitsize = 2000;
            int offset = 0;

            string version = "v1.0";
            do
            {
                string strSDKErrMsg = string.Empty;
                string strResponse = string.Empty;

                List<string> batch;//要批量同步的条目
                // Example with 4500 codes: batches cover 0–1999, 2000–3999, then 4000–4499,
                // because on the third pass 4000+2000 ≥ 4500 and the remaining 500 are taken. With
                // exactly 4000, the second pass takes 2000–3999 and offset reaches 4000, ending
                // the loop.
                if (offset + limitsize >= serialnos.Count)
                {
                    global::System.Console.WriteLine("正在同步唯一码: " + offset.ToString() + "~" + (serialnos.Count - 1).ToString());
                    batch = serialnos.GetRange(offset, serialnos.Count - offset);
                }
                else
                {
                    global::System.Console.WriteLine("正在同步唯一码: " + offset.ToString() + "~" + (offset + limitsize - 1).ToString());
                    batch = serialnos.GetRange(offset, limitsize);
                }

                SerialnoAddRequestBizData reqobj = new SerialnoAddRequestBizData()
                {
                    goodsNo = goodsNo,
                    skuName = skuName,
                    serialNoList = string.Join(',', batch)
                };

                // A call counts as failed when the SDK returns false or the response text contains
                // the character 不. The first failing batch stops the loop, while batches already
                // sent stay uploaded, and debug then carries only strSDKErrMsg.
                if (!clientService.call(appkey, appsecret, "erp.serialno.add", version, token, JsonUtils.ToJson(reqobj), ref strSDKErrMsg, ref strResponse)
                    || strResponse.Contains("不"))
                {
                    debug = "调用吉客云接口触发异常-" + strSDKErrMsg;
                    return false;
                }

                global::System.Console.WriteLine(strResponse);

                offset += limitsize;
            } while (offset < serialnos.Count);

            return true;
        }

        /// <summary>
        /// 按照输入的唯一码的编码顺序，返回对应的业务信息
        /// </summary>
        public static bool Get(JackyunOpenClientService clientService, string appkey, string appsecret, string token, List<string> serialnos, ref SerialnoGetResponseBizData rspdata, ref string debug)
        {
            string version = "v1.0";
            string strSDKErrMsg = string.Empty;
            string strResponse = string.Empty;

            string codes = string.Join(',', serialnos);
            SerialnoGetRequestBizData reqobj = new SerialnoGetRequestBizData()
            {
                serialNos = codes
            };

            if (!clientService.call(appkey, appsecret, "erp.serialno.get", version, token, JsonUtils.ToJson(reqobj), ref strSDKErrMsg, ref strResponse)
                || strResponse.Contains("不"))
            {
                debug = "调用吉客云接口触发异常-" + strSDKErrMsg;
                return false;
            }

            //解析响应结果
            JObject result;
            try
            {
                result = JObject.Parse(strResponse);
            }
            catch (global::System.Exception ex)
            {
                debug = string.Format("解析响应发生异常-{0}\r\n{1}", ex.Message, strResponse);
                return false;
            }
            // Besides the SDK status, the body's own code must be the string 200; otherwise code,
            // subCode and msg from the body go into debug.
            if (!result.ContainsKey("code") || !result["code"].ToString().Equals("200"))
            {
                debug = string.Format("调用吉客云接口报错: 返回码-{0}, 子级错误码-{1}, 错误消息-{2}", result["code"], result["subCode"], result["msg"]);
                return false;
            }

            try
            {
                // Only result.data is kept; the envelope fields around it were already checked
                // above.
                rspdata = JsonConvert.DeserializeObject<SerialnoGetResponseBizData>(result["result"]["data"].ToString());
            }
            catch (global::System.Exception ex)
            {
                debug = string.Format("解析数据发生异常-{0}\r\n{1}", ex.Message, result["result"]["data"].ToString());
                return false;
            }

            // A JSON null under data deserializes to null without throwing, so this check turns it
            // into a failure.
            if (rspdata == null)
            {
                debug = "解析数据失败";
                return false;
            }

            return true;
        }
    }
}
