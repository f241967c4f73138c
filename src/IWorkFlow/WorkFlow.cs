/*
 * Reads a workflow task for the current user: one query joins WORKFLOWTASK with WORKFLOW to get
 * the task row and its form table name, and a second query loads the form rows by the task's
 * 表单guid. The protected user field, set by subclasses and empty until then, limits results to
 * tasks whose 办理人 equals it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace IWorkFlow
{
    /// <summary>
    /// 流程引擎：读任务 (WORKFLOWTASK) 及其流程 (WORKFLOW) 和表单行；任务只给它的办理人看
    /// </summary>
    public class WorkFlow
    {
        protected string user = "";

        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWF(string arg1, string taskId, out string msg)
        {
            return GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(arg1, taskId, out msg);
        }

        /// <summary>
        /// 按任务 ID 读任务和表单行 (FormData.Tables[0])；没有此任务或不是当前用户的任务时返回 null
        /// </summary>
        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(string arg1, string taskId, out string msg)
        {
            DataSet data = SQLCommon.ExecDataSetSQLScript("select t.*, w.表单 from WORKFLOWTASK t, WORKFLOW w where w.ID=t.流程ID and t.ID=@ID and t.办理人=@办理人", new SqlParameter("@ID", taskId ?? ""), new SqlParameter("@办理人", user));
            if (data == null)
            {
                msg = "任务不存在";
                return null;
            }
            // Only the first returned row is read.
            DataRow row = data.Tables[0].Rows[0];
            IEntity.WorkFlow.WorkFlowTask task = new IEntity.WorkFlow.WorkFlowTask();
            task.ID = Convert.ToInt32(row["ID"]);
            task.任务名称 = row["任务名称"].ToString();
            task.起始节点 = row["起始节点"].ToString();
            task.属性 = row["属性"].ToString();
            task.执行结果 = row["执行结果"].ToString();
            task.Workstatus = Convert.ToInt32(row["Workstatus"]);
            task.Delflag = Convert.ToInt32(row["Delflag"]);
            // 表单表名来自流程定义
            task.FormData = SQLCommon.DataSetSQL("select * from " + row["表单"] + " where guid=@guid", new SqlParameter("@guid", row["表单guid"].ToString()));
            msg = "";
            return task;
        }
    }
}
