// Stand-in for the production web site, as a program.
// Arguments: --port N (default 5090), --data FILE (default: sample-data.json beside this file).
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace ProductionSite
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5090;
            string dataFile = Path.Combine(AppContext.BaseDirectory, "sample-data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataFile = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown argument " + args[i]);
                }
            }
            var app = Site.Start(port, dataFile);
            Console.WriteLine($"Production site stand-in listening: http://127.0.0.1:{port}/ (data {dataFile})");
            app.WaitForShutdown();
        }
    }
}
