/*
 * Backs the document archive grids: keyword search with a per-user selection list, turning that
 * selection into borrow records under a workflow task, lending and returning by barcode or ID
 * list, overdue reminders, and the borrow form's document list. Config endpoints return JavaScript
 * object literals whose data URL names the matching getml endpoint. The getml endpoints append SQL
 * to the inherited sqlwhere and parameters to splist, page through SQLCommon.GetPageData and
 * rewrite cells as HTML. AmsDocumentSearch_SaveSelect fills AMS_Document_WJ_select; submission
 * reads it, inserts AMS_Document_jieyue rows, sets 状态 to 借阅审核中 and clears it; lending sets 已借阅,
 * returning sets 状态 to NULL.
 */
using DBUtility;
using IEntity.WorkFlow;
using IWorkFlow;
using SendMSG;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

using WebPage.Page;
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlClient;
using App_Code;
namespace CalroTra
{
    /// <summary>
    /// Query state lives in inherited members (table, sqlwhere, splist, orderby, dictionary, ds,
    /// result). The endpoints append to sqlwhere and splist instead of replacing them; only
    /// AmsDocumentWorkflow_getml assigns both afresh before querying.
    /// </summary>
    public class AmsDocumentWorkController : GridMiniUIListController
    {
        /// <summary>
        /// Returns the search grid's configuration as a JavaScript object literal with unquoted
        /// keys, so it is not strict JSON. The data URL points at AmsDocumentSearch_getml with
        /// local=search, and the grid is tagged with workflow number 0-11.
        /// </summary>
        [HttpPost]
        public string AmsDocumentSearch_getinfo()
        {
            // table has to be set before getColName runs, because GetBM looks up the column
            // mapping for this table.
            table = "AMS_Document_WJ";
            // These fixed leading columns come first; getColName appends the generated columns
            // after them and wraps the whole list in brackets.
            string colname = @"{header:'序号',field:'default_xh',width:30},{header:'状态',field:'状态',width:60},{header:'选择',field:'default_workcontrol',width:30}";
            string selinfo = "";
            string showword = @"'状态','default_workcontrol','default_id','id','default_lx','default_da','default_seexm','default_seeaj','default_sc',";
            string colinfo = @"'id','ml_id','dalx'";//'id'是保留隐藏列
            string openTab = "false";
            string btinfo = @"reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'新建任务'";
            int pageSize = base.getPageSize(this.Request.Path, 0);
            // The arguments cross the parameter names: local colinfo binds to the parameter called
            // showword, and local showword binds to the one called colinfo. The response below
            // swaps them back, so the colinfo key carries the bracketed list and showword carries
            // the plain quoted names.
            getColName(ref colinfo, ref showword, ref selinfo, ref colname);
            // openTab is sent as a literal true here. The local openTab and btinfo values are not
            // part of this response.
            return "{success:true,sys:{openTab:true},lcbh:'0-11',info:{" +
                "mlurl:'/AmsDocumentWork/AmsDocumentSearch_getml?local=search'," +
                "pagesize:" + pageSize +
                ",colinfo:" + showword +
                ",colname:" + colname +
                ",selinfo:" + selinfo +
                ", showword:[" + colinfo + "]}}";
        }
        /// <summary>
        /// Reads the department/user/table column mapping through GetBM, then has
        /// GetColumnWithBM_Width_Align_Sort_Search_NotOne build the column definitions into colname
        /// and the name entries into cols. If either call fails, this.msg is called and the method
        /// returns early, so the ref strings keep the values they came in with.
        /// </summary>
        private void getColName(ref string showword, ref string colinfo, ref string selinfo, ref string colname)
        {
            AmsDocument_bm.BMandCol bm = new AmsDocument_bm.BMandCol();
            Dictionary<string, string> dbm;
            Dictionary<string, string> mlsort;
            Dictionary<string, string> sort;
            Dictionary<string, string> search;
            string msg;
            // dbm, mlsort, sort and search are all outputs of the same GetBM call. Only dbm, sort
            // and search feed the column builder below.
            if (!bm.GetBM(um.二级部门代码, um.UserName, table, out dbm, out mlsort, out sort, out search, out msg))
            {
                this.msg(false, msg);
                return;
            }
            string cols = "";
            //隐藏显示的列（一般有序号，用户无法管理序号是被隐藏的）
            string notcols = ",ID,GUID,guid,xmguid,ajguid,";
            // firstcol is passed empty, so no column is pinned ahead of the mapped ones.
            string firstcol = "";//固定显示的列
            if (!bm.GetColumnWithBM_Width_Align_Sort_Search_NotOne(dbm, sort, search, notcols, firstcol, ref colname, ref cols, out msg))
            {
                this.msg(false, msg);
                return;
            }
            // Worked example: with cols = "{name:'A'},{name:'B'}", selinfo becomes
            // "[{name:'A'},{name:'B'}]". The colinfo parameter becomes "[" plus its incoming text
            // plus cols plus "]".
            colname = "[" + colname + "]";
            selinfo = "[" + cols + "]";
            colinfo = "[" + colinfo + cols + "]";
            // Removing "{name:" and "}" turns the cols entries into a plain quoted list. For
            // example, "{name:'A'},{name:'B'}" becomes "'A','B'", and the incoming value is
            // appended after a comma.
            showword = cols.Replace("{name:", "").Replace("}", "") + "," + showword;
        }
        /// <summary>
        /// Returns one page of AMS_Document_WJ rows for the search grid. It layers the filters onto
        /// sqlwhere in this order: status checkboxes, role/department rights, exclusion of
        /// documents already in borrow form pguid, then keyword LIKE groups. It then sorts, maps
        /// display names to real columns, pages, logs the query, and decorates each row with
        /// checkbox and link HTML.
        /// </summary>
        [HttpPost]
        public string AmsDocumentSearch_getml()
        {
            // dictionary maps a display header to the field the client reads. These three headers
            // point at the default_ fields filled with HTML further down.
            dictionary.Add("选择", "default_workcontrol");
            dictionary.Add("查看案卷", "default_seeaj");
            dictionary.Add("查看项目", "default_seexm");
            // When pguid is present, documents already linked to that borrow form through
            // AMS_Document_jieyue.pgguid are left out, so the same file cannot be added to the
            // form twice.
            string pguid = QueryString(defaultwherevalue, "pguid");
            table = "AMS_Document_WJ";
            AmsDocument_bm.BMandCol bm = new AmsDocument_bm.BMandCol();
            Dictionary<string, string> dbm, mlsort, sort, search;
            string word = "";
            string notword = "ID,id,guid,xmguid,ajguid,创建时间,归档时间";
            List<string> wordlist = null;
            string msg;
            if (!bm.GetBM(um.二级部门代码, um.UserName, table, out dbm, out mlsort, out sort, out search, out msg))
            {
                return this.msg(false, msg);
            }
            // Only the success of GetWordFiled is used here. A failure aborts the request before
            // any filter is built.
            if (!bm.GetWordFiled(mlsort, notword, out wordlist, out msg))
            {
                return this.msg(false, msg);
            }
            // The status filter and the rights filter are appended before the keyword clause. All
            // of them end up ANDed together in the one sqlwhere string.
            GetStateSqlwhere("defaultwhereState");
            // The UserMngInfo.UserMng overload is the one called. It adds a parameterised
            // role-to-department restriction unless the role list contains 档案管理员.
            GetRightSqlwhere(um);//权限
            // Each mlsort value is added as both key and value, so these columns appear under
            // their own names. The ContainsKey check avoids the exception Dictionary.Add throws on
            // a duplicate key, for example if a mapped name equals 选择.
            foreach (string key in mlsort.Keys)
            {
                if (!dictionary.ContainsKey(mlsort[key]))
                {
                    dictionary.Add(mlsort[key], mlsort[key]);
                }
            }
            // Makes sure 状态 is always among the output columns, even when the mapping does not
            // list it.
            if (!dictionary.ContainsKey("状态"))
                dictionary.Add("状态", "状态");
            // A null pguid also passes this test; the ?? below then binds it as an empty string.
            if (pguid != "")
            {
                sqlwhere += " and guid not in ( select wjguid from AMS_Document_jieyue where pgguid=@pguid )";
                splist.Add(new SqlParameter("@pguid", pguid ?? ""));
            }
            // defaultinfo holds the keyword text. Splitting on spaces decides the branch: "abc
            // def" yields two pieces and takes the multi-word branch, and so does "abc " with a
            // trailing space, whose empty piece is then skipped. Only text without any space uses
            // the single-pattern branch.
            string defaultinfo = QueryString(defaultwherevalue, "defaultinfo");
            if (defaultinfo != "")
            {
                // In the multi-word branch index is incremented before use, so parameters are
                // named @default_1, @default_2 and so on. The single-word branch leaves it at 0
                // and binds @default_0.
                int index = 0;
                if (defaultinfo.Split(' ').Length > 1)
                {
                    sqlwhere += " and ";
                    string sqlwhereLike = "";

                    foreach (string str in defaultinfo.Split(' '))
                    {
                        if (str.Trim() == "")
                        { continue; }
                        index++;
                        sqlwhereLike += " ( ";
                        bool first = true;
                        // The configured search columns are preferred. The sortable mlsort columns
                        // are the fallback when search is null or empty.
                        if (search != null && search.Count > 0)
                        {
                            foreach (string value in search.Values)
                            {
                                if (first)
                                {
                                    // Any column whose lower-cased name contains "id" anywhere is
                                    // left out of the LIKE list; this also drops names such as
                                    // guid. The first flag ensures " or " is only written between
                                    // two terms.
                                    if (value.ToLower().IndexOf("id") == -1)
                                    {
                                        sqlwhereLike += value + " like @default_" + index + "  ";
                                        first = false;
                                    }
                                }
                                else
                                {
                                    if (value.ToLower().IndexOf("id") == -1)
                                        sqlwhereLike += " or " + value + " like @default_" + index + "  ";
                                }

                            }
                        }
                        else
                        {
                            foreach(string value in mlsort.Values)
                            {
                                if (first)
                                {
                                    if (value.ToLower().IndexOf("id") == -1)
                                    {
                                        sqlwhereLike += value + " like @default_" + index + "  ";
                                        first = false;
                                    }
                                }
                                else
                                {
                                    if (value.ToLower().IndexOf("id") == -1)
                                        sqlwhereLike += " or " + value + " like @default_" + index + "  ";
                                }
                            }
                        }
                        sqlwhereLike += " ) and";
                        // The parameter is added once per word, after its group is closed. The
                        // LIKE pattern wraps the word in % on both sides, so it matches anywhere
                        // in the value.
                        splist.Add(new SqlParameter("@default_" + index, "%" + str + "%"));
                    }
                    // Each TrimEnd strips trailing copies of one character. Applied to text ending
                    // in " ) and", the three calls remove d, n and a in turn and leave " ) ",
                    // which drops the dangling AND after the last group.
                    sqlwhereLike = sqlwhereLike.TrimEnd('d').TrimEnd('n').TrimEnd('a');
                    sqlwhere += " (" + sqlwhereLike + ") ";

                }
                else
                {
                    // The single-word branch uses the whole defaultinfo as one pattern bound to
                    // @default_0, across the same column choice as above.
                    sqlwhere += " and ( ";
                    bool first = true;
                    if (search != null && search.Count > 0)
                    {
                        foreach (string value in search.Values)
                        {
                            if (first)
                            {
                                if (value.ToLower().IndexOf("id") == -1)
                                {
                                    sqlwhere += value + " like @default_" + index + "  ";
                                    first = false;
                                }
                            }
                            else
                            {
                                if (value.ToLower().IndexOf("id") == -1)
                                    sqlwhere += " or " + value + " like @default_" + index + "  ";
                            }

                        }

                    }
                    else
                    {
                        foreach (string value in mlsort.Values)
                        {
                            if (first)
                            {
                                if (value.ToLower().IndexOf("id") == -1)
                                {
                                    sqlwhere += value + " like @default_" + index + "  ";
                                    first = false;
                                }
                            }
                            else
                            {
                                if (value.ToLower().IndexOf("id") == -1)
                                    sqlwhere += " or " + value + " like @default_" + index + "  ";
                            }
                        }
                    }
                    sqlwhere += " ) ";
                    splist.Add(new SqlParameter("@default_" + index, "%" + defaultinfo + "%"));
                }

            }
            // Sort icons in the generated headers carry ids like m_文件名称, so a leading "m_" is
            // removed to recover the column name.
            string sortField = this.F("sortField") ?? "";
            string sortOrder = this.F("sortOrder") ?? "";
            if (sortField.IndexOf("m_") == 0)
                sortField = sortField.Substring(2);
            // A requested sort is used only when both values are present, the field is a dbm key,
            // and IsSafeSort accepts both. The ORDER BY then uses dbm[sortField], the mapped
            // column, not the raw request text. Anything else falls back to 状态, then newest 创建时间
            // first.
            if (sortOrder != "" && sortField != "" && dbm.ContainsKey(sortField) && IsSafeSort(sortField, sortOrder))
            {
                orderby = " order by " + dbm[sortField] + " " + sortOrder + " ";
            }
            else
            {
                orderby = " order by 状态,创建时间 desc";
            }

            // Display names in sqlwhere are rewritten to the mapped column names. A match needs a
            // single space on each side: " 名称 like" is rewritten, but "isnull(状态,'')" is not
            // touched. Pairs whose key and value are equal are skipped because the rewrite would
            // change nothing.
            foreach (KeyValuePair<string, string> pair in dbm)
            {
                if (pair.Key != pair.Value)
                {
                    sqlwhere = sqlwhere.Replace(" " + pair.Key + " ", " " + pair.Value + " ");
                }
            }
            // The query selects every column of table, keyed by "id". result is then logged as the
            // overall match count, next to the number of rows on this page.
            ds = DBUtility.SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, out result, splist.ToArray());
            // An empty page returns msgno before any log entry is written.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return msgno;

            InsertLog(um, IP, "项目查询", "使用条件检索，并查看了" + result + "条数据中的" + ds.Tables[0].Rows.Count + "条，主查询条件：" + defaultinfo + ",辅助条件：" + logmsg, sqlwhere);

            #region 添加列
            // Loads the selection rows saved for this user and department. Their selectID values
            // decide which checkboxes come back pre-checked.
            DataSet dsSelect = DBUtility.SQLCommon.ExecDataSetSQLScript("select * from AMS_Document_WJ_select where username=@username and 二级部门代码=@二级部门代码", new SqlParameter("@username", SessionUserName), new SqlParameter("@二级部门代码", um.二级部门代码));
            List<string> selectID = new List<string>();
            if (dsSelect == null || dsSelect.Tables.Count == 0 || dsSelect.Tables[0].Rows.Count == 0)
            {

            }
            else
            {
                foreach (DataRow row in dsSelect.Tables[0].Rows)
                {
                    selectID.Add(row["selectID"].ToString());
                }
            }

            // These three columns are added to the page table only to hold generated HTML; they do
            // not exist in AMS_Document_WJ.
            ds.Tables[0].Columns.Add("选择");
            ds.Tables[0].Columns.Add("查看项目");
            ds.Tables[0].Columns.Add("查看案卷");
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                    // Documents in any of these five states get a disabled checkbox, so they
                    // cannot be selected again. Every other state, including an empty one, gets an
                    // active checkbox.
                    if (row["状态"].ToString() == "已借阅" || row["状态"].ToString() == "已移交"
                        || row["状态"].ToString() == "已审核" || row["状态"].ToString() == "已归档" ||
                        row["状态"].ToString() == "借阅审核中")
                    {
                        row["选择"] = "<input type='checkbox' disabled='true' ) />";
                    }
                    else
                    {
                        // An active checkbox carries sid and an element id ams_search_select_<ID>,
                        // and its onclick passes that element id to getit. The checked attribute
                        // is added only when the row's ID is in the saved selection.
                        if (selectID.Exists((string x) => x == row["ID"].ToString()))
                        {
                            row["选择"] = "<input type='checkbox' checked=checked sid='" + row["ID"].ToString() + "' id='ams_search_select_" + row["ID"].ToString() + "' name='ckkf'  onclick=getit('ams_search_select_" + row["ID"].ToString() + "') />";
                        }
                        else
                        {
                            row["选择"] = "<input type='checkbox' sid='" + row["ID"].ToString() + "' id='ams_search_select_" + row["ID"].ToString() + "' name='ckkf'  onclick=getit('ams_search_select_" + row["ID"].ToString() + "') />";
                        }
                    }
                    // The case-file link is rendered only when ajguid is non-empty. The project
                    // link on the next line is always rendered from xmguid.
                    if (row["ajguid"] != null && row["ajguid"].ToString() != "")
                    {
                        row["查看案卷"] = "<a  style='cursor:pointer;'  id='' href=javascript:seeaj('" + row["ajguid"].ToString() + "')><img   align='center'  border='0'   src='/ext/resources/ext-theme-classic/images/icons/fam/application_view_list.png' alt='点击查看该文件同案卷所有文件' />查看</a>";
                    }
                    else
                    { row["查看案卷"] = ""; }
                    row["查看项目"] = "<a  style='cursor:pointer;'  id='' href=javascript:seexm('" + row["xmguid"].ToString() + "')><img   align='center'  border='0'   src='/ext/resources/ext-theme-classic/images/icons/fam/application_view_list.png' alt='点击查看该文件同案卷所有文件' />查看</a>";

                    // Overwrites the 移交单编号 cell with a link that passes xmguid, 项目号 and the number
                    // itself to showYJD. It relies on those columns being in the "*" result.
                    row["移交单编号"] = "<a href='javascript:void(0)' onclick = showYJD('"+ row["xmguid"]?.ToString()+ "','" + row["项目号"]?.ToString()+"','" + row["移交单编号"]?.ToString() + "')>" + row["移交单编号"]?.ToString()+"</a>";
                    row.EndEdit();
                }
            #endregion
            // Builds the list of keywords to highlight, de-duplicated without regard to case and
            // keeping the first spelling. For example, "Ab ab cd" gives ["Ab", "cd"].
            string[] maohaoStr = defaultinfo.Split(' ');
            List<string> red = new List<string>();
            foreach (string str in maohaoStr)
            {
                if (str.Trim() == "")
                { continue; }
                if(red.Exists((string x) => x.ToLower() == str.ToLower()))
                { continue; }
                red.Add(str);
            }
            List<string> colName = new List<string>();
            colName.Add("default_id");
            colName.Add("default_workcontrol");
            colName.Add("default_da");
            colName.Add("default_see");
            return write("redtext", red, colName);
        }

        /// <summary>
        /// Accepts the order only if it is asc or desc after trimming, in any case. The field may
        /// only contain letters, digits and underscore. char.IsLetterOrDigit counts Chinese
        /// characters as letters, so names like 创建时间 pass. A null or empty field returns true, so
        /// callers check for a non-empty field themselves.
        /// </summary>
        private static bool IsSafeSort(string sortField, string sortOrder)
        {
            string order = (sortOrder ?? "").Trim().ToLower();
            if (order != "asc" && order != "desc")
                return false;
            foreach (char ch in sortField ?? "")
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads five checkbox flags from the named value and ORs the matching status conditions
        /// into one parenthesised group. When no flag is "true", nothing is appended and status is
        /// not filtered.
        /// </summary>
        private void GetStateSqlwhere(string str)
        {
            string defaultwhereState = this.F(str);
            string zk = QueryString(defaultwhereState, "zk");
            string zyjdz = QueryString(defaultwhereState, "zyjdz");
            string yjz = QueryString(defaultwhereState, "yjz");
            string yyj = QueryString(defaultwhereState, "yyj");
            string yjy = QueryString(defaultwhereState, "yjy");
            if (zk == "true" || zyjdz == "true" || yjz == "true" || yyj == "true" || yjy == "true")
            {
                string defaultinvolved = "";
                // Each fragment begins with " or ", so the fragments can be concatenated in any
                // combination.
                if (zk == "true") defaultinvolved += " or isnull(状态,'') = '' or 状态 = '待提交' or 状态='驳回'";
                // Within this fragment AND binds tighter than OR. It therefore matches 待提交 with a
                // non-empty 移交单编号, or any 驳回 row.
                if (zyjdz == "true") defaultinvolved += " or (状态 ='待提交' and ISNULL(移交单编号,'')!= '' or 状态='驳回')";
                if (yjz == "true") defaultinvolved += " or 状态 = '移交中'";
                if (yyj == "true") defaultinvolved += " or 状态 = '已移交' or 状态='已归档'";
                if (yjy == "true") defaultinvolved += " or 状态 = '已借阅'";
                // Drops everything up to and including the first "or". Example: zk and yjz give "
                // or isnull(状态,'') = '' or 状态 = '待提交' or 状态='驳回' or 状态 = '移交中'", which becomes
                // "isnull(状态,'') = '' or 状态 = '待提交' or 状态='驳回' or 状态 = '移交中'".
                defaultinvolved = defaultinvolved.Substring(defaultinvolved.IndexOf("or") + 2);
                sqlwhere = sqlwhere + " and (" + defaultinvolved + ")";
            }

        }
        private void GetRightSqlwhere(List<string> ejbmList)
        {
            if (ejbmList == null)
            {
                sqlwhere += " and 1=2";
                return;
            }
            string roles = "," + um.Role + ",";
            string anhao = "'" + string.Join("','", ejbmList.ToArray()) + "'";
            sqlwhere = sqlwhere + " and 二级部门代码 in (" + anhao + ")";
            sqlwhere = sqlwhere + " and (1=1 " + GridUtil.GetSMJBSQL(um) + ") ";
        }
        /// <summary>
        /// A role list containing 档案管理员 skips the department restriction. Any other user is limited
        /// to the 二级部门代码 values mapped to their roles in AMS_ROLE_EJBM. The Contains test runs on
        /// the quoted list, so it also fires for a longer role name that includes that text.
        /// </summary>
        private void GetRightSqlwhere(UserMngInfo.UserMng um1)
        {
            string role = "'" + um1.Role.Replace(",", "','") + "'";
            if (role.Contains("档案管理员"))
            { }
            else
            {
                string[] roleList = um1.Role.Split(',');
                List<string> roleParams = new List<string>();
                // Each comma-separated role becomes its own parameter. For example, Role "A,B"
                // gives "@role0,@role1" bound to A and B. These names do not clash with the
                // @default_N and @pguid parameters that share splist.
                for (int i = 0; i < roleList.Length; i++)
                {
                    roleParams.Add("@role" + i);
                    splist.Add(new SqlParameter("@role" + i, roleList[i]));
                }
                sqlwhere = sqlwhere + " and 二级部门代码 in ( select 二级部门代码 from AMS_ROLE_EJBM where 角色名 in (" + string.Join(",", roleParams) + "))";
            }
            // GetSMJBSQL is appended after "1=1" inside parentheses. An empty return therefore
            // leaves a condition that is always true.
            sqlwhere = sqlwhere + " and (1=1 " + GridUtil.GetSMJBSQL(um1) + ") ";
        }
        /// <summary>
        /// Adds the caller's saved selection to an existing borrow form pguid under workflow task
        /// taskid. taskid, djh and pguid must all be non-empty, and isWorkFlowEdit must accept the
        /// task. Each selected document gets a borrow row, a link row, and the status 借阅审核中, and
        /// then the whole selection is cleared.
        /// </summary>
        [HttpPost]
        public string AmsDocumentSearch_insertselect()
        {
            string taskid = this.F("taskid");
            string djh = this.F("djh");
            string pguid = this.F("pguid");
            if (taskid == "" || djh == "" || pguid == "")
            {
                return this.msg(false, "缺少参数");
            }
            if (!isWorkFlowEdit(taskid))
            {
                return msgno;
            }
            // The selection is read by username alone, joined to AMS_Document_WJ on selectID = ID,
            // so each row carries the document's own guid, 密级 and 条码.
            string sql = "select aw.* from  AMS_Document_WJ_select aws,AMS_Document_WJ aw where aws.selectID=aw.ID and username=@username  ";
            DataSet ds1 = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@username", SessionUserName));
            if (ds1 == null || ds1.Tables.Count == 0 || ds1.Tables[0].Rows.Count == 0)
            {
                return this.msg(false, "尚未选择条目或选择失败！");
            }
            int sindex = 0;
            try
            {
                sindex = Convert.ToInt32("0" + Q("sindex"));
            }
            catch (Exception) { }
            foreach (DataRow row in ds1.Tables[0].Rows)
            {
                Dictionary<string, string> pairs = new Dictionary<string, string>();
                pairs.Add("guid", Guid.NewGuid().ToString());
                pairs.Add("PGguid", pguid);
                pairs.Add("wjguid", row["guid"].ToString());
                pairs.Add("taskid", taskid);
                pairs.Add("密级", row["密级"].ToString());
                pairs.Add("条码", row["条码"].ToString());
                pairs.Add("借出人", um.Name);
                pairs.Add("借出人username", um.UserName);
                DateTime time = DateTime.Now;
                pairs.Add("借出时间", time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // The loan period depends on 密级: 机密 is due 7 days after 借出时间, 秘密 after 15 days,
                // and anything else, including an empty value, after 30 days.
                if (pairs["密级"] == "机密")
                {
                    pairs.Add("到期时间", (time + new TimeSpan(7, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                else if(pairs["密级"] == "秘密")
                {
                    pairs.Add("到期时间", (time + new TimeSpan(15, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                else
                {
                    pairs.Add("到期时间", (time + new TimeSpan(30, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                pairs.Add("是否归还", "否");
                pairs.Add("二级部门代码", um.二级部门代码);
                pairs.Add("二级部门名称", um.二级部门名称);
                // 密级 is kept in the dictionary only to choose the due date. It is removed here so
                // that it is not written to AMS_Document_jieyue.
                pairs.Remove("密级");
                // Keys and Values of one unchanged Dictionary enumerate in the same order, so
                // column i lines up with value i.
                string[] keys = new List<string>(pairs.Keys).ToArray();
                string[] values = new List<string>(pairs.Values).ToArray();
                long count1 = DBUtility.SQLCommon.AddDataInfo(keys, values, "AMS_Document_jieyue", "ID", "");
                // The return value of AddDataInfo is used as the new ID. A value below 1 skips
                // both the link row and the status change for that document.
                if (count1 < 1) continue;
                // The link row reuses the new borrow ID as its id. AmsDocumentWorkflow_select
                // later updates rows in this table by that id and pguid.
                DBUtility.SQLCommon.AddDataInfo(new string[] { "id", "pguid", "wjguid" }, new string[] { count1.ToString(), pguid, row["guid"].ToString() }, "借阅申请_借阅单目录信息", "", "");
                count1 = DBUtility.SQLCommon.UpdateTableData("AMS_Document_WJ", new string[] { "状态" }, new string[] { "借阅审核中" }, " guid=@guid", new SqlParameter("@guid", row["guid"].ToString()));
                if (count1 > 0)
                    sindex++;
            }
            // The whole selection for this user is deleted, even if some documents were skipped
            // above.
            DBUtility.SQLCommon.DeleteTableData("AMS_Document_WJ_select", "username=@username", new SqlParameter("@username", SessionUserName));


            return this.msg(true, "");
        }
        /// <summary>
        /// Adds or removes one entry in the caller's selection list, depending on type ("add" or
        /// "delete", in any case). An empty sid returns msge, and any other type is rejected.
        /// Success is reported only when the insert or delete touched at least one row.
        /// </summary>
        [HttpPost]
        public string AmsDocumentSearch_SaveSelect()
        {
            Dictionary<string, string> htparameter = new Dictionary<string, string>();//存表名，对应列名和值
            List<string> wheresql = new List<string>();//条件
            string sid = this.F("sid");
            long tag = 0;
            if (sid.Trim() == "")
            {
                return msge;
            }
            string type = this.F("type").Trim().ToLower();
            switch (type)
            {
                //增加
                case "add":
                    htparameter.Add("二级部门代码", um.二级部门代码);
                    htparameter.Add("二级部门名称", um.二级部门名称);
                    htparameter.Add("username", um.UserName);
                    htparameter.Add("selectID", sid);
                    // An add stores department, username and the document ID. No check is made
                    // here for an entry that already exists.
                    tag = DBUtility.SQLCommon.AddDataInfo(htparameter.Keys.ToArray(), htparameter.Values.ToArray(), "AMS_Document_WJ_select", "ID", "");
                    break;
                //删除
                case "delete":
                    // A delete matches on selectID and username only, not on department.
                    tag = DBUtility.SQLCommon.DeleteTableData("AMS_Document_WJ_select", "selectID=@selectID and username=@username", new SqlParameter("@selectID", sid), new SqlParameter("@username", um.UserName));
                     break;
                default:
                    return this.msg(false,"参数错误");
            }
             if (tag > 0) {
                return msg(true, "");
                }
                    return msg(false, "操作异常");

        }
        /// <summary>
        /// Starts a new workflow of type 0-11 for um.二级部门代码, with the phone number and
        /// "(username)name" as the initial form fields. It then turns the saved selection into
        /// borrow rows under the new form's guid. The selection is read before the task starts, so
        /// the import uses what was selected at the moment of the call.
        /// </summary>
        [HttpPost]
        public string AmsDocumentSearch_sumbit()
        {
            string ts = Q("ts");
            string strWorkflowSID = um.二级部门代码;
            WorkflowControl wc = new WorkflowControl(SessionUserName, IP, Mac);
            string msg = "";
            string[] fieldname = { "联系方式", "借阅人姓名" };
            string[] fieldvalue = { um.PhoneNumber, "(" + SessionUserName + ")" + um.Name };
            string TaskWorkflowName = "0-11";
            string sql = "select aw.* from  AMS_Document_WJ_select aws,AMS_Document_WJ aw where aws.selectID=aw.ID and username=@username  ";
            DataSet ds1 = SQLCommon.DataSetSQL(sql, new SqlParameter("@username", SessionUserName));
            TaskWorkflowName = "0-11";
            IBLL.WorkFlow.WorkFlowMainInfo task = wc.StartWorkFlowTask(strWorkflowSID, TaskWorkflowName,
                SessionUserName, fieldname, fieldvalue, out msg);
            // Any message text from StartWorkFlowTask counts as failure, even when a task object
            // came back.
            if (msg != "" || task == null)
            {
                return this.msg(false, "保存失败：" + msg);
            }
            WorkFlowTask w = ((WorkFlow)wc).GetWorkFlowTaskInfoWF("", task.WorkflowTaskID, out msg);
            // The new form's guid is the pguid that every borrow and link row below is tied to.
            // Without it the request stops before anything is written.
            if (w == null || (msg != "") || w.FormData == null || (w.FormData.Tables[0].Rows[0]["guid"]?.ToString() ?? "") == "")
            {
                return this.msg(false, "创建失败：" + msg);
            }
            string pguid = w.FormData.Tables[0].Rows[0]["guid"]?.ToString() ?? "";
            if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
            {
                // Sets delflag to "1" on the AMS_Document_WJ_apply row whose guid is the new form
                // guid. This is done before the documents are imported.
                SQLCommon.UpdateTableData("AMS_Document_WJ_apply", new string[] { "delflag" }, new string[] { "1" }, "guid=@guid", new SqlParameter("@guid", pguid));
                // count starts at 1, so the message reports count - 1. For example, three
                // documents whose status update succeeded leave count at 4, and the text reads
                // 导入3条.
                int count = 1;
                string notMaoHao = "";
                foreach (DataRow row in ds1.Tables[0].Rows)
                {
                    Dictionary<string, string> pairs = new Dictionary<string, string>();
                    pairs.Add("guid", Guid.NewGuid().ToString());
                    pairs.Add("PGguid", pguid);
                    pairs.Add("wjguid", row["guid"].ToString());
                    pairs.Add("taskid", task.WorkflowTaskID);
                    pairs.Add("密级", row["密级"].ToString());
                    pairs.Add("条码", row["条码"].ToString());
                    pairs.Add("借出人", um.Name);
                    pairs.Add("借出人username", um.UserName);
                    DateTime time = DateTime.Now;
                    pairs.Add("借出时间", time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    if (pairs["密级"] == "机密")
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(7, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    else if (pairs["密级"] == "秘密")
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(15, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    else
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(30, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    pairs.Add("是否归还", "否");
                    pairs.Add("二级部门代码", um.二级部门代码);
                    pairs.Add("二级部门名称", um.二级部门名称);
                    pairs.Remove("密级");
                    long tag = DBUtility.SQLCommon.AddDataInfo(pairs.Keys.ToArray(), pairs.Values.ToArray(), "AMS_Document_jieyue", "ID", "");
                    if (tag < 1) continue;
                    DBUtility.SQLCommon.AddDataInfo(new string[] { "id", "pguid", "wjguid" }, new string[] { tag.ToString(), pguid, row["guid"].ToString() }, "借阅申请_借阅单目录信息", "", "");
                    tag = DBUtility.SQLCommon.UpdateTableData("AMS_Document_WJ", new string[] { "状态" }, new string[] { "借阅审核中" }, " guid=@guid", new SqlParameter("@guid", row["guid"].ToString()));
                    if (tag > 0)
                        count++;
                }

                // The selection is cleared only when it was non-empty. An empty selection still
                // creates the form and returns the shorter message.
                DBUtility.SQLCommon.DeleteTableData("AMS_Document_WJ_select", "username=@username", new SqlParameter("@username", SessionUserName));
                return "{success:true,lcbh:'" + TaskWorkflowName + "',taskid:'" + task.WorkflowTaskID + "',bh:'" + task.WorkflowBh + "'," +
                    "msg:{text:'创建借阅单成功[" + task.WorkflowBh + "],且导入" + (count - 1) + "条数据" + notMaoHao + "'}}";
            }

            return "{success:true,lcbh:'" + TaskWorkflowName + "',taskid:'" + task.WorkflowTaskID + "',bh:'" + task.WorkflowBh + "'," +
                "msg:{text:'创建借阅单成功[" + task.WorkflowBh + "]'}}";
        }

        /// <summary>
        /// Marks borrow rows as returned: 是否归还 is set to 是 and 归还时间 to the current time. With type
        /// "backmul" the rows come from a comma-separated ID list; with type "back" they come from
        /// one barcode. On success it logs the action and resets 状态 to NULL on the matching
        /// AMS_Document_WJ rows.
        /// </summary>
        [HttpPost]
        public string AmsDocumentBorrowmng_backto()
        {
            string type = Q("type");
                DataSet ds = null;
                string defaultinfo = " and ID=-1 ";
                int result = 0;
                Dictionary<string,string> htp = new Dictionary<string,string>();
            htp.Add("是否归还", "是");
            DateTime time = DateTime.Now;
            htp.Add("归还时间", time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            string logMsg = "";
            List<string> guidLogList = new List<string>();
            List<SqlParameter> parameters = new List<SqlParameter>();
                switch (type)
                {
                    case "backmul":
                    string pks = this.F("ids");
                    string[] _pks = pks.Split(',');

                    // Both branches restrict the update to unreturned rows of um.二级部门代码. This
                    // clause has no leading "and", unlike the " and ..." clauses passed to
                    // GetPageData elsewhere.
                    defaultinfo = " 是否归还='否' and  二级部门代码='" + um.二级部门代码 + "' and (";
                        bool first1 = true;
                        // Split always returns at least one element. An empty ids value therefore
                        // reaches the loop as a single empty entry and is rejected by the first1
                        // check below.
                        if (_pks.Length < 1)
                        {
                            return this.msg(false, "请选择要归还的项目");
                        }
                        for (int i = 0; i < _pks.Length; i++)
                        {
                            // Only entries that parse as long are used. Example: ids "12,abc,15"
                            // gives "... and ( ID=12 or  ID=15 )", and abc is dropped.
                            if (_pks[i] != "" && long.TryParse(_pks[i], out _))
                            {
                                if (first1)
                                {
                                    defaultinfo = defaultinfo + " ID=" + _pks[i] + " ";
                                    first1 = false;
                                }
                                else
                                {
                                    defaultinfo = defaultinfo + " or  ID=" + _pks[i] + " ";
                                }
                            }
                        }
                        if (first1)
                        {
                            return this.msg(false, "请选择要归还的项目");
                        }
                        defaultinfo += " )";
                    // This reads the rows that are about to be returned, only to collect their
                    // wjguid values for the log text.
                    string sql1 = "select * from  AMS_Document_jieyue where " + defaultinfo;
                    DataSet ds1 = DBUtility.SQLCommon.DataSetSQL(sql1);
                    if (base.dbIsNull(ds1))
                    {
                        return this.msg(false, "选择的项目已全部归还");
                    }
                    foreach (DataRow row in ds1.Tables[0].Rows)
                    {
                        guidLogList.Add(row["wjguid"].ToString());
                    }
                   logMsg = "guid为（" + string.Join(",", guidLogList) + "）的文件被归还";
                        break;
                    case "back":
                    string tm = this.F("tm") ?? "";//条码
                    // The barcode is bound as @条码 through parameters, which the update at the end
                    // receives.
                    defaultinfo = "  是否归还='否' and  二级部门代码='" + um.二级部门代码 + "' and 条码=@条码";
                    parameters.Add(new SqlParameter("@条码", tm));

                    string sql = "SELECT * FROM AMS_Document_WJ where 条码=@条码";
                    DataSet ds0 = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@条码", tm));
                    // Exactly one document must carry the barcode. Zero matches or several matches
                    // are rejected as 条码异常.
                    if (ds0 ==  null || ds0.Tables.Count != 1 || ds0.Tables[0].Rows.Count != 1)
                    {
                        return this.msg(false, "条码异常");
                    }
                    // Wrapping the list and the value in commas makes this an exact match. A
                    // document in 已审核, 借阅审核中 or 已移交 cannot be returned this way, while an empty
                    // status gives ",," and is allowed.
                    if (",已审核,借阅审核中,已移交,".IndexOf("," + ds0.Tables[0].Rows[0]["状态"].ToString() + ",") != -1)
                    {
                        return this.msg(false, "该文件当前状态异常");
                    }
                    logMsg = "guid为（" + ds0.Tables[0].Rows[0]["guid"].ToString() + "）的文件被归还";
                    break;
            }


            // htp supplies the two column/value arrays. The where clause is the one built by
            // whichever branch ran.
            result = DBUtility.SQLCommon.UpdateTableData("AMS_Document_jieyue", htp.Keys.ToArray(), htp.Values.ToArray(), defaultinfo, parameters.ToArray());
            if (result > 0)
            {
                base.InsertLog(um, IP, "项目借阅", logMsg, "");
                if(type == "back")
                {
                    string tm = this.F("tm") ?? "";//条码
                    // The barcode is embedded directly in the SQL text, with single quotes
                    // doubled.
                    string sql = "Update AMS_Document_WJ Set 状态 = NULL Where 条码 = '" + tm.Replace("'", "''") + "' ";
                    DBUtility.SQLCommon.ExecuteSQL(sql);
                }
                else
                {
                    // After the update the selected rows have 是否归还 = 是. The 是否归还='否' condition is
                    // therefore removed before reusing the clause in the subquery, otherwise it
                    // would find no rows. Example: the subquery's condition becomes "二级部门代码='X'
                    // and ( ID=12 or ID=15 )".
                    string sql = "Update AMS_Document_WJ Set 状态 = NULL Where guid in (select wjguid from  AMS_Document_jieyue where " + defaultinfo.Replace("是否归还='否' and", "") + ")";
                    DBUtility.SQLCommon.ExecuteSQL(sql);
                }

                return msg(true, "");
            }
            return this.msg(false, "归还失败");
        }

        /// <summary>
        /// Returns grid configuration for one of three borrow views, chosen by type: myborrow,
        /// borrow or manager. Each view passes its own fixed column list to the five-argument
        /// getColName. The data URL targets AmsDocumentBorrowmng_getml with the same type. For
        /// myborrow and borrow it also forwards name, username, bmname and bmcode, URL-encoding
        /// name and bmname.
        /// </summary>
        [HttpPost]
        public string AmsDocumentBorrowmng_getinfo()
        {
            string type = Q("type")??"";
            string colname = "{header:'<span>序号</span>',  field: 'default_xh',  sortable: false,    width:30}," +
                "{  header: '<span>选择</span>',align:'left',  field: 'default_xz',  sortable: false,    width: 20}," ;
            string selinfo = "";
            string showword = "'id','default_lx','dalx','default_see',";
            string colinfo = "'id','ml_id','dalx'";//'id'是保留隐藏列
            string openTab = "false";
            string btinfo = @"reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'新建任务'";
            int pageSize = base.getPageSize(this.Request.Path, 0);
            switch (type)
            {
                case "myborrow":
                    // myborrow resets colname to only the serial column, so this view has no 选择
                    // checkbox column.
                    @colname = "{header:'<span>序号</span>',  field: 'default_xh',  sortable: false,    width:30}," ;
                    selinfo = "";
                    showword = "'id','default_lx','dalx','default_see',";
                    colinfo = "'id','ml_id','dalx'";//'id'是保留隐藏列
                    openTab = "false";
                    btinfo = @"reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'新建任务'";
                    // The column list includes ID and guid, but getColName skips every name
                    // containing "id", so only the visible columns are generated. The local
                    // colinfo and showword cross parameter names here as well.
                    getColName(ref colinfo, ref showword, ref selinfo, ref colname, "ID,guid,文件编号,文件名称,密级,条码,状态");
                    return "{success:true,btinfo:{" + btinfo + "},sys:{openTab:" + openTab + "},info:{" +
                "url:'/AmsDocumentWork/AmsDocumentBorrowmng_getml?type=myborrow&name=" + EvraroWeb.Server.UrlEncode(Q("name")) + "&username=" + Q("username") + "&bmname=" + EvraroWeb.Server.UrlEncode(this.F("bmname")) + "&bmcode=" + this.F("bmcode") + "'," +
                "pagesize:" + pageSize +
                ",colinfo:" + showword +
                ",colname:" + colname +
                ",selinfo:" + selinfo +
                ",showword:[" + colinfo + "]}}";
                case "borrow":
                selinfo = "";
                 showword = "'id','default_lx','dalx','default_see',";
                 colinfo = "'id','ml_id','dalx'";//'id'是保留隐藏列
                 openTab = "false";
                 btinfo = @"reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'新建任务'";
                getColName(ref colinfo, ref showword, ref selinfo, ref colname, "ID,guid,文件编号,文件名称,密级,条码,状态");
                return "{success:true,btinfo:{" + btinfo + "},sys:{openTab:" + openTab + "},info:{" +
                "url:'/AmsDocumentWork/AmsDocumentBorrowmng_getml?type=borrow&name="+EvraroWeb.Server.UrlEncode(Q("name")) + "&username="+Q("username") + "&bmname=" + EvraroWeb.Server.UrlEncode(this.F("bmname")) + "&bmcode=" + this.F("bmcode") + "'," +
                "pagesize:" + pageSize +
                ",colinfo:" + showword +
                ",colname:" + colname +
                ",selinfo:" + selinfo +
                ",showword:[" + colinfo + "]}}";
                case "manager":
                    selinfo = "";
                 showword = "'id','default_lx','dalx','default_see',";
                 colinfo = "'id','ml_id','dalx'";//'id'是保留隐藏列
                 openTab = "false";
                 btinfo = @"reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'新建任务'";
                    // The manager list adds borrower, date and return columns. wjguid is dropped
                    // by the "id" filter.
                    getColName(ref colinfo, ref showword, ref selinfo, ref colname, "ID,wjguid,文件编号,文件名称,密级,条码,借出人,借出人二级部门,借出时间,到期时间,是否归还,归还时间,状态");
                    return "{success:true,btinfo:{" + btinfo + "},sys:{openTab:" + openTab + "},info:{" +
                    "url:'/AmsDocumentWork/AmsDocumentBorrowmng_getml?type=manager'," +
                    "pagesize:" + pageSize +
                    ",colinfo:" + showword +
                    ",colname:" + colname +
                    ",selinfo:" + selinfo +
                    ",showword:[" + colinfo + "]}}";
                // Any other type, including an empty one, returns 操作异常.
                default:
                    return this.msg(false, "操作异常");
            }

        }
        /// <summary>
        /// Builds sortable column definitions from the comma-separated bt list and skips every name
        /// containing "id" in any case. Each header embeds a search icon with id s_&lt;name&gt; and
        /// a sort icon with id m_&lt;name&gt;; the getml endpoints remove the m_ prefix from
        /// sortField. Example: bt "ID,guid,文件编号,文件名称" gives two columns, 文件编号 and 文件名称.
        /// </summary>
        private void getColName(ref string showword, ref string colinfo, ref string selinfo, ref string colname, string bt)
        {
            bool first = true;
            string cols = "";
            string[] strs = bt.Split(',');
            for (int i = 0; i < strs.Length; i++)
            {
                if (strs[i].ToLower().IndexOf("id") != -1)
                {
                    continue;
                }
                if (first)
                {
                    // Inside the C# literal, \\\" becomes \" in the output, so the quotes survive
                    // being embedded in the single-quoted header string.
                    colname = colname + "{  header: '<span >" + strs[i] + "</span><img  onclick=search(this.id)  style=cursor:pointer id=\\\"s_" + strs[i] + "\\\"   align=absmiddle  border=0  alt=查询 src=/images/query.gif ><img onclick=\\\"Msort(this.id)\\\" id=\\\"m_" + strs[i] + "\\\" align:\\\"left\\\" sort=\\\"asc\\\" border=0 alt=\\\"排序\\\" src=\\\"/images/expand_arrow.png\\\" class=\\\"alignright\\\"> ', dataIndex: '" + strs[i] + "', field: '" + strs[i] + "',allowSort:false,  sortable: true,width: 80}";
                    cols = cols + "{name:'" + strs[i] + "'}";
                    first = false;
                }
                else
                {
                    colname = colname + ",{  header: '<span >" + strs[i] + "</span><img  onclick=search(this.id)  style=cursor:pointer id=\\\"s_" + strs[i] + "\\\"   align=absmiddle  border=0  alt=查询 src=/images/query.gif ><img onclick=\\\"Msort(this.id)\\\" id=\\\"m_" + strs[i] + "\\\" align:\\\"left\\\" sort=\\\"asc\\\" border=0 alt=\\\"排序\\\" src=\\\"/images/expand_arrow.png\\\" class=\\\"alignright\\\"> ', dataIndex: '" + strs[i] + "', field: '" + strs[i] + "',allowSort:false,  sortable: true,width: 80}";
                    cols = cols + ",{name:'" + strs[i] + "'}";
                }
            }
            colname = "[" + colname +  "]";
            selinfo = "[" + cols + "]";
            colinfo = "[" + colinfo + cols + "]";
            showword = cols.Replace("{name:", "").Replace("}", "") + "," + showword;
        }

        /// <summary>
        /// Returns one page for the borrow view named by type. myborrow lists borrow rows joined to
        /// their document and apply form, filtered by 创建人. borrow lists documents in um.二级部门代码.
        /// manager lists borrow rows joined to documents under a status rule. Extra HTML columns
        /// are added, and most columns are registered for output.
        /// </summary>
        [HttpPost]
        public string AmsDocumentBorrowmng_getml()
        {
            string word = "";
            string table = "";
            string type = Q("type") ?? "";
            List<string> guidNotok = new List<string>();
            string sortField = this.F("sortField") ?? "";
            string sortOrder = this.F("sortOrder") ?? "";
            // Unlike the search grid, the field name is used here as given, with no dbm mapping.
            // IsSafeSort is the only check on its characters.
            if (sortField.IndexOf("m_") == 0)
                sortField = sortField.Substring(2);
            switch (type)
            {
                case "myborrow":
                    //我的借阅
                    //类型（表名），显示的表列名，排序
                    word = "ID,wjguid,文件编号,文件名称,密级,条码,借出人,jc二级部门名称,借出时间,归还时间,是否归还,到期时间";
                    orderby = " order by 是否归还 asc,归还时间 desc,到期时间 asc ";
                    // 创建人 is matched against the session user. It comes from the outer apply form
                    // row, because the derived table joins AMS_Document_WJ_apply as apy.
                    sqlwhere += " and 创建人=@创建人 ";
                    splist.Add(new SqlParameter("@创建人", SessionUserName));
                    if(sortOrder != "")
                    {
                        if(sortField != "" && IsSafeSort(sortField, sortOrder))
                            orderby = " order by " + sortField + " " + sortOrder + " ";
                    }
                    // The paging source is a derived table: borrow rows inner-joined to documents
                    // on wjguid, then joined to apply forms on PGGUID. Rows whose form is missing
                    // are therefore dropped, and paging is keyed on jyID.
                    ds = DBUtility.SQLCommon.GetPageData(" (select * from  (SELECT     AMS_Document_jieyue.PGGUID as jypguid, AMS_Document_jieyue.ID AS jyid,  AMS_Document_WJ.ID AS wjid,  AMS_Document_jieyue.guid AS jyguid,  AMS_Document_jieyue.wjguid,  AMS_Document_jieyue.taskid, \r\n                       AMS_Document_jieyue.条码, AMS_Document_jieyue.借出人, AMS_Document_jieyue.借出人username, AMS_Document_jieyue.借出人二级部门代码,\r\n                       AMS_Document_jieyue.借出人二级部门, AMS_Document_jieyue.借出时间, AMS_Document_jieyue.到期时间, AMS_Document_jieyue.是否归还,\r\n                       AMS_Document_jieyue.归还时间, AMS_Document_jieyue.二级部门名称, AMS_Document_jieyue.二级部门代码, AMS_Document_WJ.密级, AMS_Document_WJ.文件编号,\r\n                       AMS_Document_WJ.文件名称, AMS_Document_WJ.ajguid, AMS_Document_WJ.状态\r\nFROM          AMS_Document_jieyue INNER JOIN\r\n                       AMS_Document_WJ ON  AMS_Document_jieyue.wjguid = AMS_Document_WJ.guid) acd,AMS_Document_WJ_apply apy where acd.jypguid=apy.guid) ", "jyID", orderby, "*", l, s, sqlwhere + "     ", out result, splist.ToArray());
                    break;
                case "borrow":
                    word = "ID,guid,文件编号,文件名称,密级,条码,创建时间,状态";
                    table = "AMS_Document_WJ";
                    orderby = " order by 创建时间 desc ";
                   sqlwhere += " and 二级部门代码=@二级部门代码 ";
                    splist.Add(new SqlParameter("@二级部门代码", um.二级部门代码));
                    #region 获取已经借阅的id
                    // Collects the guid of every document with a status, up to 100000 rows on page
                    // 1. This set is not restricted by department. guidNotok is the set of guids
                    // with a status, used below to adjust checkboxes.
                    DataSet ds1 = DBUtility.SQLCommon.GetPageData(table, "ID", "order by guid desc", "guid,状态", 100000, 1," and (状态 is not null or 状态!='') ", out result, new SqlParameter());
                    if (ds1 == null || ds1.Tables.Count == 0 || ds1.Tables[0].Rows.Count == 0)
                    {

                    }
                    else
                    {
                        foreach (DataRow row in ds1.Tables[0].Rows)
                        {
                            guidNotok.Add(row["guid"].ToString());
                        }
                    }
                    #endregion
                    if (sortOrder != "" && sortField != "" && IsSafeSort(sortField, sortOrder))
                    {
                        orderby = " order by " + sortField + " " + sortOrder + " ";
                    }
                    else
                    {
                        // Each CASE yields 0 or 1, and the keys are compared in turn. The order is
                        // 已审核 first, then empty or null status, then 已借阅, then 移交中, then 已移交, then
                        // everything else.
                        orderby = " order by case when 状态 ='已审核' then 0 else 1 end,case when (状态 is null or 状态 ='') then 0 else 1 end,case when 状态 ='已借阅' then 0 else 1 end,case when 状态='移交中' then 0 else 1 end,case when 状态='已移交' then 0 else 1 end asc";

                    }
                    ds = DBUtility.SQLCommon.GetPageData(table, "ID", orderby, word, l, s, sqlwhere, out result, splist.ToArray());
                    break;
                case "manager":
                    //管理人员借阅列表
                    //类型（表名），显示的表列名，排序
                    word = "ID,wjguid,文件编号,文件名称,密级,条码,借出人,jc二级部门名称,借出时间,归还时间,是否归还,到期时间";
                    orderby = " order by 是否归还 asc,归还时间 desc,到期时间 asc ";
                    sqlwhere += " and 二级部门代码=@二级部门代码 ";
                    splist.Add(new SqlParameter("@二级部门代码", um.二级部门代码));
                    if (sortOrder != "")
                    {
                        if (sortField != "" && IsSafeSort(sortField, sortOrder))
                            orderby = " order by " + sortField + " " + sortOrder + " ";
                    }
                    string sql = "SELECT aw.*,aj.ID as jyid,aj.二级部门名称 as jc二级部门名称,aj.* FROM AMS_Document_jieyue aj, AMS_Document_wj aw  where aj.是否归还!='已审核' and aj.wjguid = aw.guid "+ orderby;
                    // Returned rows always pass the status rule. Unreturned rows pass when 状态 is
                    // null or empty, or when it is neither 借阅审核中 nor 已审核. SQL Server pads trailing
                    // spaces when comparing strings, so isnull(状态,' ')=' ' also matches an empty
                    // 状态.
                    ds = DBUtility.SQLCommon.GetPageData(" (SELECT      AMS_Document_jieyue.ID AS jyid,  AMS_Document_WJ.ID AS wjid,  AMS_Document_jieyue.guid AS jyguid,  AMS_Document_jieyue.wjguid,  AMS_Document_jieyue.taskid, \r\n                       AMS_Document_jieyue.条码, AMS_Document_jieyue.借出人, AMS_Document_jieyue.借出人username, AMS_Document_jieyue.借出人二级部门代码,\r\n                       AMS_Document_jieyue.借出人二级部门, AMS_Document_jieyue.借出时间, AMS_Document_jieyue.到期时间, AMS_Document_jieyue.是否归还,\r\n                       AMS_Document_jieyue.归还时间, AMS_Document_jieyue.二级部门名称, AMS_Document_jieyue.二级部门代码, AMS_Document_WJ.密级, AMS_Document_WJ.文件编号,\r\n                       AMS_Document_WJ.文件名称, AMS_Document_WJ.ajguid, AMS_Document_WJ.状态\r\nFROM          AMS_Document_jieyue INNER JOIN\r\n                       AMS_Document_WJ ON  AMS_Document_jieyue.wjguid = AMS_Document_WJ.guid) ", "jyID", orderby, "*", l, s, sqlwhere + " and 是否归还!='已审核' and (是否归还='是' or (是否归还!='是' and 状态!='借阅审核中' and 状态!='已审核') or (是否归还!='是' and ( isnull(状态,' ')=' '))) ", out result, splist.ToArray());
                   break;
                default:
                    return this.msg(false, "操作异常");
            }

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return msgno;

            #region 添加列
            // default_xh, default_xz and default_ch are added after the query. The loop below
            // therefore registers them in dictionary along with every other column name that lacks
            // "id".
            ds.Tables[0].Columns.Add("default_xh");
                ds.Tables[0].Columns.Add("default_xz");//操作列
                ds.Tables[0].Columns.Add("default_ch");//操作列
            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                if (col.ColumnName.ToLower().IndexOf("id") == -1)
                {
                    dictionary.Add(col.ColumnName, col.ColumnName);
                }
            }
            // Only the myborrow and manager queries produce jc二级部门名称; its header is relabelled
            // 借出二级部门.
            if (dictionary.ContainsKey("jc二级部门名称"))
            {
                dictionary["jc二级部门名称"] = "借出二级部门";
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                try
                {
                    row.BeginEdit();
                    switch (type)
                    {

                        case "borrow":
                            // Every borrow row starts with an active checkbox carrying guid and
                            // cid. Documents with a status then lose it if they are 已借阅, 已移交 or
                            // 借阅审核中.
                            row["default_xz"] = "<input  type=checkbox onclick = 'return true;'  name=\\\"ckkf\\\" guid=\\\"" + row["guid"]?.ToString() + "\\\" cid=\\\"" + row["ID"]?.ToString() + "\\\"/>";
                            if (guidNotok.Exists((string x) => x == row["guid"].ToString()))
                            {

                                if (row["状态"].ToString() == "已借阅" || row["状态"].ToString() == "已移交" ||
                        row["状态"].ToString() == "借阅审核中")
                                {
                                    row["default_xz"] = "";
                                }

                                // For 已审核 documents, the newest unreturned borrow row (highest ID)
                                // tied to an apply form supplies the taskid. The status text
                                // becomes a link that opens that 0-11 task.
                                if(row["状态"].ToString() == "已审核")
                                {
                                    string sql_zjck = "select aj.借出人username,aj.是否归还,aj.taskid from AMS_Document_jieyue aj,AMS_Document_WJ_apply awa where aj.PGguid=awa.GUID and 是否归还!='是' and aj.wjguid=@wjguid order by aj.ID desc";
                                    DataSet ds_zjck = DBUtility.SQLCommon.DataSetSQL(sql_zjck, new SqlParameter("@wjguid", row["guid"].ToString()));
                                    if (ds_zjck == null || ds_zjck.Tables.Count == 0 || ds_zjck.Tables[0].Rows.Count == 0)
                                    {

                                    }
                                    else
                                    {
                                        row["状态"] = "<a  style='cursor:pointer;' href=javascript:seelc('0-11','" + ds_zjck.Tables[0].Rows[0]["taskid"]?.ToString() + "')>" + row["状态"]?.ToString() + "</a>";
                                    }
                                }
                            }

                            break;
                        case "manager":
                            // Manager rows carry the barcode (ctm) and the borrow ID (cid).
                            // AmsDocumentBorrowmng_backto and AmsDocumentBorrowmng_sendask take
                            // borrow IDs.
                            row["default_xz"] = "<input  type=checkbox onclick = 'return true;'  name=\\\"ckkf\\\"   ctm=\\\"" + row["条码"]?.ToString() + "\\\"  cid=\\\"" + row["jyid"]?.ToString() + "\\\"/> ";
                            row["借出时间"] = ParseDateTime(row["借出时间"].ToString());
                            // The due date is parsed before the cell is reformatted. default_ch
                            // therefore compares against the original value and is True once the
                            // current time is past it, for example one day after the due time.
                            DateTime dt = Convert.ToDateTime(row["到期时间"].ToString());
                            row["到期时间"] = ParseDateTime(row["到期时间"].ToString());
                            row["default_ch"] =  (DateTime.Now - dt).TotalSeconds  > 0;
                            // Returned rows lose both the checkbox and the overdue flag.
                            if (row["是否归还"].ToString() == "是")
                            {
                                row["default_xz"] = "";
                                row["default_ch"]  = "";
                            }
                            row["归还时间"] = ParseDateTime(row["归还时间"].ToString());
                            break;
                    }
                    row.EndEdit();
                }
                catch (Exception e)
                {
                    // An exception in one row is logged and the loop goes on to the next row. The
                    // failed row keeps whatever cells were already set.
                    base.writelog(e);
                }
            }
            #endregion

            return base.write();
        }

        /// <summary>
        /// Lends documents to the borrower named in the request; name, user, bmcode and bmname are
        /// URL-decoded first. type "borrowmul" takes a comma-separated ID list and "borrow" takes
        /// one barcode. Each matching document gets a new unreturned AMS_Document_jieyue row, its
        /// 状态 set to 已借阅, and a log entry.
        /// </summary>
        [HttpPost]
        public string AmsDocumentBorrowmng_lendto()
        {
            string type = Q("type");
            DataSet ds = null;
            string name = EvraroWeb.Server.UrlDecode(this.F("name"));
            string borrowerUsername = EvraroWeb.Server.UrlDecode(this.F("user"));
            string bmcode = EvraroWeb.Server.UrlDecode(this.F("bmcode"));
            string bmname = EvraroWeb.Server.UrlDecode(this.F("bmname"));
            string defaultinfo = " and ID=-1 ";
            List<SqlParameter> list = new List<SqlParameter>();
            int result = 0, count = 0;
            switch (type)
            {
                case "borrowmul":
                    string pks = this.F("ids");
                     string[] _pks = pks.Split(',');

                        defaultinfo = " and (";
                        bool first1 = true;
                        if (_pks.Length < 1)
                        {
                            return this.msg(false, "请选择要借出的项目");
                        }
                        for (int i = 0; i < _pks.Length; i++)
                        {
                            // IDs are bound as parameters named by their position. For example,
                            // "5,,7" yields @ID0 and @ID2, and the empty entry is skipped.
                            if (_pks[i] != "")
                            {
                                count++;
                                if (first1)
                                {
                                    defaultinfo = defaultinfo + " ID=@ID" + i + "";
                                    first1 = false;
                                }
                                else
                                {
                                    defaultinfo = defaultinfo + " or  ID=@ID" + i + "";
                                }
                            list.Add(new SqlParameter("@ID" + i, _pks[i]));
                            }
                        }
                        if (first1)
                        {
                            return this.msg(false, "请选择要借出的项目");
                        }
                        defaultinfo += ")";
                        //同按条码借出：本二级部门，已审核的只借给申请人
                        defaultinfo += " and 二级部门代码=@二级部门代码 and (isnull(状态,'') not in ('已借阅','已审核','借阅审核中','已移交') or (状态='已审核' and (select top 1 aj.借出人username from AMS_Document_jieyue aj,AMS_Document_WJ_apply awa where aj.PGguid=awa.GUID and 是否归还!='是' and aj.wjguid=AMS_Document_WJ.guid)=@借出人username))";
                        list.Add(new SqlParameter("@二级部门代码", um.二级部门代码));
                        list.Add(new SqlParameter("@借出人username", borrowerUsername));
                    break;
                case "borrow":
                    defaultinfo = " and 条码=@条码";
                    string tm = this.F("tm") ?? "";//条码
                    list.Add(new SqlParameter("@条码", tm));
                    string sql = "SELECT * FROM AMS_Document_WJ where 条码=@条码";
                    DataSet ds0 = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@条码", tm));
                    // Exactly one document must carry the barcode. The department and status
                    // checks then run on that row before anything is written.
                    if (ds0 == null || ds0.Tables.Count != 1 || ds0.Tables[0].Rows.Count != 1)
                    {
                        return this.msg(false, "条码异常");
                    }
                    if (um.二级部门代码 != ds0.Tables[0].Rows[0]["二级部门代码"].ToString())
                    {
                        return this.msg(false, "该文件不属于本二级部门");
                    }
                    // An empty status passes directly. 已审核 passes only if the first unreturned
                    // apply-form borrow row for this barcode names the same borrower. Any other
                    // blocked state is refused.
                    if (",已借阅,已审核,借阅审核中,已移交,".IndexOf("," + ds0.Tables[0].Rows[0]["状态"].ToString() + ",") != -1)
                    {
                        if (ds0.Tables[0].Rows[0]["状态"].ToString() == "已审核")
                        {
                            string archive_sql = "select aw.条码,aj.借出人username from AMS_Document_jieyue aj,AMS_Document_WJ_apply awa,AMS_Document_WJ aw where aj.PGguid=awa.GUID and aw.guid=aj.wjguid and 是否归还!='是' and aw.条码=@条码";
                            DataSet ds_zjck = DBUtility.SQLCommon.DataSetSQL(archive_sql, new SqlParameter("@条码", tm));
                            if (ds_zjck == null || ds_zjck.Tables.Count == 0 || ds_zjck.Tables[0].Rows.Count == 0)
                            {
                                return this.msg(false, "该文件当前无法被借出");
                            }else if (ds_zjck.Tables[0].Rows[0]["借出人username"].ToString() != borrowerUsername)
                            {
                                return this.msg(false, "该文件当前无法被借出");
                            }
                        }
                        else
                        {
                            return this.msg(false, "该文件当前无法被借出");
                        }


                    }
                    break;
            }

            #region 方式1
            // All matching documents are fetched in one page of up to 100000 rows. An empty result
            // means nothing passed the filters.
            ds = DBUtility.SQLCommon.GetPageData("AMS_Document_WJ", "ID", " order by ID desc ", "*", 100000, 1, defaultinfo,out result,list.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return msg(false, "操作异常");
            #endregion

            #region 添加信息
            // One timestamp is taken for the whole batch, so every new row shares the same 借出时间
            // and due-date base.
            DateTime time = DateTime.Now;
            foreach (DataRow rowj in ds.Tables[0].Rows)
            {
                try
                {
                    Dictionary<string, string> pairs = new Dictionary<string, string>();
                    pairs.Add("guid", Guid.NewGuid().ToString());
                    pairs.Add("wjguid", rowj["guid"].ToString());
                    pairs.Add("密级", rowj["密级"].ToString());
                    pairs.Add("条码", rowj["条码"].ToString());
                    pairs.Add("借出人", name);
                    pairs.Add("借出人username", borrowerUsername);
                    pairs.Add("借出人二级部门代码", bmcode);
                    pairs.Add("借出人二级部门", bmname);
                    pairs.Add("借出时间", time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    // The loan periods are the same as at submission: 7 days for 机密, 15 for 秘密, 30
                    // otherwise.
                    if (pairs["密级"] == "机密")
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(7, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    else if (pairs["密级"] == "秘密")
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(15, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    else
                    {
                        pairs.Add("到期时间", (time + new TimeSpan(30, 0, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    pairs.Add("是否归还", "否");
                    pairs.Add("二级部门代码", um.二级部门代码);
                    pairs.Add("二级部门名称", um.二级部门名称);
                    pairs.Remove("密级");
                    // The borrow insert and the status update are independent. The lend is logged
                    // only when the insert succeeded, and a failed status update adds a second log
                    // entry.
                    long count1 = DBUtility.SQLCommon.AddDataInfo(pairs.Keys.ToArray(), pairs.Values.ToArray(), "AMS_Document_jieyue", "ID", "");
                    int count2 = DBUtility.SQLCommon.UpdateTableData("AMS_Document_WJ", new string[] { "状态" }, new string[] {  "已借阅"},
       " guid=@guid", new SqlParameter("@guid", rowj["guid"].ToString()));
                    if (count1 > 0)
                    {
                        base.InsertLog(um, IP, "项目借阅", name + "借阅了条码为" + rowj["条码"].ToString() + "的文件", "");
                        if (count2 < 1)
                        {
                            base.InsertLog(um, IP, "项目借阅", "修改条码为" + rowj["条码"].ToString() + "的文件的状态失败", "");
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failing document is logged by message and skipped. The response reports
                    // success regardless of how many rows failed.
                    base.writelog(e.Message);
                }

            }
            return this.msg(true, "");
            #endregion

        }
        /// <summary>
        /// Sends a return reminder to the borrower of each selected borrow row. Only IDs that parse
        /// as long are used. Example: ids "3,x" gives " and ( jy.ID=3 )", and an empty or
        /// all-invalid list is rejected.
        /// </summary>
        [HttpPost]
        public string AmsDocumentBorrowmng_sendask()
        {
            string ids = this.F("ids");
            string[] _pks = ids.Split(',');

            if (_pks.Length < 1)
            {
                return msg(false, "请选择要催还的项目");
            }
                string defaultinfo = "";
            int result = 0;
                    Dictionary<string,string> pairs = new Dictionary<string,string>();
                    defaultinfo = "   and (";
                    bool first1 = true;
                    for (int i = 0; i < _pks.Length; i++)
                    {
                        if (_pks[i] != "" && long.TryParse(_pks[i], out _))
                        {
                            if (first1)
                            {
                                defaultinfo = defaultinfo + " jy.ID=" + _pks[i];
                                first1 = false;
                            }
                            else
                            {
                                defaultinfo = defaultinfo + " or  jy.ID=" + _pks[i];
                            }
                        }
                    }
                    if (first1)
                    {
                        return this.msg(false, "请选择要催还的项目.");
                    }

                    defaultinfo += " )";
            string sql = "SELECT jy.*,wj.文件编号,wj.文件名称 from AMS_Document_jieyue jy,AMS_Document_WJ wj where jy.wjguid=wj.guid  " + defaultinfo;
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "异常操作");
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // The reminder names the file as [文件编号]文件名称. When 文件编号 is empty, the number part
                // is left out.
                string msg = "您有文件  [" + row["文件编号"]?.ToString() + "]" + row["文件名称"]?.ToString() + " 需要归还";
                if ((row["文件编号"]?.ToString()??"") == "")
                    msg = "您有文件 " + row["文件名称"]?.ToString() + " 需要归还";
                // Each message goes from the current user to 借出人username, under the 项目借阅 category,
                // one per borrow row.
                SendMessage.SendNormalMessage("项目借阅", um.UserName, row["借出人username"].ToString(), msg);
            }
            return msg(true, "已发送催还信息");
        }

        /// <summary>
        /// Removes one document from a borrow form. Both id and taskid are required, and
        /// isWorkFlowEdit must accept the task. The form guid is read from the task. Only a
        /// document still in 借阅审核中 is reset to a NULL status.
        /// </summary>
        [HttpPost]
        public string AmsDocumentWorkflow_del()
        {
            string taskID = Q("taskid") ?? "";
            string id = Q("id") ?? "";
            if (id == "" || taskID == "")
            {
                return this.msg(false, "参数错误");
            }
            if (!isWorkFlowEdit(taskID)) return msge;
            string msg = "";
            WorkFlowTask w = ((WorkFlow)new WorkflowControl(SessionUserName, IP, Mac)).GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskID, out msg);
            string pguid = dbIsNull(w.FormData) ? "" : w.FormData.Tables[0].Rows[0]["guid"].ToString();
            // This update has to run before the delete. It finds the document through the borrow
            // row's wjguid, which would be gone afterwards.
            DBUtility.SQLCommon.UpdateTableData("AMS_Document_WJ", new string[] { "状态" }, new string[] { null }, "状态='借阅审核中' and guid in (select wjguid from AMS_Document_jieyue where ID=@ID and PGguid=@PGguid)", new SqlParameter("@ID", id), new SqlParameter("@PGguid", pguid));
            // ID and PGguid must both match, so a borrow ID belonging to another form is not
            // deleted.
            if (DBUtility.SQLCommon.DeleteTableData("AMS_Document_jieyue", "ID=@ID and PGguid=@PGguid", new System.Data.SqlClient.SqlParameter("@ID", id), new SqlParameter("@PGguid", pguid)) > 0)
            {
                return this.msg(true, "删除成功");
            }
            return this.msg(false, "删除失败");
        }



        /// <summary>
        /// Lists the documents of borrow form pguid from V_erBorrow. Each row gets a delete icon
        /// whose onclick is enabled only in editable task states. Both pguid and taskid are
        /// required, and the task must have form data.
        /// </summary>
        [HttpPost]
        public string AmsDocumentWorkflow_getml()
        {
            string pguid = Q("pguid") ?? "";
            string taskID = Q("taskid") ?? "";
            if (pguid == "" || taskID == "") return msge;
            string msg = "";
            #region 获取表单数据
            WorkflowControl wc = new WorkflowControl(SessionUserName, IP, Mac);
            WorkFlowTask w = ((WorkFlow)wc).GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskID, out msg);
            if (w == null || w.FormData == null || w.FormData.Tables.Count == 0 || w.FormData.Tables[0].Rows.Count == 0)
            {
                return msge;
            }
            #endregion
            string table_wj = "AMS_Document_WJ";
            string strWorkflowSID = um.二级部门代码;
            string strPost = um.二级部门名称;
            if (strWorkflowSID == "") strWorkflowSID = "default";
            if (strPost == "") strPost = "default";
            string word = "";
            word = "项目号,项目名称,案卷号,案卷标题,文件编号,文件名称,创建时间";
            word += ",jyID";//jyID隐藏列

            string[] strArrWord = word.Split(',');
            // Every display column maps to itself. dictionary.Add would throw if a name were
            // repeated in word.
            for (int i = 0; i < strArrWord.Length; i++)
            {
                dictionary.Add(strArrWord[i], strArrWord[i]);
            }
            dictionary.Add("ml_id", "default_id");
            dictionary.Add("操作", "default_workcontrol");

            dictionary.Add("档案类型", "default_da");

            dictionary.Add("借阅创建时间", "default_time");

            // splist and sqlwhere are replaced here rather than appended to. Only the PGguid
            // filter applies to this query.
            splist = new List<SqlParameter>();
            sqlwhere = " and PGguid=@pguid ";
            splist.Add(new SqlParameter("@pguid", pguid));
            #region 按enid查询
            // orderby is not set in this method, so the inherited value is passed as is.
            ds = DBUtility.SQLCommon.GetPageData("V_erBorrow", "id", orderby, word, l, s, " " + sqlwhere + "", out result, splist.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return msgno;
            ds.Tables[0].Columns.Add("操作");
            dictionary.Add("下载", "default_down");
            dictionary.Add("浏览", "default_view");
            dictionary.Add("原件", "default_file");
                #endregion
                string disdd = @"disabled=disabled";
                #region 操作按钮授权
                // Deletion is enabled only for a task whose Delflag is not 0 and whose Workstatus
                // is 2 or 3. On a node whose 起始节点 is 否, the 属性 must also be 驳回; any other 起始节点
                // value enables it.
                if (w.Delflag != 0)
                {
                    if (w.Workstatus == 2 || w.Workstatus == 3)
                    {
                        if (w.起始节点 == "否")
                        {
                            if (w.属性 == "驳回")
                            {
                            disdd = "";
                            }
                        }
                        else
                        {
                        disdd = "";
                    }
                    }
                }
                 #endregion

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                // The enabled icon calls Del with the borrow row's jyID and taskID; taskID is
                // written unquoted into the script. The disabled variant shows the same image
                // without an onclick.
                if (disdd == "")
                    row["操作"] = "<img  align=absmiddle  border=0  src=/ext/resources/ext-theme-classic/images/icons/fam/cross.gif style=cursor:pointer;  onclick=Del('" + row["jyID"]?.ToString() + "'," + taskID + ") alt=删除  title=删除 />";
                else
                    row["操作"] = "<img  align=absmiddle  border=0  src=/ext/resources/ext-theme-classic/images/icons/fam/cross.gif style=cursor:pointer;   alt=删除  title=删除 />";


                    row.EndEdit();
                }
                return write();
        }
        /// <summary>
        /// Returns the borrow form configuration. An empty or "undefined" TaskID opens a new,
        /// editable form with a fresh number. Otherwise it loads the task's form read-only, rejects
        /// withdrawn or deleted tasks, and sets the button flags from Workstatus, 起始节点 and 属性. wf
        /// overrides the workflow name 0-11.
        /// </summary>
        [HttpPost]
        public string AmsDocumentWorkflow_getInfo()
        {
            string buttonsjson = "";
            // taskID is assigned here without a declaration, so it is an inherited member and not
            // a local.
            taskID = Q("TaskID") ?? "";
            string btinfo = "savedis:false,savetxt:'保存',nextdis:true,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
            string taskName = "二级借阅";
            string wkguid = "";
            string TaskWorkflowName = "0-11";
            string wf = Q("wf");
            if (wf != "")
                TaskWorkflowName = wf;
            if (taskID == "undefined") taskID = "";
            string guid = "";
            WorkflowControl wc = new WorkflowControl(SessionUserName, IP, Mac);
            string readOnly = "false";//遮罩
            string QueryMiniform = "";
            string HTML_min_width = "0";
            if (CheckFucntion(EvraroWebCode.Archive.SystemInfo.Service.BorrowInfo.functionlist_borrow_onlineshow))
            {
                HTML_min_width = "40";
            }
            if (taskID == "")
            {
                // A new form gets its number from GetNewID and the caller's contact details in
                // QueryMiniform. It also gets the 操作 column so that documents can be removed
                // before submitting.
                wkguid = wc.GetNewID(TaskWorkflowName);
                btinfo = "savedis:false,savetxt:'保存',nextdis:false,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
                readOnly = "false";
                QueryMiniform = "lxfs:'" + um.PhoneNumber + "',sm:'',username:'" + SessionUserName + "',user:'[" + um.Department + "](" + SessionUserName + ")" + um.Name + "'";
                buttonsjson = " {  header: '<span >操作</span>',  field: 'default_workcontrol',  sortable: false,    width: 35    },";
            }
            else
            {
                readOnly = "true";
                string msg = "";
                WorkFlowTask w = ((WorkFlow)wc).GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskID, out msg);
                if (w == null || w.FormData == null || w.FormData.Tables.Count == 0 || w.FormData.Tables[0].Rows.Count == 0)
                {
                    buttonsjson = "";
                    return this.msg(false, "错误的单据");
                }
                QueryMiniform = "lxfs:'" + w.FormData.Tables[0].Rows[0]["联系方式"]?.ToString() + "',sm:'" + w.FormData.Tables[0].Rows[0]["借阅原因"]?.ToString() + "',username:'"+SessionUserName+"',user:'" + w.FormData.Tables[0].Rows[0]["借阅人姓名"]?.ToString() + "'";
                wkguid = w.FormData.Tables[0].Rows[0]["编号"]?.ToString()??"";
                guid = w.FormData.Tables[0].Rows[0]["guid"]?.ToString()??"";
                // A Delflag of 0 means the task cannot be opened. 执行结果 撤回 gives the withdrawn
                // message, and anything else the deleted message.
                if (w.Delflag == 0)
                {
                    buttonsjson = "";
                        if(w.执行结果 == "撤回")
                        {
                            return this.msg(false,"已经撤回的任务");
                        }
                    return this.msg(false, "已经删除的任务");
                }
                // A notification task (属性 知会) is written back as Workstatus 1 and also changed in
                // memory. It therefore goes through the status-1 branch below.
                if (w.属性 == "知会")
                {
                    IDAL.WorkFlow.WorkFlowTask_ID taskDal = new IDAL.WorkFlow.WorkFlowTask_ID();
                    taskDal.UpdateWorkStatus("1", w.ID.ToString());
                    w.Workstatus = 1;
                }
                // For Workstatus 2 or 3 on a non-start node, a 驳回 task shows save and submit. Any
                // other non-start task shows the 同意/不同意 labels and calls SFTaskOnlyOneUsed. A
                // start node gets the 操作 column plus save and submit.
                if (w.Workstatus == 2 || w.Workstatus == 3)
                {
                    if (w.起始节点 != "是")
                    {
                        if (w.属性 == "驳回")
                        {
                            btinfo = "savedis:false,savetxt:'保存',nextdis:false,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
                        }
                        else
                        {
                            btinfo = "savedis:true,savetxt:'保存',nextdis:false,nexttxt:'同意',predis:true,pretxt:'撤回',backdis:false,backtxt:'不同意'";
                        }
                        WorkFlowTaskControl ctrl = new WorkFlowTaskControl(SessionUserName);
                        ctrl.SFTaskOnlyOneUsed("", taskID, out msg);
                    }
                    else
                    {
                        buttonsjson = " {  header: '<span >操作</span>',  field: 'default_workcontrol',  sortable: false,    width: 40    },";
                        btinfo = "savedis:false,savetxt:'保存',nextdis:false,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
                    }
                }
                else if (w.Workstatus == 1)
                {
                    // For Workstatus 1 both branches set every *dis flag to true.
                    if (w.起始节点 == "是")
                    {
                        btinfo = "savedis:true,savetxt:'保存',nextdis:true,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
                    }
                    else
                    {
                        btinfo = "savedis:true,savetxt:'保存',nextdis:true,nexttxt:'提交',predis:true,pretxt:'撤回',backdis:true,backtxt:'驳回'";
                    }
                }
            }
            string table_wj = "AMS_Document_WJ";
            string word = "";
            string selinfo = "";
            string showword = "'default_workcontrol','default_id','default_lx','default_da','default_down','default_view','default_file',";
            string colinfo = "";
            string colname = "{header:'序号',field:'default_xh',width:'30'}," + buttonsjson;
            string frameid = Q("frameid") ?? "";
            int pageSize = base.getPageSize(this.Request.Path, 0);
            // The same crossed ref arguments as in the search grid. The colinfo and showword keys
            // in the response come out as the bracketed list and the plain name list respectively.
            getColName1(ref colinfo, ref showword, ref selinfo, ref colname);
            return "{success:true,wkguid:'" + wkguid + "',guid:'" + guid + "',taskID:'" + taskID + "',taskWorkflowName:'" + TaskWorkflowName + "',frameid:'" + frameid + "',btinfo:{" + btinfo + "},info:{" +//TaskWorkflowName模块名
                "checkurl:'/AmsDocumentWork/AmsDocumentWorkflow_check'," +
                QueryMiniform +
                ",readOnly:" + readOnly +
                ",taskName:'" + taskName + "'," +
                "taskWorkflowDJH:'" + wkguid + "'," +
                "pagesize:" + pageSize +
                ",colinfo:" + showword +
                ",colname:" + colname +
                ",showword:[" + colinfo + "]}}";


        }
        /// <summary>
        /// Builds the fixed set of seven form columns in the same header format as getColName, and
        /// always returns true. An entry written as "expr as alias" is shown under its alias and
        /// skipped when the expression contains "id". A plain entry is skipped when its name
        /// contains "id"; none of the fixed names do.
        /// </summary>
        private bool getColName1(ref string showword, ref string colinfo, ref string selinfo, ref string colname)
        {
            string table_wj = "AMS_Document_WJ";
            string strWorkflowSID = um.二级部门代码;
            string strPost = um.二级部门名称;
            string word = "";
            word = "项目号,项目名称,案卷号,案卷标题,文件编号,文件名称,创建时间";

            bool first = true;
            string cols = "";
            string[] strArrWord = word.Split(',');
            for (int i = 0; i < strArrWord.Length; i++)
            {
                if (strArrWord[i].IndexOf(" as ") != -1)
                {
                    string[] tstr = strArrWord[i].Split(new string[] { " as " }, StringSplitOptions.None);
                    strArrWord[i] = tstr[1];
                    if (tstr[0].ToLower().IndexOf("id") != -1)
                        continue;
                }
                else if (strArrWord[i].ToLower().IndexOf("id") != -1)
                {
                    continue;
                }
                if (first)
                {
                    colname = colname + "{  header: '<span >" + strArrWord[i] + "</span><img  onclick=search(this.id)  style=cursor:pointer id=\\\"s_" + strArrWord[i] + "\\\"   align=absmiddle  border=0  alt=查询 src=/images/query.gif ><img onclick=\\\"Msort(this.id)\\\" id=\\\"m_" + strArrWord[i] + "\\\" align:\\\"left\\\" sort=\\\"asc\\\" border=0 alt=\\\"排序\\\" src=\\\"/images/expand_arrow.png\\\" class=\\\"alignright\\\"> ', dataIndex: '" + strArrWord[i] + "', field: '" + strArrWord[i] + "',allowSort:false,  sortable: true,width: 80}";
                    cols = cols + "{name:'" + strArrWord[i] + "'}";

                    first = false;
                }
                else
                {
                    colname = colname + ",{  header: '<span >" + strArrWord[i] + "</span><img  onclick=search(this.id)  style=cursor:pointer id=\\\"s_" + strArrWord[i] + "\\\"   align=absmiddle  border=0  alt=查询 src=/images/query.gif ><img onclick=\\\"Msort(this.id)\\\" id=\\\"m_" + strArrWord[i] + "\\\" align:\\\"left\\\" sort=\\\"asc\\\" border=0 alt=\\\"排序\\\" src=\\\"/images/expand_arrow.png\\\" class=\\\"alignright\\\"> ', dataIndex: '" + strArrWord[i] + "', field: '" + strArrWord[i] + "',allowSort:false,  sortable: true,width: 80}";
                    cols = cols + ",{name:'" + strArrWord[i] + "'}";
                }

            }
            colname = "[" + colname + "]";
            selinfo = "[" + cols + "]";
            colinfo = "[" + colinfo + cols + "]";
            showword = cols.Replace("{name:", "").Replace("}", "") + "," + showword;
            return true;
        }
        /// <summary>
        /// Sets one permission flag (下载, 浏览 or 原件) on a borrow form's link row identified by id and
        /// the form guid. id, stype, tt and taskid are required, and isWorkFlowEdit must accept the
        /// task. stype may be 1, 2, 3 or the column name itself. tt becomes "1" for "true" in any
        /// case and "0" otherwise.
        /// </summary>
        [HttpPost]
        public string AmsDocumentWorkflow_select()
        {
            string id = Q("id");
            string stype = Q("stype");
            string tt = Q("tt");
            string taskID = Q("taskid") ?? "";
            if (id == "" || stype == "" || tt == "" || taskID == "")
            {
                return base.msg(false, "参数异常");
            }
            if (!isWorkFlowEdit(taskID)) return msge;
            string msg = "";
            WorkFlowTask w = ((WorkFlow)new WorkflowControl(SessionUserName, IP, Mac)).GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskID, out msg);
            string pguid = dbIsNull(w.FormData) ? "" : w.FormData.Tables[0].Rows[0]["guid"].ToString();
            // The column name can only be one of the three checked names, since any other stype is
            // rejected before the update.
            if (stype == "1") stype = "下载";
            else if (stype == "2") stype = "浏览";
            else if (stype == "3") stype = "原件";
            else if (stype != "下载" && stype != "浏览" && stype != "原件")
            {
                return base.msg(false, "参数异常");
            }

            if (tt.ToLower() == "true")
                tt = "1";
            else tt = "0";

            int result = DBUtility.SQLCommon.UpdateTableData("借阅申请_借阅单目录信息", new string[] { stype }, new string[] { tt }, "id=@id and pguid=@pguid", new System.Data.SqlClient.SqlParameter("@id", id), new SqlParameter("@pguid", pguid));
            // For 原件 the 原件借阅 column is set to the same value. result then holds this second
            // update's count.
            if (stype == "原件") result = DBUtility.SQLCommon.UpdateTableData("借阅申请_借阅单目录信息", new string[] { "原件借阅" }, new string[] { tt }, "id=@id and pguid=@pguid", new System.Data.SqlClient.SqlParameter("@id", id), new SqlParameter("@pguid", pguid));
            if (result > 0)
            {
                // The stored value ("1" or "0") is sent back as the message.
                return base.msg(true, tt);
            }
            return base.msg(false, "修改数据异常");
        }
        /// <summary>
        /// Checks that the URL-decoded form number djh matches at least one V_erBorrow row. It
        /// answers OK whenever a row exists, whatever 当前阶段 contains. An empty djh or no matching
        /// row returns an error.
        /// </summary>
        [HttpPost]
        public string AmsDocumentWorkflow_check()
        {
            string djh = Q("djh");
            djh = EvraroWeb.Server.UrlDecode(djh);
            if (djh == "")
            {
                return base.msg(false, "获取流程失败");
            }
            string sql = "select * from V_erBorrow where 编号=@编号 ";
            DataSet ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql, new System.Data.SqlClient.SqlParameter("@编号", djh));
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return base.msg(false, "获取流程失败或没有添加图号！");
            }
            string str = ds.Tables[0].Rows[0]["当前阶段"]?.ToString() ?? "";
            if (str.Contains("申请"))
            {
                return msg(true, "OK");
            }
            return msg(true, "OK");
        }
    }
}
