using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace JackyunService.Tests
{
    /// <summary>
    /// A web stand-in (the ERP gateway or the production site) on a free port, serving the data a
    /// test makes.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string AppKey = "test-appkey";
        public const string Secret = "test-secret";
        public const string Token = "test-token";

        private readonly WebApplication app;

        public StandIn(JObject data, Func<string, WebApplication> start)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            app = start(file);
            File.Delete(file);
            Url = app.Urls.First() + "/";
        }

        public string Url { get; }

        public static StandIn Gateway(JObject data)
        {
            return new StandIn(data, file => JackyunOpenApi.Gateway.Start(0, file, AppKey, Secret));
        }

        public void Dispose()
        {
            app.DisposeAsync().AsTask().Wait();
        }
    }
}
