/*
 * Issues serial numbers: 类型 selects a SERNUMRULE format whose {key} placeholders are filled from
 * the json to form a prefix, and SERNUMCOUNT counts per prefix under a process-wide lock.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using DBUtility;

namespace IWorkFlow
{
    /// <summary>
    /// 流水号：按 SERNUMRULE 中 类型 的格式生成前缀，SERNUMCOUNT 按前缀计数
    /// </summary>
    public static class Sernum
    {
        private static readonly object locker = new object();

        /// <summary>
        /// json 形如 {'类型':'档案二级移交单','项目号':'…'}；没有此类型的规则时返回 ""
        /// </summary>
        public static string Get(string json, UserMngInfo.UserMng user)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            // Only single-quoted 'key':'value' pairs are read; a repeated key keeps its last
            // value, and null json gives no pairs, so "" is returned.
            foreach (Match m in Regex.Matches(json ?? "", @"'([^']*)'\s*:\s*'([^']*)'"))
            {
                keys[m.Groups[1].Value] = m.Groups[2].Value;
            }
            string type;
            if (!keys.TryGetValue("类型", out type))
            {
                return "";
            }
            DataSet rule = SQLCommon.ExecDataSetSQLScript("select 格式 from SERNUMRULE where 类型=@类型", new SqlParameter("@类型", type));
            if (rule == null)
            {
                return "";
            }
            // For example, format 'JY{项目号}-' with 项目号 'A7' gives prefix 'JYA7-'; a placeholder
            // with no matching key becomes empty.
            string prefix = Regex.Replace(rule.Tables[0].Rows[0]["格式"].ToString(), @"\{([^}]*)\}", m => keys.ContainsKey(m.Groups[1].Value) ? keys[m.Groups[1].Value] : "");
            lock (locker)
            {
                DataSet count = SQLCommon.ExecDataSetSQLScript("select 当前值 from SERNUMCOUNT where 前缀=@前缀", new SqlParameter("@前缀", prefix));
                // A null result is taken as no counter row, so the prefix starts at 1 with a new
                // row; otherwise a stored 5 is saved as 6 and prefix plus '6' is returned.
                int next = count == null ? 1 : System.Convert.ToInt32(count.Tables[0].Rows[0]["当前值"]) + 1;
                if (count == null)
                {
                    SQLCommon.AddDataInfo(new string[] { "前缀", "当前值" }, new string[] { prefix, "1" }, "SERNUMCOUNT", "ID", "");
                }
                else
                {
                    SQLCommon.UpdateTableData("SERNUMCOUNT", new string[] { "当前值" }, new string[] { next.ToString() }, "前缀=@前缀", new SqlParameter("@前缀", prefix));
                }
                return prefix + next;
            }
        }
    }
}
