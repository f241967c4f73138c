using System;

namespace IWorkFlow
{
    public class WorkFlowTaskControl
    {
        public WorkFlowTaskControl(string userName)
        {
        }

        public bool SFTaskOnlyOneUsed(string arg1, string taskId, out string msg)
        {
            throw new NotImplementedException();
        }
    }
}
