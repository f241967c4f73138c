/*
 * Loads one SYS_QUERYDESIGN row by guid and exposes its table, key, sort and condition, plus grid
 * header and field strings built from the 字段 column. When no row matches or the query fails, the
 * constructor returns early, leaving TableName null and DisPlayField empty.
 * SystemCodeInfo.getWorkFlowQuery uses that null to report a missing configuration.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace App_Code
{
    /// <summary>
    /// 查询设计器的配置：列表页面以 ?guid= 指定，取自 SYS_QUERYDESIGN；没有此配置时 TableName 为 null
    /// </summary>
    public class WorkFlowQuery
    {
        public WorkFlowQuery(string guid)
        {
            // Set before the query so DisPlayField is non-null even when the configuration is
            // missing.
            DisPlayField = new WorkFlowQueryField[0];
            DataSet data = SQLCommon.ExecDataSetSQLScript("select * from SYS_QUERYDESIGN where guid=@guid", new SqlParameter("@guid", guid ?? ""));
            if (data == null)
            {
                return;
            }
            DataRow row = data.Tables[0].Rows[0];
            TableName = row["表名"].ToString();
            IdName = row["主键"].ToString();
            DefaultSort = row["默认排序"].ToString();
            TotalCondition = row["条件"].ToString();
            Colname = Colinfo = Showword = "";
            List<WorkFlowQueryField> fields = new List<WorkFlowQueryField>();
            // 字段："列名:宽度,…"，宽度 0 的列只取数据不显示
            foreach (string item in row["字段"].ToString().Split(','))
            {
                string[] part = item.Split(':');
                fields.Add(new WorkFlowQueryField { FieldName = part[0] });
                // Example: 字段 '标题:200,ID:0,备注' gives three fields but a header only for 标题.
                // Colinfo and Showword both become '标题','ID','备注', with a trailing comma, and the
                // width text is copied as is.
                if (part.Length > 1 && part[1] != "0")
                {
                    Colname += "{header:'" + part[0] + "',field:'" + part[0] + "',width:" + part[1] + "},";
                }
                Colinfo += "'" + part[0] + "',";
                Showword += "'" + part[0] + "',";
            }
            DisPlayField = fields.ToArray();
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
