/*
 * Sets one WORKFLOWTASK row's Workstatus through SQLCommon.UpdateTableData, matching the row by
 * ID, which goes in as a SQL parameter.
 */
using System.Data.SqlClient;
using DBUtility;

namespace IDAL.WorkFlow
{
    public class WorkFlowTask_ID
    {
        /// <summary>
        /// 改任务的 Workstatus (1 已办、2 待办、3 在办)，返回改动的行数
        /// </summary>
        public int UpdateWorkStatus(string workStatus, string id)
        {
            return SQLCommon.UpdateTableData("WORKFLOWTASK", new string[] { "Workstatus" }, new string[] { workStatus }, "ID=@ID", new SqlParameter("@ID", id));
        }
    }
}
