// An example of using the library as its users do: collect the sales channels, pull the sales
// orders of a time window, and sync the serial numbers of a month, printing each result.
// Each setting is an argument (--connstr VALUE) or an environment variable (JACKYUN_CONNSTR);
// the defaults point at the stand-ins on 127.0.0.1 with their sample data (see README.md).
using System;
using System.Globalization;
using System.Threading.Tasks;
using DF.Open.SDKService;
using JackyunService.Business.BasicInfo;
using JackyunService.Business.Production;
using JackyunService.Business.Trade;
using JackyunService.Entity;

namespace Example
{
    public static class Program
    {
        private static string[] arguments;

        private static string Setting(string name, string fallback)
        {
            int i = Array.IndexOf(arguments, "--" + name);
            return i >= 0 && i + 1 < arguments.Length ? arguments[i + 1] : Environment.GetEnvironmentVariable("JACKYUN_" + name.ToUpperInvariant()) ?? fallback;
        }

        private static bool Print(string job, AsyncResponse result)
        {
            Console.WriteLine($"{job}: success={result.success}");
            Console.WriteLine(result.msg);
            return result.success;
        }

        public static async Task<int> Main(string[] args)
        {
            arguments = args;
            string connstr = Setting("connstr", "Server=127.0.0.1,14330;User Id=sa;Password=x");
            string appkey = Setting("appkey", "demo-appkey");
            string secret = Setting("secret", "demo-secret");
            string token = Setting("token", "demo-token");
            string site = Setting("site", "http://127.0.0.1:5090/");
            DateTime from = DateTime.Parse(Setting("from", "2026-12-01 00:00:00"), CultureInfo.InvariantCulture);
            DateTime to = DateTime.Parse(Setting("to", "2026-12-31 23:59:59"), CultureInfo.InvariantCulture);
            DateTime month = DateTime.ParseExact(Setting("month", "2026-12"), "yyyy-MM", CultureInfo.InvariantCulture);
            JackyunOpenClientService client = new JackyunOpenClientService(Setting("gateway", "http://127.0.0.1:5080/"));

            bool ok = Print("SalesChannelManager.Request", await SalesChannelManager.Request(client, appkey, secret, token, connstr));
            ok &= Print("OmsTradeFullinfogetCustomizedManager.Request", await OmsTradeFullinfogetCustomizedManager.Request(client, appkey, secret, token, connstr, from, to));
            ok &= Print("SyncSerialno.Exec", await new SyncSerialno().Exec(site, (ushort)month.Year, (byte)month.Month, client, appkey, secret, token));
            return ok ? 0 : 1;
        }
    }
}
