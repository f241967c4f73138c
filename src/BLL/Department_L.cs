/*
 * Looks up one department by GUID and copies the first matching row's GUID, Tree and DWDM into a
 * Model.Department; it returns null when nothing matches or the query fails.
 */
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace BLL
{
    public class Department_L
    {
        /// <summary>
        /// 按 GUID 取部门，没有时返回 null
        /// </summary>
        public Model.Department GetDepartment(string guid)
        {
            DataSet data = SQLCommon.ExecDataSetSQLScript("select GUID, Tree, DWDM from DB_DEPARTMENT where GUID=@guid", new SqlParameter("@guid", guid ?? ""));
            if (data == null)
            {
                return null;
            }
            DataRow row = data.Tables[0].Rows[0];
            return new Model.Department { GUID = row["GUID"].ToString(), Tree = row["Tree"].ToString(), DWDM = row["DWDM"].ToString() };
        }
    }
}
