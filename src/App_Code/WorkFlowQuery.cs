using System;

namespace App_Code
{
    /// <summary>
    /// 查询设计器的配置：列表页面以 ?guid= 指定
    /// </summary>
    public class WorkFlowQuery
    {
        public WorkFlowQuery(string guid)
        {
            throw new NotImplementedException();
        }

        public string TableName { get; set; }
        public string IdName { get; set; }
        public WorkFlowQueryField[] DisPlayField { get; set; }
        public string Colname { get; set; }
        public string Colinfo { get; set; }
        public string Showword { get; set; }
        public string DefaultSort { get; set; }
        public string TotalCondition { get; set; }
    }

    public class WorkFlowQueryField
    {
        public string FieldName { get; set; }
    }
}
