/*
 * Holds one WORKFLOWTASK row as WorkFlow reads it, with the task's form rows in FormData;
 * Workstatus and Delflag stay integers.
 */
using System.Data;

namespace IEntity.WorkFlow
{
    public class WorkFlowTask
    {
        public int ID { get; set; }
        public DataSet FormData { get; set; }
        public int Delflag { get; set; }
        public int Workstatus { get; set; }
        public string 起始节点 { get; set; }
        public string 属性 { get; set; }
        public string 执行结果 { get; set; }
        public string 任务名称 { get; set; }
    }
}
