/*
 * Starts workflow instances for the user given at construction. Starting looks up the workflow and
 * its start node, draws a form number from Sernum, inserts the form row, then inserts the first
 * task, which points to that row through a shared guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace IWorkFlow
{
    public class WorkflowControl : WorkFlow
    {
        public WorkflowControl(string userName, string ip, string mac)
        {
            user = userName;
        }

        /// <summary>
        /// 起一个流程实例：在流程的表单表中建表单行 (guid、编号、创建人和给出的字段)，为 userName 建起始节点的在办任务。
        /// SID 没有自己的流程定义时用 'default' 的
        /// </summary>
        public IBLL.WorkFlow.WorkFlowMainInfo StartWorkFlowTask(string workflowSID, string workflowName, string userName, string[] fieldNames, string[] fieldValues, out string msg)
        {
            // The SID's own definition sorts before the 'default' one and top 1 keeps the first
            // row, so a SID with its own definition wins; a node marked 起始节点='是' is also required.
            DataSet flow = SQLCommon.ExecDataSetSQLScript("select top 1 w.ID, w.表单, w.编号列, n.节点名称, n.属性 from WORKFLOW w, WORKFLOWNODE n where n.流程ID=w.ID and n.起始节点='是' and w.流程编号=@流程编号 and w.SID in (@SID, 'default') order by case when w.SID='default' then 1 else 0 end", new SqlParameter("@流程编号", workflowName), new SqlParameter("@SID", workflowSID ?? ""));
            // With no SERNUMRULE rule this is "", which is reported as the workflow being
            // undefined.
            string bh = GetNewID(workflowName);
            if (flow == null || bh == "")
            {
                msg = "流程" + workflowName + "未定义";
                return null;
            }
            DataRow def = flow.Tables[0].Rows[0];
            string guid = Guid.NewGuid().ToString();
            // The fixed columns are appended after the caller's, so fieldNames and fieldValues
            // must pair up by position.
            List<string> names = new List<string>(fieldNames) { "guid", def["编号列"].ToString(), "创建人" };
            List<string> values = new List<string>(fieldValues) { guid, bh, userName };
            long id = SQLCommon.AddDataInfo(names.ToArray(), values.ToArray(), def["表单"].ToString(), "ID", "");
            // The task is inserted only if the form insert gave id >= 0; its ID then replaces id,
            // so the check below catches either insert failing.
            if (id >= 0)
            {
                id = SQLCommon.AddDataInfo(new string[] { "流程ID", "表单guid", "编号", "任务名称", "起始节点", "属性", "办理人", "Workstatus", "Delflag", "执行结果" },
                    new string[] { def["ID"].ToString(), guid, bh, def["节点名称"].ToString(), "是", def["属性"].ToString(), userName, "3", "1", "" }, "WORKFLOWTASK", "ID", "");
            }
            if (id <= 0)
            {
                msg = "流程保存失败";
                return null;
            }
            msg = "";
            return new IBLL.WorkFlow.WorkFlowMainInfo { WorkflowTaskID = id.ToString(), WorkflowBh = bh };
        }

        /// <summary>
        /// 新表单的编号：按 SERNUMRULE 中 '流程&lt;流程编号&gt;' 的格式，如 JY20250101-1；没有规则时返回 ""
        /// </summary>
        public string GetNewID(string workflowName)
        {
            // The type is '流程' plus workflowName, as '流程0-12', and 日期 is today as yyyyMMdd, which
            // a rule's {日期} placeholder can use.
            return Sernum.Get("{'类型':'流程" + workflowName + "','日期':'" + DateTime.Now.ToString("yyyyMMdd") + "'}", null);
        }

        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(string arg1, string taskId, ref string msg)
        {
            // Hides the base method so callers can pass msg by ref; the result is the same as the
            // base version's.
            return base.GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(arg1, taskId, out msg);
        }
    }
}
