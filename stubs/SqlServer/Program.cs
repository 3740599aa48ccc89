// Stand-in for SQL Server, as a program: listens on 127.0.0.1 and keeps running until stopped.
// Arguments: --port N (default 14330), --schema FILE (T-SQL to run first), --db FILE (default: in memory).
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 14330;
            string schema = null;
            string path = ":memory:";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--schema": schema = args[i + 1]; break;
                    case "--db": path = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown argument " + args[i]);
                }
            }
            TdsServer server = new TdsServer(port, path);
            if (schema != null)
            {
                server.RunScript(File.ReadAllText(schema));
            }
            Console.WriteLine($"SQL Server stand-in listening: {server.ConnectionString}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
