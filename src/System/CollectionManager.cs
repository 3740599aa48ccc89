/*
 * Reads and writes CollectionTask rows, each describing one collection job: its type, the time
 * window it covers, how and when it ran, and its progress and result. Each method takes a
 * connection string, builds parameterized SQL line by line with Strings, hands it to the async
 * reader or writer and returns the DbResponse. Rows are switched off through Available rather than
 * deleted here, and every read filters on Available=1. Retrieve serves pending work (Progress=0),
 * RetrieveAll serves a paged listing with a total count, and GetLatestTaskByConditionEndTime
 * returns the newest ConditionEndTime.
 */
#region Import namespace

using Tudao.Core.General.Text;
using Tudao.Core.General;
using Tudao.Core.Db.MsSqlServer;
using System.Threading.Tasks;
#endregion

namespace JackyunService.Business.System
{
    ///<summary>
    /// 数据表CollectionTask的数据库操作类
    ///</summary>
    public class CollectionManager
    {
        #region 添加方法

        ///<summary>
        /// 添加
        ///</summary>
        ///<param name="connstr">数据库连接字符串</param>
        ///<param name="item"> 数据实体</param>
        ///<returns>操作结果</returns>
        public async static Task<DbResponse> Create(string connstr, Entity.System.CollectionItem item)
        {
            DbResponse rsp = new DbResponse(false);
            // A null item is rejected with a message before any SQL is built; UpdateAvailable and
            // UpdateProgress do the same.
            if (item == null)
            {
                rsp.msg = "参数有误";
                return rsp;
            }

            Strings strings = new Strings();
            DbWriterAsync database = new DbWriterAsync(connstr);

            // Each parameter name must match its placeholder in the VALUES list below; the
            // SqlDbType and size fix how the value is sent, so Memo here is limited to 50 varchar
            // characters.
            database.AddParameter(item.CollectionId, "@CollectionId", global::System.Data.SqlDbType.UniqueIdentifier);
            database.AddParameter(item.CollectionType, "@CollectionType", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.ConditionStartTime, "@ConditionStartTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.ConditionEndTime, "@ConditionEndTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.IntervalDayCount, "@IntervalDayCount", global::System.Data.SqlDbType.SmallInt);
            database.AddParameter(item.ExecutionStartTime, "@ExecutionStartTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.ExecutionEndTime, "@ExecutionEndTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.ExecutionType, "@ExecutionType", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.Progress, "@Progress", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.Result, "@Result", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.Memo, "@Memo", global::System.Data.SqlDbType.VarChar, 50);
            // The bool is converted to 1 or 0 for the Bit column; UpdateAvailable instead passes
            // item.Available unchanged.
            database.AddParameter((item.Available == true ? 1 : 0), "@Available", global::System.Data.SqlDbType.Bit);
            database.AddParameter(item.UpdateTime, "@UpdateTime", global::System.Data.SqlDbType.DateTime);

            strings.Add("INSERT INTO CollectionTask");
            strings.Add("(CollectionId");
            strings.Add(",CollectionType");
            strings.Add(",ConditionStartTime");
            strings.Add(",ConditionEndTime");
            strings.Add(",IntervalDayCount");
            strings.Add(",ExecutionStartTime");
            strings.Add(",ExecutionEndTime");
            strings.Add(",ExecutionType");
            strings.Add(",Progress");
            strings.Add(",Result");
            strings.Add(",Memo");
            strings.Add(",Available");
            strings.Add(",UpdateTime)");
            strings.Add("VALUES");
            strings.Add("(@CollectionId");
            strings.Add(",@CollectionType");
            strings.Add(",@ConditionStartTime");
            strings.Add(",@ConditionEndTime");
            strings.Add(",@IntervalDayCount");
            strings.Add(",@ExecutionStartTime");
            strings.Add(",@ExecutionEndTime");
            strings.Add(",@ExecutionType");
            strings.Add(",@Progress");
            strings.Add(",@Result");
            strings.Add(",@Memo");
            strings.Add(",@Available");
            strings.Add(",@UpdateTime");
            strings.Add(")");

            // The success flag and message come straight from Begin; nothing is added here.
            return await database.Begin(strings.Detail);  
        }

        #endregion

        #region 读取方法

        /// <summary>
        /// Returns only the newest ConditionEndTime among available tasks of the given type, type 1
        /// by default, as a single value inside the DbResponse; with no matching row the outcome is
        /// decided by GetValue.
        /// </summary>
        public async static Task<DbResponse> GetLatestTaskByConditionEndTime(string connstr, byte collectionType = 1)
        {
            DbReaderAsync database = new DbReaderAsync(connstr);

            Strings strings = new Strings();
            database.AddParameter(collectionType, "@CollectionType", global::System.Data.SqlDbType.TinyInt);
            strings.Add("SELECT TOP 1 ConditionEndTime");
            strings.Add("FROM CollectionTask");
            strings.Add("WHERE Available=1 and CollectionType=@CollectionType");
            // Descending order with TOP 1 picks the latest end time; ties make no difference since
            // only the value is read.
            strings.Add("order by ConditionEndTime desc");

            return await database.GetValue(strings.Detail);
        }

        /// <summary>
        /// 查询未处理任务集合(当前的Progress字段值为0)
        /// </summary>
        public async static Task<DbResponse> Retrieve(string connstr, byte ct, int offset = 0, int limit = 50)
        {
            // Pending tasks of type ct come back oldest UpdateTime first, so the least recently
            // touched work is served first.
            DbReaderAsync database = new DbReaderAsync(connstr);

            Strings strings = new Strings();
            database.AddParameter(ct, "@CollectionType", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(offset, "@offset", global::System.Data.SqlDbType.Int);
            database.AddParameter(limit, "@limit", global::System.Data.SqlDbType.Int);

            strings.Add("SELECT CollectionId");
            strings.Add(",CollectionType");
            strings.Add(",ConditionStartTime");
            strings.Add(",ConditionEndTime");
            strings.Add(",IntervalDayCount");
            strings.Add(",ExecutionStartTime");
            strings.Add(",ExecutionEndTime");
            strings.Add(",ExecutionType");
            strings.Add(",Progress");
            strings.Add(",Result");
            strings.Add(",Memo");
            strings.Add(",Available");
            strings.Add(",UpdateTime");
            strings.Add("FROM dbo.CollectionTask");
            // Progress=0 is the filter that separates pending tasks; a task leaves this list once
            // UpdateProgress writes another Progress value or UpdateAvailable turns it off.
            strings.Add("WHERE Available=1 and Progress=0 and CollectionType=@CollectionType");
            strings.Add("order by UpdateTime");
            // OFFSET/FETCH needs the ORDER BY above. Example: offset 50 and limit 50 return the
            // 51st to 100th rows in that order.
            strings.Add("OFFSET @offset ROWS");
            strings.Add("FETCH NEXT @limit ROWS ONLY");

            return await database.GetList<Entity.System.CollectionItem>(strings.Detail);
        }

        /// <summary>
        /// 查询所有任务集合
        /// </summary>
        public async static Task<DbResponse> RetrieveAll(string connstr, int offset = 0, int limit = 50)
        {
            // Returns one page of available tasks, newest UpdateTime first, together with the
            // total number of available rows so a caller can work out page counts.
            DbResponse rsp = new DbResponse(false);

            //查询总行数
            uint rowcount = 0;
            Strings countSql = new Strings();
            countSql.Add("SELECT count(CollectionId)");
            countSql.Add("FROM CollectionTask");
            countSql.Add("WHERE Available=1");

            try
            {
                // The count uses its own SqlConnection and SqlCommand, opened and disposed inside
                // this block; any failure there, including opening the connection, ends the method
                // with the message below.
                using (global::System.Data.SqlClient.SqlConnection conn = new global::System.Data.SqlClient.SqlConnection(connstr))
                {
                    conn.Open();

                    using (global::System.Data.SqlClient.SqlCommand cmd = new global::System.Data.SqlClient.SqlCommand(countSql.ToString(), conn))
                    {
                        using (global::System.Data.SqlClient.SqlDataReader sdr = cmd.ExecuteReader())
                        {
                            // Only the first row is read, since COUNT returns a single row, and
                            // its value is parsed to uint through its string form; with no row
                            // read, rowcount stays 0.
                            while (sdr.Read())
                            {
                                rowcount = uint.Parse(sdr[0].ToString());
                                break;
                            }
                        }
                    }
                }
            }
            catch (global::System.Exception ex)
            {
                rsp.msg = "查询总行数触发异常-" + ex.Message;
                return rsp;
            }

            //查询具体数据
            DbReaderAsync database = new DbReaderAsync(connstr);
            Strings listSql = new Strings();

            // offset and limit are bound to this reader only; the count query above ignores them,
            // so totalrowcount always covers every available row.
            database.AddParameter(offset, "@offset", global::System.Data.SqlDbType.Int);
            database.AddParameter(limit, "@limit", global::System.Data.SqlDbType.Int);

            listSql.Add("SELECT CollectionId");
            listSql.Add(",CollectionType");
            listSql.Add(",ConditionStartTime");
            listSql.Add(",ConditionEndTime");
            listSql.Add(",IntervalDayCount");
            listSql.Add(",ExecutionStartTime");
            listSql.Add(",ExecutionEndTime");
            listSql.Add(",ExecutionType");
            listSql.Add(",Progress");
            listSql.Add(",Result");
            listSql.Add(",Memo");
            listSql.Add(",Available");
            listSql.Add(",UpdateTime");
            listSql.Add("FROM CollectionTask");
            listSql.Add("WHERE Available=1");
            // Newest first here, the opposite of Retrieve's oldest-first pending queue.
            listSql.Add("order by UpdateTime desc");
            listSql.Add("OFFSET @offset ROWS");
            listSql.Add("FETCH NEXT @limit ROWS ONLY");

            DbResponse response = await database.GetList<Entity.System.CollectionItem>(listSql.Detail);
            // A failed page read drops the count and returns a message prefixed with the list
            // error.
            if (!response.success)
            {
                rsp.msg = "查询数据集合出错-" + response.msg;
                return rsp;
            }

            rsp.success = true;
            // entity becomes an anonymous object with list and totalrowcount, e.g. list holding 50
            // rows and totalrowcount 230 for the first page of 230 tasks.
            rsp.entity = new { list = response.entity, totalrowcount = rowcount };
            return rsp;
        }
        #endregion
      
        #region 修改方法

        ///<summary>
        /// 修改状态
        ///</summary>
        ///<param name="connstr">数据库连接字符串</param>
        ///<param name="item">数据实体</param>
        ///<returns>操作结果</returns>
        public async static Task<DbResponse> UpdateAvailable(string connstr, Entity.System.CollectionItem item)
        {
            DbResponse rsp = new DbResponse(false);
            if (item == null)
            {
                rsp.msg = "参数有误";
                return rsp;
            }

            Strings strings = new Strings();
            DbWriterAsync database = new DbWriterAsync(connstr);

            database.AddParameter(item.CollectionId, "@CollectionId", global::System.Data.SqlDbType.UniqueIdentifier);
            // Only Available and UpdateTime change, and the row is matched by CollectionId; an id
            // with no row updates nothing, and whether that counts as failure depends on Begin.
            database.AddParameter(item.Available, "@Available", global::System.Data.SqlDbType.Bit);
            database.AddParameter(item.UpdateTime, "@UpdateTime", global::System.Data.SqlDbType.DateTime);

            strings.Add("UPDATE CollectionTask");
            strings.Add("   SET Available=@Available");
            strings.Add("      ,UpdateTime = @UpdateTime");
            strings.Add(" WHERE CollectionId=@CollectionId");

            return await database.Begin(strings.Detail);  
        }

        /// <summary>
        /// 通过CollectionId更新执行相关字段:
        ///  (1)执行开始时间
        ///  (2)执行截止时间
        ///  (3)执行方式
        ///  (4)执行进度
        ///  (5)执行结果
        ///</summary>
        ///<param name="connstr">数据库连接字符串</param>
        ///<param name="item">数据实体</param>
        ///<returns>操作结果</returns>
        public async static Task<DbResponse> UpdateProgress(string connstr, Entity.System.CollectionItem item)
        {
            // Writes every execution field from item at once, so each of those columns takes
            // whatever item holds, including fields the caller did not fill.
            DbResponse rsp = new DbResponse(false);
            if (item == null)
            {
                rsp.msg = "参数有误";
                return rsp;
            }

            Strings strings = new Strings();
            DbWriterAsync database = new DbWriterAsync(connstr);
            database.AddParameter(item.CollectionId, "@CollectionId", global::System.Data.SqlDbType.UniqueIdentifier);
            database.AddParameter(item.ExecutionStartTime, "@ExecutionStartTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.ExecutionEndTime, "@ExecutionEndTime", global::System.Data.SqlDbType.DateTime);
            database.AddParameter(item.ExecutionType, "@ExecutionType", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.Progress, "@Progress", global::System.Data.SqlDbType.TinyInt);
            database.AddParameter(item.Result, "@Result", global::System.Data.SqlDbType.TinyInt);
            // Memo here is NVarChar of 500, wider than the 50-character varchar used in Create.
            database.AddParameter(item.Memo, "@Memo", global::System.Data.SqlDbType.NVarChar,500);
            database.AddParameter(item.UpdateTime, "@UpdateTime", global::System.Data.SqlDbType.DateTime);

            strings.Add("UPDATE CollectionTask");
            strings.Add("   SET ExecutionStartTime = @ExecutionStartTime");
            strings.Add("      ,ExecutionEndTime = @ExecutionEndTime");
            strings.Add("      ,ExecutionType = @ExecutionType");
            strings.Add("      ,Progress = @Progress");
            strings.Add("      ,Result = @Result");
            strings.Add("      ,Memo = @Memo");
            strings.Add("      ,UpdateTime = @UpdateTime");
            // CollectionType, the condition window and Available are not touched by this update.
            strings.Add(" WHERE CollectionId=@CollectionId");

            return await database.Begin(strings.Detail);  
        }
        #endregion

    }
}
