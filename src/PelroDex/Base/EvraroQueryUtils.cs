/*
 * Builds SQL text from grid and query-form input: an ORDER BY clause from a grid's sort state, and
 * WHERE conditions from an '&'-joined key=value string that GetWhereDic parses. The three
 * GetWhereBy methods look up form keys in that parsed input and emit ' and column = ...' pieces,
 * doubling quotes in values through EscapeValue. Every WHERE fragment starts with ' and ', so it
 * follows an existing condition. When no key matches, ' and 1=2' is emitted so the query returns
 * no rows.
 */
using System;
using System.Collections.Generic;

namespace PelroDex.Base
{
    /// <summary>
    /// 查询语句拼接工具
    /// </summary>
    public class EvraroQueryUtils
    {

        /// <summary>
        /// 获取order by从表格组件中
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public string GetOrderBy(WebPage.Page.GridMiniUIListController page)
        {
            // sortField must not be null, because only the empty string takes the default branch.
            string sortField = page.sortField;
            string sortOrder = page.sortOrder;
            string retVal = "";
            if (sortField != "")
            {
                // A leading "m_" is cut, so "m_Name" becomes "Name".
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                // A field with any other character gets the same default as an empty one. For
                // example, 'Name desc' contains a space and gives ' order by ID desc'.
                if (!IsSafeColumn(sortField))
                    return " order by ID desc";
                // The direction is matched ignoring case and kept as given; anything else is
                // emptied. So 'm_Name' with 'ASC' gives ' order by Name ASC', and with 'up' gives
                // ' order by Name '.
                if (!string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase))
                    sortOrder = "";
                retVal = " order by " + sortField + " " + sortOrder;
            }
            else
                retVal = " order by ID desc";
            return retVal;
        }

        /// <summary>
        /// Only letters, digits, '_' and '.' pass, so a qualified name like 't.Name' is accepted.
        /// char.IsLetterOrDigit also admits non-Latin letters, so Chinese column names pass too.
        /// </summary>
        private static bool IsSafeColumn(string column)
        {
            if (string.IsNullOrEmpty(column))
                return false;
            foreach (char c in column)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                    return false;
            }
            return true;
        }

        private static string EscapeValue(string value)
        {
            // Doubling each single quote keeps the value inside one quoted SQL literal, so O'Neil
            // becomes O''Neil.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取查询组件中的条件
        /// </summary>
        /// <param name="defaultwhere"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetWhereDic(string defaultwhere)
        {
            Dictionary<string, string> dcadditionalwhere = new Dictionary<string, string>();
            string[] wherelist = defaultwhere.Split('&');
            // Only the first piece is tested, so an empty string or input starting with '&' (such
            // as '&a=1') yields an empty dictionary. defaultwhere itself must not be null.
            if (wherelist.Length != 0 && wherelist[0] != "")
            {
                for (int j = 0; j < wherelist.Length; j++)
                {
                    string tpstr = wherelist[j];
                    // The piece is split at its first '=', so 'b=x=y' gives key 'b' and value
                    // 'x=y'. Pieces lacking '=' or starting with it are dropped, and a repeated
                    // key keeps its last value.
                    int index = tpstr.IndexOf("=");
                    if (index > 0)
                    {
                        string key = tpstr.Substring(0, index);
                        string value = tpstr.Substring(index + 1);
                        dcadditionalwhere[key] = value;
                    }
                }
            }
            return dcadditionalwhere;

        }

        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="defaultwhere"></param>
        /// <param name="captionwhere"></param>
        /// <param name="captionname"></param>
        /// <returns></returns>
        public string GetWhereBy(string defaultwhere, string captionwhere, string captionname)
        {
            string retval = "";
            Dictionary<string, string> dcadditionalwhere = GetWhereDic(defaultwhere);
            //适配多表查询的查询条件
            if (dcadditionalwhere.ContainsKey(captionname))
            {
                // captionname is the key looked up in the input, while captionwhere is the column
                // text written to SQL. For example, key 'name', column 't.Name' and input 'name=A'
                // give " and t.Name = 'A'".
                string divname = captionwhere;
                string value = dcadditionalwhere[captionname];
                retval = retval + " and " + divname + " = '" + EscapeValue(value) + "'";
            }
            else
            {   // 当查询条件不存在，设定1=2
                retval += " and 1=2";
            }
            return retval;
        }

        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="defaultwhere"></param>
        /// <param name="captionwheres"></param>
        /// <param name="captionnames"></param>
        /// <returns></returns>
        public string GetWhereBys(string defaultwhere, string[] captionwheres, string[] captionnames)
        {
            string retval = "";
            Dictionary<string, string> dcadditionalwhere = GetWhereDic(defaultwhere);
            bool bl = false;
            // captionnames is read at the same index, so it must be at least as long as
            // captionwheres. Each matched pair adds its own condition, and ' and 1=2' appears only
            // when none matched.
            for (int i = 0; i < captionwheres.Length; i++)
            {
                string captionwhere = captionwheres[i];
                string captionname = captionnames[i];

                //适配多表查询的查询条件
                if (dcadditionalwhere.ContainsKey(captionname))
                {
                    string divname = captionwhere;
                    string value = dcadditionalwhere[captionname];
                    retval = retval + " and " + divname + " = '" + EscapeValue(value) + "'";
                    bl = true;
                }
            }
            if (!bl)
            {
                retval += " and 1=2";
            }
            return retval;
        }

        /// <summary>
        /// 获取查询语句 (1为like '%key%' ,2为= 'key')
        /// </summary>
        /// <param name="defaultwhere"></param>
        /// <param name="captionwheres"></param>
        /// <param name="captionnames"></param>
        /// <param name="lstLikeCol"></param>
        /// <returns></returns>
        public string GetWhereByLike(string defaultwhere, string[] captionwheres, string[] captionnames, List<string> lstLikeCol)
        {
            string retval = "";
            Dictionary<string, string> dcadditionalwhere = GetWhereDic(defaultwhere);
            bool bl = false;
            for (int i = 0; i < captionwheres.Length; i++)
            {
                string captionwhere = captionwheres[i];
                string captionname = captionnames[i];

                //适配多表查询的查询条件
                if (dcadditionalwhere.ContainsKey(captionname))
                {
                    string divname = captionwhere;
                    string value = dcadditionalwhere[captionname];
                    // Membership is tested on the column text, not on the input key. Listed
                    // columns get a substring match " like '%v%'", and others get an exact match.
                    if (lstLikeCol.Contains(divname))
                    {
                        retval = retval + " and " + divname + " like '%" + EscapeValue(value) + "%'";
                    }
                    else
                    {
                        retval = retval + " and " + divname + " = '" + EscapeValue(value) + "'";
                    }

                    bl = true;
                }
            }
            if (!bl)
            {
                retval += " and 1=2";
            }
            return retval;
        }
    }
}
