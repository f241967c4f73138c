using App_Code;
using BLL;
using DBUtility;
using EvraroWebCode.Archive;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.Linq;
using WebPage;

namespace CalroTra
{
    /// <summary>
    /// Summary description for AmsDocument_AJController
    /// </summary>
    public class AmsDocument_AJController : WebPage.Page.GridMiniUIListController
    {
        /// <summary>
        /// Shared output buffer for the hand-built JSON arrays. getSearchPeople, loadtree, InitTree
        /// and both LoadUsers overloads append objects that each end in a comma, and the calling
        /// action strips the last comma before wrapping the text in brackets. It must be assigned
        /// before LoadUsers or InitTree run, because they append without creating it.
        /// </summary>
        private StringBuilder data;
        public int _level;
        /// <summary>
        /// GUIDs of department nodes in the order InitTree wrote them. loadtree reads element 0 to
        /// open the first top-level department, so this list and _ids must stay index-aligned.
        /// </summary>
        public List<string> _uids;
        /// <summary>
        /// Department ID values parallel to _uids: _ids[i] is the ID of the department whose GUID
        /// is _uids[i]. loadtree passes _ids[0] as the pid written onto that department's child
        /// nodes.
        /// </summary>
        public List<string> _ids;
        /// <summary>
        /// Returned by MergePro when the matched project has no rows in a pending status.
        /// saveproinfo treats it, like any positive count, as a merge that went through. It is
        /// negative so it cannot be mistaken for a row count.
        /// </summary>
        private const int EMPTY_PRO = -99;
        /// <summary>
        /// Value MergePro stores in isRepeat when AJ rows of the other project share a 案卷号 with
        /// this project and were left behind. saveproinfo turns it into the matching message and
        /// skips its own update.
        /// </summary>
        private const int REPEAT_AJ = 11;
        /// <summary>
        /// Value MergePro stores in isRepeat when WJ rows share a 文件编号 and were left behind.
        /// REPEAT_AJ is assigned after it, so it survives only when there are no AJ duplicates.
        /// </summary>
        private const int REPEAT_WJ = 12;

        /// <summary>
        /// Result of the user search in getSearchPeople. The parameterless LoadUsers reads it and
        /// appends nothing while it is null.
        /// </summary>
        private DataSet dsUser = null;

        /// <summary>
        /// Used by LoadUsers(guid, NoRole, JZUser) to fetch the department record for a GUID before
        /// its users are listed.
        /// </summary>
        private Department_L dl = new Department_L();
        /// <summary>
        /// Stays 0 unless MergePro finds duplicates. saveproinfo reads it after calling MergePro to
        /// decide whether to save the edited fields and which message to return, so MergePro must
        /// run first.
        /// </summary>
        int isRepeat = 0;
        /// <summary>
        /// Written by getWJCount and then read by updateAJWJCount(XMguid, AJguid, AJWJguid) as the
        /// page count to store. That is why that method calls getWJCount before it builds its SQL.
        /// </summary>
        long fileResult = 0;
        /// <summary>
        /// Lower-cased type value set by getml_Log and getml_SeeDel. getLog, getDeleteLog and
        /// getStateSqlwhere branch on it, so those actions must set it before calling them.
        /// </summary>
        string type = "";
        /// <summary>
        /// These four fields are filled by getml_SeeDel from the request before it calls
        /// getDeleteLog, which reads the fields rather than the request.
        /// </summary>
        private string xmguid = "";
        private string ajguid = "";
        private string yjdguid = "";
        private string yjdbh = "";
        /// <summary>
        /// OR-chain of status conditions collected by getStateSqlwhere. Each piece begins with ' or
        /// ', and getDeleteLog strips the first one before adding the chain to sqlwhere.
        /// </summary>
        private string yjdStateSqlwhere = "";
        int numXH = 1;
        string yjdid = "";
        string msgText = "";
        string filePath = "";
        string IPAndPort = "";
        string modeIndex = "WEB-YJD";

        DataSet dsYJD = new DataSet();
        DataSet dsMx = new DataSet();
        DataTable dtMX = null;

        /// <summary>
        /// Returns um.Department, um.二级部门名称 and um.UserName as one JSON object under the keys
        /// um_department, um_erDepartment and um_userName.
        /// </summary>
        [HttpPost]
        public string getStaticInfo()
        {
            Hashtable result = new Hashtable();
            result["um_department"] = um.Department;
            result["um_erDepartment"] = um.二级部门名称;
            result["um_userName"] = um.UserName;

            return Test.JSON.Encode(result);
        }

        /// <summary>
        /// 项目列表
        /// </summary>
        /// <returns></returns>
        public string loadprojectlist()
        {
            #region 构建查询
            // Lists projects of the department in um.二级部门代码, newest 创建时间 first unless the grid
            // asks for a column. Any exception is passed to both Error and writelog, and the
            // caller only receives '网页异常'.
            try
            {
                // Some grids send the sort column with an 'm_' prefix. The prefix is stripped, the
                // column is bracketed by SqlName and paired with the direction from SqlSortOrder.
                // For example, sortField 'm_项目号' with sortOrder 'DESC' gives ' order by [项目号]
                // desc'. An unknown direction leaves only the column, so the database default
                // direction applies.
                if (sortField != "")
                { 
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else 
                {
                    orderby = " order by 创建时间 desc" ;
                }
                // Assigned, not appended: only the department limit is in place before the request
                // filters are added.
                sqlwhere = " and 二级部门代码='"+um.二级部门代码+"'";

                // defaultwhere is an &-separated list of key=value pairs. The loop starts at index
                // 1, so the text before the first '&' is ignored: 'x&zt=1&searchwhere=A7' yields
                // the pieces 'zt=1' and 'searchwhere=A7'. Pairs with no value, a blank value or
                // the key 'word' are skipped. A piece containing extra '=' signs keeps only its
                // second part.
                string defaultwhere = F("defaultwhere");
                string[] tj = defaultwhere.Split('&');
                if (tj.Length > 1)
                {
                    for (int n = 1; n < tj.Length; n++)
                    {
                        string[] each_tj = tj[n].Split('=');
                        if (each_tj.Length > 1)
                        {
                            if (each_tj[1].Trim().Length >= 1)
                            {
                                if (each_tj[0] != "word")
                                {
                                    // zt picks a project status: 1 matches 在研 or an empty 状态, 2
                                    // matches 中止, and 3 matches 完成.
                                    if (each_tj[0].Trim() == "zt")
                                    {
                                        if (each_tj[1].Trim() == "0")
                                            sqlwhere += sqlwhere;
                                        else if (each_tj[1].Trim() == "1")
                                            sqlwhere += " and (状态 ='在研' or isnull(状态,'')='')";
                                        else if (each_tj[1].Trim() == "2")
                                            sqlwhere += " and (状态 ='中止')";
                                        else if (each_tj[1].Trim() == "3")
                                            sqlwhere += " and (状态 ='完成')";
                                    }
                                    else if (each_tj[0].Trim() == "searchwhere")
                                    {
                                        // searchwhere matches the text anywhere in either 项目号 or
                                        // 项目名称. SqlValue doubles single quotes so the text stays
                                        // inside the LIKE literal.
                                        sqlwhere += " and (项目号 like '%" + SqlValue(each_tj[1].Trim()) + "%' or 项目名称 like '%" + SqlValue(each_tj[1].Trim()) + "%')";
                                    }
                                    else if (each_tj[1].Trim() != "")
                                    {
                                        // Any other key is used as a column name through SqlName
                                        // and matched with LIKE against the trimmed value anywhere
                                        // in the column.
                                        sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                                    }
                                }
                            }
                        }
                    }
                }

                // Fetches one page of AMS_Document_XM with the built filter and order. result is
                // passed by ref for GetPageData to update.
                ds = SQLCommon.GetPageData("AMS_Document_XM", "id", orderby, "*", l, s, sqlwhere, ref result);

                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }
                // Every column is registered in dictionary under its own name before the inherited
                // write is called.
                foreach (DataColumn dc in ds.Tables[0].Columns)//列名
                {
                    dictionary.Add(dc.ColumnName, dc.ColumnName);
                }
                // An empty 状态 is shown as 在研 in the returned rows only; the table is not changed.
                // This matches the zt=1 filter, which treats empty and 在研 alike.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr.BeginEdit();
                    if (dr["状态"].ToString().Equals(""))
                        dr["状态"] = "在研";
                    dr.EndEdit();
                }
                #endregion 构建查询
                return write(false, "");
            }
            catch (Exception ex)
            {
                new Error("", ex.ToString());
                writelog(ex.ToString());
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 目录列表
        /// </summary>
        /// <returns></returns>
        public string loadajlist()
        {
            #region 构建查询
            // Lists AJ rows, optionally limited to one project by the xmguid value. It uses the
            // same sort handling and defaultwhere format as loadprojectlist.
            try
            {
                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else 
                {
                    orderby = " order by 创建时间 desc" ;
                }

                // Appends to sqlwhere rather than resetting it. An empty xmguid adds no project
                // condition, so AJ rows of every project are listed.
                string xmguid = Q("xmguid") + "";

                if (!string.IsNullOrEmpty(xmguid))
                    sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";

                string defaultwhere = F("defaultwhere");
                string[] tj = defaultwhere.Split('&');
                if (tj.Length > 1)
                {
                    for (int n = 1; n < tj.Length; n++)
                    {
                        string[] each_tj = tj[n].Split('=');
                        if (each_tj.Length > 1)
                        {
                            if (each_tj[1].Trim().Length >= 1)
                            {
                                if (each_tj[0] != "word")
                                {
                                    // isYj selects a transfer stage. 1 is 待提交 without a 移交单编号, or
                                    // 驳回. 2 is 移交中, 3 is 已移交 or 已归档, 4 is 待提交 already on a 移交单,
                                    // and 5 is 已借阅. In code 1 the AND binds tighter than the OR,
                                    // so every 驳回 row matches whether or not it has a 移交单编号.
                                    if (each_tj[0].Trim() == "isYj")
                                    {
                                        if (each_tj[1].Trim() == "0")
                                            sqlwhere += sqlwhere;
                                        else if (each_tj[1].Trim() == "1")
                                            sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')= '' or 状态='驳回')";
                                        else if (each_tj[1].Trim() == "2")
                                            sqlwhere += " and (状态 ='移交中')";
                                        else if (each_tj[1].Trim() == "3")
                                            sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                                        else if (each_tj[1].Trim() == "4")
                                            sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')!='')";
                                        else if (each_tj[1].Trim() == "5")
                                            sqlwhere += " and (状态 ='已借阅')";
                                    }
                                    else if (each_tj[0].Trim() == "searchwhere")
                                    {
                                        // searchwhere matches the text anywhere in 案卷号 or 案卷名称.
                                        sqlwhere += " and (案卷号 like '%" + SqlValue(each_tj[1].Trim()) + "%' or 案卷名称 like '%" + SqlValue(each_tj[1].Trim()) + "%')";
                                    }
                                    else if (each_tj[1].Trim() != "")
                                    {
                                        sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                                    }
                                }
                            }
                        }
                    }
                }

                ds = SQLCommon.GetPageData("AMS_Document_AJ", "id", orderby, "*", l, s, sqlwhere, ref result);
                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }
                foreach (DataColumn dc in ds.Tables[0].Columns)//列名
                {
                    dictionary.Add(dc.ColumnName, dc.ColumnName);
                }
                #endregion 构建查询
                return write(false, "");
            }
            catch (Exception ex)
            {
                new Error("", ex.ToString());
                writelog(ex.ToString());
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 文件列表
        /// </summary>
        /// <returns></returns>
        public string loadwjlist()
        {
            #region 构建查询
            // Lists WJ rows of one project, either inside one AJ or loose with no ajguid. Rows are
            // ordered by sernum unless a sort column is given.
            try
            {
                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else
                {
                    orderby = " order by sernum";
                }

                // Reset so only the project and AJ conditions below apply. Unlike the project and
                // AJ lists, no department limit is added here.
                sqlwhere = "";
                string xmguid = Q("xmguid");
                string ajguid = Q("ajguid");
                string export = Q("export");
                // With an ajguid, the rows of that AJ in the project are listed. Otherwise only
                // files for which the SQLCommon.getIsNull condition on ajguid holds are listed,
                // meaning files not placed in an AJ.
                if (!string.IsNullOrEmpty(ajguid))
                    sqlwhere += " and ajguid = '" + SqlValue(ajguid) + "' and xmguid = '" + SqlValue(xmguid) + "'";
                else//查询框里没有档号
                    sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "' and (" + DBUtility.SQLCommon.getIsNull("ajguid") + ")";

                string defaultwhere = F("defaultwhere");
                string[] tj = defaultwhere.Split('&');
                if (tj.Length > 1)
                {
                    for (int n = 1; n < tj.Length; n++)
                    {
                        string[] each_tj = tj[n].Split('=');
                        if (each_tj.Length > 1)
                        {
                            if (each_tj[1].Trim().Length >= 1)
                            {
                                if (each_tj[0] != "word")
                                {
                                    // The isYj status filter is applied only when no ajguid was
                                    // given, using the same codes as loadajlist.
                                    if (each_tj[0].Trim() == "isYj" && ajguid.Equals(""))
                                    {
                                        if (each_tj[1].Trim() == "0")
                                            sqlwhere += sqlwhere;
                                        else if (each_tj[1].Trim() == "1")
                                            sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')= '' or 状态='驳回')";
                                        else if (each_tj[1].Trim() == "2")
                                            sqlwhere += " and (状态 ='移交中')";
                                        else if (each_tj[1].Trim() == "3")
                                            sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                                        else if (each_tj[1].Trim() == "4")
                                            sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')!='')";
                                        else if (each_tj[1].Trim() == "5")
                                            sqlwhere += " and (状态 ='已借阅')";
                                    }
                                    else if (each_tj[0].Trim() == "searchwhere")
                                    {
                                        sqlwhere += " and (文件编号 like '%" + SqlValue(each_tj[1].Trim()) + "%' or 文件名称 like '%" + SqlValue(each_tj[1].Trim()) + "%')";
                                    }
                                    else if (each_tj[1].Trim() != "")
                                    {
                                        sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                                    }
                                }
                            }
                        }
                    }
                }

                // Before paging, every WJ row in the table without a SerNum gets its ID copied
                // into SerNum, so the default order by sernum has a value for each row. A row with
                // ID 310 and no SerNum sorts as 310.
                SQLCommon.DataSetSQL("update AMS_Document_WJ set SerNum=ID where " + SQLCommon.getIsNull("sernum"));
                ds = SQLCommon.GetPageData("AMS_Document_WJ", "id", orderby, "*", l, s, sqlwhere, ref result);
                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }
                foreach (DataColumn dc in ds.Tables[0].Columns)//列名
                {
                    dictionary.Add(dc.ColumnName, dc.ColumnName);
                }
                #endregion 构建查询
                return write(false, "");
            }
            catch (Exception ex)
            {
                new Error("", ex.ToString());
                writelog(ex.ToString());
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 密级combox
        /// </summary>
        /// <returns></returns>
        public string loadcombox()
        {
            // Returns the nodes of the attribute named by the sx value as {data:[{名称:...}]}. For
            // the attribute MJ, only levels in GetMjListWithUserSMDJTemp are kept, so a user whose
            // um.UserSMJB is 一般 never gets 机密. Other attributes return every node. When the lookup
            // gives null, data is null.
            List<string> mjList = GetMjListWithUserSMDJTemp();
            string shuxing = Q("sx").ToUpper() ?? "";
            cShuXing sx = SystemCodeInfo.DefaultCshuxing[shuxing];

            ArrayList list = null;
            if (sx != null)
            {
                list = new ArrayList();
                List<cJieDian> Nodes = sx.JieDians;

                foreach (cJieDian item in Nodes)
                {
                    // && binds tighter than ||, so the test reads: attribute MJ and level allowed,
                    // or attribute other than MJ.
                    if (shuxing.ToUpper() == "MJ" && mjList.Contains(item.Doc) || shuxing.ToUpper() != "MJ")
                    {
                        Hashtable hash = new Hashtable();
                        hash["名称"] = item.Doc;
                        list.Add(hash);
                    }
                }
            }

            Hashtable ret = new Hashtable();
            ret["data"] = list;
            return Test.JSON.Encode(ret);
        }

        public string getSearchPeople()
        {
            // Finds users in V_BUser whose 姓名 or 登录名 contains namestr, then reuses the
            // parameterless LoadUsers to turn dsUser into objects in data. An empty namestr lists
            // every row of the view.
            string name = F("namestr");
            string sql = "SELECT * FROM V_BUser where 1=1 ";

            if (name != "")
            {
                sql = sql + " and (姓名 like '%" + SqlValue(name) + "%') or (登录名 like '%" + SqlValue(name) + "%')";
            }

            dsUser = SQLCommon.DataSetSQL(sql);
            data = new StringBuilder();

            LoadUsers();
            // LoadUsers leaves a trailing comma after the last object, and it is removed so the
            // array reads [{...},{...}]. With no users, data stays empty and the reply is
            // {success:true,data:[]}.
            if (data.Length > 1)
            {
                data.Remove(data.Length - 1, 1);
            }

            return "{success:true,data:[" + data.ToString() + "]}";
        }

        public void LoadUsers()
        {
            // Appends one leaf object per user row in dsUser. Rows whose lower-cased 登录名 equals
            // the Mname of the Admin, Security or Auditor member of UserMngInfo.AdminMemberInfo
            // are left out. text shows 登录名 in full-width brackets followed by 姓名.
            if (dsUser != null)
            {
                for (int i = 0; i < dsUser.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = dsUser.Tables[0].Rows[i];
                    //添加的时候，取活动目录权限
                    if (dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Admin.Mname
                        || dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Security.Mname
                        || dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Auditor.Mname)
                    {
                        continue;
                    }

                    data.Append("{");
                    data.Append("id:\"").Append(dr["USERMNG_ID"].ToString()).Append("\"");
                    data.Append(",GUID:\"").Append(dr["GUID"].ToString()).Append("\"");
                    data.Append(",Father_GUID:\"").Append(dr["Father_GUID"].ToString()).Append("\"");
                    data.Append(",text:\"［").Append(dr["登录名"].ToString()).Append("］").Append(dr["姓名"].ToString()).Append("\"");
                    data.Append(",folder:0");
                    data.Append(",expanded:false");
                    data.Append(",isLeaf:true");
                    data.Append(",loginName:\"").Append(dr["登录名"].ToString()).Append("\"");
                    data.Append(",userName:\"").Append(dr["姓名"].ToString()).Append("\"");
                    data.Append(",dwmc:\"").Append(dr["单位名称"].ToString()).Append("\"");
                    data.Append("},");
                }
            }
        }

        /// <summary>
        /// 左侧树数据
        /// </summary>
        /// <returns></returns>
        public string loadtree()
        {
            // Builds the tree level requested by guid. For the root (guid empty or '0') it lists
            // top-level departments, then the child departments and users of the first one. For
            // any other guid it lists that department's children. In both cases the users of guid
            // itself are appended, and the array is returned and also passed to WebParam.AddJson.
            try
            {
                // Fresh buffers for each call. InitTree appends to data and fills _uids and _ids,
                // which the root case reads right after.
                data = new StringBuilder();
                _uids = new List<string>();
                _ids = new List<string>();

                string output = "";
                string guid = F("guid"); //上级GUID
                string id = F("id");

                if (guid.Trim() == "" || guid.Trim() == "0")
                {
                    InitTree("0", id);
                    //公司总部为默认部门
                    if (_uids.Count > 0)
                    {
                        // _uids[0] and _ids[0] belong to the first row InitTree wrote for parent
                        // '0'. Its children and users are appended after the top-level nodes in
                        // the same array.
                        InitTree(_uids[0], _ids[0]);
                        // norole and jzuser count as true only when they arrive as the exact text
                        // 'true'.
                        Boolean NoRole = F("norole") == "true";
                        Boolean JZUser = F("jzuser") == "true";
                        LoadUsers(_uids[0], NoRole, JZUser);
                    }
                }
                else
                {
                    InitTree(guid, id);
                }



                Boolean NoRole1 = F("norole") == "true";
                Boolean JZUser1 = F("jzuser") == "true";
                LoadUsers(guid, NoRole1, JZUser1);

                // Removes the trailing comma left by the last appended object. An empty buffer is
                // left as is, giving '[]'.
                if (data.ToString() != "")
                {
                    data = data.Remove(data.Length - 1, 1);
                }

                output = "[" + data.ToString() + "]";
                WebParam.AddJson(output, um, Request, Response);
                return output;
            }
            catch (Exception ex)
            {
                WebParam.AddJson(ex.ToString(), um, Request, Response);
                return msg(false, "网页异常");
            }
        }
        private void InitTree(string parentId, string pid)
        {
            // Appends one folder object per child department of parentId and records each GUID and
            // ID in _uids and _ids. pid is written onto every node unchanged. Nothing is appended
            // when DepartmentList returns null.
            DataSet ds = new DataSet();
            ds = UserMngInfo.DWDMControl.DepartmentList(parentId);
            if (ds != null)
            {

                DataColumnCollection col = ds.Tables[0].Columns;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    data.Append("{");
                    //id当做DB_DEPARTMENT表的ID
                    data.Append("id:\"").Append(dr["ID"].ToString()).Append("\"");
                    String guid = dr["GUID"].ToString();
                    _uids.Add(guid);
                    _ids.Add(dr["ID"].ToString());
                    data.Append(",guid:\"").Append(guid).Append("\"");
                    data.Append(",text:\"").Append(dr["DWMC"].ToString()).Append("\"");
                    data.Append(",father_id:\"").Append(dr["Father_ID"].ToString()).Append("\"");
                    data.Append(",father_guid:\"").Append(dr["Father_GUID"].ToString()).Append("\"");
                    data.Append(",tree:\"").Append(dr["Tree"].ToString()).Append("\"");
                    data.Append(",DWDM:\"").Append(dr["DWDM"].ToString()).Append("\"");
                    data.Append(",folder:1");
                    data.Append(",type:\"dept\"");
                    // 有人 holds the user count sent as pnum. Together with 有子部门, it decides whether
                    // the node can be expanded.
                    int pc = Convert.ToInt32(dr["有人"]);

                    data.Append(",pid:\"").Append(pid).Append("\"");

                    // A department with users or sub-departments gets asyncLoad true and isLeaf
                    // false, so it can be expanded and loaded later. One with neither is sent as a
                    // closed leaf with children null. For example, 有人 0 with 有子部门 2 gives an
                    // expandable node, and 0 with 0 gives a leaf.
                    if (pc > 0 || Convert.ToInt32(dr["有子部门"]) > 0)
                    {
                        data.Append(",asyncLoad:").Append("true");
                        data.Append(",isLeaf:false");
                    }
                    else
                    {
                        data.Append(",asyncLoad:").Append("false");
                        data.Append(",children:null");
                        data.Append(",iconCls: 'mini-tree-folder'");
                        data.Append(",isLeaf:true");
                    }

                    data.Append(",expanded:false");
                    data.Append(",pnum:").Append(pc);

                    string Edit = "EditDept('" + dr["DWDM"].ToString() + "','" + dr["Tree"] + "','" + dr["GUID"] + "','0')";

                    data.Append("},");
                }
            }
            else
            {
                if (parentId == "0")
                    msg(false, "还没有部门，请添加。另外还请注意，默认第一个部门是公司总部。");
            }
        }

        public Boolean LoadUsers(string guid, Boolean NoRole, Boolean JZUser)
        {
            //加载部门信息
            Model.Department eo = dl.GetDepartment(guid);
            // Returns false when dl finds no department for guid. Otherwise the users of that
            // department's DWDM are appended to data and the result is true, or false if the user
            // query gave no DataSet.
            if (eo == null)
            {
                return false;
            }
            else
            {

                //所在部门GUID路径
                string DeptGuid = eo.GUID;
                string DeptTree = eo.Tree;
                string DeptDWDM = eo.DWDM;

                DataSet ds = null;
                // NoRole switches the source to GetNoRoleUser for the same DWDM; the loop that
                // follows is the same either way.
                if (NoRole)
                {
                    ds = UserMngInfo.UserInfoControl.GetNoRoleUser(eo.DWDM);
                }
                else
                {
                    ds = UserMngInfo.UserInfoControl.UserMngList(eo.DWDM);
                }
                //绑定用户数据会用到
                if (ds != null)
                {
                    //使用datatable绑定数据
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        //添加的时候，取活动目录权限
                        if (dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Admin.Mname
                            || dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Security.Mname
                            || dr["登录名"].ToString().ToLower() == UserMngInfo.AdminMemberInfo.Auditor.Mname)
                        {
                            continue;
                        }
                        // Users with 禁止 = '1' are skipped unless JZUser is true. When they are
                        // included, they get the icon-close icon below.
                        if (dr["禁止"].ToString() == "1" && !JZUser)
                        {
                            continue;
                        }
                        data.Append("{");
                        data.Append("uid:\"").Append(dr["USERMNG_ID"].ToString()).Append("\"");
                        data.Append(",text:\"［").Append(dr["登录名"].ToString()).Append("］").Append(dr["姓名"].ToString()).Append("\"");
                        data.Append(",user:\"" + dr["登录名"].ToString() + "\"");
                        data.Append(",loginname:\"" + dr["登录名"].ToString() + "\"");
                        if (dr["禁止"].ToString() == "1")
                        {
                            data.Append(",iconCls:'icon-close'");
                        }
                        data.Append(",folder:0");
                        data.Append(",type:\"person\"");
                        data.Append(",name:\"" + dr["姓名"].ToString() + "\"");
                        // Each user object repeats the department GUID, Tree and DWDM read once
                        // above from eo.
                        data.Append(",deptGuid:\"" + DeptGuid + "\"");
                        data.Append(",deptTree:\"" + DeptTree + "\"");
                        data.Append(",deptDWDM:\"" + DeptDWDM + "\"");
                        data.Append(",expanded:false");
                        data.Append(",isLeaf:true");

                        string Edit = "EditUser('" + dr["登录名"] + "')";

                        data.Append("},");
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 保存项目信息
        /// </summary>
        /// <returns></returns>
        public string saveproinfo()
        {
            // Adds, edits or merges a project. The data value is a string such as
            // 'xmh=P1&xmmc=Name&jd=' that becomes proPara. Known keys are mapped to
            // AMS_Document_XM columns, and the two department columns are taken from um. Returns
            // 'OK', 'Merge' or a Chinese message.
            string xmid = F("xmid");
            string para = F("data") ?? "";

            Dictionary<string, string> proPara = new Dictionary<string, string>();
            // Pieces with more than one '=' are dropped, and a key without '=' gets an empty
            // value. Both key and value go through EvraroWeb.Server.UrlDecode. A key sent twice
            // makes Dictionary.Add throw. xmh and jd, plus guid for edits and merges, are later
            // read by indexer, so the data string must carry them.
            string[] parameter = para.Split('&');
            foreach (string each in parameter)
            {
                string[] kvp = each.Split('=');
                if (kvp.Length > 2)
                {
                    continue;
                }
                if (kvp.Length < 2)
                {
                    proPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), "");
                }
                else
                {
                    proPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), EvraroWeb.Server.UrlDecode(kvp[1]));
                }
            }

            Dictionary<string, string> map = new Dictionary<string, string>();
            if (proPara.ContainsKey("xmh")) map.Add("项目号", proPara["xmh"]);
            if (proPara.ContainsKey("xmmc")) map.Add("项目名称", proPara["xmmc"]);
            if (proPara.ContainsKey("xmfzr")) map.Add("项目负责人", proPara["xmfzr"]);
            if (proPara.ContainsKey("xmlx")) map.Add("项目类型", proPara["xmlx"]);
            if (proPara.ContainsKey("miji")) map.Add("密级", proPara["miji"]);
            if (proPara.ContainsKey("gdr")) map.Add("归档人", proPara["gdr"]);
            if (proPara.ContainsKey("jd")) map.Add("阶段", proPara["jd"]);
            if (proPara.ContainsKey("zt")) map.Add("状态", proPara["zt"]);
            if (proPara.ContainsKey("xmkssj")) map.Add("项目开始时间", proPara["xmkssj"]);
            if (proPara.ContainsKey("xmjssj")) map.Add("项目结束时间", proPara["xmjssj"]);
            if (proPara.ContainsKey("bz")) map.Add("备注", proPara["bz"]);
            map.Add("二级部门名称", um.二级部门名称);
            map.Add("二级部门代码", um.二级部门代码);

            string type = F("type");
            // type 'merge' is compared case-insensitively. 'check' does nothing and falls through
            // to the normal save.
            if (type.ToLower() == "merge")//合并
            {
                // MergePro moves the pending AJ, WJ and YJ rows of the other project with the same
                // 项目号, 阶段 and department under proPara guid, and sets isRepeat when it leaves
                // duplicates behind. It returns 0 when no such project exists, EMPTY_PRO when that
                // project had nothing pending, and otherwise the pending count.
                int rep = MergePro(proPara["guid"], proPara["xmh"], proPara["jd"], um.二级部门代码);

                map.Add("修改时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The edited fields are saved only when no duplicates were left, so a partial
                // merge leaves this project's own row as it was.
                if (isRepeat == 0)
                    SQLCommon.UpdateDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_XM", "ID", xmid);
                // rep 0 means no other project matched, and that is reported as a failed merge.
                // The log lines read xmmc by indexer as well.
                if (rep == EMPTY_PRO || rep > 0)
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "合并成功,项目号:[" + proPara["xmh"] + "],项目名称:[" + proPara["xmmc"] + "],阶段:[" + proPara["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", proPara["guid"]);
                    if (isRepeat == 0)
                    {
                        // After a complete merge, this project's 项目号, 项目名称 and 项目负责人 are pushed
                        // onto its pending AJ, WJ and YJ rows, including the ones just moved in,
                        // which still carry the other project's name. proPara must hold xmmc and
                        // xmfzr here.
                        modifyAllProInfo(proPara["guid"], proPara["xmh"], proPara["xmmc"], proPara["xmfzr"]);
                        return "OK";
                    }
                    else if (isRepeat == REPEAT_AJ)
                    { return "两个项目下存在相同的 案卷号,相同的案卷暂未处理"; }
                    else if (isRepeat == REPEAT_WJ)
                    { return "两个项目下存在相同的 文件编号,相同的文件暂未处理"; }
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "合并失败,项目号:[" + proPara["xmh"] + "],项目名称:[" + proPara["xmmc"] + "],阶段:[" + proPara["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", proPara["guid"]);
                    return "合并项目失败";
                }
            }
            else if (type == "check")
            {

            }

            #region 新添加 修改
            long rerow = 0;
            // A project is unique by 项目号 and 阶段 within the department. An empty jd matches rows
            // whose 阶段 passes SQLCommon.getIsNull; otherwise 阶段 must be equal. On edit, the row
            // with the same guid is left out of the count.
            if (string.IsNullOrEmpty(xmid)) //添加操作
            {
                string aqSql = "";
                if (proPara["jd"] == "")
                    aqSql = " and (" + SQLCommon.getIsNull("阶段") + ")";
                else
                    aqSql = "and 阶段 = '" + SqlValue(proPara["jd"]) + "'";

                rerow = SQLCommon.GetRecordCount("AMS_Document_XM", " 项目号='" + SqlValue(proPara["xmh"]) + "' " + aqSql + " and 二级部门代码='" + um.二级部门代码 + "'");
            }
            else
            {
                string aqSql = "";
                if (proPara["jd"] == "")
                    aqSql = " and (" + SQLCommon.getIsNull("阶段") + ")";
                else
                    aqSql = "and 阶段 = '" + SqlValue(proPara["jd"]) + "'";

                rerow = SQLCommon.GetRecordCount("AMS_Document_XM", " guid!='" + SqlValue(proPara["guid"]) + "' and 项目号='" + SqlValue(proPara["xmh"]) + "' " + aqSql + "  and 二级部门代码='" + um.二级部门代码 + "'");
            }
            // A clash on add is refused. A clash on edit returns 'Merge', and the caller can
            // answer with a second request of type merge that takes the branch above.
            if (rerow >= 1) //存在
            {
                if (string.IsNullOrEmpty(xmid))//添加
                    return "该项目已存在,请修改 项目号 或 阶段!";
                else//修改
                    return "Merge";//项目重复询问是否合并所有内容
            }
            else
            {
                if (string.IsNullOrEmpty(xmid))//添加
                {
                    //项目唯一标识
                    string guid = Guid.NewGuid().ToString();
                    // The new GUID identifies the project; AJ, WJ and YJ rows refer to it through
                    // xmguid.
                    map.Add("GUID", guid);
                    map.Add("创建人", SessionUserName);

                    //新增
                    long addProOK = SQLCommon.AddDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_XM", "ID", "");
                    if (addProOK > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增项目", "添加成功,项目号:[" + proPara["xmh"] + "],阶段:[" + proPara["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", guid);
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增项目", "添加失败,项目号:[" + proPara["xmh"] + "],阶段:[" + proPara["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", guid);
                        return "添加失败";
                    }
                    return "OK";
                }
                else//修改
                {
                    map.Add("修改时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    DataSet oldDs = SQLCommon.GetDataInfo("AMS_Document_XM", "ID", xmid, " ID");
                    if (oldDs == null || oldDs.Tables.Count == 0 || oldDs.Tables[0].Rows.Count == 0)
                    {
                        return "数据错误";
                    }
                    string msg = "";
                    DataRow oldDr = oldDs.Tables[0].Rows[0];
                    // Builds the change text for the log by comparing each mapped column of the
                    // stored row with the new value, for example ',项目名称:[A]改为[B] '. Every key in
                    // map must be a column of AMS_Document_XM, because the DataRow indexer throws
                    // for an unknown column.
                    foreach (string key in map.Keys)
                    {
                        if (oldDr[key].ToString() != map[key])
                            msg += "," + key + ":[" + oldDr[key] + "]改为[" + map[key] + "] ";
                    }

                    long updateProOK = SQLCommon.UpdateDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_XM", "ID", xmid);
                    if (updateProOK > 0)
                    {
                        // Project fields are copied onto pending child rows only after the update
                        // reports a changed row.
                        modifyAllProInfo(proPara["guid"], proPara["xmh"], proPara["xmmc"], proPara["xmfzr"]);
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改项目", "修改成功" + msg, oldDr["guid"].ToString());
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改项目", "修改失败" + msg, oldDr["guid"].ToString());
                    }
                    return "OK";
                }
            }
            #endregion 新添加 修改
        }

        /// <summary>
        /// 合并项目
        /// </summary>
        /// <returns></returns>
        private int MergePro(string guid, string xmh, string jd, string ejbmdm)
        {
            // The first other project with the same 项目号, 阶段 and department is the one merged in.
            // Any further matches are left untouched.
            string ifForMerSql = "select * from AMS_Document_XM where guid!='" + SqlValue(guid) + "' and 项目号='" + SqlValue(xmh) + "' and 阶段='" + SqlValue(jd) + "' and 二级部门代码='" + SqlValue(ejbmdm) + "'";
            DataSet ifForMerSqlRe = SQLCommon.DataSetSQL(ifForMerSql);
            if (ifForMerSqlRe == null || ifForMerSqlRe.Tables.Count == 0 || ifForMerSqlRe.Tables[0].Rows.Count == 0)
            {
                return 0;
            }
            DataRow BeMerProDr = ifForMerSqlRe.Tables[0].Rows[0];

            int reProSum = 0;
            // Only rows whose 状态 is empty, 待提交 or 驳回 are counted and moved. Rows already 移交中 or
            // later stay with the other project.
            string where = "xmguid='" + SqlValue(BeMerProDr["guid"]) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
            reProSum += SQLCommon.GetRecordCount("AMS_Document_AJ", where);
            reProSum += SQLCommon.GetRecordCount("AMS_Document_WJ", where);
            reProSum += SQLCommon.GetRecordCount("AMS_Document_YJ", where);
            if (reProSum != 0)
            {
                // The duplicate lists are built before any update. After the move, the other
                // project's pending rows would no longer sit under its GUID, and the lists would
                // come out empty.
                string reForMerAJSql = BeforeMergePro_AJ(guid, BeMerProDr["guid"].ToString());
                string reForMerWJSql = BeforeMergePro_WJ(guid, BeMerProDr["guid"].ToString());
                //合并案卷表
                string aj = "update AMS_Document_AJ set xmguid='" + SqlValue(guid) + "',项目名称='" + SqlValue(BeMerProDr["项目名称"]) + "',二级部门名称='" + SqlValue(BeMerProDr["二级部门名称"]) + "' where xmguid='" + SqlValue(BeMerProDr["guid"]) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回') " + reForMerAJSql;
                //合并文件表
                string wj = "update AMS_Document_WJ set xmguid='" + SqlValue(guid) + "',项目名称='" + SqlValue(BeMerProDr["项目名称"]) + "',二级部门名称='" + SqlValue(BeMerProDr["二级部门名称"]) + "' where xmguid='" + SqlValue(BeMerProDr["guid"]) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回') " + reForMerWJSql;
                //合并移交单表
                string yjd = "update AMS_Document_YJ set xmguid='" + SqlValue(guid) + "',项目名称='" + SqlValue(BeMerProDr["项目名称"]) + "',二级部门名称='" + SqlValue(BeMerProDr["二级部门名称"]) + "' where xmguid='" + SqlValue(BeMerProDr["guid"]) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回') ";

                // Moved rows take the other project's 项目名称 and 二级部门名称. When the merge is complete,
                // saveproinfo calls modifyAllProInfo afterwards to overwrite them with this
                // project's values.
                int merOk = SQLCommon.ExecuteSQL(aj);
                merOk += SQLCommon.ExecuteSQL(wj);
                merOk += SQLCommon.ExecuteSQL(yjd);
                // REPEAT_AJ is assigned last, so when both kinds of duplicates exist, isRepeat
                // ends as REPEAT_AJ and only the 案卷号 message is returned.
                if (reForMerWJSql != "") isRepeat = REPEAT_WJ;
                if (reForMerAJSql != "") isRepeat = REPEAT_AJ;
            }
            else
            {
                reProSum = EMPTY_PRO;//现阶段此项目下没有文卷
            }
            //移交中、已移交的案卷文件还在原项目下时，保留原项目
            if (isRepeat == 0 && dbIsNull(SQLCommon.GetDataInfo("AMS_Document_AJ", "xmguid", BeMerProDr["guid"].ToString(), ""))
                && dbIsNull(SQLCommon.GetDataInfo("AMS_Document_WJ", "xmguid", BeMerProDr["guid"].ToString(), "")))
            {
                // Runs only when nothing was left behind and the other project owns no AJ and no
                // WJ row in any status. Its AMS_Document_YJ rows are not part of this test.
                SQLCommon.DelDataInfo("AMS_Document_XM", "id", BeMerProDr["id"].ToString());
            }
            InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "删除原项目,项目号:[" + BeMerProDr["项目号"] + "],项目名称:[" + BeMerProDr["项目名称"] + "],阶段:[" + BeMerProDr["阶段"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", BeMerProDr["guid"].ToString());
            return reProSum;
        }

        /// <summary>
        /// 合并前先处理 面对合并之后卷号相同文件编号相同的情况
        /// </summary>
        /// <returns></returns>
        private string BeforeMergePro_AJ(string guid, string rowguid)
        {
            //先查询两者共有的文件
            string repeatAJSql = " select * from ams_document_aj where xmguid='" + SqlValue(rowguid) + "' and 案卷号 in(select 案卷号 from ams_document_aj where  xmguid='" + SqlValue(guid) + "')";
            // Returns an extra WHERE fragment that excludes AJ rows of rowguid whose 案卷号 already
            // exists under guid. With duplicate IDs 5 and 9 the result is " and id not
            // in('5','9')". With none it is an empty string, and the update moves every pending
            // row.
            DataSet repeatAJSqlRe = SQLCommon.DataSetSQL(repeatAJSql);
            if (dbIsNull(repeatAJSqlRe)) return "";
            string indexIds = "";
            foreach (DataRow dr in repeatAJSqlRe.Tables[0].Rows)
            {
                indexIds += ",'" + dr["ID"] + "'";
            }
            indexIds = " and id not in(" + indexIds.Substring(1) + ")";
            return indexIds;
        }
        private string BeforeMergePro_WJ(string guid, string rowguid)
        {
            //先查询两者共有的文件
            string repeatWJSql = " select * from ams_document_wj where xmguid='" + SqlValue(rowguid) + "' and 文件编号 in(select 文件编号 from ams_document_wj where  xmguid='" + SqlValue(guid) + "')";
            // Same as BeforeMergePro_AJ, but compares 文件编号 in AMS_Document_WJ.
            DataSet repeatWJSqlRe = SQLCommon.DataSetSQL(repeatWJSql);
            if (dbIsNull(repeatWJSqlRe)) return "";
            string indexIds = "";
            foreach (DataRow dr in repeatWJSqlRe.Tables[0].Rows)
            {
                indexIds += ",'" + dr["ID"] + "'";
            }
            indexIds = " and id not in(" + indexIds.Substring(1) + ")";
            return indexIds;
        }

        /// <summary>
        /// 在修改项目信息 项目状态 项目负责人  项目号 时会修改
        /// </summary>
        /// <param name="xmguid"></param>
        /// <param name="xmh"></param>
        /// <param name="xmmc"></param>
        /// <param name="xmfzr"></param>
        /// <returns></returns>
        protected int modifyAllProInfo(string xmguid, string xmh, string xmmc, string xmfzr)
        {
            // Copies the project's 项目号, 项目名称 and the department values from um onto its AJ, WJ and
            // YJ rows whose 状态 is empty, 待提交 or 驳回. Only AJ rows also get 项目负责人. Returns the total
            // rows changed across the three updates; for example, 2 AJ, 5 WJ and 1 YJ give 8.
            int rs = 0;

            string ajSql = "update AMS_Document_AJ set 项目号='" + SqlValue(xmh) + "',项目名称='" + SqlValue(xmmc) + "',项目负责人='" + SqlValue(xmfzr) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlValue(xmguid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
            string wjSql = "update AMS_Document_WJ set 项目号='" + SqlValue(xmh) + "',项目名称='" + SqlValue(xmmc) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlValue(xmguid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
            string yjdSql = "update AMS_Document_YJ set 项目号='" + SqlValue(xmh) + "',项目名称='" + SqlValue(xmmc) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlValue(xmguid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";

            rs += SQLCommon.ExecuteSQL(ajSql);
            rs += SQLCommon.ExecuteSQL(wjSql);
            rs += SQLCommon.ExecuteSQL(yjdSql);
            return rs;
        }

        public string beforedelpro()
        {
            // Pre-delete check for a project. Returns 'aj' if any AJ row still points at it, else
            // 'wj' if any WJ row does, else 'OK'. Rows count whatever their status, and AJ is
            // checked first, so a project with both reports 'aj'.
            string xmguid = Q("xmguid") ?? "";

            string sql = "select * from AMS_Document_AJ where xmguid = '" + SqlValue(xmguid) + "'";
            DataSet ds1 = SQLCommon.ExecDataSetSQLScript(sql);
            if (ds1 != null && ds1.Tables[0].Rows.Count > 0)
            {
                return "aj";
            }

            string sql2 = "select * from AMS_Document_WJ where xmguid = '" + SqlValue(xmguid) + "'";
            DataSet ds2 = SQLCommon.ExecDataSetSQLScript(sql2);
            if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
            {
                return "wj";
            }

            return "OK";
        }

        public string delpro()
        {
            // Deletes the project row by ID after reading it for the log text. Child rows are not
            // checked here; beforedelpro reports those. Returns '数据错误' when the ID matches
            // nothing.
            string xmid = F("xmid");

            DataSet olddateTable = SQLCommon.GetDataInfo("AMS_Document_XM", "ID", xmid, " ID");
            if (olddateTable == null || olddateTable.Tables.Count == 0 || olddateTable.Tables[0].Rows.Count == 0)
            {
                return "数据错误";
            }
            DataRow olddr = olddateTable.Tables[0].Rows[0];

            string sql = "delete from AMS_Document_XM where ID = '" + SqlValue(xmid) + "'";

            int re = SQLCommon.ExecuteSQL(sql);
            if (re > 0)
            {
                InsertLog(um, IP, "档案二级-文件登记与移交-删除项目", "删除成功,项目号:[" + olddr["项目号"] + "],阶段:[" + olddr["阶段"] + "]", olddr["guid"].ToString());
                return "OK";
            }
            else
            {
                InsertLog(um, IP, "档案二级-文件登记与移交-删除项目", "删除失败,项目号:[" + olddr["项目号"] + "],阶段:[" + olddr["阶段"] + "]", olddr["guid"].ToString());
                return "Error";
            }
        }

        /// <summary>
        /// 保存案卷目录
        /// </summary>
        /// <returns></returns>
        public string saveajinfo()
        {
            // Adds or edits an AJ. xmid is a project GUID, matched against AMS_Document_XM.guid.
            // The project row supplies the department and project columns, so those come from the
            // project and not from the form.
            string ajid = F("ajid");
            string xmid = F("xmid");
            string para = F("data") ?? "";

            Dictionary<string, string> ajPara = new Dictionary<string, string>();
            string[] parameter = para.Split('&');
            foreach (string each in parameter)
            {
                string[] kvp = each.Split('=');
                if (kvp.Length > 2)
                {
                    continue;
                }
                if (kvp.Length < 2)
                {
                    ajPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), "");
                }
                else
                {
                    ajPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), EvraroWeb.Server.UrlDecode(kvp[1]));
                }
            }

            //获取项目信息
            string proSql = "select * from AMS_Document_XM where guid = '" + SqlValue(xmid) + "'";
            DataSet proDs = SQLCommon.ExecDataSetSQLScript(proSql);
            // The call ends here when the project is missing, before the AJ data is checked.
            if (proDs == null || proDs.Tables[0].Rows.Count == 0)
            {
                return "参数错误,未找到项目信息";
            }

            long rerow = 0;
            // 案卷号 must be unique within the project and department, and an edit leaves its own id
            // out of the count. ajh is read by indexer, so it must be in the data string.
            if (string.IsNullOrEmpty(ajid)) //添加操作
                rerow = SQLCommon.GetRecordCount("AMS_Document_AJ", " 案卷号='" + SqlValue(ajPara["ajh"]) + "' and xmguid='" + SqlValue(xmid) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            else
                rerow = SQLCommon.GetRecordCount("AMS_Document_AJ", " id!='" + SqlValue(ajid) + "' and 案卷号 = '" + SqlValue(ajPara["ajh"]) + "' and xmguid='" + SqlValue(xmid) + "' and 二级部门代码 = '" + um.二级部门代码 + "'");

            if (rerow >= 1) //存在
            {
                return "该案卷已存在,请修改 案卷号!";
            }
            else
            {
                DataRow drPro = proDs.Tables[0].Rows[0];

                Dictionary<string, string> map = new Dictionary<string, string>();
                if (ajPara.ContainsKey("ajh")) map.Add("案卷号", ajPara["ajh"]);
                if (ajPara.ContainsKey("ajmc")) map.Add("案卷名称", ajPara["ajmc"]);
                if (ajPara.ContainsKey("gjh")) map.Add("柜架号", ajPara["gjh"]);
                if (ajPara.ContainsKey("zrz")) map.Add("责任者", ajPara["zrz"]);
                if (ajPara.ContainsKey("bgqx")) map.Add("保管期限", ajPara["bgqx"]);
                if (ajPara.ContainsKey("miji")) map.Add("密级", ajPara["miji"]);
                if (ajPara.ContainsKey("gdr")) map.Add("归档人", ajPara["gdr"]);
                if (ajPara.ContainsKey("gdbm")) map.Add("归档部门", ajPara["gdbm"]);
                if (ajPara.ContainsKey("ssbm")) map.Add("所属部门", ajPara["ssbm"]);
                if (ajPara.ContainsKey("tm")) map.Add("条码", ajPara["tm"]);
                if (ajPara.ContainsKey("jssj")) map.Add("接收时间", ajPara["jssj"]);
                if (ajPara.ContainsKey("bz")) map.Add("备注", ajPara["bz"]);
                map.Add("二级部门名称", drPro["二级部门名称"].ToString());
                map.Add("二级部门代码", drPro["二级部门代码"].ToString());
                map.Add("项目号", drPro["项目号"].ToString());
                map.Add("项目名称", drPro["项目名称"].ToString());
                map.Add("项目负责人", drPro["项目负责人"].ToString());

                if (string.IsNullOrEmpty(ajid))//添加
                {
                    //案卷唯一标识
                    string guid = Guid.NewGuid().ToString();
                    map.Add("GUID", guid);
                    map.Add("xmguid", xmid);
                    map.Add("创建人", SessionUserName);
                    map.Add("总页数", "0");
                    map.Add("文件数", "0");
                    // New AJs start at 待提交 with zero 总页数 and 文件数. updateAJCount later recomputes
                    // these totals from the WJ rows.
                    map.Add("状态", "待提交");

                    //新增
                    long addOk = SQLCommon.AddDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_AJ", "ID", "");
                    if (addOk > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增案卷", "添加成功,案卷号:[" + ajPara["ajh"] + "],案卷名称:[" + ajPara["ajmc"] + "]", guid);

                        // After the insert, every AJ row in the table with an empty 状态 is set to
                        // 待提交, not only the new one.
                        int pgHandleOk = SQLCommon.ExecuteSQL("update AMS_Document_AJ set 状态='待提交' where ISNULL(状态,'')=''");
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增案卷", "添加失败,案卷号:[" + ajPara["ajh"] + "],案卷名称:[" + ajPara["ajmc"] + "]", guid);
                        return "添加失败";
                    }
                    return "OK";
                }
                else//修改
                {
                    map.Add("修改时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    DataSet oldDs = SQLCommon.GetDataInfo("AMS_Document_AJ", "ID", ajid, " ID");
                    if (oldDs == null || oldDs.Tables.Count == 0 || oldDs.Tables[0].Rows.Count == 0)
                    {
                        return "数据错误";
                    }
                    string msg = "";
                    DataRow oldDr = oldDs.Tables[0].Rows[0];
                    // Same change-text build as in saveproinfo. Each mapped key must be a column
                    // of AMS_Document_AJ.
                    foreach (string key in map.Keys)
                    {
                        if (oldDr[key].ToString() != map[key])
                            msg += "," + key + ":[" + oldDr[key] + "]改为[" + map[key] + "] ";
                    }

                    long updateOk = SQLCommon.UpdateDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_AJ", "ID", ajid);
                    if (updateOk > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改案卷", "修改成功" + msg, oldDr["guid"].ToString());
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改案卷", "修改失败" + msg, oldDr["guid"].ToString());
                    }
                    return "OK";
                }
            }
        }

        public string countNumber_AJ()
        {
            // Refreshes AJ page and file totals and returns the number of AJ rows updated through
            // msg(true, ...). type AJ refreshes every pending AJ of XMguid; any other type
            // refreshes only the AJ in AJguid.
            string AJguid = F("AJguid");
            string AJWJguid = F("AJWJguid");
            string type = F("type");
            string XMguid = F("XMguid");

            //树点击通过项目进行统计案卷文件
            long AJreSum = 0;
            if (type.ToUpper().Equals("AJ"))//点击树事件，直接计算文档总数
            {
                AJreSum = updateAJCount(XMguid);
            }
            else if (type.ToUpper().Equals("WJ"))//删除文件的操作
            {
                AJreSum = updateAJCount(XMguid, AJguid);
            }
            else//添加案卷操作
            {
                AJreSum = updateAJCount(XMguid, AJguid);
            }
            return msg(true, AJreSum.ToString());
        }
       protected long updateAJCount(string XMguid)
        {
            // Recomputes 总页数 as the sum of 页数 and 文件数 as the count of WJ rows for every pending AJ
            // of the project, or of all projects when XMguid is empty. Returns the number of AJ
            // rows updated. An AJ whose files have 3 and 5 pages ends with 总页数 8 and 文件数 2.
            long ajFleSum = 0;
            string ajGuidSql = " select distinct(guid) from AMS_Document_AJ where (isnull(状态,'')='' or 状态='待提交' or 状态='驳回')";
            if (XMguid != "") ajGuidSql += " and xmguid='" + SqlValue(XMguid) + "'";

            DataSet ajGuidDs = SQLCommon.DataSetSQL(ajGuidSql);
            //当文档数为0时 或 为空时
            if (ajGuidDs == null || ajGuidDs.Tables.Count == 0 || ajGuidDs.Tables[0].Rows.Count == 0) return ajFleSum;

            foreach (DataRow ajGuidDr in ajGuidDs.Tables[0].Rows)
            {
                string ajGuid = SqlValue(ajGuidDr["guid"]);
                string ajUpdataSql = "update AMS_Document_AJ set 总页数=(select sum(页数) from AMS_Document_WJ where AJguid='" + ajGuid + "'),文件数=(select COUNT(*) from AMS_Document_WJ where AJguid='" + ajGuid + "') where guid='" + ajGuid + "' and (isnull(状态,'')='' or 状态='待提交' or 状态='驳回')";

                ajFleSum += SQLCommon.ExecuteSQL(ajUpdataSql);
            }

            // sum() over no rows is NULL, so an AJ without files gets a null 总页数. These two
            // updates then set any empty total in the whole table to '0', not only in this
            // project.
            string reSetZYSsql = "update AMS_Document_AJ set 总页数 = '0' where isnull(总页数,'')= ''";
            string reSetWJGsql = "update AMS_Document_AJ set 文件数 = '0' where isnull(文件数,'')= ''";
            SQLCommon.ExecuteSQL(reSetZYSsql);
            SQLCommon.ExecuteSQL(reSetWJGsql);

            return ajFleSum;
        }
       protected long updateAJCount(string XMguid, string AJguid)
        {
            // Single-AJ form of the recount; XMguid does not enter the query. Returns what
            // ExecuteSQL reports for the one update, after the same table-wide resets to '0'.
            long ajFleSum = 0;
            string ajUpdataSql = "update AMS_Document_AJ set 总页数=(select sum(页数) from AMS_Document_WJ where AJguid='" + SqlValue(AJguid) + "'),文件数=(select COUNT(*) from AMS_Document_WJ where AJguid='" + SqlValue(AJguid) + "') where guid='" + SqlValue(AJguid) + "' and (isnull(状态,'')='' or 状态='待提交' or 状态='驳回')";
            ajFleSum = SQLCommon.ExecuteSQL(ajUpdataSql);

            string reSetZYSsql = "update AMS_Document_AJ set 总页数 = '0' where isnull(总页数,'')= ''";
            string reSetWJGsql = "update AMS_Document_AJ set 文件数 = '0' where isnull(文件数,'')= ''";
            SQLCommon.ExecuteSQL(reSetZYSsql);
            SQLCommon.ExecuteSQL(reSetWJGsql);

            return ajFleSum;
        }

        //当全部删除时  （删除文件的操作）
        protected long updateAJWJCount(string XMguid, string AJguid, string AJWJguid)
        {
            // Writes the page count found on disk for one WJ into its 页数. getWJCount runs first
            // because it stores that count in fileResult, which the SQL below reads. When the file
            // GUID is empty or unknown, the method returns -1 without updating. XMguid and AJguid
            // narrow the WHERE clause only when they are not empty.
            if (getWJCount(AJWJguid) == -1) return -1;

            string formSql = "update AMS_Document_WJ set 页数='" + fileResult + "' where 1=1 ";
            if (!XMguid.Equals(""))
                formSql += " and XMguid='" + SqlValue(XMguid) + "'";
            if (!AJguid.Equals(""))
                formSql += " and AJguid='" + SqlValue(AJguid) + "'";
            if (!AJWJguid.Equals(""))
                formSql += " and guid='" + SqlValue(AJWJguid) + "'";
            else
                return -1;
            return SQLCommon.ExecuteSQL(formSql);
        }

        //初始化页数（从数据库中录入）
        protected long updateAJWJCount(string XMguid, string AJguid)
        {
            // Sets 页数 of every WJ row in AJguid, and in XMguid when given, to the number of files
            // in its scan folder as counted by GetPdfFileSavePath. Returns the rows updated, or -1
            // when no file row matched.
            long re = 0;
            string ajWjSum = "select * from AMS_Document_WJ where AJguid='" + SqlValue(AJguid) + "'";
            if (!XMguid.Equals(""))
                ajWjSum += " and XMguid='" + SqlValue(XMguid) + "'";

            DataSet ajWjDs = SQLCommon.DataSetSQL(ajWjSum);
            if (ajWjDs == null || ajWjDs.Tables.Count == 0 || ajWjDs.Tables[0].Rows.Count == 0)
            {
                return -1;
            }

            foreach (DataRow item in ajWjDs.Tables[0].Rows)
            {
                string wjStr = item["文件编号"].ToString();
                string id = item["ID"].ToString();
                string guid = item["guid"].ToString();
                long wjNum = GetPdfFileSavePath("ERJIWJ", wjStr, id);
                string sql = "update AMS_Document_WJ set 页数='" + wjNum + "' where AJguid='" + SqlValue(AJguid) + "' and guid='" + SqlValue(guid) + "' ";
                re += SQLCommon.ExecuteSQL(sql);
            }
            return re;
        }

        protected long updateAJWJCount(string XMguid)
        {
            // Project-wide version: every WJ of XMguid gets its folder's file count as 页数. Returns
            // -1 when the project has no WJ rows.
            long re = 0;
            string ajWjSum = "select * from AMS_Document_WJ where XMguid='" + SqlValue(XMguid) + "'";

            DataSet ajWjDs = SQLCommon.DataSetSQL(ajWjSum);
            if (ajWjDs == null || ajWjDs.Tables.Count == 0 || ajWjDs.Tables[0].Rows.Count == 0)
            {
                return -1;
            }

            foreach (DataRow item in ajWjDs.Tables[0].Rows)
            {
                string wjStr = item["文件编号"].ToString();
                string id = item["ID"].ToString();
                string guid = item["guid"].ToString();
                long wjNum = GetPdfFileSavePath("ERJIWJ", wjStr, id);
                string sql = "update AMS_Document_WJ set 页数='" + wjNum + "' where XMguid='" + SqlValue(XMguid) + "' and guid='" + SqlValue(guid) + "' ";
                re += SQLCommon.ExecuteSQL(sql);
            }
            return re;
        }

        protected long getWJCount(string guid)
        {
            //出现空值的才更新（保证空值无异常）
            if (guid == "")
            {
                return -1;
            }

            // Looks up one WJ by GUID and counts the files in its scan folder. The count is stored
            // in fileResult and also returned; an empty or unknown GUID gives -1 and leaves
            // fileResult unchanged.
            string sql = "select * from AMS_Document_WJ where guid='" + SqlValue(guid) + "'";

            DataSet ajWjDs = SQLCommon.DataSetSQL(sql);
            if (ajWjDs == null || ajWjDs.Tables.Count == 0 || ajWjDs.Tables[0].Rows.Count == 0)
            {
                return -1;
            }

            string wjStr = ajWjDs.Tables[0].Rows[0]["文件编号"].ToString();
            string id = ajWjDs.Tables[0].Rows[0]["ID"].ToString();

            fileResult = GetPdfFileSavePath("ERJIWJ", wjStr, id);
            return fileResult;
        }

        public long GetPdfFileSavePath(string dalx, string wjbh, string ID)
        {
            // Counts the files directly inside one record's scan folder; subfolders are not
            // counted. Any exception, such as a missing folder, gives 0. The folder is
            // DiskRoot\扫描文件\<dalx>\ followed by the ID split into three-digit groups and a leaf
            // named after the file number, or after the ID when SystemCodeInfo.DiskRootType is
            // 'ID'.
            try
            {
                // RepacleSign turns the file number into a usable folder name before it is placed
                // in the path.
                wjbh = RepacleSign(wjbh);
                string id = ID;
                wjbh = SystemCodeInfo.DiskRootType == "ID" ? id : wjbh;
                var strXX = "\\" + wjbh + "\\";

                // The ID is left-padded to nine digits and cut into groups of three. ID 12345
                // gives '000012345', so the folders are 000\012\345. IDs longer than nine digits
                // keep only their last nine.
                var str0 = "000000000" + id.ToString();
                str0 = str0.Substring(str0.Length - 9);
                var str1 = str0.Substring(0, 3);
                var str2 = str0.Substring(3, 3);
                var str3 = str0.Substring(6);

                var strPath = DBUtility.GetSetting.DiskRoot + @"\扫描文件\" + dalx + "\\" + str1 + "\\" + str2 + "\\" + str3 + strXX;
                // GetSetting.ReplacePath is applied to the finished path before the folder is
                // opened.
                DirectoryInfo folder = new DirectoryInfo(DBUtility.GetSetting.ReplacePath(strPath));
                FileInfo[] files = folder.GetFiles();
                return files.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 替换带有非法字符的文件名
        /// </summary>
        /// <param name="sign"></param>
        public string RepacleSign(string sign)
        {
            // Replaces characters that Windows forbids in file names with full-width characters,
            // so 'A/B?1' becomes 'A／B？1'. GetPdfFileSavePath and GetPdfFileSavePathwj both rely on
            // this mapping, so changing it moves where both look for files.
            sign = sign.Replace("/", "／");
            sign = sign.Replace("\\", "＼＼");
            sign = sign.Replace("*", "＊");
            sign = sign.Replace("?", "？");
            sign = sign.Replace("\"", "＼");
            sign = sign.Replace("<", "＜");
            sign = sign.Replace(">", "＞");
            sign = sign.Replace("|", "｜");
            return sign;
        }

        //检索文件列表
        public string loadsearchfile()
        {
            #region 构建查询
            try
            {                
                // Searches WJ rows of the user's department by the xmh, ajh, wjbh and wjmc values,
                // each matched anywhere in its column after trimming. The zt status code uses the
                // same meanings as isYj in loadajlist.
                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else
                {
                    orderby = " order by 创建时间 desc";
                }
                sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
                string defaultwhere = F("defaultwhere");

                string xmh = Q("xmh") ?? "";
                string ajh = Q("ajh") ?? "";
                string wjbh = Q("wjbh") ?? "";
                string wjmc = Q("wjmc") ?? "";
                string zt = Q("zt") ?? "";

                if (!string.IsNullOrEmpty(xmh))
                    sqlwhere += " and 项目号 like '%" + SqlValue(xmh.Trim()) + "%'";
                if (!string.IsNullOrEmpty(ajh))
                    sqlwhere += " and 案卷号 like '%" + SqlValue(ajh.Trim()) + "%'";
                if (!string.IsNullOrEmpty(wjbh))
                    sqlwhere += " and 文件编号 like '%" + SqlValue(wjbh.Trim()) + "%'";
                if (!string.IsNullOrEmpty(wjmc))
                    sqlwhere += " and 文件名称 like '%" + SqlValue(wjmc.Trim()) + "%'";
                if (!string.IsNullOrEmpty(zt))
                {
                    if (zt == "0")
                        sqlwhere += sqlwhere;
                    else if (zt == "1")
                        sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')= '' or 状态='驳回')";
                    else if (zt == "2")
                        sqlwhere += " and (状态 ='移交中')";
                    else if (zt == "3")
                        sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                    else if (zt == "4")
                        sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')!='')";
                    else if (zt == "5")
                        sqlwhere += " and (状态 ='已借阅')";
                }

                ds = SQLCommon.GetPageData("AMS_Document_WJ", "id", orderby, "*", l, s, sqlwhere, ref result);
                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }
                foreach (DataColumn dc in ds.Tables[0].Columns)//列名
                {
                    dictionary.Add(dc.ColumnName, dc.ColumnName);
                }
                #endregion 构建查询
                return write(false, "");
            }
            catch (Exception ex)
            {
                new Error("", ex.ToString());
                writelog(ex.ToString());
                return msg(false, "网页异常");
            }
        }


        public string loadzt()
        {
            // Returns the fixed status choices for the list filters as {data:[{name,value}]}. The
            // values are the codes the list actions understand: 1 for 未移交归档, 4 for 在移交单中, 2 for
            // 移交中, 3 for 已移交 and 5 for 已借阅, in that display order.
            string selectsql = "select 名称 from jiedian  where sid in (select id from  shuxing where 路径 =  'MJ' ) order by SerNum";

            DataSet dataset = new DataSet();

            DataTable dt = dataset.Tables.Add("data");
            dt.Columns.Add("name");
            dt.Columns.Add("value");

            DataRow dr = dt.NewRow();
            dt.Rows.Add(GetNewRow(dt, "未移交归档", "1"));
            dt.Rows.Add(GetNewRow(dt, "在移交单中", "4"));
            dt.Rows.Add(GetNewRow(dt, "移交中", "2"));
            dt.Rows.Add(GetNewRow(dt, "已移交", "3"));
            dt.Rows.Add(GetNewRow(dt, "已借阅", "5"));

            ArrayList list = null;
            if (dataset != null)
                list = DataTable2ArrayList(dataset.Tables["data"]);
            else
                list = new ArrayList();

            Hashtable ret = new Hashtable();
            ret["data"] = list;
            return Test.JSON.Encode(ret);
        }

        private DataRow GetNewRow(DataTable dt, string name, string value)
        {
            // Creates a row of dt holding name and value but does not add it; the caller adds it
            // to the table.
            DataRow dr = dt.NewRow();

            dr.BeginEdit();
            dr["name"] = name;
            dr["value"] = value;
            dr.EndEdit();

            return dr;
        }



        public string beforedelaj()
        {
            // Returns 'wj' when any WJ row still has this ajguid, whatever its status, otherwise
            // 'OK'.
            string ajguid = Q("ajguid") ?? "";

            string sql2 = "select * from AMS_Document_WJ where ajguid = '" + SqlValue(ajguid) + "'";
            DataSet ds2 = SQLCommon.ExecDataSetSQLScript(sql2);
            if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
            {
                return "wj";
            }

            return "OK";
        }

        public string delaj()
        {
            // Deletes the AJ by ID after reading it for the log. Its WJ rows are not touched here;
            // beforedelaj checks for them.
            string ajid = Q("ajid") ?? "";

            DataSet olddateTable = SQLCommon.GetDataInfo("AMS_Document_AJ", "ID", ajid, " ID");
            if (olddateTable == null || olddateTable.Tables.Count == 0 || olddateTable.Tables[0].Rows.Count == 0)
            {
                return "数据错误";
            }
            DataRow olddr = olddateTable.Tables[0].Rows[0];

            string sql = "delete from AMS_Document_AJ where ID = '" + SqlValue(ajid) + "'";

            int re = SQLCommon.ExecuteSQL(sql);
            if (re > 0)
            {
                InsertLog(um, IP, "档案二级-文件登记与移交-删除案卷", "删除成功,案卷号:[" + olddr["案卷号"] + "],案卷名称:[" + olddr["案卷名称"] + "]", olddr["guid"].ToString());
                return "OK";
            }
            else
            {
                InsertLog(um, IP, "档案二级-文件登记与移交-删除案卷", "删除失败,案卷号:[" + olddr["案卷号"] + "],案卷名称:[" + olddr["案卷名称"] + "]", olddr["guid"].ToString());
                return "Error";
            }
        }

        /// <summary>
        /// 保存案卷文件信息
        /// </summary>
        /// <returns></returns>
        public string savewjinfo()
        {
            // Adds or edits a WJ in a project, optionally inside an AJ. Here xmid and ajid are
            // both GUIDs, looked up in the guid column of AMS_Document_XM and AMS_Document_AJ.
            // 文件编号 must be unique within the project and department, and wjbh is read by indexer.
            string wjid = F("wjid");
            string ajid = F("ajid");
            string xmid = F("xmid");
            string para = F("data") ?? "";

            Dictionary<string, string> wjPara = new Dictionary<string, string>();
            string[] parameter = para.Split('&');
            foreach (string each in parameter)
            {
                string[] kvp = each.Split('=');
                if (kvp.Length > 2)
                {
                    continue;
                }
                if (kvp.Length < 2)
                {
                    wjPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), "");
                }
                else
                {
                    wjPara.Add(EvraroWeb.Server.UrlDecode(kvp[0]), EvraroWeb.Server.UrlDecode(kvp[1]));
                }
            }



            //获取项目信息
            string proSql = "select * from AMS_Document_XM where guid = '" + SqlValue(xmid) + "'";
            DataSet proDs = SQLCommon.ExecDataSetSQLScript(proSql);
            if (proDs == null || proDs.Tables[0].Rows.Count == 0)
            {
                return "参数错误,未找到项目信息";
            }
            long rerow = 0;
            if (string.IsNullOrEmpty(wjid)) //添加操作
                rerow = SQLCommon.GetRecordCount("AMS_Document_WJ", " 文件编号='" + SqlValue(wjPara["wjbh"]) + "' and xmguid='" + SqlValue(xmid) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            else
                rerow = SQLCommon.GetRecordCount("AMS_Document_WJ", " id!='" + SqlValue(wjid) + "' and 文件编号 = '" + SqlValue(wjPara["wjbh"]) + "' and xmguid='" + SqlValue(xmid) + "' and 二级部门代码 = '" + um.二级部门代码 + "'");

            if (rerow >= 1) //存在
            {
                return "该文件编号已存在,请修改 文件编号!";
            }
            else
            {
                DataRow ajDr = null;
                // The AJ is optional. With no ajid the file is saved loose; with an ajid the AJ
                // row must exist, or the call ends with a message.
                if (!string.IsNullOrEmpty(ajid))
                {
                    //获取案卷信息
                    string ajSql = "select * from AMS_Document_AJ where guid = '" + SqlValue(ajid) + "'";
                    DataSet ajDs = SQLCommon.ExecDataSetSQLScript(ajSql);
                    if (ajDs == null || ajDs.Tables[0].Rows.Count == 0)
                    {
                        return "参数错误,未找到案卷信息";
                    }
                    ajDr = ajDs.Tables[0].Rows[0];
                }


                DataRow drPro = proDs.Tables[0].Rows[0];

                Dictionary<string, string> map = new Dictionary<string, string>();
                if (wjPara.ContainsKey("wjbh")) map.Add("文件编号", wjPara["wjbh"]);
                if (wjPara.ContainsKey("wjmc")) map.Add("文件名称", wjPara["wjmc"]);
                if (wjPara.ContainsKey("bmbh")) map.Add("保密编号", wjPara["bmbh"]);
                if (wjPara.ContainsKey("ejxh")) map.Add("二级序号", wjPara["ejxh"]);
                if (wjPara.ContainsKey("zrz")) map.Add("责任者", wjPara["zrz"]);
                if (wjPara.ContainsKey("gdbm")) map.Add("归档部门", wjPara["gdbm"]);
                if (wjPara.ContainsKey("mj")) map.Add("密级", wjPara["mj"]);
                if (wjPara.ContainsKey("bgqx")) map.Add("保管期限", wjPara["bgqx"]);
                if (wjPara.ContainsKey("ys")) map.Add("页数", wjPara["ys"]);
                if (wjPara.ContainsKey("xcrq")) map.Add("形成日期", wjPara["xcrq"]);
                if (wjPara.ContainsKey("gdr")) map.Add("归档人", wjPara["gdr"]);
                if (wjPara.ContainsKey("tm")) map.Add("条码", wjPara["tm"]);
                if (wjPara.ContainsKey("yajh")) map.Add("案卷号", wjPara["yajh"]);
                if (wjPara.ContainsKey("bz")) map.Add("备注", wjPara["bz"]);
                map.Add("二级部门名称", drPro["二级部门名称"].ToString());
                map.Add("二级部门代码", drPro["二级部门代码"].ToString());
                map.Add("项目号", drPro["项目号"].ToString());
                map.Add("项目名称", drPro["项目名称"].ToString());
                // When an AJ is given, its 案卷号 overrides any yajh from the form, and its 案卷名称
                // becomes 案卷标题.
                if (!string.IsNullOrEmpty(ajid))
                {
                    map["案卷号"] = ajDr["案卷号"].ToString();
                    map.Add("案卷标题", ajDr["案卷名称"].ToString());
                }

                if (string.IsNullOrEmpty(wjid))//添加
                {
                    //文件唯一标识
                    string guid = Guid.NewGuid().ToString();
                    map.Add("GUID", guid);
                    map.Add("xmguid", xmid);
                    map.Add("ajguid", ajid);
                    map.Add("创建人", SessionUserName);

                    //新增
                    long addOk = SQLCommon.AddDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_WJ", "ID", "");
                    if (addOk > 0)
                    {
                        // The new ID is passed to SQLCommon.UpdateSerNum both as text and parsed
                        // back to int. An ID above int.MaxValue would make int.Parse throw after
                        // the row is inserted.
                        SQLCommon.UpdateSerNum("AMS_Document_WJ", addOk.ToString(), int.Parse(addOk.ToString()));
                        // wjbh, wjmc and mj must be in the data string on add, because this log
                        // line reads them by indexer after the insert.
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", "添加成功,文件编号:[" + wjPara["wjbh"] + "],文件名称:[" + wjPara["wjmc"] + "],密级:[" + wjPara["mj"] + "]", guid);

                        int pgHandleOk = SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='待提交' where ISNULL(状态,'')=''");
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", "添加失败,文件编号:[" + wjPara["wjbh"] + "],文件名称:[" + wjPara["wjmc"] + "],密级:[" + wjPara["mj"] + "]", guid);
                        return "添加失败";
                    }
                    return "OK";
                }
                else//修改
                {
                    map.Add("修改时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    DataSet oldDs = SQLCommon.GetDataInfo("AMS_Document_WJ", "ID", wjid, " ID");
                    if (oldDs == null || oldDs.Tables.Count == 0 || oldDs.Tables[0].Rows.Count == 0)
                    {
                        return "数据错误";
                    }
                    string msg = "";
                    DataRow oldDr = oldDs.Tables[0].Rows[0];
                    foreach (string key in map.Keys)
                    {
                        if (oldDr[key].ToString() != map[key])
                            msg += "," + key + ":[" + oldDr[key] + "]改为[" + map[key] + "] ";
                    }

                    long updateOk = SQLCommon.UpdateDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_WJ", "ID", wjid);
                    if (updateOk > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", "修改成功" + msg, oldDr["guid"].ToString());
                    }
                    else
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", "修改失败" + msg, oldDr["guid"].ToString());
                    }
                    return "OK";
                }
            }
        }



        public string beforedelwj()
        {
            // Checks each selected WJ before deletion and returns the first reason found: files in
            // its scan folder, membership in a 移交单, or a 状态 other than 待提交 or empty. ids is a
            // comma list, so '3,7' becomes id in('3','7'). With an ajguid, only files of that AJ
            // are checked.
            string ids = F("ids");
            string ajguid = F("ajguid");

            string idsStr = SqlValue(ids).Replace(",", "','");
            string sql = "select * from AMS_Document_WJ where id in('" + idsStr + "')";
            if (ajguid != "") sql += " and ajguid = '" + SqlValue(ajguid) + "'";

            DataSet ds = SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds))
            {
                return "数据有误,请刷新后重试!";
            }

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string wjbh = dr["文件编号"].ToString();
                string id = dr["ID"].ToString();
                string wjState = dr["状态"].ToString();
                string yjdbh = dr["移交单编号"].ToString();

                string filePath = GetPdfFileSavePathwj("ERJIWJ", wjbh, id);
                DataSet fileDs = GetFiles(filePath, wjbh, id);
                if (fileDs != null && fileDs.Tables[0].Rows.Count > 0)
                {
                    return "文件编号【" + wjbh + "】下已存在文件，不允许删除！";
                }
                if (yjdbh.Trim() != "")
                {
                    return "文件编号【" + wjbh + "】在移交单【" + yjdbh + "】中，不允许删除！";
                }
                if (wjState != "待提交" && wjState != "")
                {
                    return "文件编号【" + wjbh + "】的状态为【" + wjState + "】，不允许删除！";
                }
            }

            return "OK";
        }

        public DataSet GetFiles(string StartPath, string wjbh, string id)
        {
            // Returns null when the folder does not exist. Otherwise it returns a one-table
            // DataSet listing the files found by GetAllFiles, which may have no rows.
            if (Directory.Exists(StartPath))
            {
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();
                //添加列
                dt.Columns.Add("文件名");
                dt.Columns.Add("文件长度");
                dt.Columns.Add("路径");
                dt.Columns.Add("类型");
                dt.Columns.Add("创建时间");
                dt.Columns.Add("jn_id");
                GetAllFiles(dt, StartPath, wjbh, id);
                ds.Tables.Add(dt);
                return ds;
            }
            else
                return null;
        }

        public void GetAllFiles(System.Data.DataTable dt, string path, string wjbh, string id)
        {
            // Adds a row for each file in path, then recurses into subfolders, except those named
            // '<wjbh> TIF' or '<id> TIF' (case-insensitive). Each folder's file count is also
            // added to the inherited result.
            DirectoryInfo patch = new DirectoryInfo(path);
            FileInfo[] files = patch.GetFiles();
            result += files.Length;//获取得到的PDF文件总数
            foreach (FileInfo item in files)
            {
                DataRow dr = dt.NewRow();
                dr.BeginEdit();
                dr["文件名"] = item.Name;
                // Length is shown in whole KB, rounded down: 1500 bytes gives '1KB' and a 900-byte
                // file gives '0KB'.
                dr["文件长度"] = (item.Length / 1024) + "KB";
                dr["创建时间"] = item.CreationTime.ToString();
                // For a top-level path ending in a separator, such as 'D:\s\' with file
                // 'D:\s\a.pdf', this keeps '\a.pdf': the part from the path's last character on.
                dr["路径"] = item.FullName.Substring(path.Length - 1);
                dr["类型"] = item.Extension;
                dr["jn_id"] = id;
                dr.EndEdit();
                dt.Rows.Add(dr);
            }
            DirectoryInfo[] folders = patch.GetDirectories();
            if (folders.Length != 0)
            {
                foreach (DirectoryInfo item in folders)
                {
                    if (item.Name.ToUpper() == wjbh.ToUpper() + " TIF")
                    {//有PDF 的情况
                        continue;
                    }
                    if (item.Name.ToUpper() == id.ToUpper() + " TIF")
                    {//没PDF的情况
                        continue;
                    }
                    GetAllFiles(dt, item.FullName, wjbh, id);
                }
            }
        }

        public string GetPdfFileSavePathwj(string dalx, string wjbh, string ID)
        {
            // Builds the same folder path as GetPdfFileSavePath and returns it instead of counting
            // its files. Returns an empty string if building the path throws.
            try
            {
                wjbh = RepacleSign(wjbh);
                string id = ID;
                wjbh = SystemCodeInfo.DiskRootType == "ID" ? id : wjbh;
                var strXX = "\\" + wjbh + "\\";

                var str0 = "000000000" + id.ToString();
                str0 = str0.Substring(str0.Length - 9);
                var str1 = str0.Substring(0, 3);
                var str2 = str0.Substring(3, 3);
                var str3 = str0.Substring(6);

                //存储目录
                var strPath = DBUtility.GetSetting.DiskRoot + @"\扫描文件\" + dalx + "\\" + str1 + "\\" + str2 + "\\" + str3 + strXX;
                return DBUtility.GetSetting.ReplacePath(strPath);
            }
            catch
            {
                return "";
            }
        }

        public string delwj()
        {
            // Deletes the selected WJ rows that are not on a 移交单 and whose 状态 is 待提交 or empty.
            // Selected rows that fail these tests are left in place without a message. When no
            // selected row passes, the reply is '数据有误,请刷新后重试!'.
            string ids = F("ids");
            string ajguid = F("ajguid");

            string idsStr = SqlValue(ids).Replace(",", "','");

            string sql = "select * from AMS_Document_WJ where id in('" + idsStr + "') and ISNULL(移交单编号,'')='' and (状态='待提交' or ISNULL(状态,'')='')";
            if (ajguid != "") sql += " and ajguid = '" + SqlValue(ajguid) + "'";

            DataSet ds = SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds))
            {
                return "数据有误,请刷新后重试!";
            }

            try
            {
                // Turns the select text into a delete so both statements share one WHERE clause,
                // giving 'delete from AMS_Document_WJ where ...'.
                string delSql = sql.Replace("select *", "delete");
                int re = SQLCommon.ExecuteSQL(delSql);

                if (re > 0)
                {
                    // Every row read before the delete gets its own log entry; re only shows that
                    // at least one row was removed.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", "删除成功,文件编号:[" + dr["文件编号"] + "],文件名称:[" + dr["文件名称"] + "]", dr["guid"].ToString());
                    }
                    return "OK";
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", "删除失败,文件编号:[" + dr["文件编号"] + "],文件名称:[" + dr["文件名称"] + "]", dr["guid"].ToString());
                    }
                    return "删除失败,请刷新后重试!";
                }
            }
            catch (Exception ex)
            {
                return msg(false, ex.ToString());
            }
        }


        /// <summary>
        /// 将文件移除案卷
        /// </summary>
        /// <returns></returns>
        public string cancelajwj()
        {
            // Removes files from their AJ: for each GUID in wjids, the row's AJguid, 案卷号 and 移交单编号
            // are set to empty strings. 'g1,g2' becomes guid in ('g1','g2'). AJguid and ajh feed
            // only the log text.
            string wjids = Q("wjids") ?? "";
            string AJguid = Q("AJguid") ?? "";
            string ajh = Q("ajh") ?? "";
            if (string.IsNullOrEmpty(wjids)) return "参数错误";

            string[] wjs = wjids.Split(',');
            string wheresql = "";
            foreach (var item in wjs)
                wheresql += "'" + SqlValue(item) + "',";
            // Drops the trailing comma left by the loop.
            wheresql = wheresql.Substring(0, wheresql.Length - 1);

            string sql = "update AMS_Document_WJ set AJguid = '',案卷号='',移交单编号='' where guid in (" + wheresql + ")";
            int re = SQLCommon.ExecuteSQL(sql);
            if (re > 0)
            {
                foreach (var item in wjs)
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-将文件从案卷中移除", "移除成功,案卷号:[" + ajh + "],案卷Guid:[" + AJguid + "]", item);
                }
                return "OK";
            }
            else
            {
                return "Error";
            }
        }

        public string getinfo_Log()
        {
            //传值校验
            string guid = Q("guid");
            // Returns the grid setup for the log view: buttons, a column list, the page size, and
            // the getml_Log URL carrying type and guid. The column list is a fixed 序号 column
            // followed by the WorkFlowQuery columns for guid. Fails when guid is empty or the
            // query has no display fields.
            string type = Q("type");
            if (guid == "") { return msg(false, "加载查询设计器失败"); }

            // 表格及查询信息
            WorkFlowQuery wf = SystemCodeInfo.getWorkFlowQuery(guid);
            if (wf == null || wf.DisPlayField == null || wf.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }

            // 表格及查询信息
            string pageinfo = "{header:'序号',field:'default_xh',width:30,align:'center'},";
            pageinfo += wf.Colname;
            // wf.Colname is joined after the 序号 column, and TrimEnd drops a trailing comma so the
            // array text stays valid. A Colname of "{header:'A'}," gives
            // [{header:'序号',...},{header:'A'}].
            pageinfo = pageinfo.TrimEnd(',');
            pageinfo = "[" + pageinfo + "]";

            int pagesize;
            pagesize = getPageSize(Request.Path, 0);

            string openTab = "false";
            string workbt = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            return "{success:true,btinfo:{" + workbt + "},sys:{openTab:" + openTab
                + "},info:{url:'/AmsDocument_AJ/getml_Log?type=" + type + "&guid=" + guid + "',pagesize:" + pagesize
                + ",colname:" + pageinfo + "}}";
        }
        public string getml_Log()
        {
            #region 条件过滤
            // Applies the sort, then dispatches on the type value to the getLog_* wrapper for that
            // kind of record. An unknown type ends with '系统异常'.
            try
            {
                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else
                {
                    orderby = " order by guid desc";
                }
                type = Q("type").ToLower();
                switch (type)
                {
                    case "pro": return getLog_Pro();
                    case "prowj": return getLog_ProWJ();
                    case "aj": return getLog_AJ();
                    case "ajwj": return getLog_AJWJ();
                    case "yjd": return getLog_YJD();
                    case "yjdaj": return getLog_YJDAJ();
                    case "yjdwj": return getLog_YJDWJ();
                }
            }
            catch (Exception e)
            {
                return msg(false, "系统异常：" + e);
            }
            #endregion 条件过滤
            return msg(false, "系统异常");
        }
        protected string getLog_Pro()
        {
            // Each getLog_* wrapper names the table whose GUIDs identify the log rows to show.
            // Three of them use AMS_Document_WJ, two use AMS_Document_AJ, and the project and 移交单
            // ones use AMS_Document_XM and AMS_Document_YJ.
            string tableName = "AMS_Document_XM";
            return getLog(tableName);
        }
        protected string getLog_ProWJ()
        {
            string tableName = "AMS_Document_WJ";
            return getLog(tableName);
        }
        protected string getLog_AJ()
        {
            string tableName = "AMS_Document_AJ";
            return getLog(tableName);
        }
        protected string getLog_AJWJ()
        {
            string tableName = "AMS_Document_WJ";
            return getLog(tableName);
        }
        protected string getLog_YJD()
        {
            string tableName = "AMS_Document_YJ";
            return getLog(tableName);
        }
        protected string getLog_YJDAJ()
        {
            string tableName = "AMS_Document_AJ";
            return getLog(tableName);
        }
        protected string getLog_YJDWJ()
        {
            string tableName = "AMS_Document_WJ";
            return getLog(tableName);
        }
        protected string getLog(string tableName)
        {
            // Log rows are matched through their 备注 column against GUIDs taken from tableName or
            // tableName_Del, narrowed by guidWhere. The page itself is read from the inherited
            // table with idname and splist, not from tableName. type must already be set by
            // getml_Log. oldsqlwhere keeps the entry value so the WJ types can rebuild sqlwhere
            // from it.
            string oldsqlwhere = sqlwhere;
            string xmguid = F("xmguid");
            string ajguid = F("ajguid");
            string wjguid = F("wjguid");
            string yjdbh = F("yjdbh");
            string yjdguid = F("yjdguid");

            string xmSql = "select distinct(guid) from " + tableName;
            string xmDelSql = "select distinct(guid) from " + tableName + "_Del";

            string guidWhere = " where 1=1 ";

            #region 处理条件区
            string defaultwhere = F("defaultwhere");
            string[] tj = defaultwhere.Split('&');
            if (tj.Length > 1)
            {
                for (int n = 1; n < tj.Length; n++)
                {
                    string[] each_tj = tj[n].Split('=');
                    if (each_tj.Length > 1)
                    {
                        if (each_tj[1].Trim().Length >= 1)
                        {
                            if (each_tj[0] != "word")
                            {
                                // commonBH searches the number column that fits type: 项目号 for pro,
                                // 案卷号 for aj and yjdaj, 文件编号 for the three WJ types, and 移交单编号 for
                                // yjd.
                                if (each_tj[0].Trim() == "commonBH")
                                {
                                    if (type == "pro")
                                    {
                                        guidWhere += " and 项目号 like '%" + SqlValue(each_tj[1]) + "%'";
                                    }
                                    else if (type == "aj" || type == "yjdaj")
                                    {
                                        guidWhere += " and 案卷号 like '%" + SqlValue(each_tj[1]) + "%'";
                                    }
                                    else if (type == "prowj" || type == "ajwj" || type == "yjdwj")
                                    {
                                        guidWhere += " and 文件编号 like '%" + SqlValue(each_tj[1]) + "%'";
                                    }
                                    else if (type == "yjd")
                                    {
                                        guidWhere += " and 移交单编号 like '%" + SqlValue(each_tj[1]) + "%'";
                                    }
                                }
                                else if (type == "yjd")
                                {
                                }
                            }
                        }
                    }
                }
            }

            // These branches tie the GUID source to the current project, AJ or 移交单. When a single
            // record's GUID is given, the log is limited to that GUID in 备注: an exact match for
            // most types, and a contains match for the WJ types.
            if (type == "pro")
            {
                //不是修改的 才加上 限制条件 用guid判断
                if (xmguid != "") sqlwhere += " and 备注 = '" + SqlValue(xmguid) + "'";
            }
            else if (type == "aj")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "'";//这两行因为新添加的时候guid是新生成的  不用加上guid
                if (ajguid != "") sqlwhere += " and 备注 = '" + SqlValue(ajguid) + "'";
            }
            else if (type == "prowj")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "' and ISNULL(ajguid,'')=''";//这两行因为新添加的时候guid是新生成的  不用加上guid
                if (wjguid != "") sqlwhere = oldsqlwhere + " and 备注 like '%" + SqlValue(wjguid) + "%'";
            }
            else if (type == "ajwj")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "' and ajguid='" + SqlValue(ajguid) + "'";//这两行因为新添加的时候guid是新生成的  不用加上guid
                if (wjguid != "") sqlwhere = oldsqlwhere + " and 备注 like '%" + SqlValue(wjguid) + "%'";
            }
            else if (type == "yjd")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "'";
                if (yjdguid != "") sqlwhere += " and 备注 = '" + SqlValue(yjdguid) + "'";
            }
            else if (type == "yjdaj")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "' and 移交单编号='" + SqlValue(yjdbh) + "'";
                if (ajguid != "") sqlwhere += " and 备注 = '" + SqlValue(ajguid) + "'";
            }
            else if (type == "yjdwj")
            {
                guidWhere += " and xmguid = '" + SqlValue(xmguid) + "' and 移交单编号='" + SqlValue(yjdbh) + "'";
                if (wjguid != "") sqlwhere = oldsqlwhere + " and 备注 like '%" + SqlValue(wjguid) + "%'";
            }

            // The subquery limit is skipped only for type yjd with a yjdguid, where the 备注 =
            // yjdguid test above is the sole link. Otherwise 备注 must be a GUID present in
            // tableName or tableName_Del under guidWhere, so logs of deleted records are still
            // found.
            if (yjdguid == "" || type != "yjd") sqlwhere += " and (备注 in (" + xmSql + guidWhere + ") or 备注 in (" + xmDelSql + guidWhere + "))";
            #endregion 处理条件区
            // Unlike the list actions, this call passes result with out and adds splist as an
            // array argument.
            ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "没有记录！");
            }
            return write(false, "");
        }

        public string getinfo_SeeDel()
        {
            //传值校验
            string guid = Q("guid");
            // Same grid setup as getinfo_Log, but the URL points at getml_SeeDel.
            string type = Q("type");
            if (guid == "") { return msg(false, "加载查询设计器失败"); }

            // 表格及查询信息
            WorkFlowQuery wf = SystemCodeInfo.getWorkFlowQuery(guid);
            if (wf == null || wf.DisPlayField == null || wf.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }

            // 表格及查询信息
            string pageinfo = "{header:'序号',field:'default_xh',width:30,align:'center'},";
            pageinfo += wf.Colname;
            pageinfo = pageinfo.TrimEnd(',');
            pageinfo = "[" + pageinfo + "]";

            int pagesize;
            pagesize = getPageSize(Request.Path, 0);

            string openTab = "false";
            string workbt = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            return "{success:true,btinfo:{" + workbt + "},sys:{openTab:" + openTab
                + "},info:{url:'/AmsDocument_AJ/getml_SeeDel?type=" + type + "&guid=" + guid + "',pagesize:" + pagesize
                + ",colname:" + pageinfo + "}}";
        }
        public string getml_SeeDel()
        {
            #region 条件过滤
            // Applies the sort, then copies the request values into fields and calls getDeleteLog.
            // Any exception becomes '系统异常：' followed by the exception text.
            try
            {
                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else
                {
                    orderby = " order by guid desc";
                }
                // These assignments must come before getDeleteLog, which reads type, xmguid,
                // ajguid, yjdguid and yjdbh only from the fields.
                type = Q("type").ToLower();
                xmguid = F("xmguid");
                ajguid = F("ajguid");
                yjdguid = F("yjdguid");
                yjdbh = F("yjdbh");
                return getDeleteLog();
            }
            catch (Exception e)
            {
                return msg(false, "系统异常：" + e);
            }
            #endregion 条件过滤
        }
        protected string getDeleteLog()
        {
            #region 处理条件区
            // Filters rows of the inherited table for the view. Request filters from defaultwhere
            // come first, then a scope by project, AJ or 移交单 depending on type. The result is
            // paged, and an empty 状态 is filled in for display.
            string defaultwhere = F("defaultwhere");
            string[] tj = defaultwhere.Split('&');
            if (tj.Length > 1)
            {
                for (int n = 1; n < tj.Length; n++)
                {
                    string[] each_tj = tj[n].Split('=');
                    if (each_tj.Length > 1)
                    {
                        if (each_tj[1].Trim().Length >= 1)
                        {
                            if (each_tj[0] != "word")
                            {
                                // For yjd, the boxes ckDTJ, ckJJZ, ckYWC and ckBoHui each add an
                                // OR alternative through getStateSqlwhere when their value is
                                // 'true'.
                                if (type == "yjd" && (each_tj[0].Trim() == "ckDTJ" || each_tj[0].Trim() == "ckJJZ" || each_tj[0].Trim() == "ckYWC" || each_tj[0].Trim() == "ckBoHui"))
                                {
                                    getStateSqlwhere(each_tj[0].Trim(), each_tj[1]);
                                }
                                else if (each_tj[0].Trim() == "状态" && each_tj[1].Trim() == "在研" && type == "pro")
                                {
                                    sqlwhere += "  and (状态 ='在研' or isnull(状态,'')='')";
                                }
                                else if (each_tj[0].Trim() == "isYJ" && (type == "aj" || type == "ajwj" || type == "prowj"))
                                {
                                    if (each_tj[1].Trim() == "0")
                                        sqlwhere += sqlwhere;
                                    else if (each_tj[1].Trim() == "1")
                                        sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')= '' or 状态='驳回')";
                                    else if (each_tj[1].Trim() == "2")
                                        sqlwhere += " and (状态 ='移交中')";
                                    else if (each_tj[1].Trim() == "3")
                                        sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                                    else if (each_tj[1].Trim() == "4")
                                        sqlwhere += " and (状态 ='待提交' and ISNULL(移交单编号,'')!='')";
                                }
                                else if (each_tj[1].Trim() != "")
                                {
                                    sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                                }
                            }
                        }
                    }
                }
                // Strips everything up to and including the first 'or'. With ckJJZ and ckBoHui
                // ticked, " or 状态 = '移交中' or 状态 = '驳回'" becomes " 状态 = '移交中' or 状态 = '驳回'" and is
                // added inside and(...). This runs only when defaultwhere had more than one piece.
                if (yjdStateSqlwhere != "")
                {
                    yjdStateSqlwhere = yjdStateSqlwhere.Substring(yjdStateSqlwhere.IndexOf("or") + 2);
                    sqlwhere += " and(" + yjdStateSqlwhere + ")";
                }
            }

            //类型模块（项目 卷内）
            if (type == "pro")
            {
            }
            else if (type == "aj")
            {
                if (xmguid != "") sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
            }
            else if (type == "prowj")
            {
                if (xmguid != "") sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
                // prowj means files outside any AJ, so ajguid must be empty or null.
                sqlwhere += " and ISNULL(ajguid,'')=''";
            }
            else if (type == "ajwj")
            {
                if (xmguid != "") sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
                if (ajguid != "") sqlwhere += " and ajguid = '" + SqlValue(ajguid) + "'";
            }
            else if (type == "yjd")
            {
                if (xmguid != "") sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
            }
            else if (type == "yjdaj")
            {
                sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
                if (yjdbh != "") sqlwhere += " and 移交单编号 = '" + SqlValue(yjdbh) + "'";
            }
            else if (type == "yjdwj")
            {
                sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
                if (yjdbh != "") sqlwhere += " and 移交单编号 = '" + SqlValue(yjdbh) + "'";
                sqlwhere += " and ISNULL(ajguid,'')=''";
            }
            #endregion 处理条件区
            ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "没有记录！");
            }

            // guid, xmguid and AJguid are added to dictionary only when missing, because
            // Dictionary.Add throws on a key it already holds.
            if (!dictionary.ContainsKey("guid"))
                dictionary.Add("guid", "guid");
            if (!dictionary.ContainsKey("xmguid"))
                dictionary.Add("xmguid", "xmguid");
            if (!dictionary.ContainsKey("AJguid"))
                dictionary.Add("AJguid", "AJguid");
            //构建查询
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                try
                {
                    dr.BeginEdit();
                    // An empty 状态 is shown as 在研 for projects and 待提交 for the AJ and WJ types; yjd
                    // rows are left as they are. An error on a row, such as a missing 状态 column,
                    // is ignored so the other rows are still processed.
                    if (dr["状态"].ToString().Equals("") && type == "pro")
                        dr["状态"] = "在研";
                    else if (dr["状态"].ToString().Equals("") && (type == "aj" || type == "prowj" || type == "ajwj" || type == "yjdaj" || type == "yjdwj"))
                        dr["状态"] = "待提交";
                    dr.EndEdit();
                }
                catch (Exception)
                {
                }
            }
            return write(false, "");
        }

        private void getStateSqlwhere(string state, string value)
        {
            // Appends one ' or ...' alternative to yjdStateSqlwhere for each ticked box; ckDTJ
            // treats an empty 状态 and 待提交 as one state. Values other than 'true' add nothing.
            if (state == "ckDTJ" && value == "true")
                yjdStateSqlwhere += " or isnull(状态,'') = '' or 状态 = '待提交'";
            else if (state == "ckJJZ" && value == "true")
                yjdStateSqlwhere += " or 状态 = '移交中'";
            else if (state == "ckYWC" && value == "true")
                yjdStateSqlwhere += " or 状态 = '已移交'";
            else if (state == "ckBoHui" && value == "true")
                yjdStateSqlwhere += " or 状态 = '驳回'";
        }

        /// <summary>
        /// 移交单列表
        /// </summary>
        /// <returns></returns>
        public string loadyjdlist()
        {
            #region 构建查询
            // Lists 移交单 rows of one project in the user's department. The dtj, jjz, ywc and bohui
            // flags each add a status alternative, and none ticked means no status limit. yjdbh,
            // when given, must match exactly.
            try
            {

                if (sortField != "")
                {
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
                }
                else
                {
                    orderby = " order by 创建时间 desc";
                }
                sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
                string xmguid = F("xmguid");
                sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";

                string dtj = F("dtj");
                string jjz = F("jjz");
                string ywc = F("ywc");
                string bohui = F("bohui");
                if (dtj == "true" || jjz == "true" || ywc == "true" || bohui == "true")
                {
                    string stateWhere = "";
                    if (dtj == "true")
                        stateWhere += " or isnull(状态,'') = '' or 状态 = '待提交'";
                    if (jjz == "true")
                        stateWhere += " or 状态 = '移交中'";
                    // Unlike getStateSqlwhere, ywc here also accepts 已归档.
                    if (ywc == "true")
                        stateWhere += " or 状态 = '已移交' or 状态='已归档'";
                    if (bohui == "true")
                        stateWhere += " or 状态 = '驳回'";

                    // Drops the first ' or'. With dtj and bohui set, " or isnull(状态,'') = '' or 状态
                    // = '待提交' or 状态 = '驳回'" becomes " isnull(状态,'') = '' or 状态 = '待提交' or 状态 =
                    // '驳回'" and is added inside and (...).
                    stateWhere = stateWhere.Substring(stateWhere.IndexOf("or") + 2);
                    sqlwhere += " and (" + stateWhere + ")";
                }

                string yjdbh = F("yjdbh");
                if (yjdbh != "")
                    sqlwhere += " and 移交单编号='" + SqlValue(yjdbh) + "'";

                ds = SQLCommon.GetPageData("AMS_Document_YJ", "id", orderby, "*", l, s, sqlwhere, ref result);
                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }
                foreach (DataColumn dc in ds.Tables[0].Columns)//列名
                {
                    dictionary.Add(dc.ColumnName, dc.ColumnName);
                }
                #endregion 构建查询
                return write(false, "");
            }
            catch (Exception ex)
            {
                new Error("", ex.ToString());
                writelog(ex.ToString());
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 移交单文件列表
        /// </summary>
        /// <returns></returns>
        public string loadyjdwj()
        {
            #region 构建查询
            // Lists the WJ rows on one 移交单 of the project. There is no try/catch here, so
            // exceptions leave the action.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
            }
            else
            {
                orderby = " order by 创建时间 desc";
            }
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
            string xmguid = F("xmguid");
            string yjdbh = F("yjdbh");
            string states = F("yjdzt");
            sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
            sqlwhere += " and 移交单编号 = '" + SqlValue(yjdbh) + "'";

            string table = "AMS_Document_WJ";
            // Once a 移交单 is 已移交 or 已归档, its rows are read from AMS_Document_Received_WJ, the copy
            // submityjd writes, instead of from the working table.
            if (states == "已移交" || states == "已归档")
                table = "AMS_Document_Received_WJ";
            ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            foreach (DataColumn dc in ds.Tables[0].Columns)//列名
            {
                dictionary.Add(dc.ColumnName, dc.ColumnName);
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr.BeginEdit();
                if (dr["状态"].ToString().Equals(""))
                    dr["状态"] = "待提交";
                dr.EndEdit();
            }
            #endregion 构建查询
            return write(false, "");
        }

        /// <summary>
        /// 移交单案卷列表
        /// </summary>
        /// <returns></returns>
        public string loadyjdaj()
        {
            #region 构建查询
            // AJ counterpart of loadyjdwj. It reads its three values with Q, where loadyjdwj uses
            // F.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
            }
            else
            {
                orderby = " order by 创建时间 desc";
            }
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
            string xmguid = Q("xmguid");
            string yjdbh = Q("yjdbh");
            string states = Q("yjdzt");
            sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'";
            sqlwhere += " and 移交单编号 = '" + SqlValue(yjdbh) + "'";

            // Finished 移交单 read their AJ rows from AMS_Document_Received_AJ, the copy written by
            // submityjd.
            string table = "AMS_Document_AJ";
            if (states == "已移交" || states == "已归档")
                table = "AMS_Document_Received_AJ";
            ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            foreach (DataColumn dc in ds.Tables[0].Columns)//列名
            {
                dictionary.Add(dc.ColumnName, dc.ColumnName);
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr.BeginEdit();
                if (dr["状态"].ToString().Equals(""))
                    dr["状态"] = "待提交";
                dr.EndEdit();
            }

            #endregion 构建查询
            return write(false, "");
        }

        /// <summary>
        /// 提交移交单
        /// </summary>
        /// <returns></returns>
        public string submityjd()
        {
            // Submits a 移交单 by ID. Submission is allowed only from an empty, 待提交 or 驳回 status, and
            // only when at least one WJ carries its 移交单编号; AJs are optional. Then the AJ and WJ
            // rows are marked 移交中, 提交 entries go to the AJ and WJ transfer logs, the 移交单 itself is
            // updated and logged, and the rows are copied into the Received tables.
            string yjdid = Q("yjdid") ?? "";
            //1. 检查移交单状态
            string sql = "select * from AMS_Document_YJ where ID = '" + SqlValue(yjdid) + "'";
            DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);
            if (ds != null)
            {
                string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                string yjdzt = ds.Tables[0].Rows[0]["状态"].ToString();
                string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string yjdguid = ds.Tables[0].Rows[0]["guid"].ToString();
                if (yjdzt != "" && yjdzt != "待提交" && yjdzt != "驳回")
                {
                    return "移交单状态为【" + yjdzt + "】,不允许再次提交";
                }
                else
                {
                    //2.检查移交单下是否添加了文件
                    string ajsql = "select * from AMS_Document_AJ where 移交单编号 = '" + SqlValue(yjdbh) + "'";
                    // AJ and WJ rows are found by 移交单编号 alone, not by project.
                    DataSet ajds = SQLCommon.DataSetSQL(ajsql);
                    string wjsql = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlValue(yjdbh) + "'";
                    DataSet wjds = SQLCommon.DataSetSQL(wjsql);
                    if (wjds == null || wjds.Tables[0].Rows.Count == 0)
                    {
                        return "移交单下没有添加文件,不允许提交";
                    }

                    // One timestamp is shared by every update and log row of this submission.
                    string submitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    //4.修改案卷的状态
                    if (ajds != null)
                    {
                        //移交日志记录
                        string addAJ_Logsql = "select top 0 * from AMS_Document_AJ_YJ_Log";
                        // select top 0 gives an empty table with the log's columns. The loop fills
                        // it, and AddDataBaseInfo writes it in one call.
                        DataSet addAJ_Logds = SQLCommon.DataSetSQL(addAJ_Logsql);

                        // The bulk update sets the status and clears the 驳回 fields on all AJ rows.
                        // The loop below repeats the same values per row with UpdateDataInfo and
                        // sets 状态 on the in-memory row, so the later copy into
                        // AMS_Document_Received_AJ carries 移交中.
                        sql = "update  AMS_Document_AJ set 状态='移交中',移交人='" + um.UserName + "',移交时间='" + submitTime + "',驳回人='',驳回时间='',驳回原因='' where 移交单编号 = '" + SqlValue(yjdbh) + "'";
                        SQLCommon.ExecuteSQL(sql);

                        foreach (DataRow dr in ajds.Tables[0].Rows)
                        {
                            dr.BeginEdit();

                            Dictionary<string, string> ajinfo = new Dictionary<string, string>();
                            ajinfo.Add("状态", "移交中");
                            ajinfo.Add("移交人", um.UserName);
                            ajinfo.Add("移交时间", submitTime);
                            ajinfo.Add("驳回人", "");
                            ajinfo.Add("驳回时间", "");
                            ajinfo.Add("驳回原因", "");

                            dr["状态"] = "移交中";
                            dr.EndEdit();
                            SQLCommon.UpdateDataInfo(ajinfo, "AMS_Document_AJ", "id", dr["id"].ToString());

                            #region 日志记录
                            DataRow logdr = addAJ_Logds.Tables[0].NewRow();
                            logdr.BeginEdit();
                            logdr["移交单编号"] = yjdbh;
                            logdr["ajguid"] = dr["guid"];
                            logdr["案卷号"] = dr["案卷号"];
                            logdr["案卷名称"] = dr["案卷名称"];
                            logdr["操作"] = "提交";
                            logdr["操作时间"] = submitTime;
                            logdr["操作人"] = um.UserName;
                            logdr.EndEdit();
                            addAJ_Logds.Tables[0].Rows.Add(logdr);
                            #endregion 日志记录
                        }

                        #region 添加日志
                        SQLCommon.AddDataBaseInfo("AMS_Document_AJ_YJ_Log", addAJ_Logds);
                        #endregion 添加日志


                    }

                    //5.修改文件的状态
                    if (wjds != null)
                    {
                        try
                        {
                            //提交项目文件日志记录
                            string addWJ_Logsql = "select top 0 * from AMS_Document_WJ_YJ_Log";
                            DataSet addWJ_Logds = SQLCommon.DataSetSQL(addWJ_Logsql);

                            sql = "update  AMS_Document_WJ set 状态='移交中',移交人='" + um.UserName + "',移交时间='" + submitTime + "',驳回人='',驳回时间='',驳回原因='' where 移交单编号 = '" + SqlValue(yjdbh) + "'";
                            SQLCommon.ExecuteSQL(sql);

                            // The in-memory WJ rows get the same values as the update above, with
                            // the 驳回 fields as DBNull, so the copy into AMS_Document_Received_WJ
                            // shows the submitted state.
                            foreach (DataRow dr in wjds.Tables[0].Rows)
                            {
                                dr.BeginEdit();
                                dr["状态"] = "移交中";
                                dr["移交人"] = um.UserName;
                                dr["移交时间"] = submitTime;
                                dr["驳回时间"] = DBNull.Value;
                                dr["驳回人"] = DBNull.Value;
                                dr["驳回原因"] = DBNull.Value;
                                dr.EndEdit();

                                #region 文件添加完后  记录日志
                                DataRow logdrWJ = addWJ_Logds.Tables[0].NewRow();
                                logdrWJ.BeginEdit();
                                logdrWJ["移交单编号"] = yjdbh;
                                logdrWJ["wjguid"] = dr["guid"];
                                logdrWJ["文件编号"] = dr["文件编号"];
                                logdrWJ["文件名称"] = dr["文件名称"];
                                logdrWJ["操作"] = "提交";
                                logdrWJ["操作时间"] = submitTime;
                                logdrWJ["操作人"] = um.UserName;
                                logdrWJ.EndEdit();
                                addWJ_Logds.Tables[0].Rows.Add(logdrWJ);
                                #endregion 日志记录

                            }

                            #region 添加日志
                            SQLCommon.AddDataBaseInfo("AMS_Document_WJ_YJ_Log", addWJ_Logds);
                            #endregion 添加日志
                        }
                        catch (Exception e)
                        {
                            // A failure in the WJ block returns before the 移交单 row changes, while
                            // the AJ updates made above stay in place.
                            InsertLog(um, IP, "档案二级-文件移交-提交移交单", "提交失败,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", yjdguid);
                            return "提交失败：" + e.Message;
                        }
                    }

                    //6.修改移交单的状态
                    sql = "update AMS_Document_YJ set 状态 = '移交中',移交人='" + um.UserName + "',移交时间 = '" + submitTime + "' where ID = '" + SqlValue(yjdid) + "'";
                    // Only when the 移交单 row is updated are the 提交 entry, the Received copies and
                    // the audit entry written.
                    int re = SQLCommon.ExecuteSQL(sql);
                    if (re > 0)
                    {
                        Add_YJ_Log(yjdbh, "提交", submitTime, SessionUserName);

                        // The Received copies come from the rows read before the updates, with the
                        // in-memory changes applied. backyjd deletes them again while they are
                        // still 移交中.
                        SQLCommon.AddDataBaseInfo("AMS_Document_Received_AJ", ajds.Tables[0], "", "");
                        SQLCommon.AddDataBaseInfo("AMS_Document_Received_WJ", wjds.Tables[0], "", "");
                        InsertLog(um, IP, "档案二级-文件移交-提交移交单", "提交成功,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", yjdguid);

                        return "OK";
                    }
                    else
                    {
                        return "提交失败";
                    }
                }
            }
            else
            {
                return "参数错误";
            }
        }

        public void Add_YJ_Log(string 移交单编号, string 操作, string 操作时间, string 操作人)
        {
            // Writes one row to AMS_Document_YJ_Log for an action on a 移交单, such as 提交 or 撤回, with
            // its time and user.
            Dictionary<string, string> map = new Dictionary<string, string>();

            map.Add("移交单编号", 移交单编号);
            map.Add("操作", 操作);
            map.Add("操作时间", 操作时间);
            map.Add("操作人", 操作人);

            SQLCommon.AddDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_YJ_Log", "ID", "");
        }

        /// <summary>
        /// 创建移交单
        /// </summary>
        /// <returns></returns>
        public string createyjd()
        {
            // Creates a 待提交 移交单 with zero counts for the project GUID in xmguid. Its number comes
            // from IWorkFlow.Sernum.Get for the project's 项目号. The last '-' part of that number
            // becomes 序号, so 'X-3-0012' gives 12, and a non-numeric last part leaves 序号 at 0.
            string xmguid = Q("xmguid") ?? "";

            //1.获取项目信息
            string proSql = "select * from AMS_Document_XM where guid = '" + SqlValue(xmguid) + "'";
            DataSet proDs = SQLCommon.ExecDataSetSQLScript(proSql);
            if (proDs != null)
            {
                string xmh = proDs.Tables[0].Rows[0]["项目号"].ToString();
                string ejbmmc = proDs.Tables[0].Rows[0]["二级部门名称"].ToString();
                string ejbmdm = proDs.Tables[0].Rows[0]["二级部门代码"].ToString();

                string guid = Guid.NewGuid().ToString();
                string yjdbh = IWorkFlow.Sernum.Get("{'类型':'档案二级移交单','项目号':'" + xmh + "'}", um);
                Dictionary<string, string> map = new Dictionary<string, string>();

                int sernum = 0;
                if (int.TryParse(yjdbh.Split('-')[yjdbh.Split('-').Length - 1], out sernum))
                    map.Add("guid", guid);
                map.Add("xmguid", xmguid);
                map.Add("移交单编号", yjdbh);
                map.Add("项目号", xmh);
                map.Add("文件数", "0");
                map.Add("案卷数", "0");
                map.Add("序号", sernum.ToString()); //添加序号

                map.Add("创建人", SessionUserName);
                map.Add("二级部门名称", ejbmmc);
                map.Add("二级部门代码", ejbmdm);
                map.Add("状态", "待提交");


                long addOk = SQLCommon.AddDataInfo(map.Keys.ToArray(), map.Values.ToArray(), "AMS_Document_YJ", "ID", "");
                if (addOk > 0)
                {
                    // The barcode is 'YJD' plus the new row ID, so ID 57 gives 'YJD57'. It is
                    // written by a second update because the ID is known only after the insert.
                    string tm = "YJD" + addOk.ToString();
                    SQLCommon.UpdateDataInfo(new string[] { "条码" }, new string[] { tm }, "AMS_Document_YJ", "ID", addOk.ToString());

                    InsertLog(um, IP, "档案二级-文件移交-创建移交单", "创建成功,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", guid);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-创建移交单", "创建失败,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", guid);
                    return "添加失败";
                }
            }
            else
            {
                return "未找到项目信息";
            }
        }

        public string beforedelyjd()
        {
            // Checks a 移交单 before deletion. It must exist (and belong to xmguid when given), have
            // an empty or 待提交 status, and hold no AJ and no WJ of the project. Returns 'OK' or the
            // first reason it fails.
            string id = F("id");
            string xmguid = F("xmguid");

            string sql = "select * from AMS_Document_YJ where ID = '" + SqlValue(id) + "'";
            if (xmguid != "") sql += " and xmguid = '" + SqlValue(xmguid) + "'";
            DataSet ds = SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds))
            {
                return "数据有误,请刷新后重试!";
            }

            string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
            string yjdzt = ds.Tables[0].Rows[0]["状态"].ToString();
            string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
            string yjdguid = ds.Tables[0].Rows[0]["guid"].ToString();
            if (!yjdzt.Equals("") && yjdzt != "待提交")
            {
                return "移交单状态为【" + yjdzt + "】,不允许删除";
            }
            else
            {
                string ajsql = "select * from AMS_Document_AJ where 移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'";
                DataSet ajds = SQLCommon.ExecDataSetSQLScript(ajsql);
                if (ajds != null && ajds.Tables[0].Rows.Count > 0)
                {
                    return "移交单下已经添加了案卷,不允许删除";
                }
                else
                {
                    string wjsql = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'";
                    DataSet wjds = SQLCommon.ExecDataSetSQLScript(wjsql);
                    if (wjds != null && wjds.Tables[0].Rows.Count > 0)
                    {
                        return "移交单下已经添加了文件,不允许删除";
                    }
                    else
                        return "OK";
                }
            }
        }
        public string delyjd()
        {
            // Deletes a 移交单 only while its 状态 is 待提交 or empty. The same condition appears in both
            // the select and the delete. Attached AJ and WJ rows are not checked here;
            // beforedelyjd does that.
            string id = F("id");
            string xmguid = F("xmguid");
            #region 校验数据
            string sql1 = "select * from AMS_Document_YJ where ID = '" + SqlValue(id) + "' and (状态='待提交' or ISNULL(状态,'')='') ";
            if (xmguid != "") sql1 += " and xmguid = '" + SqlValue(xmguid) + "'";

            DataSet ds = SQLCommon.DataSetSQL(sql1);
            if (dbIsNull(ds))
            {
                return "数据有误,请刷新后重试!";
            }
            #endregion 校验数据

            #region 日志记录
            string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
            string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
            string yjdguid = ds.Tables[0].Rows[0]["guid"].ToString();
            #endregion 日志记录

            #region 删除数据
            string sql2 = "delete from AMS_Document_YJ where ID = '" + SqlValue(id) + "' and (状态='待提交' or ISNULL(状态,'')='') ";
            if (xmguid != "") sql2 += " and xmguid = '" + SqlValue(xmguid) + "'";
            int re = SQLCommon.ExecuteSQL(sql2);
            if (re > 0)
            {
                InsertLog(um, IP, "档案二级-文件移交-删除移交单", "删除成功,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", yjdguid);
                return "OK";
            }
            else
            {
                InsertLog(um, IP, "档案二级-文件移交-删除移交单", "删除失败,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", yjdguid);
                return "删除失败";
            }
            #endregion 删除数据
        }

        /// <summary>
        /// 撤回移交单
        /// </summary>
        /// <returns></returns>
        public string backyjd()
        {
            // Withdraws a 移交中 移交单. It refuses when any of its AJ or WJ rows in the project is
            // already 已移交 or 已归档. Otherwise those rows return to 待提交 with empty 移交人 and 移交时间, 撤回
            // log rows are written, the 移交单 is reset, and its rows still 移交中 are deleted from the
            // Received tables.
            string yjdid = Q("yjdid") ?? "";
            //1. 检查移交单状态
            string sql = "select * from AMS_Document_YJ where ID = '" + SqlValue(yjdid) + "'";
            DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);
            if (ds != null)
            {
                string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                string xmguid = ds.Tables[0].Rows[0]["xmguid"].ToString();
                string yjdzt = ds.Tables[0].Rows[0]["状态"].ToString();
                string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string yjdguid = ds.Tables[0].Rows[0]["guid"].ToString();
                // An empty 状态 counts as 待提交 and is therefore refused.
                if (string.IsNullOrEmpty(yjdzt)) yjdzt = "待提交";
                if (yjdzt != "移交中")
                {
                    return "移交单状态为【" + yjdzt + "】,只有移交中的移交单才能撤回";
                }
                else
                {
                    //2.查询移交单下的案卷和文件
                    string ajsql = "select * from AMS_Document_AJ  where 移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'";
                    // Unlike submityjd, AJ and WJ rows are limited to this project as well as to
                    // the 移交单编号.
                    DataSet ajds = SQLCommon.ExecuteDataset(DBUtility.SQL.strConn, CommandType.Text, ajsql);
                    string wjsql = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'";
                    DataSet wjds = SQLCommon.ExecuteDataset(DBUtility.SQL.strConn, CommandType.Text, wjsql);
                    //3.检查案卷的状态
                    if (ajds != null)
                    {
                        foreach (DataRow dr in ajds.Tables[0].Rows)
                        {
                            string aj_state = dr["状态"].ToString();
                            if (string.IsNullOrEmpty(aj_state)) aj_state = "待提交";
                            if (aj_state == "已移交" || aj_state == "已归档")
                            {
                                return "案卷【" + dr["案卷号"].ToString() + "】状态为【" + aj_state + "】,不允许撤回";
                            }
                        }
                    }
                    if (wjds != null)
                    {
                        foreach (DataRow dr in wjds.Tables[0].Rows)
                        {
                            string wj_state = dr["状态"].ToString();
                            if (string.IsNullOrEmpty(wj_state)) wj_state = "待提交";
                            if (wj_state == "已移交" || wj_state == "已归档")
                            {
                                return "文件【" + dr["文件编号"].ToString() + "】状态为【" + wj_state + "】,不允许撤回";
                            }
                        }
                    }

                    string submitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    //4.修改案卷的状态
                    if (ajds != null)
                    {
                        //移交日志记录
                        string addAJ_Logsql = "select top 0 * from AMS_Document_AJ_YJ_Log";
                        DataSet addAJ_Logds = SQLCommon.DataSetSQL(addAJ_Logsql);

                        SQLCommon.ExecuteSQL("update   AMS_Document_AJ set 状态='待提交',移交人='',移交时间=''  where 移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'");

                        foreach (DataRow dr in ajds.Tables[0].Rows)
                        {
                            dr.BeginEdit();
                            dr["状态"] = "待提交";
                            dr["移交人"] = DBNull.Value;
                            dr["移交时间"] = DBNull.Value;
                            dr.EndEdit();

                            DataRow logdr = addAJ_Logds.Tables[0].NewRow();
                            logdr.BeginEdit();
                            logdr["移交单编号"] = yjdbh;
                            logdr["ajguid"] = dr["guid"];
                            logdr["案卷号"] = dr["案卷号"];
                            logdr["案卷名称"] = dr["案卷名称"];
                            logdr["操作"] = "撤回";
                            logdr["操作时间"] = submitTime;
                            logdr["操作人"] = um.UserName;
                            logdr.EndEdit();

                            addAJ_Logds.Tables[0].Rows.Add(logdr);

                        }

                        #region 添加日志
                        SQLCommon.AddDataBaseInfo("AMS_Document_AJ_YJ_Log", addAJ_Logds);
                        #endregion 添加日志
                    }

                    //5.修改文件的状态
                    if (wjds != null)
                    {
                        //修改文件提交日志记录
                        string addWJ_Logsql = "select top 0 * from AMS_Document_WJ_YJ_Log";
                        DataSet addWJ_Logds = SQLCommon.DataSetSQL(addWJ_Logsql);
                        SQLCommon.ExecuteSQL("update   AMS_Document_WJ set 状态='待提交',移交人='',移交时间=''  where  移交单编号 = '" + SqlValue(yjdbh) + "' and xmguid='" + SqlValue(xmguid) + "'");
                        foreach (DataRow dr in wjds.Tables[0].Rows)
                        {
                            dr.BeginEdit();
                            dr["状态"] = "待提交";
                            dr["移交人"] = DBNull.Value;
                            dr["移交时间"] = DBNull.Value;
                            dr.EndEdit();

                            DataRow logdrWJ = addWJ_Logds.Tables[0].NewRow();
                            logdrWJ.BeginEdit();
                            logdrWJ["移交单编号"] = yjdbh;
                            logdrWJ["wjguid"] = dr["guid"];
                            logdrWJ["文件编号"] = dr["文件编号"];
                            logdrWJ["文件名称"] = dr["文件名称"];
                            logdrWJ["操作"] = "撤回";
                            logdrWJ["操作时间"] = submitTime;
                            logdrWJ["操作人"] = um.UserName;
                            logdrWJ.EndEdit();

                            addWJ_Logds.Tables[0].Rows.Add(logdrWJ);
                        }

                        #region 添加日志
                        SQLCommon.AddDataBaseInfo("AMS_Document_WJ_YJ_Log", addWJ_Logds);
                        #endregion 添加日志
                    }

                    //6.修改移交单的状态
                    sql = "update AMS_Document_YJ set 状态 = '待提交',移交人= null ,移交时间 = null where ID = '" + SqlValue(yjdid) + "'";
                    int re = SQLCommon.ExecuteSQL(sql);

                    if (re > 0)
                    {
                        Add_YJ_Log(yjdbh, "撤回", submitTime, SessionUserName);

                        // Received rows are matched on project, 移交单编号 and 状态 移交中, so rows that
                        // have moved on to another status there are kept.
                        SQLCommon.DelDataInfoS("AMS_Document_Received_AJ", "and", new string[] { "xmguid", "移交单编号", "状态" }, new string[] { xmguid, yjdbh, "移交中" });
                        SQLCommon.DelDataInfoS("AMS_Document_Received_WJ", "and", new string[] { "xmguid", "移交单编号", "状态" }, new string[] { xmguid, yjdbh, "移交中" });
                        InsertLog(um, IP, "档案二级-文件移交-撤回移交单", "撤回成功,移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", yjdguid);

                        return "OK";
                    }
                    else
                    {
                        return "撤回失败";
                    }
                }
            }
            else
            {
                return "参数错误";
            }
        }

        //按条码添加移交单文件
        public string tmyjwj()
        {
            // Adds a WJ to a 移交单 by barcode. The barcode must match exactly one WJ, the WJ must
            // belong to xmguid, and it may not sit on a 移交单 unless it was 驳回. The update then
            // takes the file out of any AJ, sets 移交时间 from the database clock through getdate(),
            // and marks it 直接添加.
            string yjdbh = Q("yjdbh") ?? "";
            string tm = Q("tm") ?? "";
            string xmguid = Q("xmguid") ?? "";
            //1.根据条码查找该文件
            string sqt = "select * from AMS_Document_WJ where 条码 = '" + SqlValue(tm) + "'";
            DataSet ds1 = SQLCommon.ExecDataSetSQLScript(sqt);
            // A null DataSet is treated as not found and more than one row as a duplicate barcode.
            // A DataSet with zero rows falls through to '参数错误'.
            if (ds1 == null)
            {
                return "未找到条码为 " + tm + " 的文件信息";
            }
            else if (ds1.Tables[0].Rows.Count > 1)
            {
                return "条码 " + tm + " 重复";
            }
            else if (ds1.Tables[0].Rows.Count == 1)
            {
                string wjxmguid = ds1.Tables[0].Rows[0]["xmguid"].ToString();
                string wjyjdbh = ds1.Tables[0].Rows[0]["移交单编号"].ToString();
                string wjzt = ds1.Tables[0].Rows[0]["状态"].ToString();
                string wjbh = ds1.Tables[0].Rows[0]["文件编号"].ToString();
                string wjmc = ds1.Tables[0].Rows[0]["文件名称"].ToString();
                string xmh = ds1.Tables[0].Rows[0]["项目号"].ToString();
                string wjguid = ds1.Tables[0].Rows[0]["guid"].ToString();

                if (wjxmguid != xmguid)
                {
                    return "条码为 " + tm + " 的文件不属于当前项目";
                }

                // A 驳回 file is accepted even though it still has a 移交单编号; the update below
                // overwrites that number.
                if (wjzt != "驳回" && !string.IsNullOrEmpty(wjyjdbh))
                {
                    return "条码为 " + tm + " 的文件已经被添加到移交单【" + wjyjdbh + "】中";
                }
                //2.直接添加 移交单号  状态（待提交） 时间
                string sw = "update AMS_Document_WJ set AJguid='',案卷号='',移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + SqlValue(SessionUserName) + "',状态='待提交',添加类型='直接添加' where xmguid='" + SqlValue(xmguid) + "' and 条码 = '" + SqlValue(tm) + "'";
                int reSw = SQLCommon.ExecuteSQL(sw);
                if (reSw > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加成功,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加失败,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                    return "添加失败...";
                }
            }
            else
                return "参数错误";
        }

        /// <summary>
        /// 移除移交单中的文件
        /// </summary>
        /// <returns></returns>
        public string removeyjdwj()
        {
            // Takes one WJ off its 移交单 while it is 待提交 or 驳回. It clears 移交单编号, 移交时间, 移交人 and 添加类型
            // and sets 状态 to 待提交. An empty 状态 does not pass this test.
            string wjguid = Q("wjguid") ?? "";

            string sql = "select * from AMS_Document_WJ where guid = '" + SqlValue(wjguid) + "'";
            DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);
            if (ds == null)
            {
                return "未找到文件信息";
            }
            else
            {
                string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                string wjbh = ds.Tables[0].Rows[0]["文件编号"].ToString();
                string wjmc = ds.Tables[0].Rows[0]["文件名称"].ToString();
                string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string wjguids = ds.Tables[0].Rows[0]["guid"].ToString();
                string wjzt = ds.Tables[0].Rows[0]["状态"].ToString();
                if (wjzt != "待提交" && wjzt != "驳回")
                {
                    return "文件已经提交,不能移除";
                }
                string sql2 = "update AMS_Document_WJ set 移交单编号 = null,移交时间=null,移交人=null,状态='待提交',添加类型=null where guid = '" + SqlValue(wjguid) + "'";
                int re = SQLCommon.ExecuteSQL(sql2);
                if (re > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-移除文件", "移除成功,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguids);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-移除文件", "移除失败,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguids);
                    return "移出失败...";
                }
            }
        }

        /// <summary>
        /// 移交单案卷文件列表
        /// </summary>
        /// <returns></returns>
        public string loadyjdajwjlist()
        {
            #region 构建查询
            // Lists the WJ rows of one AJ on one 移交单, reading AMS_Document_Received_WJ once the
            // 移交单 status is 已移交 or 已归档.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
            }
            else
            {
                orderby = " order by 创建时间 desc";
            }
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
            string xmguid = F("xmguid");
            string ajguid = F("ajguid");
            string yjdbh = F("yjdbh");
            string states = F("yjdzt");
            sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "' and ajguid = '" + SqlValue(ajguid) + "' and 移交单编号 = '" + SqlValue(yjdbh) + "'";

            string table = "AMS_Document_WJ";
            if (states == "已移交" || states == "已归档")
                table = "AMS_Document_Received_WJ";
            ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            foreach (DataColumn dc in ds.Tables[0].Columns)//列名
            {
                dictionary.Add(dc.ColumnName, dc.ColumnName);
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr.BeginEdit();
                if (dr["状态"].ToString().Equals(""))
                    dr["状态"] = "待提交";
                dr.EndEdit();
            }
            #endregion 构建查询
            return write(false, "");
        }
        /// <summary>
        /// 在项目中按条码添加案卷（文件也跟着一起添加 加库）
        /// </summary>
        public string tmyjaj()
        {
            // Adds an AJ to a 移交单 by barcode, with the same barcode, project and 驳回 rules as
            // tmyjwj. Its WJ rows are attached first and marked 案卷添加, which lets removeyjdaj
            // detach exactly those files later.
            string yjdbh = Q("yjdbh") ?? "";
            string tm = Q("tm") ?? "";
            string xmguid = Q("xmguid") ?? "";
            //1.根据条码查找该案卷
            string sqt = "select * from AMS_Document_AJ where 条码 = '" + SqlValue(tm) + "'";
            DataSet ds1 = SQLCommon.ExecDataSetSQLScript(sqt);
            if (ds1 == null)
            {
                return "未找到条码为 " + tm + " 的案卷信息";
            }
            else if (ds1.Tables[0].Rows.Count > 1)
            {
                return "条码 " + tm + " 重复";
            }
            else if (ds1.Tables[0].Rows.Count == 1)
            {
                string ajguid = ds1.Tables[0].Rows[0]["guid"].ToString();
                string ajxmguid = ds1.Tables[0].Rows[0]["xmguid"].ToString();
                string ajyjdbh = ds1.Tables[0].Rows[0]["移交单编号"].ToString();
                string ajzt = ds1.Tables[0].Rows[0]["状态"].ToString();
                string ajh = ds1.Tables[0].Rows[0]["案卷号"].ToString();
                string ajmc = ds1.Tables[0].Rows[0]["案卷名称"].ToString();
                string xmh = ds1.Tables[0].Rows[0]["项目号"].ToString();
                string ajguids = ds1.Tables[0].Rows[0]["guid"].ToString();

                if (ajxmguid != xmguid)
                {
                    return "条码为 " + tm + " 的案卷不属于当前项目";
                }

                if (ajzt != "驳回" && !string.IsNullOrEmpty(ajyjdbh))
                {
                    return "条码为 " + tm + " 的案卷已经被添加到移交单【" + ajyjdbh + "】中";
                }
                //2.将案卷下的文件都加到移交单中

                string oldwjsql = "select * from AMS_Document_WJ where ajguid = '" + SqlValue(ajguid) + "' and 移交单编号 is null";
                // Only files whose 移交单编号 is null are taken. Files whose number was set to an empty
                // string, as cancelajwj does, are not attached.
                DataSet oldwjds = SQLCommon.ExecDataSetSQLScript(oldwjsql);
                if (oldwjds != null)
                {
                    foreach (DataRow dr in oldwjds.Tables[0].Rows)
                    {
                        string wjguid = dr["guid"].ToString();

                        string wjsql = "update AMS_Document_WJ set 移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + SqlValue(SessionUserName) + "',状态='待提交',添加类型='案卷添加' where guid = '" + SqlValue(wjguid) + "'";
                        // Each file update runs on its own, and its result is not used in the
                        // reply.
                        int wjLinkInfo = SQLCommon.ExecuteSQL(wjsql);
                    }
                }
                string sql = "update AMS_Document_AJ set 移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + SqlValue(SessionUserName) + "',状态='待提交' where 条码 = '" + SqlValue(tm) + "'";
                int re = SQLCommon.ExecuteSQL(sql);
                if (re > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-按条码添加案卷", "添加成功,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguid);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-按条码添加案卷", "添加失败,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguid);
                    return "添加失败...";
                }
            }
            else
                return "添加失败...";
        }

        /// <summary>
        /// 移除移交单中的案卷
        /// </summary>
        /// <returns></returns>
        public string removeyjdaj()
        {
            // Takes an AJ off a 移交单 while it is 待提交 or 驳回. Only its files on that 移交单 marked 案卷添加
            // are detached; files added directly stay on the 移交单.
            string ajguid = Q("ajguid") ?? "";
            string yjdbh = Q("yjdbh") ?? "";

            string sql = "select * from AMS_Document_AJ where guid = '" + SqlValue(ajguid) + "'";
            DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);
            if (ds == null)
            {
                return "未找到案卷信息";
            }
            else
            {
                string ajh = ds.Tables[0].Rows[0]["案卷号"].ToString();
                string ajmc = ds.Tables[0].Rows[0]["案卷名称"].ToString();
                string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string ajguids = ds.Tables[0].Rows[0]["guid"].ToString();
                string ajzt = ds.Tables[0].Rows[0]["状态"].ToString();
                if (ajzt != "待提交" && ajzt != "驳回")
                {
                    return "文件已经提交,不能移除";
                }
                string oldwjsql = "select * from AMS_Document_WJ where ajguid = '" + SqlValue(ajguid) + "' and 移交单编号 = '" + SqlValue(yjdbh) + "' and 添加类型 = '案卷添加'";
                DataSet oldwjds = SQLCommon.ExecDataSetSQLScript(oldwjsql);
                if (oldwjds != null)
                {
                    foreach (DataRow dr in oldwjds.Tables[0].Rows)
                    {
                        string wjguid = dr["guid"].ToString();

                        string wjsql = "update AMS_Document_WJ set 移交单编号 = null,移交时间=null,移交人=null,状态='待提交',添加类型=null where guid = '" + SqlValue(wjguid) + "'";
                        int wjRemove = SQLCommon.ExecuteSQL(wjsql);
                    }
                }
                string sql2 = "update AMS_Document_AJ set 移交单编号 = null,移交时间=null,移交人=null,状态='待提交' where guid = '" + SqlValue(ajguid) + "'";
                int re = SQLCommon.ExecuteSQL(sql2);
                if (re > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-移除案卷", "移除成功,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguids);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-移除案卷", "移除失败,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguids);
                    return "移出失败...";
                }
            }
        }


        public string countNumber_YJD()
        {
            // type YJD recounts 文件数 and 案卷数 for every pending 移交单 of the project. Any other type
            // also refreshes the AJ totals first, through updateYJDCounts. Returns the number of
            // 移交单 rows updated.
            string xmguid = F("XMguid");
            string type = F("type");
            long AJreSum = 0;
            if (type.ToUpper() == "YJD")
            {
                AJreSum = countYJDNumbers(xmguid);
            }
            else
            {
                AJreSum = updateYJDCounts(xmguid);
            }
            return msg(true, AJreSum.ToString());
        }

        protected long countYJDNumbers(string XMguid)
        {
            // Pending means an empty, 待提交 or 驳回 状态. Each distinct 移交单编号 is recounted once, and
            // then empty counts across the whole table are set to '0'.
            long ajFleSum = 0;
            string ajGuidSql = "select distinct(移交单编号) from AMS_Document_YJ where( (isnull(状态,'')='' or 状态='待提交' or 状态='驳回' ) and xmguid='" + SqlValue(XMguid) + "')";

            DataSet ajGuidDs = SQLCommon.DataSetSQL(ajGuidSql);
            //当文档数为0时 或 为空时
            if (ajGuidDs == null || ajGuidDs.Tables.Count == 0 || ajGuidDs.Tables[0].Rows.Count == 0) return ajFleSum;

            foreach (DataRow ajGuidDr in ajGuidDs.Tables[0].Rows)
            {
                string yjdbh = ajGuidDr["移交单编号"] + "";
                ajFleSum += countYJDNumber(XMguid, yjdbh);
            }

            string reSetWJGsql = "update AMS_Document_YJ set 文件数 = '0' where isnull(文件数,'')= ''";
            string reSetJSsql = "update AMS_Document_YJ set 案卷数 = '0' where isnull(案卷数,'')= ''";
            SQLCommon.ExecuteSQL(reSetWJGsql);
            SQLCommon.ExecuteSQL(reSetJSsql);

            return ajFleSum;
        }
        protected long countYJDNumber(string XMguid, string yjdbh)
        {
            // 文件数 counts only files outside an AJ (empty ajguid), while 案卷数 counts AJ rows. A 移交单
            // with 2 AJs holding 4 files, plus 3 loose files, gets 文件数 3 and 案卷数 2.
            string where = " where XMguid='" + SqlValue(XMguid) + "' and 移交单编号='" + SqlValue(yjdbh) + "'";
            string ajUpdataSql = "update AMS_Document_YJ set 文件数=(select COUNT(*) from AMS_Document_WJ " + where + " and ISNULL(ajguid,'')=''),案卷数=(select COUNT(*) from AMS_Document_AJ " + where + ") " + where;

            return SQLCommon.ExecuteSQL(ajUpdataSql);
        }
        protected long updateYJDCounts(string XMguid)
        {
            // Same loop as countYJDNumbers, but each step goes through updateYJDCount, which
            // refreshes the AJ totals before counting.
            long ajFleSum = 0;
            string ajGuidSql = "select distinct(移交单编号) from AMS_Document_YJ where( (isnull(状态,'')='' or 状态='待提交' or 状态='驳回' ) and xmguid='" + SqlValue(XMguid) + "')";

            DataSet ajGuidDs = SQLCommon.DataSetSQL(ajGuidSql);
            //当文档数为0时 或 为空时
            if (ajGuidDs == null || ajGuidDs.Tables.Count == 0 || ajGuidDs.Tables[0].Rows.Count == 0) return ajFleSum;

            foreach (DataRow ajGuidDr in ajGuidDs.Tables[0].Rows)
            {
                string yjdbh = ajGuidDr["移交单编号"] + "";
                ajFleSum += updateYJDCount(XMguid, yjdbh);
            }

            string reSetWJGsql = "update AMS_Document_YJ set 文件数 = '0' where isnull(文件数,'')= ''";
            string reSetJSsql = "update AMS_Document_YJ set 案卷数 = '0' where isnull(案卷数,'')= ''";
            SQLCommon.ExecuteSQL(reSetWJGsql);
            SQLCommon.ExecuteSQL(reSetJSsql);

            return ajFleSum;
        }
        protected long updateYJDCount(string XMguid, string yjdbh)
        {
            updateAJCounts(XMguid, yjdbh);
            string where = " where XMguid='" + SqlValue(XMguid) + "' and 移交单编号='" + SqlValue(yjdbh) + "'";
            string ajUpdataSql = "update AMS_Document_YJ set 文件数=(select COUNT(*) from AMS_Document_WJ " + where + " and ISNULL(ajguid,'')=''),案卷数=(select COUNT(*) from AMS_Document_AJ " + where + ") " + where;

            return SQLCommon.ExecuteSQL(ajUpdataSql);
        }

        protected long updateAJCounts(string XMguid, string yjdbh)//这里只会加载已提交之前的 未提交的删除之后不修改其状态  在此添加条件
        {
            // Resets empty AJ totals to '0' across the table, then recomputes 总页数 and 文件数 for each
            // pending AJ on the 移交单 through updateAJCount. Returns the number of AJ rows updated,
            // or 0 when none is pending.
            long ajFleSum = 0;
            string reSetZYSsql = "update AMS_Document_AJ set 总页数 = '0' where isnull(总页数,'')= ''";
            string reSetWJGsql = "update AMS_Document_AJ set 文件数 = '0' where isnull(文件数,'')= ''";
            SQLCommon.ExecuteSQL(reSetZYSsql);
            SQLCommon.ExecuteSQL(reSetWJGsql);

            string ajGuidSql = "select distinct(guid) from AMS_Document_AJ where (isnull(状态,'')='' or 状态='待提交'  or 状态='驳回') and xmguid='" + SqlValue(XMguid) + "' and 移交单编号='" + SqlValue(yjdbh) + "'";

            DataSet ajGuidDs = SQLCommon.DataSetSQL(ajGuidSql);
            //当文档数为0时 或 为空时
            if (ajGuidDs == null || ajGuidDs.Tables.Count == 0 || ajGuidDs.Tables[0].Rows.Count == 0) return ajFleSum;

            foreach (DataRow ajGuidDr in ajGuidDs.Tables[0].Rows)
            {
                string ajGuid = ajGuidDr["guid"] + "";
                ajFleSum += updateAJCount(XMguid, ajGuid);
            }
            return ajFleSum;
        }

        public string loadaddajtoyjdajlist()//添加项目案卷列表到移交单中
        {
            #region 构建查询
            // Lists AJs of the project that can be put on a 移交单: those not on one with an empty or
            // 待提交 status, plus any 驳回 AJ whatever its 移交单编号. Without xmguid it returns null
            // instead of a list. Every defaultwhere pair, including 'word', becomes a column LIKE
            // filter.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
            }
            else
            {
                orderby = " order by 创建时间 desc";
            }
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";

            string xmguid = F("xmguid") ?? "";
            string wyj = F("wyj") ?? "";
            string waj = F("waj") ?? "";
            // Replaces the department filter set just above with the full candidate condition,
            // which includes it again.
            sqlwhere = " and (ISNULL(移交单编号,'')=''  and (ISNULL(状态,'')='' or 状态 = '待提交') or 状态 = '驳回') and 二级部门代码='" + um.二级部门代码 + "'";
            if (!string.IsNullOrEmpty(xmguid)) sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'"; else return null;

            string defaultwhere = F("defaultwhere");
            string[] tj = defaultwhere.Split('&');
            if (tj.Length > 1)
            {
                for (int n = 1; n < tj.Length; n++)
                {
                    string[] each_tj = tj[n].Split('=');
                    if (each_tj.Length > 1)
                    {
                        if (each_tj[1].Trim().Length >= 1)
                        {
                            if (each_tj[1].Trim() != "")
                            {
                                sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                            }
                        }
                    }
                }
            }

            string table = "AMS_Document_AJ";
            ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            foreach (DataColumn dc in ds.Tables[0].Columns)//列名
            {
                dictionary.Add(dc.ColumnName, dc.ColumnName);
            }
            #endregion 构建查询
            return write(false, "");
        }
        public string idyjaj()//添加项目案卷列表到移交单中
        {
            // Adds an AJ to a 移交单 by ID, together with all its pending files in the project, which
            // are marked 案卷添加. Only a pending AJ is found. It must belong to xmguid, and one
            // already on a 移交单 is refused unless it has a 驳回时间.
            string yjdbh = Q("yjdbh") ?? "";
            string ajid = Q("ajid") ?? "";
            string xmguid = Q("xmguid") ?? "";

            //1.根据id查找该案卷
            string sqt = "select * from AMS_Document_AJ where ID = '" + SqlValue(ajid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
            DataSet ds1 = SQLCommon.ExecDataSetSQLScript(sqt);
            if (ds1 == null)
            {
                return "未找到案卷信息";
            }
            else if (ds1.Tables[0].Rows.Count > 1)
            {
                return "条码重复";
            }
            else if (ds1.Tables[0].Rows.Count == 1)
            {
                string ajguid = ds1.Tables[0].Rows[0]["guid"].ToString();
                string ajxmguid = ds1.Tables[0].Rows[0]["xmguid"].ToString();
                string ajyjdbh = ds1.Tables[0].Rows[0]["移交单编号"].ToString();
                string ajybhsj = ds1.Tables[0].Rows[0]["驳回时间"].ToString();
                string ajh = ds1.Tables[0].Rows[0]["案卷号"].ToString();
                string ajmc = ds1.Tables[0].Rows[0]["案卷名称"].ToString();
                string xmh = ds1.Tables[0].Rows[0]["项目号"].ToString();

                if (ajxmguid != xmguid)
                {
                    return "该案卷不属于当前项目";
                }
                // A previous rejection is recognised here by a non-empty 驳回时间, where tmyjaj tests
                // for the status 驳回.
                if (string.IsNullOrEmpty(ajybhsj) && !string.IsNullOrEmpty(ajyjdbh))
                {
                    return "该案卷已经被添加到移交单【" + ajyjdbh + "】中";
                }

                //2.案卷下的文件也一起添加到移交单
                string oldwjsql = "select * from AMS_Document_WJ where  xmguid='" + SqlValue(xmguid) + "' and ajguid = '" + SqlValue(ajguid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
                DataSet oldwjds = SQLCommon.ExecDataSetSQLScript(oldwjsql);
                if (oldwjds != null)
                {
                    foreach (DataRow dr in oldwjds.Tables[0].Rows)
                    {
                        string wjid = dr["ID"].ToString();

                        string wjsql = "update AMS_Document_WJ set 移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + um.UserName + "',状态='待提交',添加类型='案卷添加' where ID = '" + SqlValue(wjid) + "'";
                        SQLCommon.ExecuteSQL(wjsql);
                    }
                }
                string sql = "update AMS_Document_AJ set 移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + um.UserName + "',状态='待提交' where ID = '" + SqlValue(ajid) + "'";
                int re = SQLCommon.ExecuteSQL(sql);
                if (re > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加案卷", "添加成功,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguid);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加案卷", "添加失败,案卷号:[" + ajh + "],案卷名称:[" + ajmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", ajguid);
                    return "添加失败...";
                }
            }
            else
                return "添加失败...";
        }

        public string loadaddwjtoyjdwjlist()//添加项目文件列表到移交单中
        {
            #region 构建查询
            // File version of loadaddajtoyjdajlist: the same candidate condition and defaultwhere
            // handling, applied to AMS_Document_WJ.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                orderby = " order by " + SqlName(sortField) + " " + SqlSortOrder(sortOrder);
            }
            else
            {
                orderby = " order by 创建时间 desc";
            }
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";

            string xmguid = F("xmguid") ?? "";
            string waj = F("waj") ?? "";
            string yjdbh = F("yjdbh") ?? "";
            sqlwhere = " and (ISNULL(移交单编号,'')=''  and (ISNULL(状态,'')='' or 状态 = '待提交') or 状态 = '驳回') and 二级部门代码='" + um.二级部门代码 + "'";
            if (!string.IsNullOrEmpty(xmguid)) sqlwhere += " and xmguid = '" + SqlValue(xmguid) + "'"; else return null;

            string defaultwhere = F("defaultwhere");
            string[] tj = defaultwhere.Split('&');
            if (tj.Length > 1)
            {
                for (int n = 1; n < tj.Length; n++)
                {
                    string[] each_tj = tj[n].Split('=');
                    if (each_tj.Length > 1)
                    {
                        if (each_tj[1].Trim().Length >= 1)
                        {
                            if (each_tj[1].Trim() != "")
                            {
                                sqlwhere += " and " + SqlName(each_tj[0]) + " like '%" + SqlValue(each_tj[1].Trim()) + "%'";
                            }
                        }
                    }
                }
            }

            string table = "AMS_Document_WJ";
            ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            foreach (DataColumn dc in ds.Tables[0].Columns)//列名
            {
                dictionary.Add(dc.ColumnName, dc.ColumnName);
            }
            #endregion 构建查询
            return write(false, "");
        }
        public string idyjwj()//添加项目文件到移交单中
        {
            // Adds a WJ to a 移交单 by ID. lx becomes 添加类型 and defaults to 直接添加. The file is also
            // taken out of any AJ, so removeyjdaj, which selects by ajguid, never detaches it.
            string yjdbh = Q("yjdbh") ?? "";
            string wjid = Q("wjid") ?? "";
            string xmguid = Q("xmguid") ?? "";
            string lx = Q("lx") ?? "";//添加方式
            lx = lx == "" ? "直接添加" : lx;//部分数据没有值时 设为直接添加

            //1.根据id查找该文件
            string sql1 = "select * from AMS_Document_WJ where ID = '" + SqlValue(wjid) + "' and (ISNULL(状态,'')='' or 状态='待提交' or 状态='驳回')";
            DataSet ds1 = SQLCommon.ExecDataSetSQLScript(sql1);
            if (ds1 == null)
            {
                return "未找到文件信息";
            }
            else if (ds1.Tables[0].Rows.Count > 1)
            {
                return "条码重复";
            }
            else if (ds1.Tables[0].Rows.Count == 1)
            {
                string wjxmguid = ds1.Tables[0].Rows[0]["xmguid"].ToString();
                string wjyjdbh = ds1.Tables[0].Rows[0]["移交单编号"].ToString();
                string wjzt = ds1.Tables[0].Rows[0]["状态"].ToString();
                string wjbh = ds1.Tables[0].Rows[0]["文件编号"].ToString();
                string wjmc = ds1.Tables[0].Rows[0]["文件名称"].ToString();
                string xmh = ds1.Tables[0].Rows[0]["项目号"].ToString();
                string wjguid = ds1.Tables[0].Rows[0]["guid"].ToString();

                if (wjxmguid != xmguid)
                {
                    return "该文件不属于当前项目";
                }
                if (wjzt != "驳回" && !string.IsNullOrEmpty(wjyjdbh))
                {
                    return "该文件已经被添加到移交单【" + wjyjdbh + "】中";
                }
                //2.直接添加 移交单号  状态（待提交） 时间
                string sw = "update AMS_Document_WJ set AJguid='',案卷号='',移交单编号 = '" + SqlValue(yjdbh) + "',移交时间=getdate(),移交人='" + SqlValue(SessionUserName) + "',状态='待提交',添加类型='" + SqlValue(lx) + "' where ID = '" + SqlValue(wjid) + "'";
                int reSw = SQLCommon.ExecuteSQL(sw);
                if (reSw > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加成功,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                    return "OK";
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加失败,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                    return "添加失败...";
                }
            }
            else
                return "添加失败...";
        }
        public System.Collections.Generic.List<string> GetMjListWithUserSMDJTemp()
        {
            // Returns the 密级 levels the user may pick, based on um.UserSMJB. 核心, 重要 and any other
            // value keep all four, 一般 drops 机密, and 非密 keeps only 非密. loadcombox uses it to filter
            // the MJ choices.
            System.Collections.Generic.List<string> mjList = new System.Collections.Generic.List<string>();
            mjList.Add("非密");
            mjList.Add("内部");
            mjList.Add("秘密");
            mjList.Add("机密");
            switch (um.UserSMJB)
            {
                case "核心":
                case "重要":
                    break;
                case "一般":
                    mjList.Remove("机密");

                    break;
                case "非密":
                    mjList.Remove("机密");
                    mjList.Remove("秘密");
                    mjList.Remove("内部");
                    break;
                default:
                    break;
            }

            return mjList;
        }
        public string GetMjWithUserSMDJTemp()
        {
            // SQL-condition form of the same rule. 核心 and 重要 match every row, 一般 matches rows
            // whose 密级 does not contain 机密, and 非密 matches only 非密, with a null 密级 replaced by
            // GetSetting.nullMj. Any other level gives '1=2', which matches nothing.
            switch (um.UserSMJB)
            {
                case "核心":
                case "重要":
                    return "1=1";
                case "一般":
                    return "isnull(密级,'') not like '%机密%'";
                case "非密":
                    return "isnull(密级,'" + DBUtility.GetSetting.nullMj + "')= '非密'";
                default:
                    return "1=2";
            }
        }

        /// <summary>
        /// 转义SQL字符串字面量中的单引号
        /// </summary>
        private static string SqlValue(object value)
        {
            // Null becomes an empty string. Otherwise every single quote is doubled so the text
            // can sit between quotes in SQL, so a'b becomes a''b. Callers add the surrounding
            // quotes.
            return value == null ? "" : (value.ToString() ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 将列名包成SQL Server标识符
        /// </summary>
        private static string SqlName(string name)
        {
            // Trims the name, doubles any ] and wraps the result in brackets, so 'a]b' becomes
            // [a]]b]. Null gives [].
            return "[" + (name ?? "").Trim().Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 只允许 asc / desc 排序方向
        /// </summary>
        private static string SqlSortOrder(string order)
        {
            // Accepts asc or desc in any case and with surrounding spaces, so ' DESC' gives
            // 'desc'. Anything else becomes an empty string, leaving the database default
            // direction.
            string o = (order ?? "").Trim().ToLower();
            return o == "asc" || o == "desc" ? o : "";
        }
    }
}
