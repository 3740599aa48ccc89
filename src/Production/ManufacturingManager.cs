/*
 * Wraps three cloud endpoints for manufacturing orders: detail by id, a monthly paged list, and a
 * completion call after a sync. Each method builds a URL under site + "api/ManufacturingManager/"
 * and sends one request with a fresh HttpClient. It then runs the same chain of checks: transport
 * error, JSON parse, null reply and success flag, plus a typed conversion of the entity for the
 * two reads. The result is an AsyncResponse whose success stays false with a prefixed msg on any
 * failed step, so callers check success rather than catching.
 */
#region Import namespace

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JackyunService.Entity.Manufacturing;
using JackyunService.Entity;
using System.Web;
using System.Collections.Generic;
#endregion

namespace JackyunService.Business.Production
{
    public class ManufacturingManager
    {
        /// <summary>
        /// Merges the given pairs into whatever query baseUrl already has, overwriting keys that
        /// repeat, and lets the query collection encode the values. Example: a base ending in
        /// RetrieveDetail/ with ManufacturingId=A1 comes back with ?ManufacturingId=A1 appended.
        /// </summary>
        private static string buildUrlWithParameters(string baseUrl,Dictionary<string,string> parameters)
        {
            UriBuilder uriBuilder = new UriBuilder(baseUrl);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            foreach (KeyValuePair<string, string> element in parameters)
            {
                query[element.Key] = element.Value;
            }

            uriBuilder.Query = query.ToString();

            return uriBuilder.ToString();
        }

        public async static Task<AsyncResponse> RetrieveDetail(string site,string ManufacturingId)
        {
            AsyncResponse rsp = new AsyncResponse(false);

            Dictionary<string, string> parameters = new Dictionary<string, string> { { "ManufacturingId", ManufacturingId } };

            // The id travels in the query string here, while SyncComplete sends it as a form
            // field.
            string url = buildUrlWithParameters(site + "api/ManufacturingManager/RetrieveDetail/", parameters);
            string content = "";
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    // Only HttpRequestException, which this call throws for any non-2xx status, is
                    // turned into msg below; other exceptions reach the caller.
                    response.EnsureSuccessStatusCode();

                    content = await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException ex)
                {
                    rsp.msg = "Request exception: " + ex.Message;
                    return rsp;
                }

            }

            ResponseMessage rspmsg = null;
            // trackingList stays null until the entity conversion succeeds, and only then becomes
            // rsp.entity.
            List<ProductTracking> trackingList = null;
            try
            {
                rspmsg = JsonConvert.DeserializeObject<ResponseMessage>(content);
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "Parsing message raised an exception: " + ex.Message;
                return rsp;
            }

            if (rspmsg == null)
            {
                rsp.msg = "Parse fail: " + content;
                return rsp;
            }

            if (!rspmsg.success)
            {
                rsp.msg = "Retrieve fail: " + rspmsg.msg;
                return rsp;
            }

            try
            {
                // rspmsg.entity is serialized back to JSON and read again as a typed list, so the
                // list type's fields decide what survives; a shape mismatch lands in the catch
                // below.
                trackingList = JsonConvert.DeserializeObject<List<ProductTracking>>(JsonConvert.SerializeObject(rspmsg.entity));
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "Parsing entity raised an exception: " + ex.Message;
                return rsp;
            }

            rsp.success = true;
            rsp.entity = trackingList;
            return rsp;
        }

        public async static Task<AsyncResponse> RetrieveList(string site,ushort year,byte month,uint offset,uint limit)
        {
            AsyncResponse rsp = new AsyncResponse(false);

            // Builds the first day of the requested month; a month outside 1–12 makes Parse throw
            // here, before any request and outside the error handling.
            global::System.DateTime bt = global::System.DateTime.Parse(string.Format("{0}-{1}-1", year, month));
            // Example: year 2024 and month 2 send ManufacturingId "24", DateBegin 2024-02-01 and
            // DateEnd 2024-02-29, since the end is the next month's first day minus one; offset
            // and limit pass through for paging.
            Dictionary<string, string> parameters = new Dictionary<string, string> 
            { 
                {"ManufacturingId",(year%100).ToString()},
                {"DateBegin",bt.ToString("yyyy-MM-dd")},
                {"DateEnd",bt.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd")},
                {"offset",offset.ToString()},
                {"limit",limit.ToString()},
            };

            string url = buildUrlWithParameters(site + "api/ManufacturingManager/RetrieveList/", parameters);
            string content = "";
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    content = await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException ex)
                {
                    rsp.msg = "Request exception: " + ex.Message;
                    return rsp;
                }
            }

            ResponseMessage rspmsg = null;
            WorkOrders orders = null;
            try
            {
                rspmsg = JsonConvert.DeserializeObject<ResponseMessage>(content);
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "Parsing message raised an exception: " + ex.Message;
                return rsp;
            }

            if (rspmsg == null)
            {
                rsp.msg = "Parse fail: " + content;
                return rsp;
            }

            if (!rspmsg.success)
            {
                rsp.msg = "Retrieve fail: " + rspmsg.msg;
                return rsp;
            }

            try
            {
                // Same JSON round trip as in RetrieveDetail, but into a single WorkOrders object.
                orders = JsonConvert.DeserializeObject<WorkOrders>(JsonConvert.SerializeObject(rspmsg.entity));
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "Parsing entity raised an exception: " + ex.Message;
                return rsp;
            }

            rsp.success = true;
            rsp.entity = orders;
            return rsp;
        }

        /// <summary>
        /// 执行发起同步之后的收尾工作，
        /// 清理云端物料蓝图缓存
        /// </summary>
        public async static Task<AsyncResponse> SyncComplete(string site,string ManufacturingId)
        {
            AsyncResponse rsp = new AsyncResponse(false);

            string url = site + "api/ManufacturingManager/SyncComplete/";
            string content = "";

            // SyncComplete sends the id as a form-encoded POST body instead of a query parameter.
            FormUrlEncodedContent formdata = new FormUrlEncodedContent(new Dictionary<string, string> { { "ManufacturingId", ManufacturingId } });
            formdata.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, formdata);
                    response.EnsureSuccessStatusCode();

                    content = await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException ex)
                {
                    rsp.msg = "Request exception: " + ex.Message;
                    return rsp;
                }
            }

            ResponseMessage rspmsg = null;
            try
            {
                rspmsg = JsonConvert.DeserializeObject<ResponseMessage>(content);
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "Parsing message raised an exception: " + ex.Message;
                return rsp;
            }

            if (rspmsg == null)
            {
                rsp.msg = "Parse fail: " + content;
                return rsp;
            }

            // This call returns no entity; on success only the flag is set and entity stays unset.
            if (!rspmsg.success)
            {
                rsp.msg = "Sync fail: " + rspmsg.msg;
                return rsp;
            }

            rsp.success = true;
            return rsp;
        }

    }
}
