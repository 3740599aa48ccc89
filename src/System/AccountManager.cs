/*
 * Checks a login name and password hash against active Account rows and, on a match, fills acc
 * with the account's id, name and update time.
 */
#region Import namespace

using Tudao.Core.General.Text;
using Tudao.Core.Db.MsSqlServer;
using JackyunService.Entity.System;
#endregion

namespace JackyunService.Business.System
{
    public class AccountManager
    {
        public static bool AuthenticatePassword(string connstr, ref bool authResult, ref Account acc, ref string debuglog)
        {
            // acc has to be non-null because its LoginName and LoginPasswordHash supply the query
            // parameters.
            if (acc == null)
            {
                debuglog = "AccountManager.AuthenticatePassword()参数有误";
                return false;
            }

            bool exist = false;
            authResult = false;
            Strings strings = new Strings();
            DbReader database = new DbReader(connstr, false);

            database.AddParameter(acc.LoginName, "@LoginName", global::System.Data.SqlDbType.VarChar, 50);
            database.AddParameter(acc.LoginPasswordHash, "@LoginPasswordHash", global::System.Data.SqlDbType.VarChar, 128);

            // LoginPasswordHash is selected as an empty literal so the stored hash never comes
            // back into acc.
            strings.Add(@"select top 1 a.AccountId,a.AccountName,a.UpdateTime,'' as LoginPasswordHash");
            strings.Add("from Account as a");
            strings.Add("where a.Available=1");
            strings.Add("   and a.LoginName=@LoginName");
            strings.Add("   and a.LoginPasswordHash=@LoginPasswordHash");
            strings.Add("order by a.AccountId desc");

            // Three outcomes: false means the query failed; true with authResult false means no
            // matching active account; true with authResult true means acc now holds the matched
            // row.
            if (!database.GetRow<Account>(strings.Detail, ref exist, ref acc, ref debuglog))
            {
                debuglog = "读取数据库失败: " + debuglog;
                return false;
            }

            if (!exist)
            {
                debuglog = "账户不存在或密码错误";
                return true;
            }

            acc.LoginPasswordHash = string.Empty;
            authResult = true;
            return true;
        }


    }
}
