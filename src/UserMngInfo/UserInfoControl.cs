/*
 * Reads the users of one department from USERMNG by 单位代码, ordered by USERMNG_ID, either all of
 * them or only those whose 角色 is null or empty; a null dwdm is queried as an empty string.
 */
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace UserMngInfo
{
    public static class UserInfoControl
    {
        /// <summary>
        /// 部门 (单位代码) 的用户，没有时返回 null
        /// </summary>
        public static DataSet UserMngList(string dwdm)
        {
            return SQLCommon.ExecDataSetSQLScript("select USERMNG_ID, 登录名, 姓名, 禁止 from USERMNG where 单位代码=@dwdm order by USERMNG_ID", new SqlParameter("@dwdm", dwdm ?? ""));
        }

        /// <summary>
        /// 部门中没有角色的用户，没有时返回 null
        /// </summary>
        public static DataSet GetNoRoleUser(string dwdm)
        {
            return SQLCommon.ExecDataSetSQLScript("select USERMNG_ID, 登录名, 姓名, 禁止 from USERMNG where 单位代码=@dwdm and isnull(角色,'')='' order by USERMNG_ID", new SqlParameter("@dwdm", dwdm ?? ""));
        }
    }
}
