/*
 * Lets the user given at construction claim a shared task. It checks the task against that user,
 * then marks it in progress and removes the other live copies of the same node on the same form.
 */
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace IWorkFlow
{
    public class WorkFlowTaskControl
    {
        private readonly string user;

        public WorkFlowTaskControl(string userName)
        {
            user = userName;
        }

        /// <summary>
        /// 认领任务：当前用户的待办任务转为在办，同一节点发给别人的同类待办副本 (如候选办理人各一份) 删除 (Delflag=0)；再次认领不变
        /// </summary>
        public bool SFTaskOnlyOneUsed(string arg1, string taskId, out string msg)
        {
            // A task whose Delflag was already set to 0 by another user's claim fails here, and so
            // does a finished task (Workstatus 1).
            DataSet data = SQLCommon.ExecDataSetSQLScript("select * from WORKFLOWTASK where ID=@ID and 办理人=@办理人 and Delflag<>0 and Workstatus in (2,3)", new SqlParameter("@ID", taskId ?? ""), new SqlParameter("@办理人", user));
            if (data == null)
            {
                msg = "任务已由他人办理";
                return false;
            }
            DataRow row = data.Tables[0].Rows[0];
            SQLCommon.UpdateTableData("WORKFLOWTASK", new string[] { "Workstatus" }, new string[] { "3" }, "ID=@ID", new SqlParameter("@ID", row["ID"]));
            // Copies are matched by 表单guid, 任务名称 and 属性 and exclude this ID, so the claimed task
            // itself stays live.
            SQLCommon.UpdateTableData("WORKFLOWTASK", new string[] { "Delflag" }, new string[] { "0" }, "表单guid=@表单guid and 任务名称=@任务名称 and 属性=@属性 and ID<>@ID and Delflag<>0 and Workstatus in (2,3)",
                new SqlParameter("@表单guid", row["表单guid"]), new SqlParameter("@任务名称", row["任务名称"]), new SqlParameter("@属性", row["属性"]), new SqlParameter("@ID", row["ID"]));
            msg = "";
            return true;
        }
    }
}
