using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading.Tasks;

namespace Tudao.Core.Db.MsSqlServer
{
    /// <summary>
    /// The result of a database call: errors come back as success=false with the message.
    /// </summary>
    public class DbResponse
    {
        public bool success { get; set; }
        public string msg { get; set; } = string.Empty;
        public object entity { get; set; }

        public DbResponse(bool success)
        {
            this.success = success;
        }

        public DbResponse(bool success, string msg)
        {
            this.success = success;
            this.msg = msg;
        }
    }

    /// <summary>
    /// Holds the connection string and the parameters of one command.
    /// </summary>
    public class DbBaseAsync
    {
        protected readonly string connstr;
        protected readonly List<SqlParameter> parameters = new List<SqlParameter>();

        public DbBaseAsync(string connstr)
        {
            this.connstr = connstr;
        }

        public void AddParameter(object value, string name, SqlDbType type, int size = 0)
        {
            parameters.Add(ConvertToParameter(value, name, type, size));
        }

        public static SqlParameter ConvertToParameter(object value, string name, SqlDbType type, int size = 0)
        {
            SqlParameter parameter = new SqlParameter(name, type);
            if (size > 0)
            {
                parameter.Size = size;
            }
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        protected static SqlCommand CreateCommand(SqlConnection conn, List<SqlParameter> parameters, string sql)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddRange(parameters.ToArray());
            return cmd;
        }

        /// <summary>
        /// Makes a T from the current row, setting each property whose name is a column's.
        /// </summary>
        protected static T MapRow<T>(IDataRecord record) where T : new()
        {
            T row = new T();
            for (int i = 0; i < record.FieldCount; i++)
            {
                PropertyInfo property = typeof(T).GetProperty(record.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite || record.IsDBNull(i))
                {
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object value = record.GetValue(i);
                property.SetValue(row, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
            }
            return row;
        }
    }

    /// <summary>
    /// Runs statements that change data.
    /// </summary>
    public class DbWriterAsync : DbBaseAsync
    {
        public DbWriterAsync(string connstr) : base(connstr)
        {
        }

        /// <summary>
        /// Opens a connection, runs the statements with the added parameters and closes it.
        /// </summary>
        public async Task<DbResponse> Begin(string sql)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    await conn.OpenAsync();
                    return await Begin(conn, parameters, sql);
                }
            }
            catch (Exception ex)
            {
                return new DbResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// Runs the statements on a connection that is already open, in tran when one is given;
        /// entity is the count of rows affected.
        /// </summary>
        public static async Task<DbResponse> Begin(SqlConnection conn, List<SqlParameter> parameters, string sql, SqlTransaction tran = null)
        {
            try
            {
                using (SqlCommand cmd = CreateCommand(conn, parameters, sql))
                {
                    cmd.Transaction = tran;
                    int count = await cmd.ExecuteNonQueryAsync();
                    cmd.Parameters.Clear();
                    return new DbResponse(true) { entity = count };
                }
            }
            catch (Exception ex)
            {
                return new DbResponse(false, ex.Message);
            }
        }
    }

    /// <summary>
    /// Runs queries and hands back a value or a list.
    /// </summary>
    public class DbReaderAsync : DbBaseAsync
    {
        public DbReaderAsync(string connstr) : base(connstr)
        {
        }

        /// <summary>
        /// entity is the first column of the first row, or null when there is none.
        /// </summary>
        public async Task<DbResponse> GetValue(string sql)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    await conn.OpenAsync();
                    using (SqlCommand cmd = CreateCommand(conn, parameters, sql))
                    {
                        object value = await cmd.ExecuteScalarAsync();
                        return new DbResponse(true) { entity = value is DBNull ? null : value };
                    }
                }
            }
            catch (Exception ex)
            {
                return new DbResponse(false, ex.Message);
            }
        }

        /// <summary>
        /// entity is a List&lt;T&gt; of every row, columns mapped to properties by name.
        /// </summary>
        public async Task<DbResponse> GetList<T>(string sql) where T : new()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    await conn.OpenAsync();
                    using (SqlCommand cmd = CreateCommand(conn, parameters, sql))
                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        List<T> list = new List<T>();
                        while (await reader.ReadAsync())
                        {
                            list.Add(MapRow<T>(reader));
                        }
                        return new DbResponse(true) { entity = list };
                    }
                }
            }
            catch (Exception ex)
            {
                return new DbResponse(false, ex.Message);
            }
        }
    }

    /// <summary>
    /// Reads one row; the flag says whether the text is a stored procedure's name.
    /// </summary>
    public class DbReader : DbBaseAsync
    {
        private readonly bool storedProcedure;

        public DbReader(string connstr, bool storedProcedure) : base(connstr)
        {
            this.storedProcedure = storedProcedure;
        }

        /// <summary>
        /// Fills row from the first row found and sets exist; returns whether the query ran, with
        /// the error in debuglog when it did not.
        /// </summary>
        public bool GetRow<T>(string sql, ref bool exist, ref T row, ref string debuglog) where T : new()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, parameters, sql))
                    {
                        cmd.CommandType = storedProcedure ? CommandType.StoredProcedure : CommandType.Text;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            exist = reader.Read();
                            if (exist)
                            {
                                row = MapRow<T>(reader);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debuglog = ex.Message;
                return false;
            }
        }
    }
}
