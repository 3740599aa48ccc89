// Stand-in for the ERP platform's C# SDK: a client that posts each call, signed with the app
// secret, to the platform's gateway (stubs/JackyunOpenApi here) at the URL it is built with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DF.Open.SDKService
{
    public class JackyunOpenClientService
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string url;

        public JackyunOpenClientService(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Calls one method of the gateway. request gets the form text that was sent (and the
        /// error when no answer came), response the answer's body; false only when no answer came.
        /// </summary>
        public bool call(string appkey, string appsecret, string method, string version, string token, string bizcontent, ref string request, ref string response)
        {
            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "method", method },
                { "appkey", appkey },
                { "version", version },
                { "token", token ?? "" },
                { "contenttype", "json" },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "bizcontent", bizcontent }
            };
            form["sign"] = Sign(form, appsecret);
            request = string.Join("&", form.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    message.Content = new StringContent(request, Encoding.UTF8, "application/x-www-form-urlencoded");
                    using (HttpResponseMessage answer = http.Send(message))
                    using (StreamReader reader = new StreamReader(answer.Content.ReadAsStream(), Encoding.UTF8))
                    {
                        response = reader.ReadToEnd();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                request = request + "\r\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The signature of a call: the uppercase MD5 of the secret, every parameter but sign as
        /// name and value in ordinal order of the names, and the secret again.
        /// </summary>
        public static string Sign(IDictionary<string, string> parameters, string secret)
        {
            StringBuilder text = new StringBuilder(secret);
            foreach (KeyValuePair<string, string> p in parameters.Where(p => p.Key != "sign").OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                text.Append(p.Key).Append(p.Value);
            }
            text.Append(secret);
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        }
    }
}

namespace DF.Open.SDKService.core
{
    public static class JsonUtils
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
