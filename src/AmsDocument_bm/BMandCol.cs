/*
 * Reads per-table column settings from AMS_BMCOL and turns them into grid configuration text.
 * GetBM picks the most specific configuration level present for the user and second-level
 * department, fills the alias-to-column dictionaries, and stores each alias's width and alignment
 * in this instance's fields. GetColumnWithBM_Width_Align_Sort_Search_NotOne then builds header and
 * field definitions from those dictionaries and stored values. It should therefore run on the same
 * instance after GetBM; otherwise every column falls back to width 100 and left alignment.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace AmsDocument_bm
{
    /// <summary>
    /// 表格列的别名、宽度、对齐、排序与查询 (AMS_BMCOL)：用户的配置优先，其次二级部门的，最后是缺省的 ('')
    /// </summary>
    public class BMandCol
    {
        /// <summary>
        /// Alias to width text, filled by GetBM and read when headers are built; entries from
        /// earlier GetBM calls on this instance are overwritten by alias but never cleared.
        /// </summary>
        private Dictionary<string, string> width = new Dictionary<string, string>();
        private Dictionary<string, string> align = new Dictionary<string, string>();

        /// <summary>
        /// 四个字典都是 别名 → 列名，按显示顺序：全部列、列表列、可排序列、可查询列
        /// </summary>
        public bool GetBM(string ejbmdm, string userName, string tableName, out Dictionary<string, string> dbm, out Dictionary<string, string> list, out Dictionary<string, string> sort, out Dictionary<string, string> search, out string msg)
        {
            dbm = new Dictionary<string, string>();
            list = new Dictionary<string, string>();
            sort = new Dictionary<string, string>();
            search = new Dictionary<string, string>();
            msg = "";
            // The computed 级别 ranks rows: a user-specific row adds 2 and a department-specific row
            // adds 1, so user plus department is 3, user only 2, department only 1 and default 0.
            // Sorting by 级别 descending puts the most specific level first, and 排序号 orders the
            // columns within it.
            DataSet data = SQLCommon.ExecDataSetSQLScript("select *, (case when 登录名<>'' then 2 else 0 end) + (case when 二级部门代码<>'' then 1 else 0 end) as 级别 from AMS_BMCOL where 表名=@表名 and 二级部门代码 in ('', @二级部门代码) and 登录名 in ('', @登录名) order by 级别 desc, 排序号",
                new SqlParameter("@表名", tableName ?? ""), new SqlParameter("@二级部门代码", ejbmdm ?? ""), new SqlParameter("@登录名", userName ?? ""));
            // Null means no rows or a failed query; any non-null result has at least one row,
            // which makes Rows[0] below valid.
            if (data == null)
            {
                msg = "没有配置 " + tableName + " 的显示列";
                return false;
            }
            // Only rows of the first (highest) level are used. For example, if a user has level-2
            // rows and the department has level-1 rows, the department rows are ignored rather
            // than merged.
            string level = data.Tables[0].Rows[0]["级别"].ToString();
            foreach (DataRow row in data.Tables[0].Rows)
            {
                string bm = row["别名"].ToString();
                // A repeated alias within the chosen level keeps only its first row by 排序号, which
                // also keeps Dictionary.Add from throwing.
                if (row["级别"].ToString() != level || dbm.ContainsKey(bm))
                {
                    continue;
                }
                dbm.Add(bm, row["列名"].ToString());
                list.Add(bm, row["列名"].ToString());
                width[bm] = row["宽度"].ToString();
                align[bm] = row["对齐"].ToString();
                if (row["可排序"].ToString() == "1")
                {
                    sort.Add(bm, row["列名"].ToString());
                }
                if (row["可查询"].ToString() == "1")
                {
                    search.Add(bm, row["列名"].ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// 字段列表：fields 的列名去掉 notWord (逗号分隔) 中的
        /// </summary>
        public bool GetWordFiled(Dictionary<string, string> fields, string notWord, out List<string> wordList, out string msg)
        {
            wordList = new List<string>();
            msg = "";
            // Names are split on commas without trimming and matched exactly, so 'ID, guid'
            // excludes ID but not guid.
            List<string> not = new List<string>((notWord ?? "").Split(','));
            foreach (string field in fields.Values)
            {
                if (!not.Contains(field))
                {
                    wordList.Add(field);
                }
            }
            return true;
        }

        /// <summary>
        /// 在 colname 后追加各列的表头 (查询、排序图标)，cols 为 {name:'列名'},…；notCols 形如 ",ID,guid,"
        /// </summary>
        public bool GetColumnWithBM_Width_Align_Sort_Search_NotOne(Dictionary<string, string> dbm, Dictionary<string, string> sort, Dictionary<string, string> search, string notCols, string firstCol, ref string colname, ref string cols, out string msg)
        {
            msg = "";
            List<string> heads = new List<string>();
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, string> pair in dbm)
            {
                // notCols needs a comma on each side of every name: ',ID,guid,' skips ID, but
                // 'ID,guid' does not; null skips nothing.
                if ((notCols ?? "").Contains("," + pair.Value + ","))
                {
                    continue;
                }
                // Single quotes in the alias are backslash-escaped because the alias sits inside a
                // single-quoted literal.
                string bm = pair.Key.Replace("'", "\\'");
                string head = "{header:'<span >" + bm + "</span>";
                if (search.ContainsKey(pair.Key))
                {
                    head += "<img onclick=search(this.id) style=cursor:pointer id=\\\"s_" + bm + "\\\" align=absmiddle border=0 alt=查询 src=/images/query.gif >";
                }
                if (sort.ContainsKey(pair.Key))
                {
                    head += "<img onclick=\\\"Msort(this.id)\\\" id=\\\"m_" + bm + "\\\" sort=\\\"asc\\\" border=0 alt=\\\"排序\\\" src=\\\"/images/expand_arrow.png\\\" class=\\\"alignright\\\">";
                }
                string w;
                string a;
                heads.Add(head + " ', dataIndex: '" + pair.Value + "', field: '" + pair.Value + "',allowSort:false, sortable: " + (sort.ContainsKey(pair.Key) ? "true" : "false")
                    + ",width: " + (width.TryGetValue(pair.Key, out w) ? w : "100") + ", align:'" + (align.TryGetValue(pair.Key, out a) ? a : "left") + "'}");
                names.Add("{name:'" + pair.Value + "'}");
            }
            // colname is extended, with a separating comma only when both it and the new headers
            // are non-empty; cols is replaced outright.
            colname = colname + (colname != "" && heads.Count > 0 ? "," : "") + string.Join(",", heads);
            cols = string.Join(",", names);
            return true;
        }
    }
}
