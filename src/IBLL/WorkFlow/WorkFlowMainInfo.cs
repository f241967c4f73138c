/*
 * Carries the task ID and form number that StartWorkFlowTask returns.
 */
namespace IBLL.WorkFlow
{
    public class WorkFlowMainInfo
    {
        public string WorkflowTaskID { get; set; }
        public string WorkflowBh { get; set; }
    }
}
