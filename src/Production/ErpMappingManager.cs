/*
 * Asks the cloud service whether a local material spec id has an ERP mapping, and returns that
 * mapping in an AsyncResponse. The GET reply is read as text and parsed once into ResponseMessage
 * to check its success flag and message. It is then parsed again as a JObject to reach
 * entity.exist and entity.erpMapping. Each failure path returns the response with success left
 * false and a prefixed msg instead of throwing.
 */
#region Import namespace

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JackyunService.Entity.Manufacturing;
using JackyunService.Entity;


#endregion

namespace JackyunService.Business.Production
{
    public class ErpMappingManager
    {

        /// <summary>
        /// 在ERP映射本地物料id
        /// </summary>
        public async static Task<AsyncResponse> RetrieveSpecItemById(string site, global::System.Guid specid)
        {
            AsyncResponse rsp = new AsyncResponse(false);

            // The id is appended as a path segment, so site has to end with a slash for the route
            // to join correctly.
            string url = site + "api/ErpMappingManager/RetrieveSpecItemById/" + specid.ToString();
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

            JObject resultobject = JObject.Parse(content);
            // Example: a reply of {"success":true,"entity":{"exist":false}} passes the success
            // check but stops here with the not-found message.
            if (!(bool)resultobject["entity"]["exist"])
            {
                rsp.msg = "Unable to find the corresponding model in the ERP";
                return rsp;

            }

            rsp.success = true;
            // entity is filled only on this success path, with the erpMapping node as a JObject.
            rsp.entity = (JObject)resultobject["entity"]["erpMapping"];
            return rsp;
        }
    }
}
