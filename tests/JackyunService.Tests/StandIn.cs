using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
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

        /// <summary>
        /// A server in the gateway's place that answers each call with what answer makes of the
        /// call's bizcontent, as a proxy's error page.
        /// </summary>
        public static StandIn Answering(Func<string, string> answer)
        {
            return new StandIn(new JObject(), file =>
            {
                WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
                builder.WebHost.UseUrls("http://127.0.0.1:0");
                builder.Logging.ClearProviders();
                WebApplication app = builder.Build();
                app.MapPost("/{**path}", async (HttpRequest request) => Results.Content(answer((await request.ReadFormAsync())["bizcontent"]), "text/html"));
                app.Start();
                return app;
            });
        }

        public void Dispose()
        {
            app.DisposeAsync().AsTask().Wait();
        }
    }
}
