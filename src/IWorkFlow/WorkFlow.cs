using System;

namespace IWorkFlow
{
    public class WorkFlow
    {
        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWF(string arg1, string taskId, out string msg)
        {
            throw new NotImplementedException();
        }

        public IEntity.WorkFlow.WorkFlowTask GetWorkFlowTaskInfoWFOnlyWorkflowAndForm(string arg1, string taskId, out string msg)
        {
            throw new NotImplementedException();
        }
    }
}
