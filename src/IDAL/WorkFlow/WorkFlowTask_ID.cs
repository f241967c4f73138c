using System;

namespace IDAL.WorkFlow
{
    public class WorkFlowTask_ID
    {
        public int UpdateWorkStatus(string workStatus, string id)
        {
            throw new NotImplementedException();
        }
    }
}
