using System;
using System.IO;
using System.Linq;
using DF.Open.SDKService;
using JackyunOpenApi;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace JackyunService.Tests
{
    /// <summary>
    /// The ERP gateway stand-in on a free port, serving the data a test makes.
    /// </summary>
    public sealed class GatewayHost : IDisposable
    {
        public const string AppKey = "test-appkey";
        public const string Secret = "test-secret";
        public const string Token = "test-token";

        private readonly WebApplication app;

        public GatewayHost(JObject data)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            app = Gateway.Start(0, file, AppKey, Secret);
            File.Delete(file);
            Client = new JackyunOpenClientService(app.Urls.First() + "/");
        }

        public JackyunOpenClientService Client { get; }

        public void Dispose()
        {
            app.DisposeAsync().AsTask().Wait();
        }
    }
}
