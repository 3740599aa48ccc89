using System;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;

namespace JackyunService.Tests
{
    /// <summary>
    /// A SQL Server stand-in on a free port, in memory, with sql/schema.sql run.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private readonly TdsServer server = new TdsServer(0);

        public Database()
        {
            server.RunScript(File.ReadAllText(Path.Combine(Root, "sql", "schema.sql")));
        }

        public string ConnectionString => server.ConnectionString;

        public static string Root
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                // Walks up from the build output folder one parent at a time until a folder
                // holding JackyunService.slnx is found; if no ancestor has it, dir ends up null
                // and Path.Combine throws.
                while (!File.Exists(Path.Combine(dir, "JackyunService.slnx")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        public object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
