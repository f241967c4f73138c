/*
 * Lists a department's direct children from DB_DEPARTMENT by Father_GUID, with counts of users
 * whose 单位代码 equals the child's DWDM and of its own children; a null parentGuid is queried as
 * empty.
 */
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace UserMngInfo
{
    public static class DWDMControl
    {
        /// <summary>
        /// 下级部门 (parentGuid 为 "0" 时是顶层) 及其人数、下级部门数，没有时返回 null
        /// </summary>
        public static DataSet DepartmentList(string parentGuid)
        {
            return SQLCommon.ExecDataSetSQLScript("select d.ID, d.GUID, d.DWMC, d.Father_ID, d.Father_GUID, d.Tree, d.DWDM, (select count(*) from USERMNG u where u.单位代码=d.DWDM) as 有人, (select count(*) from DB_DEPARTMENT c where c.Father_GUID=d.GUID) as 有子部门 from DB_DEPARTMENT d where d.Father_GUID=@guid order by d.ID", new SqlParameter("@guid", parentGuid ?? ""));
        }
    }
}
