using System;

namespace IWorkFlow
{
    public class WorkflowControl : WorkFlow
    {
        public WorkflowControl(string userName, string ip, string mac)
        {
        }

        public IBLL.WorkFlow.WorkFlowMainInfo StartWorkFlowTask(string workflowSID, string workflowName, string userName, string[] fieldNames, string[] fieldValues, out string msg)
        {
            throw new NotImplementedException();
        }

        public string GetNewID(string workflowName)
        {
            throw new NotImplementedException();
        }

        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(string arg1, string taskId, ref string msg)
        {
            throw new NotImplementedException();
        }
    }
}
