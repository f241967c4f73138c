/*
 * Serves list, edit, delete and transfer actions over four related tables: projects in
 * AMS_Document_XM, their files in AMS_Document_WJ, volumes in AMS_Document_AJ and transfer bills
 * in AMS_Document_YJ. Every action is scoped by the current user's 二级部门代码. List actions build a
 * WHERE string in the inherited sqlwhere, fetch one page into ds, fill dictionary and return
 * write's output. Mutating actions load the affected rows, check their 状态 and 移交单编号, run
 * concatenated SQL through DBUtility.SQLCommon and record each outcome with InsertLog. SubmitYJD
 * moves a bill's files to 移交中 and copies them into AMS_Document_Received_WJ, and BackYJD reverses
 * that. Attachments live in a folder derived by GetPdfFileSavePath and are listed, deleted or
 * decrypted by the Electronics actions.
 */
using EvraroWeb;
using EvraroWebCode.Archive;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System.Net.Http.Headers;

namespace CalroTra
{
    /// <summary>
    /// The fields sqlwhere, orderby, sortField, sortOrder, pagesize, pageindex, result, ds and
    /// dictionary are not declared here, so they come from GridMiniUIListController. The Load
    /// actions assign sqlwhere outright at their start, so any earlier value is discarded there.
    /// getLog, by contrast, builds on whatever sqlwhere already holds.
    /// </summary>
    public class AmsDocument_FileController : WebPage.Page.GridMiniUIListController
    {
        /// <summary>
        /// MergePro sets this to REPEAT_AJ or REPEAT_WJ when rows of the absorbed project clash by
        /// 案卷号 or 文件编号. SaveProInfo reads it afterwards, so it only means something after MergePro
        /// has run on this instance. It stays 0 otherwise.
        /// </summary>
        private int isRepeat = 0;
        /// <summary>
        /// MergePro returns this when the other project has no 案卷, 文件 or 移交单 rows whose 状态 is null,
        /// 待提交 or 驳回. SaveProInfo counts it as success, the same as a positive count.
        /// </summary>
        private const int EMPTY_PRO = -99;
        /// <summary>
        /// Codes stored in isRepeat. When both kinds clash, MergePro assigns REPEAT_AJ last, so 11
        /// wins over 12.
        /// </summary>
        private const int REPEAT_AJ = 11;
        private const int REPEAT_WJ = 12;
        /// <summary>
        /// Getml_Log and Getml_SeeDel store the lower-cased type query value here. getLog,
        /// getDeleteLog and the row defaults branch on it, and an unrecognised value adds none of
        /// the type-specific filters.
        /// </summary>
        private string type = "";
        private string[] fileatts = new string[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",".jpg",".jpeg",".tif",".bmp",".png",".ofd" };
        /// <summary>
        /// getStateSqlwhere appends ' or 状态 = ...' fragments here while getDeleteLog scans its
        /// filter string. getDeleteLog then drops the leading ' or' and ANDs the rest into
        /// sqlwhere.
        /// </summary>
        private string yjdStateSqlwhere = "";
        #region 前台调用方法
        [HttpPost]
        public string LoadProjectList()
        {
            // Starts from the user's department. Every later fragment begins with ' and', so
            // sqlwhere stays a plain chain of AND conditions.
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
            #region 条件查询
            // defaultwhere is split on '&' and segment 0 is skipped. Each later segment is split
            // on '=' and is used only when its value is not blank and its key is not word. For
            // 'x&zt=1&searchwhere=ab' this adds the 在研-or-null state filter and a LIKE '%ab%' on
            // 项目号 or 项目名称. A value that contains another '=' keeps only the text before it.
            string where = F("defaultwhere");
            string[] strWhere = where.Split('&');
            if (strWhere.Length > 1)
            {
                for (int i = 1; i < strWhere.Length; i++)
                {
                    string[] tmp = strWhere[i].Split('=');
                    // zt chooses a state filter: 0 adds nothing, 1 matches 在研 or a null 状态, 2
                    // matches 中止 and 3 matches 完成. searchwhere does a LIKE on 项目号 or 项目名称. Any
                    // other key is used as a column name, but only if IsSafeColumnName accepts it.
                    // Its value is matched with LIKE '%value%' after SqlEscape.
                    if (tmp.Length > 1 && tmp[1].Trim().Length >= 1 && tmp[0] != "word")
                    {
                        if (tmp[0].Trim() == "zt")
                        {//状态
                            if (tmp[1].Trim() == "0")//全部
                                sqlwhere += "";
                            else if (tmp[1].Trim() == "1")//在研
                                sqlwhere += " and (状态 ='在研' or 状态 is null)";
                            else if (tmp[1].Trim() == "2")//中止
                                sqlwhere += " and (状态 ='中止')";
                            else if (tmp[1].Trim() == "3")//完成
                                sqlwhere += " and (状态 ='完成')";
                        }
                        else if (tmp[0].Trim() == "searchwhere")//模糊查询
                            sqlwhere += " and (项目号 like '%" + SqlEscape(tmp[1].Trim()) + "%' or 项目名称 like '%" + SqlEscape(tmp[1].Trim()) + "%')";
                        else if (tmp[1].Trim() != "" && IsSafeColumnName(tmp[0].Trim()))//硬性条件
                            sqlwhere += " and " + tmp[0].Trim() + " like '%" + SqlEscape(tmp[1].Trim()) + "%'";
                    }
                }
            }
            #endregion
            // Fetches one page of AMS_Document_XM in the inherited orderby. An empty page returns
            // the no-record message before any column is registered.
            ds = DBUtility.SQLCommon.GetPageData("AMS_Document_XM", "id", orderby, "*", pagesize, pageindex, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            //列名
            foreach (DataColumn p in ds.Tables[0].Columns)
            {
                // Maps each column to itself in dictionary before write is called. The other list
                // actions repeat this same step.
                dictionary.Add(p.ColumnName, p.ColumnName);
            }
            foreach (DataRow pRow in ds.Tables[0].Rows)
            {
                // An empty 状态 is shown as 在研, matching zt=1, which counts null as 在研. Only the
                // in-memory DataSet changes, not the table.
                pRow.BeginEdit();
                if (pRow["状态"].ToString().Equals(""))
                    pRow["状态"] = "在研";
                pRow.EndEdit();
            }
            return write(false, "");
        }
        [HttpPost]
        public string LoadWJList()//加载材料清单
        {
            string xmguid = Q("xmguid");
            // Besides the department, GetMjWithUserSMDJTemp ANDs in the user's 密级 predicate, so
            // rows above the user's level never reach the page.
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "' and " + GetMjWithUserSMDJTemp();
            #region 条件查询
            string where = F("defaultwhere");
            string[] strWhere = where.Split('&');
            if (strWhere.Length > 1)
            {
                for (int i = 1; i < strWhere.Length; i++)
                {
                    string[] tmp = strWhere[i].Split('=');
                    if (tmp.Length > 1 && tmp[1].Trim().Length >= 1 && tmp[0] != "word")
                    {
                        // isYj codes map to these filters: 1 is files not yet in a bill (待提交 with
                        // no 移交单编号) or 驳回; 4 is 待提交 rows already in a bill; 2 is 移交中; 3 is 已移交 or
                        // 已归档; 5 is 已借阅. Inside each parenthesis AND binds before OR.
                        if (tmp[0].Trim() == "isYj")
                        {//是否移交
                            if (tmp[1].Trim() == "0")//全部
                                sqlwhere += "";
                            else if (tmp[1].Trim() == "1")//未移交
                                sqlwhere += " and (状态 ='待提交' and 移交单编号 is null or 状态='驳回')";
                            else if (tmp[1].Trim() == "2")//移交中
                                sqlwhere += " and (状态 ='移交中')";
                            else if (tmp[1].Trim() == "3")//完成
                                sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                            else if (tmp[1].Trim() == "4")//已加入移交单未提交
                                sqlwhere += " and (状态 ='待提交' and 移交单编号 is not null)";
                            else if (tmp[1].Trim() == "5")//已借阅
                                sqlwhere += " and (状态 ='已借阅')";
                        }
                        else if (tmp[0].Trim() == "searchwhere")//模糊查询
                            sqlwhere += " and (文件编号 like '%" + SqlEscape(tmp[1].Trim()) + "%' or 文件名称 like '%" + SqlEscape(tmp[1].Trim()) + "%')";
                        else if (tmp[1].Trim() != "" && IsSafeColumnName(tmp[0].Trim()))//硬性条件
                            sqlwhere += " and " + tmp[0].Trim() + " like '%" + SqlEscape(tmp[1].Trim()) + "%'";
                    }
                }
            }
            #endregion
            // The project filter is appended after the user's conditions, so it applies whatever
            // defaultwhere held.
            sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
            // Before listing, every AMS_Document_WJ row with a null SerNum gets its ID copied into
            // SerNum, in all projects and not just this one.
            DBUtility.SQLCommon.DataSetSQL("update AMS_Document_WJ set SerNum=ID where SerNum is null ");
            ds = DBUtility.SQLCommon.GetPageData("AMS_Document_WJ", "id", orderby, "*", pagesize, pageindex, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            //列名
            foreach (DataColumn p in ds.Tables[0].Columns)
            {
                dictionary.Add(p.ColumnName, p.ColumnName);
            }
            foreach (DataRow pRow in ds.Tables[0].Rows)
            {
                pRow.BeginEdit();
                // Empty 页数 shows as 0 and empty 状态 as 待提交. This matches the null-means-待提交 rule
                // used by DelWJ and the transfer checks.
                if (pRow["页数"].ToString().Equals(""))
                    pRow["页数"] = "0";
                if (pRow["状态"].ToString().Equals(""))
                    pRow["状态"] = "待提交";
                pRow.EndEdit();
            }
            return write(false, "");
        }

        [HttpPost]
        public string LoadYJDList()//加载移交单列表
        {
            sqlwhere = " and 二级部门代码='" + um.二级部门代码 + "'";
            string xmguid = Q("xmguid");
            sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
            string dtj = Q("dtj");
            string jjz = Q("jjz");
            string ywc = Q("ywc");
            string bohui = Q("bohui");
            // The four flags dtj, jjz, ywc and bohui are ORed together. When none is 'true', no
            // state filter is added and bills in every state are listed.
            if (dtj == "true" || jjz == "true" || ywc == "true" || bohui == "true")
            {
                string tempSqlwhere = "";
                if (dtj == "true")
                    tempSqlwhere += " or 状态 is  null  or 状态 = '待提交'";
                if (jjz == "true")
                    tempSqlwhere += " or 状态 = '移交中'";
                if (ywc == "true")
                    tempSqlwhere += " or 状态 = '已移交' or 状态='已归档'";
                if (bohui == "true")
                    tempSqlwhere += " or 状态 = '驳回'";
                // Cuts everything up to and including the first 'or'. With dtj and bohui set, ' or
                // 状态 is  null  or 状态 = '待提交' or 状态 = '驳回'' becomes ' 状态 is  null  or 状态 = '待提交' or
                // 状态 = '驳回''. The result is then wrapped as ' and (...)'.
                tempSqlwhere = tempSqlwhere.Substring(tempSqlwhere.IndexOf("or") + 2);
                sqlwhere += " and (" + tempSqlwhere + ")";
            }
            // A non-empty yjdbh narrows the list to one bill number, on top of the project filter.
            string yjdbh = Q("yjdbh");
            if (yjdbh != "")
                sqlwhere += " and 移交单编号='" + SqlEscape(yjdbh) + "'";
            ds = DBUtility.SQLCommon.GetPageData("AMS_Document_YJ", "id", orderby, "*", pagesize, pageindex, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            //列名
            foreach (DataColumn p in ds.Tables[0].Columns)
            {
                dictionary.Add(p.ColumnName, p.ColumnName);
            }
            foreach (DataRow pRow in ds.Tables[0].Rows)
            {
                pRow.BeginEdit();
                if (pRow["状态"].ToString().Equals(""))
                    pRow["状态"] = "待提交";
                pRow.EndEdit();
            }
            return write(false, "");
        }

        [HttpPost]
        public string LoadYJDWJ()//加载移交单清单
        {
            string yjdbh = Q("yjdbh");
            string xmguid = Q("xmguid");
            string yjdzt = Q("yjdzt");
            // Only loose files are listed: ISNULL(AJGUID,'')='' drops files that belong to a 案卷.
            sqlwhere = " and xmguid = '" + SqlEscape(xmguid) + "' and ISNULL(AJGUID,'')=''  and 二级部门代码='" + um.二级部门代码 + "'";
            if (!string.IsNullOrEmpty(yjdbh))
                sqlwhere += " and 移交单编号 = '" + SqlEscape(yjdbh) + "'";
            string tablename = "AMS_Document_WJ";
            // Bills in 已移交 or 已归档 are read from AMS_Document_Received_WJ, the table SubmitYJD
            // copies a bill's files into. Any other yjdzt, including empty, reads the working
            // AMS_Document_WJ rows.
            if (yjdzt == "已移交" || yjdzt == "已归档")
                tablename = "AMS_Document_Received_WJ";
            ds = DBUtility.SQLCommon.GetPageData(tablename, "id", orderby, "*", pagesize, pageindex, sqlwhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            //列名
            foreach (DataColumn p in ds.Tables[0].Columns)
            {
                dictionary.Add(p.ColumnName, p.ColumnName);
            }
            foreach (DataRow pRow in ds.Tables[0].Rows)
            {
                pRow.BeginEdit();
                if (pRow["页数"].ToString().Equals(""))
                    pRow["页数"] = "0";
                if (pRow["状态"].ToString().Equals(""))
                    pRow["状态"] = "待提交";
                pRow.EndEdit();
            }
            return write(false, "");
        }

        [HttpPost]
        public string LoadAddWJToYJDWJ()//加载添加到移交单中的文件
        {
            string xmguid = Q("xmguid");
            string yjdbh = Q("yjdbh");
            // Candidates are files in no bill whose 状态 is null or 待提交, or any 驳回 file even if it
            // still carries an old 移交单编号. The outer parentheses keep that OR separate from the
            // department and project ANDs.
            string tempSqlWhere = " and (移交单编号 is  null   and (状态 is null or 状态 = '待提交') or 状态 = '驳回') and 二级部门代码='" + um.二级部门代码 + "' and xmguid = '" + SqlEscape(xmguid) + "'";
            #region 条件查询
            string where = F("defaultwhere");
            string[] strWhere = where.Split('&');
            if (strWhere.Length > 1)
            {
                for (int i = 1; i < strWhere.Length; i++)
                {
                    string[] tmp = strWhere[i].Split('=');
                    if (tmp.Length > 1 && tmp[1].Trim().Length >= 1 && tmp[0] != "word")
                    {
                        // Here every key, searchwhere included, is treated as a column name and
                        // checked with IsSafeColumnName.
                        if (tmp[1].Trim() != "" && IsSafeColumnName(tmp[0].Trim()))//硬性条件
                            tempSqlWhere += " and " + tmp[0] + " like '%" + SqlEscape(tmp[1]) + "%'";
                    }
                }
            }
            #endregion
            // The client's sort is used only when sortField and sortOrder are both set and pass
            // the column and asc/desc checks. Otherwise the newest 创建时间 comes first.
            if (!string.IsNullOrEmpty(sortOrder) && !string.IsNullOrEmpty(sortField) && IsSafeColumnName(sortField) && IsSafeSortOrder(sortOrder))
                orderby = " order by " + sortField + " " + sortOrder;
            else
                orderby = " order by 创建时间 desc";
            ds = DBUtility.SQLCommon.GetPageData("AMS_Document_WJ", "id", orderby, "*", pagesize, pageindex, tempSqlWhere, ref result);
            if (dbIsNull(ds))
            {
                return msg(false, "没有记录!");
            }
            //列名
            foreach (DataColumn p in ds.Tables[0].Columns)
            {
                dictionary.Add(p.ColumnName, p.ColumnName);
            }
            foreach (DataRow pRow in ds.Tables[0].Rows)
            {
                pRow.BeginEdit();
                if (pRow["页数"].ToString().Equals(""))
                    pRow["页数"] = "0";
                if (pRow["状态"].ToString().Equals(""))
                    pRow["状态"] = "待提交";
                pRow.EndEdit();
            }
            return write(false, "");
        }
        #endregion 
        #region 方法
        [HttpPost]
        public string LoadCombobox()
        {
            // The user's allowed 密级 values, consulted only when sx is MJ.
            List<string> docs = GetMjListWithUserSMDJTemp();
            string ztm = Q("sx").ToUpper();
            // sx is upper-cased and used as the key into DefaultCshuxing. When no entry comes
            // back, arrList stays null and the reply carries data as null.
            cShuXing shuxing = SystemCodeInfo.DefaultCshuxing[ztm];
            ArrayList arrList = null;
            if (shuxing != null)
            {
                arrList = new ArrayList();
                List<cJieDian> jds = shuxing.JieDians;
                foreach (cJieDian jd in jds)
                {
                    // && binds tighter than ||, so this reads (MJ and allowed) or not MJ. For MJ
                    // only the levels in docs are offered; for any other code every node is.
                    if (ztm.ToUpper() == "MJ" && docs.Contains(jd.Doc) || ztm.ToUpper() != "MJ")
                    {
                        // Each entry is a Hashtable with one 名称 key holding the node's Doc text.
                        Hashtable ht = new Hashtable();
                        ht["名称"] = jd.Doc;
                        arrList.Add(ht);
                    }
                }
            }
            Hashtable hJson = new Hashtable();
            hJson["data"] = arrList;
            return Test.JSON.Encode(hJson);
        }
        //获取当前单位类型
        [HttpPost]
        public string GetStaticInfo()
        {
            // Returns the current user's department, 二级部门名称 and user name as a JSON object.
            Hashtable ht = new Hashtable();
            ht["um_department"] = um.Department;
            ht["um_erDepartment"] = um.二级部门名称;
            ht["um_userName"] = um.UserName;

            return Test.JSON.Encode(ht);
        }
        //删除前检查-检查
        [HttpPost]
        public string BeforeDelPro()//删除项目前的检查工作
        {
            string xmguid = Q("xmguid");


            // A project may be deleted only when no AMS_Document_WJ row carries its guid. The
            // message quotes 项目号 from the first such row. Only AMS_Document_WJ is consulted.
            string sql = "select * from AMS_Document_WJ where xmguid = '" + SqlEscape(xmguid) + "'";
            DataSet dsWJ = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (dbIsNotNull(dsWJ) && dsWJ.Tables[0].Rows.Count > 0)
            {
                return msg(false, "请先删除项目【" + dsWJ.Tables[0].Rows[0]["项目号"] + "】下的文件信息！");
            }
            return msg(true, "");
        }
        //删除前检查-检查
        [HttpPost]
        public string BeforeDelWJ()//删除文件前的检查
        {
            string id = F("ids");
            string ajguid = F("ajguid");
            // The comma list in ids becomes a quoted IN list after quote doubling: '3,5' turns
            // into in('3','5'). A non-empty ajguid also restricts the rows to one volume.
            string tempID = SqlEscape(id).Replace(",", "','");
            string sql = "select * from AMS_Document_WJ where id in('" + tempID + "')";
            if (ajguid != "")
                sql += " and ajguid = '" + SqlEscape(ajguid) + "'";
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds))
            {
                return msg(false, "数据有误,请刷新后重试!");
            }
            // Rows are checked in turn, and the first failing row decides the reply. A row fails
            // if it has attachments on disk, belongs to a bill, or has a 状态 other than 待提交 or
            // empty.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string wjbh = dr["文件编号"].ToString();
                string wjid = dr["ID"].ToString();
                string state = dr["状态"].ToString();
                string yjdbh = dr["移交单编号"].ToString();
                // The attachment folder is rebuilt from 文件编号 and ID the same way the Electronics
                // actions build it. Any file in it, including in subfolders other than the skipped
                // TIF ones, blocks deletion.
                string rootpath = DBUtility.GetSetting.ReplacePath(GetPdfFileSavePath("ERJIWJ", wjbh, wjid));
                DataSet childds = GetFiles(rootpath, wjbh, wjid);
                if (childds != null && childds.Tables[0].Rows.Count > 0)
                {
                    return msg(false, "文件编号【" + wjbh + "】下已存在文件,不允许删除！");
                }
                if (yjdbh.Trim() != "")
                {
                    return msg(false, "文件编号【" + wjbh + "】在移交单【" + yjdbh + "】中，不允许删除！");
                }
                if (state != "待提交" && state != "")
                {
                    return msg(false, "文件编号【" + wjbh + "】的状态为【" + state + "】，不允许删除！");
                }
            }
            return msg(true, "");
        }
        //删除前检查-检查
        [HttpPost]
        public string BeforeDelYJD()//删除移交单前的检查
        {
            string id = F("id");
            string xmguid = F("xmguid");
            // The bill is looked up by ID, and also by project when xmguid is given. A bill can be
            // deleted only when its 状态 is empty or 待提交 and no file in the same project carries its
            // 移交单编号.
            string sql = "select * from AMS_Document_YJ where ID = '" + SqlEscape(id) + "'";
            if (xmguid != "")
                sql += " and xmguid = '" + SqlEscape(xmguid) + "'";
            DataSet dsYJ = DBUtility.SQLCommon.DataSetSQL(sql);
            if (dbIsNull(dsYJ))
            {
                return msg(false, "数据有误,请刷新后重试!");
            }
            else
            {
                // Only the first returned row is inspected, so ID is treated as identifying one
                // bill.
                string yjdbh = dsYJ.Tables[0].Rows[0]["移交单编号"].ToString();
                string state = dsYJ.Tables[0].Rows[0]["状态"].ToString();
                string xmh = dsYJ.Tables[0].Rows[0]["项目号"].ToString();
                string rowguid = dsYJ.Tables[0].Rows[0]["guid"].ToString();
                if (!state.Equals("") && state != "待提交")
                {
                    return msg(false, "移交单状态为【" + state + "】,不允许删除");
                }
                else
                {
                    string tempSql = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlEscape(yjdbh) + "' and xmguid='" + SqlEscape(xmguid) + "'";
                    DataSet dsWJ = DBUtility.SQLCommon.ExecDataSetSQLScript(tempSql);
                    if (dsWJ != null && dsWJ.Tables[0].Rows.Count > 0)
                    {
                        return msg(false, "移交单下已经添加了文件,不允许删除");
                    }
                }
                return msg(true, "");
            }
        }

        [HttpPost]
        public string DelPro()//删除项目
        {
            string Id = Q("xmid");
            // The row is read first so its 项目号, 阶段 and guid can be logged after it is gone. Child
            // rows are checked by BeforeDelPro, not here.
            DataSet ds = DBUtility.SQLCommon.GetDataInfo("AMS_Document_XM", "ID", Id, " ID");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "数据错误");
            }
            DataRow dr = ds.Tables[0].Rows[0];
            string tempSql = "delete from AMS_Document_XM where ID = '" + SqlEscape(Id) + "'";
            // count is the number of deleted rows. Zero is logged as a failure with the same
            // project details.
            int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
            if (count > 0)
            {
                base.InsertLog(um, IP, "档案二级-文件登记与移交-删除项目", "删除成功,项目号:[" + dr["项目号"]?.ToString() + "],阶段:[" + dr["阶段"]?.ToString() + "]", dr["guid"].ToString());
                return msg(true, "");
            }
            else
            {
                base.InsertLog(um, IP, "档案二级-文件登记与移交-删除项目", "删除失败,项目号:[" + dr["项目号"]?.ToString() + "],阶段:[" + dr["阶段"]?.ToString() + "]", dr["guid"].ToString());
                return msg(false, "Error");
            }
        }

        [HttpPost]
        public string DelWJ()//删除文件
        {
            string id = F("ids");
            string tempid = SqlEscape(id).Replace(",", "','");
            // Applies the delete rules in SQL: only rows with no 移交单编号 and a 状态 of 待提交 or null are
            // selected. ids that fail these rules are left out without a message.
            string tempsql = "select * from AMS_Document_WJ where id in('" + tempid + "') and 移交单编号 is  null  and (状态='待提交' or 状态 is null)";
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(tempsql);
            if (dbIsNull(ds))
            {
                return msg(false, "数据有误,请刷新后重试!");
            }
            // The delete reuses the select's exact WHERE by swapping 'select *' for 'delete', so
            // both statements address the same rows. Every selected row is then logged as success
            // or failure according to the total count.
            string tempSql = tempsql.Replace("select *", "delete");
            int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
            if (count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    base.InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", "删除成功,文件编号:[" + dr["文件编号"]?.ToString() + "],文件名称:[" + dr["文件名称"]?.ToString() + "]", dr["guid"].ToString());
                }
                return msg(true, "");
            }
            else
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    base.InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", "删除失败,文件编号:[" + dr["文件编号"]?.ToString() + "],文件名称:[" + dr["文件名称"]?.ToString() + "]", dr["guid"].ToString());
                }
                return msg(false, "删除失败,请刷新后重试!");
            }
        }

        [HttpPost]
        public string DelYJD()//删除移交单
        {
            string id = F("id");
            string xmguid = F("xmguid");
            // The select and the delete carry the same state and project conditions, so a bill
            // past 待提交 is neither read nor removed.
            string sql = "select * from AMS_Document_YJ where ID = '" + SqlEscape(id) + "' and (状态='待提交' or 状态 is null) ";
            if (xmguid != "")
                sql += " and xmguid = '" + SqlEscape(xmguid) + "'";
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds))
            {
                return msg(false, "数据有误,请刷新后重试!");
            }
            // The bill's number, project and guid are captured before the delete so the log can
            // name them.
            string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
            string yjd_xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
            string yjd_rowguid = ds.Tables[0].Rows[0]["guid"].ToString();
            string tempSql = "delete from AMS_Document_YJ where ID = '" + SqlEscape(id) + "' and (状态='待提交' or 状态 is null) ";
            if (xmguid != "")
                tempSql += " and xmguid = '" + SqlEscape(xmguid) + "'";
            int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
            if (count > 0)
            {
                base.InsertLog(um, IP, "档案二级-文件移交-删除移交单", "删除成功,移交单编号:[" + yjdbh + "],项目号:[" + yjd_xmh + "]", yjd_rowguid);
                return msg(true, "OK");
            }
            else
            {
                base.InsertLog(um, IP, "档案二级-文件移交-删除移交单", "删除失败,移交单编号:[" + yjdbh + "],项目号:[" + yjd_xmh + "]", yjd_rowguid);
                return msg(false, "删除失败");
            }
        }

        [HttpPost]
        public string AddBarcodeFileToTransfer()//添加条码文件到移交单中
        {
            string yjdbh = F("yjdbh");
            // yjdbh arrives URL-encoded and is decoded once. tm and xmguid are used as posted.
            yjdbh = EvraroWeb.Server.UrlDecode(yjdbh);//解码
            string tm = F("tm");
            string xmguid = F("xmguid");
            string sql = "select * from AMS_Document_WJ where 条码 = '" + SqlEscape(tm) + "'";
            DataSet ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (dbIsNull(ds))
            {
                return msg(false, "未找到条码为 " + tm + " 的文件信息");
            }
            // The barcode must match exactly one file across all projects. No match was answered
            // above; two or more give the duplicate message.
            if (ds.Tables[0].Rows.Count == 1)
            {
                string tempXmguid = ds.Tables[0].Rows[0]["xmguid"].ToString();
                string tempYjdBh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                string tempYjdState = ds.Tables[0].Rows[0]["状态"].ToString();
                string tempWJBH = ds.Tables[0].Rows[0]["文件编号"].ToString();
                string tempWJTITLE = ds.Tables[0].Rows[0]["文件名称"].ToString();
                string tempXMH = ds.Tables[0].Rows[0]["项目号"].ToString();
                string tempRowguid = ds.Tables[0].Rows[0]["guid"].ToString();
                if (tempXmguid != xmguid)
                {
                    return msg(false, "条码为 " + tm + " 的文件不属于当前项目");
                }
                // A file already in a bill can be re-added only when its 状态 is 驳回, in which case
                // it is moved to this bill.
                if (tempYjdState != "驳回" && !string.IsNullOrEmpty(tempYjdBh))
                {
                    return msg(false, "条码为 " + tm + " 的文件已经被添加到移交单【" + tempYjdBh + "】中");
                }
                else
                {
                    // Joining a bill detaches the file from its volume by clearing AJguid and 案卷号.
                    // It also resets 状态 to 待提交 and stamps the current time and session user. The
                    // WHERE repeats the project condition checked above.
                    string updateSql = "update AMS_Document_WJ set AJguid='',案卷号='',移交单编号 = '" + SqlEscape(yjdbh) + "',移交时间='" + (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "',移交人='" + SessionUserName + "',状态='待提交',添加类型='直接添加' where xmguid='" + SqlEscape(xmguid) + "' and 条码 = '" + SqlEscape(tm) + "'";
                    int count = DBUtility.SQLCommon.ExecuteSQL(updateSql);
                    if (count > 0)
                    {
                        base.InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加成功,文件编号:[" + tempWJBH + "],文件名称:[" + tempWJTITLE + "],移交单编号:[" + yjdbh + "],项目号:[" + tempXMH + "]", tempRowguid);
                        return msg(true, "");
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加失败,文件编号:[" + tempWJBH + "],文件名称:[" + tempWJTITLE + "],移交单编号:[" + yjdbh + "],项目号:[" + tempXMH + "]", tempRowguid);
                        return msg(false, "添加失败...");
                    }
                }
            }
            else
            {
                return msg(false, "条码 " + tm + " 重复");
            }
        }

        [HttpPost]
        public string BackYJD()//撤回移交单
        {
            string id = F("id");
            string rq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sqlYJ = "select * from AMS_Document_YJ where ID = '" + SqlEscape(id) + "'";
            DataSet dsYJ = DBUtility.SQLCommon.ExecDataSetSQLScript(sqlYJ);
            if (dbIsNull(dsYJ))
            {
                return msg(false, "参数错误");
            }
            else
            {
                string yjdbh = dsYJ.Tables[0].Rows[0]["移交单编号"].ToString();
                string xmguid = dsYJ.Tables[0].Rows[0]["xmguid"].ToString();
                string state = dsYJ.Tables[0].Rows[0]["状态"].ToString();
                string yjd_xmh = dsYJ.Tables[0].Rows[0]["项目号"].ToString();
                string yjd_rowguid = dsYJ.Tables[0].Rows[0]["guid"].ToString();
                // An empty 状态 counts as 待提交, so only a bill that is explicitly 移交中 can be
                // recalled.
                if (string.IsNullOrEmpty(state)) state = "待提交";
                if (state != "移交中")
                {
                    return msg(false, "移交单状态为【" + state + "】,只有移交中的移交单才能撤回");
                }
                else
                {
                    //检查移交单下文件的状态
                    string sqlWJ = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlEscape(yjdbh) + "' and xmguid='" + SqlEscape(xmguid) + "'";
                    DataSet dsWJ = DBUtility.SQLCommon.DataSetSQL(sqlWJ);
                    if (dbIsNull(dsWJ))
                    {
                        return msg(false, "移交单下没有添加文件,不允许提交");
                    }
                    // Any file already 已移交 or 已归档 blocks the whole recall. An empty file state
                    // counts as 待提交.
                    foreach (DataRow dr in dsWJ.Tables[0].Rows)
                    {
                        string temp = dr["状态"].ToString();
                        if (string.IsNullOrEmpty(temp))
                            temp = "待提交";
                        if (temp == "已移交" || temp == "已归档")
                        {
                            return msg(false, "文件【" + dr["文件编号"].ToString() + "】状态为【" + temp + "】,不允许撤回");
                        }
                    }
                    // The bill row is reset first. Only if that changes a row are its files set
                    // back to 待提交 and their 移交中 copies deleted from AMS_Document_Received_WJ,
                    // undoing what SubmitYJD added.
                    string tempSql = "update AMS_Document_YJ set 状态 = '待提交',移交人= null ,移交时间 = null where ID = '" + SqlEscape(id) + "'";
                    int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
                    if (count > 0)
                    {
                        string tempSqlWJ = "update AMS_Document_WJ set 状态 = '待提交',移交人= null ,移交时间 = null where xmguid = '" + SqlEscape(xmguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
                        int countWJ = DBUtility.SQLCommon.ExecuteSQL(tempSqlWJ);
                        //更新文件表
                        DBUtility.SQLCommon.DelDataInfoS("AMS_Document_Received_WJ", "and", new string[] { "xmguid", "移交单编号", "状态" }, new string[] { xmguid, yjdbh, "移交中" });
                        base.InsertLog(um, IP, "档案二级-文件移交-撤回移交单", "撤回成功,移交单编号:[" + yjdbh + "],项目号:[" + yjd_xmh + "]", yjd_rowguid);
                        return msg(true, "");
                    }
                    else
                    {
                        return msg(false, "撤回失败");
                    }
                }
            }
        }

        [HttpPost]
        public string SubmitYJD()//提交移交单
        {
            string rq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string id = F("id");
            string sql = "select * from AMS_Document_YJ where ID = '" + SqlEscape(id) + "'";
            DataSet ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (dbIsNull(ds))
            {
                return msg(false, "参数错误");
            }
            else
            {
                string yjdbh = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                string state = ds.Tables[0].Rows[0]["状态"].ToString();
                string yjd_xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string yjd_rowguid = ds.Tables[0].Rows[0]["guid"].ToString();
                // Submission is allowed from an empty state, 待提交 or 驳回. A bill that is 移交中 or
                // further along is refused.
                if (state != "" && state != "待提交" && state != "驳回")
                {
                    return msg(false, "移交单状态为【" + state + "】,不允许再次提交");
                }
                else
                {
                    //检查待移交文件是否为0
                    string sqlWJ = "select * from AMS_Document_WJ where 移交单编号 = '" + SqlEscape(yjdbh) + "' and 二级部门代码='" + um.二级部门代码 + "'";
                    // The bill's files are found by bill number within the user's department, not
                    // by project. A bill with no files is refused.
                    DataSet dsWJ = DBUtility.SQLCommon.DataSetSQL(sqlWJ);
                    if (dbIsNull(dsWJ))
                    {
                        return msg(false, "移交单下没有添加文件,不允许提交");
                    }
                    // Each file row is edited in memory to 移交中 with the submitter and time, and
                    // earlier 驳回 details are cleared. UpdateDataInfo then writes the DataSet back,
                    // keyed on ID.
                    foreach (DataRow dr in dsWJ.Tables[0].Rows)
                    {
                        dr.BeginEdit();
                        dr["状态"] = "移交中";
                        dr["移交人"] = um.UserName;
                        dr["移交时间"] = rq;
                        dr["驳回时间"] = DBNull.Value;
                        dr["驳回人"] = DBNull.Value;
                        dr["驳回原因"] = DBNull.Value;
                        dr.EndEdit();
                    }
                    DBUtility.SQLCommon.UpdateDataInfo(dsWJ, "AMS_Document_WJ", "ID");
                    // The bill row is updated after its files. If this update changes nothing, the
                    // files are already stored as 移交中 and no copy is made.
                    string tempSql = "update AMS_Document_YJ set 状态 = '移交中',移交人='" + um.UserName + "',移交时间 = '" + rq + "' where ID = '" + SqlEscape(id) + "'";
                    int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
                    // On success, the same edited rows, now carrying 移交中, are inserted into
                    // AMS_Document_Received_WJ. BackYJD deletes them by 移交单编号 and that state.
                    // LoadYJDWJ reads them once the bill is 已移交 or 已归档.
                    if (count > 0)
                    {
                        //更新文件表
                        DBUtility.SQLCommon.AddDataBaseInfo("AMS_Document_Received_WJ", dsWJ.Tables[0], "", "");
                        base.InsertLog(um, IP, "档案二级-文件移交-提交移交单", "提交成功,移交单编号:[" + yjdbh + "],项目号:[" + yjd_xmh + "]", yjd_rowguid);
                        return msg(true, "");
                    }
                    else
                    {
                        return msg(false, "提交失败");
                    }
                }
            }
        }

        [HttpPost]
        public string RemoveYJDWJ()//移交单中的文件移除
        {
            // guidList is a comma list of file guids turned into a quoted IN list, limited to the
            // user's department.
            string rowguids = F("guidList");
            if (rowguids != "")
                rowguids = SqlEscape(rowguids).Replace(",", "','");
            string sql = "select * from AMS_Document_WJ where guid in ('" + rowguids + "') and 二级部门代码='" + um.二级部门代码 + "'";
            DataSet ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (dbIsNull(ds))
            {
                return msg(false, "未找到文件信息");
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string yjdbh = dr["移交单编号"].ToString();
                string wjbm = dr["文件编号"].ToString();
                string wjmc = dr["文件名称"].ToString();
                string xmh = dr["项目号"].ToString();
                string wjguid = dr["guid"].ToString();
                string wjState = dr["状态"].ToString();
                // A file in 已提交, 提交中, 移交中 or 已移交 stops the loop with an error. Files earlier in
                // the list have already been detached by then.
                if (wjState == "已提交" || wjState == "提交中" || wjState == "移交中" || wjState == "已移交")
                {
                    return msg(false, "文件已经提交,不能移除");
                }
                // Detaching clears the bill number, transfer time, submitter and 添加类型, and sets 状态
                // back to 待提交.
                string tempSql = "update AMS_Document_WJ set 移交单编号 = null,移交时间=null,移交人=null,状态='待提交',添加类型=null where guid = '" + SqlEscape(wjguid) + "' ";
                int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
                if (count > 0)
                {
                    base.InsertLog(um, IP, "档案二级-文件移交-移除文件", "移除成功,文件编号:[" + wjbm + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                }
                else
                {
                    base.InsertLog(um, IP, "档案二级-文件移交-移除文件", "移除失败,文件编号:[" + wjbm + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", wjguid);
                    return msg(false, "移出失败");
                }
            }
            return msg(true, "");
        }

        [HttpPost]
        public string CreateYJD()//创建一个移交单
        {
            string xmguid = F("xmguid");
            // The new bill takes its 项目号 and department names from the project row, not from the
            // user.
            string sql = "select * from AMS_Document_XM where guid = '" + SqlEscape(xmguid) + "'";
            DataSet ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                string xmh = ds.Tables[0].Rows[0]["项目号"].ToString();
                string ejbmmc = ds.Tables[0].Rows[0]["二级部门名称"].ToString();
                string ejbmdm = ds.Tables[0].Rows[0]["二级部门代码"].ToString();
                string tempGuid = System.Guid.NewGuid().ToString();
                // The bill number comes from IWorkFlow.Sernum for this project. An empty reply
                // falls back to the current time as bare digits in yyyyMMddHHmmss order.
                string docno = IWorkFlow.Sernum.Get("{'类型':'档案二级移交单','项目号':'" + xmh + "'}", um);
                if (docno == "") docno = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace("-", "").Replace(":", "").Replace(" ", "");
                Dictionary<string, string> dics = new Dictionary<string, string>();

                int serNum = 0;
                // 序号 is the integer after the last '-' of the number, so 'X-0007' gives 7. The
                // digits-only fallback is parsed whole, and a 14-digit value exceeds int.MaxValue,
                // so TryParse leaves serNum at 0.
                int.TryParse(docno.Split('-')[docno.Split('-').Length - 1], out serNum);
                dics.Add("guid", tempGuid);
                dics.Add("xmguid", xmguid);
                dics.Add("移交单编号", docno);
                dics.Add("项目号", xmh);
                dics.Add("文件数", "0");
                dics.Add("案卷数", "0");
                dics.Add("序号", serNum.ToString());
                dics.Add("创建人", SessionUserName);
                dics.Add("二级部门名称", ejbmmc);
                dics.Add("二级部门代码", ejbmdm);
                dics.Add("状态", "待提交");
                // The bill starts with 文件数 and 案卷数 at 0 and 状态 待提交. CountNumber_YJD recomputes the
                // counts later.
                long count = DBUtility.SQLCommon.AddDataInfo(dics.Keys.ToArray(), dics.Values.ToArray(), "AMS_Document_YJ", "ID", "");
                if (count > 0)
                {
                    //更新检索码
                    string jcm = "YJD" + DBUtility.SQLCommon.GetCaptionValue("AMS_Document_YJ", "移交单编号", docno, "ID");
                    // The value GetCaptionValue returns for this 移交单编号 is prefixed with YJD and
                    // stored as 条码 on the rows carrying that number.
                    int value = DBUtility.SQLCommon.UpdateDataInfo(new string[] { "条码" }, new string[] { jcm }, "AMS_Document_YJ", "移交单编号", docno);
                    base.InsertLog(um, IP, "档案二级-文件移交-创建移交单", "创建成功,移交单编号:[" + docno + "],项目号:[" + xmh + "]", tempGuid);
                    return msg(true, "");
                }
                else
                {
                    base.InsertLog(um, IP, "档案二级-文件移交-创建移交单", "创建失败,移交单编号:[" + docno + "],项目号:[" + xmh + "]", tempGuid);
                    return msg(false, "添加失败");
                }
            }
            else
            {
                return msg(false, "未找到项目信息");
            }
        }
        
        [HttpPost]
        public string CheckTM()//验证条码是否有重复或没有添加过
        {
            // type picks the table: aj reads AMS_Document_AJ, while wj or ajwj read
            // AMS_Document_WJ; anything else is rejected. This local hides the type field.
            string type = F("type");//文件类型(AJ、WJ、AJWJ)
            string tm = F("tm");//条码
            string xmguid = F("xmguid");
            tm = EvraroWeb.Server.UrlDecode(tm);
            string tableName;
            if (type.ToLower() == "aj")
            {
                tableName = "AMS_Document_AJ";
            }
            else if (type.ToLower() == "wj" || type.ToLower() == "ajwj")
            {
                tableName = "AMS_Document_WJ";
            }
            else
            {
                return msg(false, "参数错误");
            }
            // The row is joined to its project to get 项目负责人 for the error text. A barcode with no
            // row counts as unused and returns success.
            string sql = "select tba.*,tbb.项目负责人 from " + tableName + " as tba, AMS_Document_XM as tbb where tba.条码 = '" + SqlEscape(tm) + "' and tbb.guid=tba.xmguid";
            ds = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(true, "");
            }
            else
            {
                // Only the first row's department is compared. If it matches, all rows are
                // returned with an added currentUserDpt column. If not, the reply names the
                // project's owner and number.
                if (ds.Tables[0].Rows[0]["二级部门代码"].ToString() == um.二级部门代码)
                {
                    ds.Tables[0].Columns.Add("currentUserDpt");
                    foreach (DataColumn p in ds.Tables[0].Columns)
                    {
                        dictionary.Add(p.ToString(), p.ToString());
                    }
                    foreach (DataRow pRow in ds.Tables[0].Rows)
                    {
                        pRow["currentUserDpt"] = um.Department;
                    }

                    return write(false, "");
                }
                else
                {
                    return msg(false, "操作失败，条码【" + tm + "】 属于用户【" + ds.Tables[0].Rows[0]["项目负责人"] + "】负责，编号为【" + ds.Tables[0].Rows[0]["项目号"] + "】的项目");
                }
            }
        }
        [HttpPost]
        public string AddWJToYJD()//移交单中文件加入
        {
            string xmguid = F("xmguid");
            string yjdbh = F("yjdbh");
            // lx defaults to 直接添加 and is stored in 添加类型.
            string lx = F("lx") == "" ? "直接添加" : F("lx");
            string id = F("idList");
            if (id != "")
                id = SqlEscape(id).Replace(",", "','");
            // Only files in the user's department whose 状态 is null, 待提交 or 驳回 are fetched. ids in
            // any other state are dropped without a message.
            string sqlWj = "select * from AMS_Document_WJ where ID in ('" + id + "') and (状态 is null or 状态='待提交' or 状态='驳回') and 二级部门代码='" + um.二级部门代码 + "'";
            DataSet dsWj = DBUtility.SQLCommon.ExecDataSetSQLScript(sqlWj);
            if (dbIsNull(dsWj))
            {
                return msg(false, "未找到文件信息");
            }
            else
            {
                // Files are checked and updated one by one. The loop stops on a project mismatch,
                // on a non-驳回 file already in a bill, or on an update that changes no row. Files
                // updated before that point stay in the bill.
                foreach (DataRow dr in dsWj.Tables[0].Rows)
                {
                    string xmguid_t = dr["xmguid"].ToString();
                    string yjdbh_t = dr["移交单编号"].ToString();
                    string state = dr["状态"].ToString();
                    string wjbh = dr["文件编号"].ToString();
                    string wjmc = dr["文件名称"].ToString();
                    string xmh = dr["项目号"].ToString();
                    string rowguid = dr["guid"].ToString();
                    string wjid = dr["id"].ToString();
                    //验证项目
                    if (xmguid_t != xmguid)
                    {
                        return msg(false, "该文件不属于当前项目");
                    }
                    if (state != "驳回" && !string.IsNullOrEmpty(yjdbh_t))
                    {
                        return msg(false, "该文件已经被添加到移交单【" + yjdbh_t + "】中");
                    }
                    // The same attach update as AddBarcodeFileToTransfer, but keyed on ID and
                    // department and recording the user's UserName rather than SessionUserName.
                    string tempSql = "update AMS_Document_WJ set AJguid='',案卷号='',移交单编号 = '" + SqlEscape(yjdbh) + "',移交时间='" + (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "',移交人='" + um.UserName + "',状态='待提交',添加类型='" + SqlEscape(lx) + "' where ID = '" + SqlEscape(wjid) + "' and 二级部门代码='" + um.二级部门代码 + "'";
                    int count = DBUtility.SQLCommon.ExecuteSQL(tempSql);
                    if (count > 0)
                    {
                        base.InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加成功,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", rowguid);
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件移交-直接添加文件", "添加失败,文件编号:[" + wjbh + "],文件名称:[" + wjmc + "],移交单编号:[" + yjdbh + "],项目号:[" + xmh + "]", rowguid);
                        return msg(false, "添加失败");
                    }
                }
                return msg(true, "");
            }
        }

        [HttpPost]
        public string SaveProInfo()//保存项目信息
        {
            string id = Q("xmid");
            string data = F("data");
            Dictionary<string, string> dics = new Dictionary<string, string>();
            // data is form-encoded text, split on '&' and then on '='. A pair with two or more '='
            // is skipped, and a bare key gets an empty value. Keys and values are URL-decoded. A
            // key that appears twice makes Dictionary.Add throw.
            string[] que = data.Split('&');//1.拆分
            foreach (string qx in que)
            {
                string[] raw = qx.Split('=');
                if (raw.Length > 2)
                {//内容里面有=不拆分
                    continue;
                }
                else if (raw.Length < 2)
                {
                    dics.Add(Server.UrlDecode(raw[0]), "");
                }
                else
                {
                    dics.Add(Server.UrlDecode(raw[0]), Server.UrlDecode(raw[1]));
                }
            }
            // Only known short keys are mapped to columns. 项目负责人 and both department fields always
            // come from the current user, so every save overwrites them with the saver's values.
            Dictionary<string, string> tempDics = new Dictionary<string, string>();
            if (dics.ContainsKey("xmh")) tempDics.Add("项目号", dics["xmh"]);
            if (dics.ContainsKey("xmmc")) tempDics.Add("项目名称", dics["xmmc"]);
            if (dics.ContainsKey("jd")) tempDics.Add("阶段", dics["jd"]);
            if (dics.ContainsKey("zt")) tempDics.Add("状态", dics["zt"]);
            if (dics.ContainsKey("xmkssj")) tempDics.Add("项目开始时间", dics["xmkssj"]);
            if (dics.ContainsKey("xmjssj")) tempDics.Add("项目结束时间", dics["xmjssj"]);
            if (dics.ContainsKey("bz")) tempDics.Add("备注", dics["bz"]);
            tempDics.Add("项目负责人", um.UserName);
            #region 管理员所在单位
            string erDepartmentName = um.二级部门名称;
            string erDepartmentDaiMa = um.二级部门代码;
            tempDics.Add("二级部门名称", erDepartmentName);
            tempDics.Add("二级部门代码", erDepartmentDaiMa);
            #endregion
            // type=merge folds another project with the same 项目号 and 阶段 into this one. dics must
            // then contain guid, xmh, jd and xmmc, or the indexers throw.
            string type = F("type");
            if (type.ToLower() == "merge")
            {
                // MergePro returns 0 when no other project matches, EMPTY_PRO when the other has
                // no editable rows, or else the editable row count. It also sets isRepeat, so
                // isRepeat is read only after this call.
                int value = MergePro(dics["guid"], dics["xmh"], dics["jd"], um.二级部门代码);
                tempDics.Add("修改时间", (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                //修改成合并后的项目信息
                if (isRepeat == 0)
                    DBUtility.SQLCommon.UpdateDataInfo(tempDics.Keys.ToArray(), tempDics.Values.ToArray(), "AMS_Document_XM", "ID", id);
                // Success means EMPTY_PRO or a positive count. With no clash, the row was updated
                // above and the number and name are pushed to the editable children. With a clash,
                // the row is left as it was and the reply names the kind of duplicate that stayed
                // behind.
                if (value == EMPTY_PRO || value > 0)
                {
                    base.InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "合并成功,项目号:[" + dics["xmh"] + "],项目名称:[" + dics["xmmc"] + "],阶段:[" + dics["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", dics["guid"]);
                    if (isRepeat == 0)
                    {
                        modifyAllProInfo(dics["guid"], dics["xmh"], dics["xmmc"]);
                        return "OK";
                    }
                    else if (isRepeat == REPEAT_AJ)
                    {
                        return "两个项目下存在相同的 案卷号,相同的案卷暂未处理";
                    }
                    else if (isRepeat == REPEAT_WJ)
                    {
                        return "两个项目下存在相同的 文件编号,相同的文件暂未处理";
                    }
                }
                else
                {
                    base.InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "合并失败,项目号:[" + dics["xmh"] + "],项目名称:[" + dics["xmmc"] + "],阶段:[" + dics["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", dics["guid"]);
                    return "合并项目失败";
                }
                return "";
            }
            // Projects are unique by 项目号 plus 阶段 within the department. An edit excludes its own
            // guid from the count.
            long count = 0;
            if (string.IsNullOrEmpty(id))
                count = DBUtility.SQLCommon.GetRecordCount("AMS_Document_XM", " 项目号='" + SqlEscape(dics["xmh"]) + "' and 阶段='" + SqlEscape(dics["jd"]) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            else
                count = DBUtility.SQLCommon.GetRecordCount("AMS_Document_XM", " guid!='" + SqlEscape(dics["guid"]) + "' and 项目号='" + SqlEscape(dics["xmh"]) + "' and 阶段='" + SqlEscape(dics["jd"]) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            // A duplicate on create is refused. On edit the action returns the literal Merge
            // instead of saving; the merge path runs only when type=merge is posted.
            if (count >= 1)
            {
                if (string.IsNullOrEmpty(id))
                    return "该项目已存在,请修改 项目号 或 阶段!";
                else
                    return "Merge";
            }
            else
            {
                if (string.IsNullOrEmpty(id))
                {//new
                    // A new project gets a fresh GUID and the session user as 创建人.
                    string rowGuid = Guid.NewGuid().ToString();
                    tempDics.Add("GUID", rowGuid);
                    tempDics.Add("创建人", SessionUserName);
                    long value = DBUtility.SQLCommon.AddDataInfo(tempDics.Keys.ToArray(), tempDics.Values.ToArray(), "AMS_Document_XM", "ID", "");
                    if (value > 0)
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-新增项目", "添加成功,项目号:[" + dics["xmh"] + "],阶段:[" + dics["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", rowGuid);
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-新增项目", "添加失败,项目号:[" + dics["xmh"] + "],阶段:[" + dics["jd"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", rowGuid);
                        return "添加失败";
                    }
                    return "OK";
                }
                else
                {//update
                    tempDics.Add("修改时间", (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataSet ds = DBUtility.SQLCommon.GetDataInfo("AMS_Document_XM", "ID", id, " ID");
                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        return "数据错误";
                    }
                    string modifyInfo = "";
                    DataRow dr = ds.Tables[0].Rows[0];
                    // Builds a change note for each mapped column whose stored text differs from
                    // the new value, for example ',阶段:[A]改为[B] '. Each key must exist as a column
                    // of AMS_Document_XM.
                    foreach (string key in tempDics.Keys)
                    {
                        if (dr[key].ToString() != tempDics[key])
                            modifyInfo += "," + key + ":[" + dr[key] + "]改为[" + tempDics[key] + "] ";
                    }
                    // After a successful update, modifyAllProInfo copies 项目号 and 项目名称 onto the
                    // project's editable 案卷, 文件 and 移交单 rows. The reply is OK even when the update
                    // fails; only the log text differs.
                    long value = DBUtility.SQLCommon.UpdateDataInfo(tempDics.Keys.ToArray(), tempDics.Values.ToArray(), "AMS_Document_XM", "ID", id);
                    if (value > 0)
                    {
                        modifyAllProInfo(dics["guid"], dics["xmh"], dics["xmmc"]);
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-修改项目", "修改成功" + modifyInfo, dr["guid"].ToString());
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-修改项目", "修改失败" + modifyInfo, dr["guid"].ToString());
                    }
                    return "OK";
                }
            }
        }

        [HttpPost]
        public string SaveWJInfo()//保存文件信息
        {
            // xmid is compared with the project guid, and ajid with the volume guid; neither is an
            // ID.
            string wjid = F("wjid");
            string ajid = F("ajid");
            string xmid = F("xmid");
            string data = F("data");
            Dictionary<string, string> dics = new Dictionary<string, string>();
            // Parsed with the same rules as SaveProInfo's data, including the skip of pairs with
            // an extra '='.
            string[] que = data.Split('&');//1.拆分
            foreach (string qx in que)
            {
                string[] raw = qx.Split('=');
                if (raw.Length > 2)
                {//内容里面有=不拆分
                    continue;
                }
                else if (raw.Length < 2)
                {
                    dics.Add(Server.UrlDecode(raw[0]), "");
                }
                else
                {
                    dics.Add(Server.UrlDecode(raw[0]), Server.UrlDecode(raw[1]));
                }
            }
            //检查项目信息
            string sql = "select * from AMS_Document_XM where guid = '" + SqlEscape(xmid) + "'";
            DataSet dsPro = DBUtility.SQLCommon.ExecDataSetSQLScript(sql);
            // The project must exist. Its 项目号, 项目名称 and department are copied onto the file below
            // and override anything posted.
            if (dsPro == null || dsPro.Tables[0].Rows.Count == 0)
            {
                return msg(false, "参数错误,未找到项目信息");
            }
            //检查文件编号是否重复
            long countWJ = 0;
            // 文件编号 must be unique within the project and department. An edit excludes its own id.
            if (string.IsNullOrEmpty(wjid))
                countWJ = DBUtility.SQLCommon.GetRecordCount("AMS_Document_WJ", " 文件编号='" + SqlEscape(dics["wjbh"]) + "' and xmguid='" + SqlEscape(xmid) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            else
                countWJ = DBUtility.SQLCommon.GetRecordCount("AMS_Document_WJ", " id!='" + SqlEscape(wjid) + "' and 文件编号 = '" + SqlEscape(dics["wjbh"]) + "' and xmguid='" + SqlEscape(xmid) + "' and 二级部门代码 = '" + um.二级部门代码 + "'");
            if (countWJ >= 1)
            {
                return msg(false, "该文件编号已存在,请修改 文件编号!");
            }
            else
            {
                DataRow drAJ = null;
                if (!string.IsNullOrEmpty(ajid))
                {
                    string sqlAJ = "select * from AMS_Document_AJ where guid = '" + SqlEscape(ajid) + "'";
                    DataSet dsAJ = DBUtility.SQLCommon.ExecDataSetSQLScript(sqlAJ);
                    if (dsAJ == null || dsAJ.Tables[0].Rows.Count == 0)
                    {
                        return msg(false, "参数错误,未找到案卷信息");
                    }
                    drAJ = dsAJ.Tables[0].Rows[0];
                }
                DataRow drPro = dsPro.Tables[0].Rows[0];
                Dictionary<string, string> tempDics = new Dictionary<string, string>();
                if (dics.ContainsKey("wjbh")) tempDics.Add("文件编号", dics["wjbh"]);
                if (dics.ContainsKey("wjmc")) tempDics.Add("文件名称", dics["wjmc"]);
                if (dics.ContainsKey("zrz")) tempDics.Add("责任者", dics["zrz"]);
                if (dics.ContainsKey("gdbm")) tempDics.Add("归档部门", dics["gdbm"]);
                if (dics.ContainsKey("mj")) tempDics.Add("密级", dics["mj"]);
                if (dics.ContainsKey("bgqx")) tempDics.Add("保管期限", dics["bgqx"]);
                if (dics.ContainsKey("ys")) tempDics.Add("页数", dics["ys"]);
                if (dics.ContainsKey("nd")) tempDics.Add("年度", dics["nd"]);
                if (dics.ContainsKey("gdr")) tempDics.Add("归档人", dics["gdr"]);
                if (dics.ContainsKey("tm")) tempDics.Add("条码", dics["tm"]);
                if (dics.ContainsKey("yajh")) tempDics.Add("案卷号", dics["yajh"]);
                if (dics.ContainsKey("bz")) tempDics.Add("备注", dics["bz"]);

                tempDics.Add("二级部门名称", drPro["二级部门名称"].ToString());
                tempDics.Add("二级部门代码", drPro["二级部门代码"].ToString());
                tempDics.Add("项目号", drPro["项目号"].ToString());
                tempDics.Add("项目名称", drPro["项目名称"].ToString());
                // When a volume is given, its 案卷号 replaces any posted yajh, and its 案卷名称 is stored
                // as 案卷标题.
                if (!string.IsNullOrEmpty(ajid))
                {
                    tempDics["案卷号"] = drAJ["案卷号"].ToString();
                    tempDics.Add("案卷标题", drAJ["案卷名称"].ToString());
                }
                if (string.IsNullOrEmpty(wjid))
                {
                    string rowGuid = Guid.NewGuid().ToString();
                    tempDics.Add("GUID", rowGuid);
                    tempDics.Add("xmguid", xmid);
                    tempDics.Add("ajguid", ajid);
                    tempDics.Add("创建人", SessionUserName);
                    // The insert returns the new ID, which UpdateSerNum then receives, so the 流水号
                    // starts equal to the ID. LoadWJList backfills SerNum from ID the same way.
                    long value = DBUtility.SQLCommon.AddDataInfo(tempDics.Keys.ToArray(), tempDics.Values.ToArray(), "AMS_Document_WJ", "ID", "");
                    if (value > 0)
                    {
                        // The follow-up update sets 状态 to 待提交 on every row in the table whose 状态
                        // is null, not only the new one.
                        DBUtility.SQLCommon.UpdateSerNum("AMS_Document_WJ", value.ToString(), int.Parse(value.ToString()));//流水号
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", "添加成功,文件编号:[" + dics["wjbh"] + "],文件名称:[" + dics["wjmc"] + "],密级:[" + dics["mj"] + "]", rowGuid);

                        //更新状态
                        int count = DBUtility.SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='待提交' where 状态 is null");
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", "添加失败,文件编号:[" + dics["wjbh"] + "],文件名称:[" + dics["wjmc"] + "],密级:[" + dics["mj"] + "]", rowGuid);
                        return msg(false, "添加失败");
                    }
                    return msg(true, "");
                }
                else
                {//修改文件
                    // Edits use the same diff-and-log flow as SaveProInfo. xmguid, ajguid and 创建人
                    // are not written on update, and the reply is success even if nothing changed.
                    tempDics.Add("修改时间", (DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    DataSet ds = DBUtility.SQLCommon.GetDataInfo("AMS_Document_WJ", "ID", wjid, " ID");
                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        return msg(false, "数据错误");
                    }
                    string modifyInfo = "";
                    DataRow dr = ds.Tables[0].Rows[0];
                    foreach (string key in tempDics.Keys)
                    {
                        if (dr[key].ToString() != tempDics[key])
                            modifyInfo += "," + key + ":[" + dr[key] + "]改为[" + tempDics[key] + "] ";
                    }
                    long value = DBUtility.SQLCommon.UpdateDataInfo(tempDics.Keys.ToArray(), tempDics.Values.ToArray(), "AMS_Document_WJ", "ID", wjid);
                    if (value > 0)
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", "修改成功" + modifyInfo, dr["guid"].ToString());
                    }
                    else
                    {
                        base.InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", "修改失败" + modifyInfo, dr["guid"].ToString());
                    }
                    return msg(true, "");
                }
            }
        }

        [HttpPost]
        public string CountNumber_YJD()//统计移交单文件数和案卷数
        {
            string XMguid = F("XMguid");
            // With type YJD, only each editable bill is recounted. Any other value first refreshes
            // the volume totals inside those bills and then recounts. Either way, the reply
            // carries the summed affected-row count.
            string type = F("type");//统计方式（点击移交单列表或添加文件至移交单时统计为YJD,否则为添加文件时统计）
            long re = 0;
            if (type.ToUpper() == "YJD")
            {
                re = countYJDNumbers(XMguid);
            }
            else
            {
                re = updateYJDCounts(XMguid);
            }
            return msg(true, re.ToString());
        }
        [HttpPost]
        public string Getinfo_Log()
        {
            string qrystr = Q("guid");
            string type = Q("type");
            if (qrystr == "")
            {
                return msg(false, "加载查询设计器失败");
            }
            App_Code.WorkFlowQuery queryarr = SystemCodeInfo.getWorkFlowQuery(qrystr);
            if (queryarr == null || queryarr.DisPlayField == null || queryarr.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }
            // Builds the grid description. A fixed 序号 column is put in front of the query's column
            // text, a trailing comma is trimmed, and the whole is wrapped in brackets, giving
            // '[{...序号...},col1,col2]'.
            string colname = "{header:'序号',field:'default_xh',width:30,align:'center'},";
            colname += queryarr.Colname;
            colname = colname.TrimEnd(',');
            colname = "[" + colname + "]";
            // The page size from getPageSize for this path is echoed into the reply. The data url
            // points back to Getml_Log with the same type and guid.
            int pagesize = base.getPageSize(this.Request.Path, 0);
            string openTab = "false";

            string strbt = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            // The reply is assembled as text, not serialised, and type and guid are inserted into
            // the url verbatim.
            return "{success:true,btinfo:{" + strbt + "},sys:{openTab:" + openTab + "},info:{url:'/AmsDocument_File/Getml_Log?type=" + type + "&guid=" + qrystr + "',pagesize:" + pagesize + ",colname:" + colname + "}}";
        }
        [HttpPost]
        public string Getinfo_SeeDel()
        {
            string qrystr = Q("guid");
            string type = Q("type");
            if (qrystr == "")
            {
                return msg(false, "加载查询设计器失败");
            }
            App_Code.WorkFlowQuery queryarr = SystemCodeInfo.getWorkFlowQuery(qrystr);
            if (queryarr == null || queryarr.DisPlayField == null || queryarr.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }
            // Same layout as Getinfo_Log, but the data url targets Getml_SeeDel.
            string colname = "{header:'序号',field:'default_xh',width:30,align:'center'},";
            colname += queryarr.Colname;
            colname = colname.TrimEnd(',');
            colname = "[" + colname + "]";
            int pagesize = base.getPageSize(this.Request.Path, 0);
            string openTab = "false";
            string strbt = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            return "{success:true,btinfo:{" + strbt + "},sys:{openTab:" + openTab + "},info:{url:'/AmsDocument_File/Getml_SeeDel?type=" + type + "&guid=" + qrystr + "',pagesize:" + pagesize + ",colname:" + colname + "}}";
        }
        [HttpPost]
        public string Getml_Log()
        {
            // An m_ prefix is stripped first, so m_创建时间 becomes 创建时间. A sort that fails the
            // checks, or is empty, falls back to guid desc. An empty sortOrder passes
            // IsSafeSortOrder and yields 'order by X ' with the database's default direction.
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                if (IsSafeColumnName(sortField) && IsSafeSortOrder(sortOrder))
                    orderby = " order by " + sortField + " " + sortOrder;
                else
                    orderby = " order by guid desc";
            }
            else
                orderby = " order by guid desc";
            // type is stored in the field so getLog can branch on it. An unknown value runs no
            // query, and write is still called.
            type = Q("type").ToLower();
            // Seven types map to four tables: pro to XM; aj and yjdaj to AJ; yjd to YJ; prowj,
            // ajwj and yjdwj to WJ. getLog adds the per-type filters.
            switch (type)
            {
                case "pro":
                    getLog_Pro();
                    break;
                case "prowj":
                    getLog_ProWJ();
                    break;
                case "aj":
                    getLog_AJ();
                    break;
                case "ajwj":
                    getLog_AJWJ();
                    break;
                case "yjd":
                    getLog_YJD();
                    break;
                case "yjdaj":
                    getLog_YJDAJ();
                    break;
                case "yjdwj":
                    getLog_YJDWJ();
                    break;
            }
            return write(false, "");
        }
        [HttpPost]
        public string Getml_SeeDel()
        {
            if (sortField != "")
            {
                if (sortField.StartsWith("m_"))
                {
                    sortField = sortField.Substring(2);
                }
                if (IsSafeColumnName(sortField) && IsSafeSortOrder(sortOrder))
                    orderby = " order by " + sortField + " " + sortOrder;
                else
                    orderby = " order by guid desc";
            }
            else
                orderby = " order by guid desc";
            // Unlike Getml_Log, the xmguid, ajguid and yjdbh filters are read here and passed in
            // as arguments.
            type = Q("type").ToLower();
            string xmguid = F("xmguid");
            string ajguid = F("ajguid");
            string yjdbh = F("yjdbh");
            getDeleteLog(yjdbh, xmguid, ajguid);
            return write(false, "");
        }
        #region 删除
        [HttpPost]
        public string GetElectronicsInfo()
        {
            try
            {
                // Menu entries are collected as JSON text with trailing commas, which are trimmed
                // before output.
                string menu = "{ \"id\": \"menu_reload\", \"text\": \"刷新\", \"img\":\"reload.png\"},";
                string guid = Q("guid");
                if (guid == "")
                {
                    return msg(false, "错误的参数");
                }
                string sql = "select * from AMS_Document_WJ where guid='" + SqlEscape(guid) + "'";
                DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "错误的数据");
                }
                string state = ds.Tables[0].Rows[0]["状态"].ToString();
                // isgo becomes true for files in 已移交, 移交中 or 已归档. For those, the download and
                // delete columns are left out.
                if (state == "已移交" || state == "移交中" || state == "已归档")
                {
                    state = "true";
                }
                else
                {
                    state = "false";
                }
                menu += " { \"id\": \"menu_add\", \"text\": \"浏览\", \"img\": \"add.gif\"},";
                string stColname = "";
                string uploadws = "[]";
                stColname += "{header:'序号',field:'default_xh',width:30},";
                if (state == "false")
                {
                    stColname += "{header:'下载',field:'default_down',width:30},";
                    stColname += "{header:'删除',field:'default_del',width:40},";
                }
                stColname += "{header:'文件名',field:'filename',width:230},{header:'类型',field:'类型',width:100},{header:'大小',field:'filelength',width:60},{header:'状态',field:'status',width:60},";
                uploadws = "";
                stColname = "[" + stColname.TrimEnd(',') + "]";
                uploadws = "[" + uploadws.TrimEnd(',') + "]";
                menu = menu.TrimEnd(',');
                // limitType defaults to .pdf. When a WJLX code set exists, it is rebuilt from the
                // nodes as lower-cased '*' plus Doc joined by ';'. Nodes .PDF and .DOC would give
                // '*.pdf;*.doc'.
                string fileatt = ".pdf";
                cShuXing shuxing = null;
                shuxing = SystemCodeInfo.DefaultCshuxing["WJLX"];
                if (shuxing != null)
                {
                    fileatt = "";
                    foreach (cJieDian jd in shuxing.JieDians)
                    {
                        fileatt += "*" + jd.Doc.ToLower() + ";";
                    }
                    fileatt = fileatt.TrimEnd(';');
                }
                // The grid url calls GetElectronicsML with the same guid. Its column fields match
                // the names GetElectronicsML maps its table columns to.
                string strJSON = "{\"success\":true,isgo:" + state + ",\"limitType\":\"" + fileatt + "\",\"menuslist\":[" + menu + "],\"info\":{\"url\":\"/AmsDocument_File/GetElectronicsML?iguid=" + guid + "\",\"pagesize\":\"20\",\"colname\":" + stColname + ",\"showword\":" + uploadws + "}}";
                App_Code.WebParam.AddJson(strJSON, um, Request, Response);
                return strJSON;
            }
            catch (Exception err) //处理前端展示
            {
                App_Code.WebParam.AddJson(err.ToString(), um, Request, Response);
                return msg(false, "网页异常");
            }
        }

        [HttpPost]
        public string GetElectronicsML()
        {
            try
            {
                string guid = Q("iguid");
                if (guid == "")
                {
                    return msg(false, "错误的参数");
                }
                // The file is looked up by guid, within the user's department passed as a
                // SqlParameter, and within the user's 密级. A miss returns 错误的数据.
                string sql = "select * from AMS_Document_WJ where guid='" + SqlEscape(guid) + "' and 二级部门代码=@二级部门代码 and " + GetMjWithUserSMDJTemp();
                ds = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@二级部门代码", um.二级部门代码));
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "错误的数据");
                }
                string wjbh = ds.Tables[0].Rows[0]["文件编号"].ToString();
                string wjid = ds.Tables[0].Rows[0]["ID"].ToString();
                string state = ds.Tables[0].Rows[0]["状态"].ToString();
                if (state == "已移交" || state == "移交中" || state == "已归档")
                {
                    state = "true";
                }
                else
                {
                    state = "false";
                }
                #region 文件列表
                // The attachment folder is derived the same way as in BeforeDelWJ and
                // DelElectronicsFile. A missing folder, or one with no files, returns 没有文件.
                string updir = GetPdfFileSavePath("ERJIWJ", wjbh, wjid);
                updir = DBUtility.GetSetting.ReplacePath(updir);
                DataSet datas = GetFiles(updir, wjbh, wjid);
                if (datas == null || datas.Tables.Count == 0 || datas.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "没有文件");
                }

                ds = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("文件名");
                dt.Columns.Add("文件长度");
                dt.Columns.Add("路径");
                dt.Columns.Add("下载");
                dt.Columns.Add("类型");
                dt.Columns.Add("删除");
                dt.Columns.Add("dalx");
                dt.Columns.Add("jn_id");
                dt.Columns.Add("状态");

                try
                {
                    // Paging happens in memory: row i is kept when (pageindex-1)*pagesize <= i <
                    // pageindex*pagesize. With pageindex 2 and pagesize 20, rows 20 to 39 are
                    // kept.
                    for (int i = 0; i < datas.Tables[0].Rows.Count; i++)
                    {
                        if (i >= (pageindex - 1) * pagesize && i < (pageindex * pagesize))
                        {
                            DataRow dr = dt.NewRow();
                            dr.BeginEdit();
                            dr["文件名"] = datas.Tables[0].Rows[i]["文件名"];
                            dr["文件长度"] = datas.Tables[0].Rows[i]["文件长度"];
                            dr["dalx"] = "ERJIWJ";
                            dr["jn_id"] = datas.Tables[0].Rows[i]["jn_id"];
                            dr["路径"] = EvraroWeb.Server.UrlEncode(datas.Tables[0].Rows[i]["路径"]?.ToString() ?? "");
                            dr["类型"] = datas.Tables[0].Rows[i]["类型"];
                            dr["状态"] = "-";

                            // The file name is URL-encoded twice inside the javascript links. A
                            // delete link is produced only when the file's state is not one of the
                            // three locked ones.
                            dr["下载"] = "<a  href=javascript:DownOrView('" + guid + "','" + EvraroWeb.Server.UrlEncode(EvraroWeb.Server.UrlEncode(dr["文件名"].ToString())) + "')><img  align='absmiddle'  border='0'  src='/images/download.gif' style='cursor:pointer;'    alt='下载'  title='下载'/>下载</a>";
                            if (state == "false")
                            {
                                dr["删除"] = "<a  href=javascript:Del('" + guid + "','" + EvraroWeb.Server.UrlEncode(EvraroWeb.Server.UrlEncode(dr["文件名"].ToString())) + "')><img  align='absmiddle'  border='0'  src='/miniui/miniui/themes/icons/remove.gif' style='cursor:pointer;'    alt='删除'  title='删除'/>删除</a>";
                            }
                            else
                            {
                                dr["删除"] = "";
                            }
                            dr.EndEdit();
                            dt.Rows.Add(dr);
                        }
                    }
                }
                catch (Exception err)
                {
                    new Error("", err.ToString());
                    return msg(false, err.ToString());
                }
                ds.Tables.Add(dt);
                // Maps the table's columns to the field names used by the grid columns from
                // GetElectronicsInfo: filename, filelength, default_down, default_del and status.
                // It also maps fullname, default_da and default_id.
                dictionary.Add("文件名", "filename");
                dictionary.Add("路径", "fullname");
                dictionary.Add("dalx", "default_da");
                dictionary.Add("jn_id", "default_id");
                dictionary.Add("文件长度", "filelength");
                dictionary.Add("下载", "default_down");
                dictionary.Add("删除", "default_del");
                dictionary.Add("类型", "类型");
                dictionary.Add("状态", "status");
                return write(false, "");
                #endregion
            }
            catch (Exception err)//处理前端展示
            {
                App_Code.WebParam.AddJson(err.ToString(), um, Request, Response);
                return msg(false, "网页异常");
            }
        }
        [HttpPost]
        public string DelElectronicsFile()
        {
            try
            {
                string guid = Q("guid");
                string filename = Q("filename");
                filename = EvraroWeb.Server.UrlDecode(filename);
                // filename is URL-decoded once and reduced to its last path component by
                // Path.GetFileName, so only a bare name is joined to the folder.
                filename = Path.GetFileName(filename);
                if (guid == "")
                {
                    return msg(false, "异常操作");
                }
                string sql = "select * from AMS_Document_WJ where guid='" + SqlEscape(guid) + "' and 二级部门代码=@二级部门代码 and " + GetMjWithUserSMDJTemp();
                DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@二级部门代码", um.二级部门代码));
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "错误的数据");
                }
                string wjbh = ds.Tables[0].Rows[0]["文件编号"].ToString();
                string wjid = ds.Tables[0].Rows[0]["ID"].ToString();
                string updir = GetPdfFileSavePath("ERJIWJ", wjbh, wjid);
                updir = DBUtility.GetSetting.ReplacePath(updir);
                // updir ends with a separator, so GetDirectoryName returns the file's own folder.
                // The name then lands directly inside it: '...\234\F-01\' becomes
                // '...\234\F-01\name.pdf'.
                string pathn = System.IO.Path.GetDirectoryName(updir) + "\\" + filename;
                pathn = DBUtility.GetSetting.ReplacePath(pathn);
                bool isDown = false;
                FileInfo fi = new FileInfo(pathn);
                if (!System.IO.File.Exists(fi.FullName))
                {
                    new Error("", "没有这个文件:" + fi.FullName);
                    return msg(false, "文件不存在");
                }
                try
                {
                    // The deletion is logged before Delete runs, so a failed delete still leaves a
                    // log entry. The inner catch reports such a failure as 网页异常.
                    base.InsertLog(um, IP, "二级管理", "删除了文件GUID为【" + guid + "】，路径为:【" + fi.FullName + "】的文件", "");
                    fi.Delete();
                    if (fi.Exists)
                    {
                        return msg(false, "删除文件失败");
                    }
                    return msg(true, "");
                }
                catch (Exception err)
                {
                    new Error("fi.Name=" + fi.Name + "\r\nfilepath=" + pathn + "\r\nb_DownLoad=" + isDown + "\r\n", err.ToString());
                    return msg(false, "网页异常");
                }
            }
            catch (Exception err)//处理前端展示
            {
                App_Code.WebParam.AddJson(err.ToString(), um, Request, Response);
                return msg(false, "网页异常");
            }
        }
        [HttpGet]
        public IActionResult DownloadElectronicsFile()
        {
            try
            {
                string guid = Q("guid");
                string filename = Q("filename");
                filename = EvraroWeb.Server.UrlDecode(filename);
                filename = Path.GetFileName(filename);
                if (guid == "")
                {
                    return Json(msg(false, "异常操作"));
                }
                string sql = "select * from AMS_Document_WJ where guid='" + SqlEscape(guid) + "' and 二级部门代码=@二级部门代码 and " + GetMjWithUserSMDJTemp();
                DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql, new SqlParameter("@二级部门代码", um.二级部门代码));
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return Json(msg(false, "错误的数据"));
                }
                string wjbh = ds.Tables[0].Rows[0]["文件编号"].ToString();
                string wjid = ds.Tables[0].Rows[0]["ID"].ToString();
                string updir = GetPdfFileSavePath("ERJIWJ", wjbh, wjid);
                updir = DBUtility.GetSetting.ReplacePath(updir);
                // Same folder and bare-name rules as DelElectronicsFile, but joined with
                // Path.DirectorySeparatorChar rather than a literal backslash.
                string pathn = Path.GetDirectoryName(updir) + Path.DirectorySeparatorChar + filename;
                bool isDown = false;
                string deStr = "";
                FileInfo fi = new FileInfo(pathn);
                if (!System.IO.File.Exists(fi.FullName))
                {
                    new Error("", "没有这个文件:" + fi.FullName);
                    return Json(msg(false, "文件不存在"));
                }
                try
                {
                    byte[] accessory_by; //定义一个二进制数组
                    string filen = fi.Name;
                    string filepath = fi.FullName;
                    // The file is decrypted into memory by C_EncryptFile, built from
                    // SystemCodeInfo.SystemProjectNo. deStr empty, or the text 文件未加密, counts as
                    // success; any other text aborts with 文件解密失败.
                    FileToCE.C_EncryptFile c_e = new FileToCE.C_EncryptFile(SystemCodeInfo.SystemProjectNo, 52428800);
                    accessory_by = c_e.DecyptoFileToByte(fi.FullName, ref deStr);
                    if (deStr != "" && deStr != "文件未加密")
                    {
                        new Error("解密文件失败:" + fi.FullName, deStr);
                        return Json(msg(false, "文件解密失败"));
                    }
                    if (!fi.Exists)
                    {
                        new Error("解密文件失败:" + fi.FullName, deStr);
                        return Json(msg(false, "文件解密失败!"));
                    }
                    base.InsertLog(um, IP, "二级管理", "下载了文件GUID为【" + guid + "】，路径为:【" + filepath + "】的文件", "");
                    // The download is logged before the bytes go out as application/octet-stream
                    // under the on-disk file name.
                    return File(accessory_by, "application/octet-stream", fi.Name);
                }
                catch (Exception err)
                {
                    new Error("fi.Name=" + fi.Name + "\r\nfilepath=" + pathn + "\r\nb_DownLoad=" + isDown + "\r\n", err.ToString());
                    return Json(msg(false, "下载失败:" + err.Message));
                }
            }
            catch (Exception err) //处理前端展示
            {
                App_Code.WebParam.AddJson(err.ToString(), um, Request, Response);
                return Json(msg(false, "网页异常"));
            }
        }
        [HttpPost]
        public string GetAllowFileType()//加载上传文件类型
        {
            // Types come from the DocUserFileType rows for UserID 0, with duplicates removed. The
            // reply is a comma-joined list, or an error when none are configured.
            List<string> list = GetFileTypeList();
            if (list.Count == 0)
            {
                return msg(false, "管理员未设置上传类型,无法上传文件");
            }
            else
            {
                return msg(true, string.Join(",", list.ToArray()));
            }
        }

        #endregion

        #endregion
        #region 用户根据权限查看文件密级
        /// <summary>
        /// Returns a SQL predicate for the user's UserSMJB. 核心 and 重要 see everything (1=1). 一般
        /// excludes any 密级 containing 机密. 非密 sees only rows whose 密级, or nullMj when it is null,
        /// equals 非密. Any other level matches nothing (1=2). Callers AND it into their WHERE.
        /// </summary>
        public string GetMjWithUserSMDJTemp()
        {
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
        /// The list counterpart used by LoadCombobox. It starts from 非密, 内部, 秘密 and 机密 and removes
        /// what the level may not pick. A level outside the four cases matches no branch and keeps
        /// all four.
        /// </summary>
        public List<string> GetMjListWithUserSMDJTemp()
        {
            List<string> list = new List<string>();
            list.Add("非密");
            list.Add("内部");
            list.Add("秘密");
            list.Add("机密");
            switch (um.UserSMJB)
            {
                case "核心":
                case "重要": break;
                case "一般":
                    list.Remove("机密");
                    break;
                case "非密":
                    list.Remove("机密");
                    list.Remove("秘密");
                    list.Remove("内部");
                    break;
            }
            return list;
        }

        //获取文件列表
        public DataSet GetFiles(string StartPath, string wjbh, string id)
        {
            // Returns null when the folder does not exist. Otherwise it returns a one-table
            // DataSet filled recursively by GetAllFiles, which may have no rows.
            if (Directory.Exists(StartPath))
            {
                DataSet myDs = new DataSet();
                DataTable fileTable = new DataTable();
                fileTable.Columns.Add("文件名");
                fileTable.Columns.Add("文件长度");
                fileTable.Columns.Add("路径");
                fileTable.Columns.Add("类型");

                fileTable.Columns.Add("创建时间");
                fileTable.Columns.Add("jn_id");
                GetAllFiles(fileTable, StartPath, wjbh, id);
                myDs.Tables.Add(fileTable);
                return myDs;
            }
            else
                return null;
        }
        public void GetAllFiles(DataTable dt, string path, string wjbh, string id)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();
            // Adds this folder's file count to the inherited result on every call, including the
            // recursive ones. A full listing therefore adds the total number of files found.
            result += files.Length;
            foreach (FileInfo finfo in files)
            {
                DataRow dr = dt.NewRow();
                dr.BeginEdit();
                dr["文件名"] = finfo.Name;
                // Size is whole kilobytes by integer division: 1500 bytes shows as 1KB, and
                // anything under 1024 bytes as 0KB.
                dr["文件长度"] = (finfo.Length / 1024).ToString() + "KB";
                dr["创建时间"] = finfo.CreationTime.ToString();
                // Keeps the path from the last character of path onwards. With path 'C:\d\' and
                // file 'C:\d\x.pdf', this gives '\x.pdf'. In recursive calls path is the
                // subfolder, so the value is relative to that subfolder.
                dr["路径"] = finfo.FullName.Substring(path.Length - 1);
                dr["类型"] = finfo.Extension;
                dr["jn_id"] = id;
                dr.EndEdit();
                dt.Rows.Add(dr);
            }
            DirectoryInfo[] dics = dir.GetDirectories();
            if (dics.Length != 0)
            {
                foreach (DirectoryInfo d in dics)
                {
                    // Subfolders named '<文件编号> TIF' or '<ID> TIF', compared case-insensitively,
                    // are skipped together with their contents. For 文件编号 F-01, a folder 'f-01 tif'
                    // is ignored.
                    if (d.Name.ToUpper() == wjbh.ToUpper() + " TIF")
                    {
                        continue;
                    }
                    else if (d.Name.ToUpper() == id.ToUpper() + " TIF")
                    {
                        continue;
                    }
                    GetAllFiles(dt, d.FullName + Path.DirectorySeparatorChar, wjbh, id);
                }
            }

        }

        public string GetPdfFileSavePath(string dalx, string wjbh, string ID)
        {
            // Any exception on the way, such as a null file number, yields an empty string.
            try
            {
                // RepacleSign first swaps reserved path characters in the file number for
                // full-width ones. When DiskRootType is ID, the ID names the leaf folder instead.
                wjbh = RepacleSign(wjbh);
                string id = ID;
                wjbh = (SystemCodeInfo.DiskRootType == "ID" ? id : wjbh);
                string x = "\\" + wjbh + "\\";//存储至序号目录下
                                              //9位编号
                string deprootid = "000000000" + id.ToString();
                // The ID is left-padded to nine digits and cut into three levels. ID 1234 gives
                // 000001234, then 000\001\234, so the result is
                // DiskRoot\扫描文件\<dalx>\000\001\234\<leaf>\ with a trailing separator. A longer ID
                // keeps only its last nine characters.
                deprootid = deprootid.Substring(deprootid.Length - 9);
                //从大到小存储
                string firstdeprootid = deprootid.Substring(0, 3);
                string seconddeprootid = deprootid.Substring(3, 3);
                string thirddeprootid = deprootid.Substring(6);
                return DBUtility.GetSetting.DiskRoot + "\\扫描文件\\" + dalx + "\\" + firstdeprootid + "\\" + seconddeprootid + "\\" + thirddeprootid + x;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Replaces characters that Windows forbids in file names with full-width lookalikes. A
        /// backslash becomes two full-width backslashes, and a double quote becomes one full-width
        /// backslash.
        /// </summary>
        public string RepacleSign(string sign)
        {
            sign = sign.Replace(@"/", @"／");
            sign = sign.Replace(@"\", @"＼＼");
            sign = sign.Replace(@"*", @"＊");
            sign = sign.Replace(@"?", @"？");
            sign = sign.Replace(@"""", @"＼");
            sign = sign.Replace(@"<", @"＜");
            sign = sign.Replace(@">", @"＞");
            sign = sign.Replace(@"|", @"｜");
            return sign;
        }
        #endregion
        #region SQL安全处理
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, and maps null to
        /// an empty string. No other character changes, and callers add the surrounding quotes
        /// themselves.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Accepts non-empty names made only of letters, digits and underscores.
        /// char.IsLetterOrDigit counts CJK characters as letters, so names like 文件编号 pass, while
        /// spaces, quotes and brackets do not.
        /// </summary>
        private static bool IsSafeColumnName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Null or empty is accepted, which gives an ORDER BY with no direction. Otherwise only asc
        /// or desc pass, ignoring case and surrounding spaces.
        /// </summary>
        private static bool IsSafeSortOrder(string order)
        {
            if (string.IsNullOrEmpty(order))
                return true;
            string lower = order.Trim().ToLower();
            return lower == "asc" || lower == "desc";
        }
        #endregion
        #region 合并项目用到的方法
        /// <summary>
        /// 删除要合并过来的项目包含的原项目中存在的文件卷的数据
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="rowguid"></param>
        /// <returns></returns>
        private string BeforeMergePro_WJ(string guid, string rowguid)
        {
            // Finds files of the other project (rowguid) whose 文件编号 already exists in the target
            // project (guid). It returns ' and id not in('..','..')' to keep them out of the move.
            // No clash returns an empty string, which MergePro also uses as its no-clash signal.
            string sql = " select * from ams_document_wj where xmguid='" + SqlEscape(rowguid) + "' and 文件编号 in(select 文件编号 from ams_document_wj where  xmguid='" + SqlEscape(guid) + "')";
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds)) return "";
            string ids = "";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ids += ",'" + SqlEscape(dr["ID"]?.ToString()) + "'";
            }
            ids = " and id not in(" + ids.Substring(1) + ")";
            return ids;
        }
        private string BeforeMergePro_AJ(string guid, string rowguid)
        {
            // Same as BeforeMergePro_WJ, but matches AMS_Document_AJ rows by 案卷号.
            string sql = " select * from ams_document_aj where xmguid='" + SqlEscape(rowguid) + "' and 案卷号 in(select 案卷号 from ams_document_aj where  xmguid='" + SqlEscape(guid) + "')";
            DataSet ds = DBUtility.SQLCommon.DataSetSQL(sql);
            if (dbIsNull(ds)) return "";
            string ids = "";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                ids += ",'" + SqlEscape(dr["ID"]?.ToString()) + "'";
            }
            ids = " and id not in(" + ids.Substring(1) + ")";
            return ids;
        }
        /// <summary>
        /// 合并项目
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="xmh"></param>
        /// <param name="jd"></param>
        /// <param name="ejbmdm"></param>
        /// <returns></returns>
        private int MergePro(string guid, string xmh, string jd, string ejbmdm)
        {
            // Finds another project with the same 项目号, 阶段 and department. When several match, only
            // the first is merged. None found returns 0 and leaves isRepeat unchanged.
            DataSet ds = DBUtility.SQLCommon.DataSetSQL("select * from AMS_Document_XM where guid!='" + SqlEscape(guid) + "' and 项目号='" + SqlEscape(xmh) + "' and 阶段='" + SqlEscape(jd) + "' and 二级部门代码='" + ejbmdm + "'");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return 0;
            }
            DataRow dr = ds.Tables[0].Rows[0];
            int count = 0;
            // Counts the other project's editable rows (状态 null, 待提交 or 驳回) across AJ, WJ and YJ.
            // Bills are moved without any duplicate check.
            string tempisYJDW = "xmguid='" + SqlEscape(dr["guid"]?.ToString()) + "' and (状态 is null or 状态='待提交' or 状态='驳回')";
            count += DBUtility.SQLCommon.GetRecordCount("AMS_Document_AJ", tempisYJDW);
            count += DBUtility.SQLCommon.GetRecordCount("AMS_Document_WJ", tempisYJDW);
            count += DBUtility.SQLCommon.GetRecordCount("AMS_Document_YJ", tempisYJDW);
            if (count != 0)
            {
                string repeatAJWhere = BeforeMergePro_AJ(guid, dr["guid"].ToString());
                string repeatWJWhere = BeforeMergePro_WJ(guid, dr["guid"].ToString());
                // The moved rows receive the target guid but take 项目名称 and 二级部门名称 from the other
                // project's row. SaveProInfo later runs modifyAllProInfo with the posted values
                // when no clash occurred.
                string sqlAJ = "update AMS_Document_AJ set xmguid='" + SqlEscape(guid) + "',项目名称='" + SqlEscape(dr["项目名称"]?.ToString()) + "',二级部门名称='" + SqlEscape(dr["二级部门名称"]?.ToString()) + "' where xmguid='" + SqlEscape(dr["guid"]?.ToString()) + "' and (状态 is null or 状态='待提交' or 状态='驳回') " + repeatAJWhere;
                string sqlWJ = "update AMS_Document_WJ set xmguid='" + SqlEscape(guid) + "',项目名称='" + SqlEscape(dr["项目名称"]?.ToString()) + "',二级部门名称='" + SqlEscape(dr["二级部门名称"]?.ToString()) + "' where xmguid='" + SqlEscape(dr["guid"]?.ToString()) + "' and (状态 is null or 状态='待提交' or 状态='驳回') " + repeatWJWhere;
                string sqlYJ = "update AMS_Document_YJ set xmguid='" + SqlEscape(guid) + "',项目名称='" + SqlEscape(dr["项目名称"]?.ToString()) + "',二级部门名称='" + SqlEscape(dr["二级部门名称"]?.ToString()) + "' where xmguid='" + SqlEscape(dr["guid"]?.ToString()) + "' and (状态 is null or 状态='待提交' or 状态='驳回') ";
                int value = DBUtility.SQLCommon.ExecuteSQL(sqlAJ);
                value += DBUtility.SQLCommon.ExecuteSQL(sqlWJ);
                value += DBUtility.SQLCommon.ExecuteSQL(sqlYJ);
                if (repeatWJWhere != "") isRepeat = REPEAT_WJ;
                if (repeatAJWhere != "") isRepeat = REPEAT_AJ;
            }
            else
            {
                count = EMPTY_PRO;
            }
            //移交中、已移交的案卷文件还在原项目下时，保留原项目
            if (isRepeat == 0 && dbIsNull(DBUtility.SQLCommon.GetDataInfo("AMS_Document_AJ", "xmguid", dr["guid"].ToString(), ""))
                && dbIsNull(DBUtility.SQLCommon.GetDataInfo("AMS_Document_WJ", "xmguid", dr["guid"].ToString(), "")))
            {
                // The other project row is deleted only when no clash was found and no AJ or WJ
                // row still points to it; 移交中 files left behind, for example, keep it. The 删除原项目
                // log line below is written either way.
                DBUtility.SQLCommon.DelDataInfo("AMS_Document_XM", "id", dr["id"].ToString());
            }
            base.InsertLog(um, IP, "档案二级-文件登记与移交-合并项目", "删除原项目,项目号:[" + dr["项目号"] + "],项目名称:[" + dr["项目名称"] + "],阶段:[" + dr["阶段"] + "],二级部门代码:[" + um.二级部门代码 + "],二级部门名称:[" + um.二级部门名称 + "]", dr["guid"].ToString());
            return count;
        }
        #endregion
        #region 单位文件类型
        private List<string> GetFileTypeList()
        {
            List<string> list = new List<string>();
            // Keeps the first occurrence of each FileType among the DocUserFileType rows for
            // UserID 0. It returns an empty list when there are none.
            DataSet ds = DBUtility.SQLCommon.GetDataInfo("DocUserFileType", "UserID", "0", "ID");
            if (dbIsNull(ds))
                return list;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (!list.Contains(dr["FileType"].ToString()))
                {
                    list.Add(dr["FileType"].ToString());
                }
            }
            return list;
        }
        #endregion

        #region 更新统计项目案卷数 文件数
        /// <summary>
        /// 同步修改项目下未移交的案卷、文件、移交单中的项目信息
        /// </summary>
        /// <param name="xmguid"></param>
        /// <param name="xmh"></param>
        /// <param name="xmmc"></param>
        /// <returns></returns>
        protected int modifyAllProInfo(string xmguid, string xmh, string xmmc)
        {
            // Overwrites 项目号, 项目名称 and the user's department on the project's editable 案卷, 文件 and
            // 移交单 rows only. Submitted or archived rows keep their old values. Returns the summed
            // affected-row count.
            int result = 0;
            string sql1 = "update AMS_Document_AJ set 项目号='" + SqlEscape(xmh) + "',项目名称='" + SqlEscape(xmmc) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlEscape(xmguid) + "' and (状态 is null or 状态='待提交' or 状态='驳回')";
            string sql2 = "update AMS_Document_WJ set 项目号='" + SqlEscape(xmh) + "',项目名称='" + SqlEscape(xmmc) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlEscape(xmguid) + "' and (状态 is null or 状态='待提交' or 状态='驳回')";
            string sql3 = "update AMS_Document_YJ set 项目号='" + SqlEscape(xmh) + "',项目名称='" + SqlEscape(xmmc) + "',二级部门代码='" + um.二级部门代码 + "',二级部门名称='" + um.二级部门名称 + "' where xmguid='" + SqlEscape(xmguid) + "' and (状态 is null or 状态='待提交' or 状态='驳回')";
            result += DBUtility.SQLCommon.ExecuteSQL(sql1);
            result += DBUtility.SQLCommon.ExecuteSQL(sql2);
            result += DBUtility.SQLCommon.ExecuteSQL(sql3);
            return result;
        }

        /// <summary>
        /// 更新统计单位进度的数量统计(案卷数，文件数) 
        /// </summary>
        /// <param name="XMguid"></param>
        /// <returns></returns>
        protected long countYJDNumbers(string XMguid)
        {
            long result = 0;
            // Recounts, through countYJDNumber, each distinct bill number of the project that is
            // still editable.
            string sql = "select distinct(移交单编号) from AMS_Document_YJ where( (状态 is null or 状态='待提交' or 状态='驳回' ) and xmguid='" + SqlEscape(XMguid) + "')";
            DataSet mydataset = DBUtility.SQLCommon.DataSetSQL(sql);
            if (mydataset == null || mydataset.Tables.Count == 0 || mydataset.Tables[0].Rows.Count == 0)
                return result;
            foreach (DataRow dr in mydataset.Tables[0].Rows)//遍历出所有需要更新数量的移交单
            {
                string yjdbh = dr["移交单编号"].ToString();
                result += countYJDNumber(XMguid, yjdbh);
            }
            //对新增移交单后没有添加任何文件无案卷未统计的移交单进行默认0处理
            string sql1 = "update AMS_Document_YJ set 文件数 = '0' where 文件数 is null";
            // Afterwards, every bill in the table with a null 文件数 or 案卷数 gets '0', not only this
            // project's bills.
            string sql2 = "update AMS_Document_YJ set 案卷数 = '0' where 案卷数 is null";
            DBUtility.SQLCommon.ExecuteSQL(sql1);
            DBUtility.SQLCommon.ExecuteSQL(sql2);
            return result;
        }

        /// <summary>
        /// 更新统计单位进度的数量统计(案卷数，文件数) 
        /// </summary>
        /// <param name="XMguid"></param>
        /// <param name="yjdbh"></param>
        /// <returns></returns>
        protected long countYJDNumber(string XMguid, string yjdbh)
        {
            string tempWhere = " where XMguid='" + SqlEscape(XMguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
            // 文件数 counts the bill's files with no ajguid, and 案卷数 counts the bill's volumes. Three
            // loose files plus two volumes holding ten files give 文件数 3 and 案卷数 2.
            string sqlcyj = "update AMS_Document_YJ set 文件数=(select COUNT(*) from AMS_Document_WJ " + tempWhere + " and ISNULL(ajguid,'')='')," +
                "案卷数=(select COUNT(*) from AMS_Document_AJ " + tempWhere + ") " + tempWhere;
            return DBUtility.SQLCommon.ExecuteSQL(sqlcyj);
        }
        /// <summary>
        /// 更新统计单位进度的数量统计(案卷数，文件数) 
        /// </summary>
        /// <param name="XMguid"></param>
        /// <returns></returns>
        protected long updateYJDCounts(string XMguid)
        {
            long result = 0;
            // Same loop as countYJDNumbers, but each bill goes through updateYJDCount, which
            // refreshes volume totals first.
            string sql = "select distinct(移交单编号) from AMS_Document_YJ where( (状态 is null or 状态='待提交' or 状态='驳回' ) and xmguid='" + SqlEscape(XMguid) + "')";
            DataSet mydataset = DBUtility.SQLCommon.DataSetSQL(sql);
            if (mydataset == null || mydataset.Tables.Count == 0 || mydataset.Tables[0].Rows.Count == 0)
                return result;
            foreach (DataRow dr in mydataset.Tables[0].Rows)//遍历出所有需要更新数量的移交单
            {
                string yjdbh = dr["移交单编号"].ToString();
                result += updateYJDCount(XMguid, yjdbh);
            }
            //对新增移交单后没有添加任何文件无案卷未统计的移交单进行默认0处理
            string sql1 = "update AMS_Document_YJ set 文件数 = '0' where 文件数 is null";
            string sql2 = "update AMS_Document_YJ set 案卷数 = '0' where 案卷数 is null";
            DBUtility.SQLCommon.ExecuteSQL(sql1);
            DBUtility.SQLCommon.ExecuteSQL(sql2);
            return result;
        }

        /// <summary>
        /// 更新统计单位进度的数量统计(案卷数，文件数) 
        /// </summary>
        /// <param name="XMguid"></param>
        /// <param name="yjdbh"></param>
        /// <returns></returns>
        protected long updateYJDCount(string XMguid, string yjdbh)
        {
            // Volume totals are refreshed before the bill counts, although the bill counts do not
            // read them.
            updateAJCounts(XMguid, yjdbh);//统计案卷中的文件数量
            string tempWhere = " where XMguid='" + SqlEscape(XMguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
            string sqlcyj = "update AMS_Document_YJ set 文件数=(select COUNT(*) from AMS_Document_WJ " + tempWhere + " and ISNULL(ajguid,'')='')," +
                "案卷数=(select COUNT(*) from AMS_Document_AJ " + tempWhere + ") " + tempWhere;
            return DBUtility.SQLCommon.ExecuteSQL(sqlcyj);
        }
        /// <summary>
        /// 更新统计单位进度的数量统计(案卷数，文件数) 
        /// </summary>
        /// <param name="XMguid"></param>
        /// <param name="yjdbh"></param>
        /// <returns></returns>
        protected long updateAJCounts(string XMguid, string yjdbh)
        {
            long result = 0;
            // Null 总页数 and 文件数 are zeroed across every volume in the table before the per-volume
            // recount.
            string sqlZeroZy = "update AMS_Document_AJ set 总页数 = '0' where 总页数 is  null";
            string sqlZeroWj = "update AMS_Document_AJ set 文件数 = '0' where 文件数 is null";
            DBUtility.SQLCommon.ExecuteSQL(sqlZeroZy);
            DBUtility.SQLCommon.ExecuteSQL(sqlZeroWj);
            // Only editable volumes of this project and bill are recounted.
            string sql = "select distinct(guid) from AMS_Document_AJ where (状态 is null or 状态='待提交'  or 状态='驳回') and xmguid='" + SqlEscape(XMguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
            DataSet mydataset = DBUtility.SQLCommon.DataSetSQL(sql);
            if (mydataset == null || mydataset.Tables.Count == 0 || mydataset.Tables[0].Rows.Count == 0)
                return result;
            foreach (DataRow dr in mydataset.Tables[0].Rows)//遍历出所有需要更新数量的案卷
            {
                string AJguid = dr["guid"].ToString();
                result += updateAJCount(AJguid)/*更新每个案卷的统计数字*/;
            }
            return result;
        }

        protected long updateAJCount(string AJguid)
        {
            string tempWhere = " where AJguid='" + SqlEscape(AJguid) + "' ";
            // 总页数 is SUM(页数) and 文件数 is COUNT(*) over the volume's files. SUM over no rows is
            // NULL, so an emptied volume gets a null 总页数 until updateAJCounts next zeroes it.
            string sqlca = "update AMS_Document_AJ set 总页数=(select sum(页数) from AMS_Document_WJ " + tempWhere + "),文件数=(select COUNT(*) from AMS_Document_WJ " + tempWhere + ") " +
                tempWhere + " and (状态 is null or 状态='待提交' or 状态='驳回')";
            return DBUtility.SQLCommon.ExecuteSQL(sqlca);
        }
        #endregion
        #region 日志页面所用查询
        protected void getLog_Pro()
        {
            // Each getLog_* only names the source table and delegates. pro uses XM; prowj, ajwj
            // and yjdwj use WJ; aj and yjdaj use AJ; yjd uses YJ.
            string table = "AMS_Document_XM";
            getLog(table);
        }
        protected void getLog_ProWJ()
        {
            string table = "AMS_Document_WJ";
            getLog(table);
        }
        protected void getLog_AJ()
        {
            string table = "AMS_Document_AJ";
            getLog(table);
        }
        protected void getLog_AJWJ()
        {
            string table = "AMS_Document_WJ";
            getLog(table);
        }
        protected void getLog_YJD()
        {
            string table = "AMS_Document_YJ";
            getLog(table);
        }
        protected void getLog_YJDAJ()
        {
            string table = "AMS_Document_AJ";
            getLog(table);
        }
        protected void getLog_YJDWJ()
        {
            string table = "AMS_Document_WJ";
            getLog(table);
        }
        protected void getLog(string tableName)
        {
            // Keeps sqlwhere as it was on entry, so the file types can replace the 备注 filter
            // rather than extend it.
            string splistSqlWhere = sqlwhere;
            string xmguid = F("xmguid");
            string ajguid = F("ajguid");
            string wjguid = F("wjguid");
            string yjdbh = F("yjdbh");
            string yjdguid = F("yjdguid");
            // name and nameDel select guids from the source table and from its _Del table.
            // sqlWhere, with a capital W, filters those subqueries, while sqlwhere filters the log
            // rows themselves.
            string name = "select distinct(guid) from " + tableName;
            string nameDel = "select distinct(guid) from " + tableName + "_Del";
            string sqlWhere = " where 1=1 ";
            #region 条件查询
            string where = F("defaultwhere");
            string[] strWhere = where.Split('&');
            if (strWhere.Length > 1)
            {
                for (int i = 1; i < strWhere.Length; i++)
                {
                    string[] tmp = strWhere[i].Split('=');
                    if (tmp.Length > 1 && tmp[1].Trim().Length >= 1 && tmp[0] != "word")
                    {
                        // commonBH searches the number column that fits the type: 项目号, 案卷号, 文件编号
                        // or 移交单编号. Other keys are ignored here.
                        if (tmp[0].Trim() == "commonBH")
                        {
                            if (type == "pro")
                            {
                                sqlWhere += " and 项目号 like '%" + SqlEscape(tmp[1]) + "%'";
                            }
                            if (type == "aj" || type == "yjdaj")
                            {
                                sqlWhere += " and 案卷号 like '%" + SqlEscape(tmp[1]) + "%'";
                            }
                            if (type == "prowj" || type == "ajwj" || type == "yjdwj")
                            {
                                sqlWhere += " and 文件编号 like '%" + SqlEscape(tmp[1]) + "%'";
                            }
                            if (type == "yjd")
                            {
                                sqlWhere += " and 移交单编号 like '%" + SqlEscape(tmp[1]) + "%'";
                            }
                        }
                    }
                }
            }
            #endregion
            // Per type, sqlWhere limits the source rows to the project, volume or bill. A given
            // guid pins 备注 exactly, or by LIKE for the file types.
            if (type == "pro")
            {
                if (xmguid != "")
                    sqlwhere += " and 备注 = '" + SqlEscape(xmguid) + "'";
            }
            else if (type == "aj")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                if (ajguid != "")
                    sqlwhere += " and 备注 = '" + SqlEscape(ajguid) + "'";
            }
            else if (type == "prowj")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "' and isnull(ajguid,'')=''";
                if (wjguid != "")
                    sqlwhere = splistSqlWhere + " and 备注 like '%" + SqlEscape(wjguid) + "%'";
            }
            else if (type == "ajwj")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "' and ajguid='" + SqlEscape(ajguid) + "'";
                if (wjguid != "")
                    sqlwhere = splistSqlWhere + " and 备注 like '%" + SqlEscape(wjguid) + "%'";
            }
            else if (type == "yjd")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                if (yjdguid != "")
                    sqlwhere += " and 备注 = '" + SqlEscape(yjdguid) + "'";
            }
            else if (type == "yjdaj")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
                if (ajguid != "")
                    sqlwhere += " and 备注 = '" + SqlEscape(ajguid) + "'";
            }
            else if (type == "yjdwj")
            {
                sqlWhere += " and xmguid = '" + SqlEscape(xmguid) + "' and 移交单编号='" + SqlEscape(yjdbh) + "'";
                if (wjguid != "")
                    sqlwhere = splistSqlWhere + " and 备注 like '%" + SqlEscape(wjguid) + "%'";
            }
            // Unless a yjd query already pinned 备注 to yjdguid, log rows are limited to those whose
            // 备注 is a guid from the live or _Del table under the filters above.
            if (yjdguid == "" || type != "yjd")
                sqlwhere += " and (备注 in (" + name + sqlWhere + ") or 备注 in (" + nameDel + sqlWhere + "))";
            // The page is read with the inherited table, idname and splist. In the empty case,
            // msg's return value is discarded, and Getml_Log calls write afterwards either way.
            ds = DBUtility.SQLCommon.GetPageData(table, idname, orderby, "*", pagesize, pageindex, sqlwhere, out result, splist.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                msg(false, "没有记录！");
            }
        }
        protected void getDeleteLog(string yjdbh, string xmguid, string ajguid)
        {
            #region
            // Parses defaultwhere like the list actions, with keys that depend on the type. For
            // yjd, the ckDTJ, ckJJZ, ckYWC and ckBoHui flags feed yjdStateSqlwhere. 状态=在研 on pro
            // also admits null. isYJ on prowj, aj or ajwj uses LoadWJList's codes 0 to 4.
            string where = F("defaultwhere");
            string[] strWhere = where.Split('&');
            if (strWhere.Length > 1)
            {
                for (int i = 1; i < strWhere.Length; i++)
                {
                    string[] tmp = strWhere[i].Split('=');
                    if (tmp.Length > 1 && tmp[1].Trim().Length >= 1 && tmp[0] != "word")
                    {
                        if (type == "yjd" && (tmp[0].Trim() == "ckDTJ" || tmp[0].Trim() == "ckJJZ" || tmp[0].Trim() == "ckYWC" || tmp[0].Trim() == "ckBoHui"))
                        {//查询状态时为关联查询，在状态为”待提交“下查询按关键词查询
                            getStateSqlwhere(tmp[0].Trim(), tmp[1]);
                        }
                        else if (tmp[0].Trim() == "状态" && tmp[1].Trim() == "在研" && type == "pro")
                        {
                            sqlwhere += "  and (状态 ='在研' or 状态 is null)";
                        }
                        else if (tmp[0].Trim() == "isYJ" && (type == "prowj" || type == "aj" || type == "ajwj"))
                        {//是否移交
                            if (tmp[1].Trim() == "0")//全部
                                sqlwhere += "";
                            else if (tmp[1].Trim() == "1")//未移交
                                sqlwhere += " and (状态 ='待提交' and 移交单编号 is null or 状态='驳回')";
                            else if (tmp[1].Trim() == "2")//移交中
                                sqlwhere += " and (状态 ='移交中')";
                            else if (tmp[1].Trim() == "3")//完成
                                sqlwhere += " and (状态 ='已移交' or 状态 ='已归档')";
                            else if (tmp[1].Trim() == "4")//已加入移交单未提交
                                sqlwhere += " and (状态 ='待提交' and 移交单编号 is not null)";
                        }
                        else if (tmp[1].Trim() != "" && IsSafeColumnName(tmp[0].Trim()))//硬性条件
                            sqlwhere += " and " + tmp[0] + " like '%" + SqlEscape(tmp[1].Trim()) + "%'";
                    }
                }
                // Same first-'or' stripping as LoadYJDList: ' or 状态 = '移交中' or 状态 = '驳回'' becomes
                // ' and( 状态 = '移交中' or 状态 = '驳回')'.
                if (yjdStateSqlwhere != "")
                {
                    yjdStateSqlwhere = yjdStateSqlwhere.Substring(yjdStateSqlwhere.IndexOf("or") + 2);
                    sqlwhere += " and(" + yjdStateSqlwhere + ")";
                }
            }
            #endregion
            // For aj, prowj, ajwj and yjd, xmguid is added only when given; yjdaj and yjdwj always
            // add it. prowj and yjdwj keep only files with no ajguid.
            if (type == "pro")
            {
            }
            else if (type == "aj")
            {
                if (xmguid != "")
                    sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
            }
            else if (type == "prowj")
            {
                if (xmguid != "")
                    sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                sqlwhere += " and isnull(ajguid,'')=''";
            }
            else if (type == "ajwj")
            {
                if (xmguid != "")
                    sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                if (ajguid != "")
                    sqlwhere += " and ajguid = '" + SqlEscape(ajguid) + "'";
            }
            else if (type == "yjd")
            {
                if (xmguid != "")
                    sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
            }
            else if (type == "yjdaj")
            {
                sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                if (yjdbh != "")
                    sqlwhere += " and 移交单编号 = '" + SqlEscape(yjdbh) + "'";
            }
            else if (type == "yjdwj")
            {
                sqlwhere += " and xmguid = '" + SqlEscape(xmguid) + "'";
                if (yjdbh != "")
                    sqlwhere += " and 移交单编号 = '" + SqlEscape(yjdbh) + "'";
                sqlwhere += " and isnull(ajguid,'')=''";
            }
            ds = DBUtility.SQLCommon.GetPageData(table, idname, orderby, "*", pagesize, pageindex, sqlwhere, out result, splist.ToArray());
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                msg(false, "没有记录！");
            }
            else
            {
                // guid, xmguid and AJguid are added to dictionary only when absent, so an earlier
                // registration is not added twice.
                if (!dictionary.ContainsKey("guid"))
                    dictionary.Add("guid", "guid");
                if (!dictionary.ContainsKey("xmguid"))
                    dictionary.Add("xmguid", "xmguid");
                if (!dictionary.ContainsKey("AJguid"))
                    dictionary.Add("AJguid", "AJguid");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    try
                    {
                        dr.BeginEdit();
                        // An empty 状态 is shown as 在研 for projects and as 待提交 for the 案卷 and 文件
                        // types; yjd rows are left as they are. A row without a 状态 column throws,
                        // and that is caught and reported per row.
                        if (dr["状态"].ToString().Equals("") && type == "pro")
                            dr["状态"] = "在研";
                        else if (dr["状态"].ToString().Equals("") && (type == "aj" || type == "prowj" || type == "ajwj" || type == "yjdaj" || type == "yjdwj"))
                            dr["状态"] = "待提交";
                        dr.EndEdit();
                    }
                    catch (Exception err)
                    {
                        new Error("", err.ToString());
                    }
                }
                // write is called here on success, and Getml_SeeDel calls write again after this
                // returns.
                write(false, "");
            }
        }
        #endregion
        #region
        /// <summary>
        /// Appends one OR fragment for each flag whose value is 'true'. ckYWC adds only 已移交,
        /// whereas LoadYJDList's ywc also adds 已归档.
        /// </summary>
        private void getStateSqlwhere(string state, string value)
        {
            if (state == "ckDTJ" && value == "true")
                yjdStateSqlwhere += " or 状态 is  null  or 状态 = '待提交'";
            else if (state == "ckJJZ" && value == "true")
                yjdStateSqlwhere += " or 状态 = '移交中'";
            else if (state == "ckYWC" && value == "true")
                yjdStateSqlwhere += " or 状态 = '已移交'";
            else if (state == "ckBoHui" && value == "true")
                yjdStateSqlwhere += " or 状态 = '驳回'";
        }
        #endregion
    }
}
