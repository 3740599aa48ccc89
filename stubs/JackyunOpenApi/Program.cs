// Stand-in for the ERP platform's open API gateway, as a program.
// Arguments: --port N (default 5080), --data FILE (default: sample-data.json beside this file),
// --appkey KEY, --secret SECRET (the one pair it takes).
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace JackyunOpenApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string dataFile = Path.Combine(AppContext.BaseDirectory, "sample-data.json");
            string appkey = null, secret = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataFile = args[i + 1]; break;
                    case "--appkey": appkey = args[i + 1]; break;
                    case "--secret": secret = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown argument " + args[i]);
                }
            }
            if (appkey == null || secret == null)
            {
                throw new ArgumentException("--appkey and --secret are required");
            }
            var app = Gateway.Start(port, dataFile, appkey, secret);
            Console.WriteLine($"ERP gateway stand-in listening: http://127.0.0.1:{port}/ (appkey {appkey}, data {dataFile})");
            app.WaitForShutdown();
        }
    }
}
