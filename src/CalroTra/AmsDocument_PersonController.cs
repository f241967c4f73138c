/*
 * Serves the pages where a user registers archive files, groups them into transfer lists and sends
 * those lists on for receiving, all through SQLCommon calls on AMS_Document_WJ (files),
 * AMS_Document_YJ (lists) and their log and copy tables. Most actions read posted or query values,
 * build SQL WHERE text that limits rows to 创建人 = um.UserName, and return either a msg/write result
 * or a plain string such as "OK". A file moves from 待提交 (or an empty status) to 移交中 when its list
 * is submitted, at which point a copy goes into AMS_Document_Received_WJ, and end() later sets
 * received files to 已移交. backYJD turns 移交中 back into 待提交, and files in state 驳回 may be added to a
 * list again. The list actions share the inherited sqlwhere, orderby, table and dictionary fields,
 * and getml_Log and getml_SeeDel must set the type field before getLog or getDeleteLog reads it.
 */
using App_Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using UserMngInfo;
using System.Data.SqlClient;
using WebPage;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using DBUtility;
using System.IO;
using PelroDex.Base;
using QuaneMex.ProjClass;
using EvraroWebCode;
using EvraroWebCode.Archive;
using Test;


namespace CalroTra
{
    /// <summary>
    /// Builds on GridMiniUIListController, whose sqlwhere, orderby, table, idname, dictionary and
    /// result fields the list actions fill in before calling GetPageData and write.
    /// </summary>
    public class AmsDocument_PersonController : WebPage.Page.GridMiniUIListController
    {
        private int isRepeat = 0;

        private int numXH = 1;
        private string yjdid = "";
        /// <summary>
        /// Returned as the message text by printToPDF; the only assignment in this class is this
        /// initial empty string.
        /// </summary>
        private string msgText = "";
        private string filePath = "";
        private string IPAndPort = "";
        private string modeIndex = "WEB-YJD";
        private DataSet dsYJD = new DataSet();
        private DataSet dsMx = new DataSet();
        private DataTable dtMX = null;
        /// <summary>
        /// Assigned by getml_SeeDel from the posted yjdbh value and read by getDeleteLog to narrow
        /// yjdwj results; several methods declare a local yjdbh that hides this field.
        /// </summary>
        private string yjdbh = "";
        private string guid = "";
        private string xmh = "";
        /// <summary>
        /// Set to the lowercased type query value by getml_Log and getml_SeeDel, then read by
        /// getLog and getDeleteLog to pick their filters, so those two helpers depend on that call
        /// order.
        /// </summary>
        private string type = "";
        /// <summary>
        /// Assigned in getml_SeeDel from the posted yjdguid value; getLog reads its own local of
        /// the same name.
        /// </summary>
        private string yjdguid = "";
        #region 档案登记记录
        private const int EMPTY_PRO = -99;
        private const int REPEAT_AJ = 11;
        private const int REPEAT_WJ = 12;

        /// <summary>
        /// 获取 项目下的文件列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string loadWJList()
        {
            // Lists the current user's files one page at a time. The filter is built from the
            // defaultwhere form value, then GetPageData runs, and empty 页数 and 状态 cells are given
            // display defaults before write serialises the page.
            try
            {
                //排序条件
                if (!string.IsNullOrEmpty(sortOrder) && !string.IsNullOrEmpty(sortField))
                    orderby = " order by " + sortField + " " + sortOrder;
                else orderby = " order by 创建时间 desc";

                // Every list starts with this owner condition, and the conditions that follow are
                // added to it with "and", so a user sees only the files they created.
                sqlwhere = $" and 创建人='{um.UserName}'";

                //定义 ExtJS 流程按钮默认查询条件（定义 1 到 n 个查询条件）
                string defaultwhere = F("defaultwhere");
                // defaultwhere has the form "prefix&name=value&name=value"; the part before the
                // first '&' is never read because the loop below starts at index 1.
                string[] splitdefaultwhere = defaultwhere.Split('&');
                if (splitdefaultwhere.Length > 1)
                {
                    for (int i = 1; i < splitdefaultwhere.Length; i++)
                    {
                        // A pair is split on '=', so for "a=b=c" only "b" is used as the value.
                        // Pairs with no value, a blank value or the name "word" are passed over.
                        string[] onewhere = splitdefaultwhere[i].Split('=');
                        if (onewhere.Length > 1 && onewhere[1].Trim().Length >= 1 && onewhere[0] != "word")
                        {
                            // isYj picks a status filter: 1 means not yet in a list (待提交 or empty
                            // with no 移交单编号) or rejected, 2 in transfer, 3 transferred or
                            // archived, 4 in a list that is still 待提交, 5 borrowed, 6 rejected, 16
                            // 待提交 or rejected. 0 or any other code adds no condition.
                            if (onewhere[0].Trim() == "isYj")
                            {
                                // In code 1, AND binds tighter than OR, so a 驳回 row matches
                                // whether or not it still has a 移交单编号.
                                if (onewhere[1].Trim() == "0")
                                {
                                    //全部
                                    sqlwhere = sqlwhere + "";
                                }
                                else if (onewhere[1].Trim() == "1")
                                {
                                    //待提交
                                    sqlwhere = $"{sqlwhere} and ((状态 ='待提交' or {SQLCommon.getIsNull("状态")}) and {SQLCommon.getIsNull("移交单编号")} or 状态='驳回')";
                                }
                                else if (onewhere[1].Trim() == "2")
                                {
                                    //移交中
                                    sqlwhere = sqlwhere + " and (状态 ='移交中')";
                                }
                                else if (onewhere[1].Trim() == "3")
                                {
                                    //已移交
                                    sqlwhere = sqlwhere + " and (状态 ='已移交' or 状态 ='已归档')";
                                }
                                else if (onewhere[1].Trim() == "4")
                                {
                                    //在移交单中
                                    sqlwhere = $"{sqlwhere} and (状态 ='待提交' and {getIsNotNull("移交单编号")})";
                                }
                                else if (onewhere[1].Trim() == "5")
                                {
                                    //已借阅
                                    sqlwhere = sqlwhere + " and (状态 ='已借阅')";
                                }
                                else if (onewhere[1].Trim() == "6")
                                {
                                    // 驳回
                                    sqlwhere = sqlwhere + " and (状态 ='驳回')";
                                }
                                else if (onewhere[1].Trim() == "16")
                                {
                                    //待提交或驳回
                                    sqlwhere = sqlwhere + " and (状态 ='待提交' or 状态='驳回')";
                                }
                            }
                            else if (onewhere[0].Trim() == "searchwhere")
                            {
                                // searchwhere looks for its value inside either 文件编号 or 文件名称.
                                // SqlText doubles any single quote first, so a value like O'K
                                // becomes O''K inside the literal.
                                sqlwhere = sqlwhere + $" and (文件编号 like '%{SqlText(onewhere[1].Trim())}%' or 文件名称 like '%{SqlText(onewhere[1].Trim())}%')";
                            }
                            else if (onewhere[1].Trim() != "")
                            {
                                //定义的条件 = （定义 ExtJS id 或者 name）：+ （值） 
                                if (IsFieldName(onewhere[0].Trim()))
                                    sqlwhere = $"{sqlwhere} and {onewhere[0].Trim()} like '%{SqlText(onewhere[1].Trim())}%'";
                            }
                        }
                    }
                }

                // Rows whose SerNum is empty get SerNum set to their own ID before the page is
                // read, so every row returned has a value in that column.
                SQLCommon.DataSetSQL($@"update AMS_Document_WJ set SerNum=ID where {SQLCommon.getIsNull("SerNum")} ");
                ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, out result);//第一个为table值首尾去空格；第2、4、 7项可为空；第5、6为int值；第7项是where条件，不为空时前面要加空格

                // When dbIsNull(ds) is true the caller gets "没有记录!" in place of an empty grid.
                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }

                //写列字典
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    // Each result column is listed in dictionary under its own name before write
                    // is called.
                    dictionary.Add(col.ColumnName, col.ColumnName);
                }

                //修改部分列特殊展示方式
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // These edits change only the DataSet being returned; nothing is written back,
                    // so the stored 页数 and 状态 stay empty.
                    row.BeginEdit();
                    if (row["页数"].ToString().Equals(""))
                        row["页数"] = "0";
                    if (row["状态"].ToString().Equals(""))
                        row["状态"] = "待提交";
                    row.EndEdit();
                }

                return write(false, "");
            }
            catch (Exception e)
            {
                // Logs the WHERE text that was built together with the exception and returns a
                // general error message.
                new Error(sqlwhere, e.ToString());
                writelog(e.ToString());
                return msg(false, "网页异常");
            }

        }
        /// <summary>
        /// Makes a "column has a non-blank value" condition for the current database type. For the
        /// field 移交单编号 SQL Server gets ISNULL(移交单编号,'')!='' and Oracle gets NVL(移交单编号,' ')!=' ';
        /// any other type falls back to the SQL Server form.
        /// </summary>
        public static string getIsNotNull(string field)
        {
            if (SQL.GetSQLtype() == SQLType.SqlServer)
            {
                return "ISNULL(" + field + ",'')!=''";
            }
            if (SQL.GetSQLtype() == SQLType.Oracle)
            {
                return "NVL(" + field + ",' ')!=' '";
            }
            return "ISNULL(" + field + ",'')!=''";
        }
        /// <summary>
        /// 获取页面静态预置信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getStaticInfo()
        {
            // Returns the three um values the page needs as a JSON object with the keys
            // um_department, um_erDepartment and um_userName.
            Hashtable jsondata = new Hashtable();

            jsondata["um_department"] = um.Department;
            jsondata["um_erDepartment"] = um.二级部门名称;
            jsondata["um_userName"] = um.UserName;
            return JSON.Encode(jsondata);
        }
        /// <summary>
        /// 删除前检测是否可用删除
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string beforeDelWJ()
        {
            // Answers with plain text and not msg: "OK" when every selected file may be deleted,
            // or a sentence naming the first file that blocks the delete.
            try
            {
                string ids = F("ids");
                string ajguid = F("ajguid");
                // A posted ids value of "3,7" becomes 3','7 and the surrounding in('...') gives
                // in('3','7').
                string idStr = SqlInList(ids);
                string selectSql = $"select * from AMS_Document_WJ where id in('{idStr}')";
                // When ajguid is given, only selected files that belong to that 案卷 are checked.
                if (ajguid != "")
                    selectSql += " and ajguid = '" + SqlText(ajguid) + "'";
                DataSet sds = SQLCommon.DataSetSQL(selectSql);
                if (dbIsNull(sds))
                {
                    return "数据有误,请刷新后重试!";
                }
                // The checks run in a fixed order for each row: scanned files on disk, then
                // membership of a transfer list, then status. The first row that fails any of them
                // ends the loop.
                foreach (DataRow row in sds.Tables[0].Rows)
                {
                    string 文件编号 = row["文件编号"].ToString();
                    string id = row["ID"].ToString();
                    string 状态 = row["状态"].ToString();
                    string 移交单编号 = row["移交单编号"].ToString();
                    /////判断是否扫描文件
                    //扫描文件路径
                    string wjFilePath = GetPdfFileSavePath("ERJIWJ", 文件编号, id);
                    // The scan folder is worked out from 文件编号 and ID in the same way as when files
                    // are stored there; GetFiles returns null when the folder does not exist, so a
                    // file never scanned passes this test.
                    DataSet scansds = GetFiles(wjFilePath, 文件编号, id);
                    if (scansds != null && scansds.Tables[0].Rows.Count > 0)
                    {
                        return "文件编号【" + 文件编号 + "】下已存在文件,不允许删除！";
                    }
                    if (移交单编号.Trim() != "")
                    {
                        return "文件编号【" + 文件编号 + "】在移交单【" + 移交单编号 + "】中，不允许删除！";
                    }
                    // Only an empty status or 待提交 may be deleted; 移交中, 已移交, 驳回 and every other
                    // value are refused.
                    if (状态 != "待提交" && 状态 != "")
                    {
                        return "文件编号【" + 文件编号 + "】的状态为【" + 状态 + "】，不允许删除！";
                    }
                }
                return "OK";
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                writelog(e.ToString());

                return "网页异常";
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <returns></returns>
        public string delWJ()
        {
            // Removes the selected files, but only those that are still deletable and created by
            // the current user, as chosen by the query below; any other IDs in the request are
            // dropped without a message.
            string ids = F("ids");

            string idStr = SqlInList(ids);
            // The conditions repeat those in beforeDelWJ on the database side, so a file that
            // entered a list or changed status after the check is not removed.
            string selectSql = $"select * from AMS_Document_WJ where id in('{idStr}') and {SQLCommon.getIsNull("移交单编号")} and (状态='待提交' or ISNULL(状态,'')='') and 创建人=@创建人";
            DataSet sds = SQLCommon.DataSetSQL(selectSql, new SqlParameter("@创建人", um.UserName));
            if (dbIsNull(sds))
            {
                return msg(false, "数据有误,请刷新后重试!");

            }
            // The IDs of the rows that passed are joined as 5','9 and handed on together with
            // those rows so each can be logged.
            return DelWJ(string.Join("','", sds.Tables[0].Rows.Cast<DataRow>().Select(r => r["ID"])), sds);
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="idStr">文件ID</param>
        /// <param name="sds">待删除的文件数据</param>
        /// <returns></returns>
        private string DelWJ(string idStr, DataSet sds)
        {
            // One DELETE removes the whole set; the affected-row count decides whether every row
            // is logged as a success or as a failure.
            string deleSql = "delete from AMS_Document_WJ where ID in('" + idStr + "')";
            int saveToDB = SQLCommon.ExecuteSQL(deleSql);
            if (saveToDB > 0)
            {
                foreach (DataRow row in sds.Tables[0].Rows)
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", $"删除成功,文件编号:[{row["文件编号"]?.ToString()}],文件名称:[{row["文件名称"]?.ToString()}]", row["guid"].ToString());
                }
                // Success is the plain string "OK", while the failure branch below goes through
                // msg, so callers must handle both forms.
                return "OK";
            }
            else
            {
                foreach (DataRow row in sds.Tables[0].Rows)
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-删除文件", $"删除失败,文件编号:[{row["文件编号"]?.ToString()}],文件名称:[{row["文件名称"]?.ToString()}]", row["guid"].ToString());
                }
                return msg(false, "删除失败,请刷新后重试!");
            }

        }
        /// <summary>
        /// 遍历文件夹,获取文件信息与下级文件内容
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="path"></param>
        /// <param name="wjbh"></param>
        /// <param name="id"></param>
        public void GetAllFiles(DataTable dt, string path, string wjbh, string id)
        {

            // Walks a folder and its subfolders, adding one row per file to dt and adding the
            // number of files in each folder to the inherited result field.
            DirectoryInfo pdir = new DirectoryInfo(path);
            FileInfo[] afile = pdir.GetFiles();
            result += afile.Length;
            foreach (FileInfo fi in afile)
            {
                DataRow row = dt.NewRow();
                row.BeginEdit();
                row["文件名"] = fi.Name;
                // Integer division rounds the size down: 1500 bytes gives "1KB" and a file under
                // 1024 bytes gives "0KB".
                row["文件长度"] = (fi.Length / 1024).ToString() + "KB";
                row["创建时间"] = fi.CreationTime.ToString();
                // The stored path keeps the part of the full name that starts one character before
                // the end of path; for path "D:\x\" and file "D:\x\a.pdf" the value is "\a.pdf".
                row["路径"] = fi.FullName.Substring(path.Length - 1);
                row["类型"] = fi.Extension;
                row["jn_id"] = id;
                row.EndEdit();
                dt.Rows.Add(row);
            }
            //获取目录下的文件夹
            DirectoryInfo[] adir = pdir.GetDirectories();
            if (adir.Length != 0)
            {
                foreach (DirectoryInfo dir in adir)
                {
                    // Subfolders named "<文件编号> TIF" or "<ID> TIF", compared case-insensitively,
                    // are not walked into, so their files are neither listed nor counted.
                    if (dir.Name.ToUpper() == wjbh.ToUpper() + " TIF")
                    {
                        continue;
                    }
                    if (dir.Name.ToUpper() == id.ToUpper() + " TIF")
                    {
                        continue;
                    }
                    // Recursion passes the same dt, so files from all levels end up in one table.
                    GetAllFiles(dt, dir.FullName, wjbh, id);
                }
            }
        }
        /// <summary>
        /// 获取某文件下的所有文件信息
        /// </summary>
        /// <param name="StartPath">路径</param>
        /// <param name="id">参数</param>
        /// <returns></returns>
        public DataSet GetFiles(string StartPath, string wjbh, string id)
        {
            // Returns null when the folder is missing and otherwise a DataSet with a single table,
            // which can have zero rows for an empty folder; beforeDelWJ relies on both cases.
            if (Directory.Exists(StartPath))
            {
                DataSet dst = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("文件名");
                dt.Columns.Add("文件长度");
                dt.Columns.Add("路径");
                dt.Columns.Add("类型");
                dt.Columns.Add("创建时间");
                dt.Columns.Add("jn_id");
                // The six columns must exist before GetAllFiles runs, because it writes to them by
                // name.
                GetAllFiles(dt, StartPath, wjbh, id);
                dst.Tables.Add(dt);
                return dst;
            }
            return null;
        }
        /// <summary>
        /// 获取扫描文件存放网络位置
        /// </summary>
        /// <param name="dalx">档案类型:WS文书档案,KJ科技档案</param>
        /// <param name="wjbh">文件编号</param>
        /// <param name="ID">id</param>
        /// <returns></returns>
        public string GetPdfFileSavePath(string dalx, string wjbh, string ID)
        {
            // Builds the scan folder from the ID split into three groups of three digits. For ID
            // "12345" the padded text "000000000012345" is cut to its last nine digits,
            // "000012345", giving folders 000\012\345 below DiskRoot\扫描文件\<dalx>, followed by the
            // file's own folder name.
            try
            {
                wjbh = RepacleSign(wjbh);
                string id = ID;
                // When DiskRootType is "ID" the last folder is named after the ID; otherwise it is
                // the cleaned 文件编号.
                wjbh = SystemCodeInfo.DiskRootType == "ID" ? id : wjbh;
                string wjbhStr = @"\" + wjbh + @"\";
                string str = "000000000" + id.ToString();
                // The string always holds at least nine characters, so the Substring cannot fail;
                // an ID longer than nine digits keeps only its last nine.
                str = str.Substring(str.Length - 9);
                string bh1 = str.Substring(0, 3);
                string bh2 = str.Substring(3, 3);
                string bh3 = str.Substring(6);
                string filePath = DBUtility.GetSetting.DiskRoot + @"\扫描文件\" + dalx + @"\" + bh1 + @"\" + bh2 + @"\" + bh3 + wjbhStr;
                return GetSetting.ReplacePath(filePath);
            }
            catch
            {
                // Any exception, including a null 文件编号 reaching RepacleSign, makes the path empty.
                return "";
            }
        }
        /// <summary>
        /// 替换为全角字符
        /// </summary>
        /// <param name="sign"></param>
        /// <returns></returns>
        public string RepacleSign(string sign)
        {
            // Swaps characters that Windows refuses in folder names for full-width look-alikes, so
            // a 文件编号 such as "A/B*1" becomes "A／B＊1" and can be used as a folder name.
            sign = sign.Replace("/", "／");
            // A backslash becomes two full-width backslashes, so one "\" in the number turns into
            // "＼＼".
            sign = sign.Replace(@"\", @"＼＼");
            sign = sign.Replace("*", "＊");
            sign = sign.Replace("?", "？");
            sign = sign.Replace("\"", "＼");
            sign = sign.Replace("<", "＜");
            sign = sign.Replace(">", "＞");
            sign = sign.Replace("|", "｜");
            return sign;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; null becomes an
        /// empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Turns "a,b" into a','b for use inside in('...'). Items are not trimmed, so "a, b" keeps
        /// the space in ' b', and an empty list gives in('').
        /// </summary>
        private static string SqlInList(string list)
        {
            return string.Join("','", (list ?? "").Split(',').Select(v => SqlText(v)));
        }

        /// <summary>
        /// Produces a complete quoted list: each item is trimmed of spaces and of outer single
        /// quotes and then quoted again, so "a, 'b'" becomes 'a','b'.
        /// </summary>
        private static string SqlQuotedList(string list)
        {
            return string.Join(",", (list ?? "").Split(',').Select(v => "'" + SqlText(v.Trim().Trim('\'')) + "'"));
        }

        /// <summary>
        /// Accepts names made only of letters, digits and underscores. char.IsLetterOrDigit also
        /// accepts Chinese characters, so column names like 文件名称 pass while "a b" or "x;y" do not;
        /// the list actions use it before putting a posted name into SQL.
        /// </summary>
        private static bool IsFieldName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }
        #endregion

        #region 增加（包括调卷增加）移除文件移除 页面
        /// <summary>
        /// 增加（包括调卷增加）移除文件移除 检测条码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string checkTM()
        {
            // Looks up a barcode before it is added or removed. msg(true, "") means no file
            // carries the barcode, the file row is returned when it belongs to the user, and an
            // error names the owner otherwise.
            try
            {
                string type = F("type");
                //条码为卷或文件的条码
                string tm = F("tm");
                string tableName;
                // "wj" and "ajwj", in any case, both point to AMS_Document_WJ; any other type ends
                // with 参数错误.
                if (type.ToLower() == "wj" || type.ToLower() == "ajwj")
                {
                    tableName = "AMS_Document_WJ";
                }
                else
                {
                    return msg(false, "参数错误");
                }
                // The barcode goes in as a SqlParameter and not as text spliced into the
                // statement.
                string sql = "select * from " + tableName + " where 条码 = @条码";
                SqlParameter pm = new SqlParameter("@条码", tm);
                ds = SQLCommon.ExecDataSetSQLScript(sql, new SqlParameter[] { pm });

                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    // No matching row counts as success with an empty message, meaning the barcode
                    // is free.
                    return msg(true, "");
                }
                else
                {
                    //判断是否属于该用户
                    if (ds.Tables[0].Rows[0]["创建人"].ToString() == um.UserName)
                    {
                        #region    添加当前登录人的部门信息
                        // A currentUserDpt column is added to the result and filled with
                        // um.Department, so the page gets the user's department next to the file
                        // data.
                        ds.Tables[0].Columns.Add("currentUserDpt");
                        foreach (DataColumn col in ds.Tables[0].Columns)
                        {
                            dictionary.Add(col.ToString(), col.ToString());
                        }
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            row["currentUserDpt"] = um.Department;
                        }
                        #endregion
                        return write(false, "");
                    }
                    else
                    {
                        // Ownership is judged from the first matching row only.
                        return msg(false, $"操作失败，条码【{tm}】 属于用户【{ds.Tables[0].Rows[0]["创建人"]?.ToString()}】负责");
                    }
                }
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                writelog(e.ToString());
                return msg(false, "网页异常");
            }

        }

        #endregion



        #region 档案移交

        /// <summary>
        /// 获取用户移交单 我负责的
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string loadYJDList()
        {
            // Lists the user's own transfer lists, one page at a time, with optional status and
            // number filters, for callers whose FunctionCode holds the quoted 二级管理 function code.
            try
            {
                // The check looks for the code wrapped in single quotes, so FunctionCode must
                // contain it in that quoted form.
                if (!um.FunctionCode.Contains($"'{SystemFunction.档案借阅.二级管理}'"))
                {
                    return msg(false, "无访问权限");
                }
                //排序条件
                if (!string.IsNullOrEmpty(sortOrder) && !string.IsNullOrEmpty(sortField))
                    orderby = " order by " + sortField + " " + sortOrder;
                else orderby = " order by 创建时间 desc";

                sqlwhere = $" and 创建人='{um.UserName}'";

                // 状态  状态查询时，相应查询条件全部都判断
                // 状态查询 待提交、进行中、已完成 ， 即查询：(状态 ='待提交' or 状态 = null), (状态='移交中'),(状态='已移交' or 状态='已归档')
                string dtj = Q("dtj");
                // Each of dtj, jjz, ywc and bohui is a separate checkbox flag and counts only when
                // it is exactly the text "true".
                string jjz = Q("jjz");
                string ywc = Q("ywc");
                string bohui = Q("bohui");
                if (dtj == "true" || jjz == "true" || ywc == "true" || bohui == "true")
                {
                    // Each chosen state adds an " or ..." piece, and the leading "or" is cut off
                    // afterwards.
                    string stateWhere = "";
                    if (dtj == "true")
                        stateWhere += $" or isnull(状态,'') = '' or 状态 = '待提交'";
                    if (jjz == "true")
                        stateWhere += $" or 状态 = '移交中'";
                    if (ywc == "true")
                        stateWhere += $" or 状态 = '已移交' or 状态='已归档'";
                    if (bohui == "true")
                        stateWhere += $" or 状态 = '驳回'";
                    // IndexOf finds the leading " or", so the Substring drops it. With only ywc
                    // set, " or 状态 = '已移交' or 状态='已归档'" becomes " 状态 = '已移交' or 状态='已归档'", and the
                    // whole text is then wrapped in parentheses.
                    stateWhere = stateWhere.Substring(stateWhere.IndexOf("or") + 2);
                    sqlwhere = $"{sqlwhere} and ({stateWhere})";

                }

                //编号查询
                string yjdbh = Q("yjdbh");
                if (yjdbh != "")
                    sqlwhere = $"{sqlwhere} and 移交单编号='{SqlText(yjdbh)}'";
                // table here is the inherited page table, unlike LoadYJDWJ, which sets its own.
                ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, out result);//第一个为table值首尾去空格；第2、4、 7项可为空；第5、6为int值；第7项是where条件，不为空时前面要加空格

                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }

                //写列字典
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    dictionary.Add(col.ColumnName, col.ColumnName);
                }

                //修改部分列特殊展示方式
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                    if (row["状态"].ToString().Equals(""))
                        row["状态"] = "待提交";
                    row.EndEdit();
                }

                return write(false, "");
            }
            catch (Exception e)
            {
                new Error(sqlwhere, e.ToString());
                return msg(false, "网页异常");
            }

        }
        /// <summary>
        /// 获取用户移交单中的档案列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string LoadYJDWJ()
        {
            try
            {
                // Lists the files on one transfer list. Once the list is transferred or archived
                // the rows come from the received copy table, not the working table.
                string yjdbh = Q("yjdbh");
                //从 档案WJ 表或 档案接收WJ 表获取数据
                string yjdzt = Q("yjdzt");
                //排序条件
                if (!string.IsNullOrEmpty(sortOrder) && !string.IsNullOrEmpty(sortField))
                    orderby = " order by " + sortField + " " + sortOrder;
                else orderby = " order by 创建时间 desc";

                // The owner condition applies to both tables, so copies made at submission still
                // carry the submitter as 创建人.
                sqlwhere = $" and 创建人='{um.UserName}'";

                if (!string.IsNullOrEmpty(yjdbh))
                    sqlwhere = $"{sqlwhere} and 移交单编号 = '{SqlText(yjdbh)}'";

                // A local table variable hides the inherited one for this call only, so later
                // actions are not affected.
                string table = "AMS_Document_WJ";
                // Only these two list states switch the source; 待提交, 移交中 and 驳回 read
                // AMS_Document_WJ.
                if (yjdzt == "已移交" || yjdzt == "已归档")
                    table = "AMS_Document_Received_WJ";
                ds = SQLCommon.GetPageData(table, "id", orderby, "*", l, s, sqlwhere, out result);//第一个为table值首尾去空格；第2、4、 7项可为空；第5、6为int值；第7项是where条件，不为空时前面要加空格

                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }

                //写列字典
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    dictionary.Add(col.ColumnName, col.ColumnName);
                }

                //修改部分列特殊展示方式
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                    if (row["页数"].ToString().Equals(""))
                        row["页数"] = "0";
                    if (row["状态"].ToString().Equals(""))
                        row["状态"] = "待提交";
                    row.EndEdit();
                }


                return write(false, "");
            }
            catch (Exception e)
            {
                new Error(sqlwhere, e.ToString());
                return msg(false, "网页异常");
            }

        }
        #region 移交单
        /// <summary>
        /// 创建移交单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string createYJD()
        {
            try
            {

                // Inserts a new, empty transfer list in state 待提交 with zero file and 案卷 counts,
                // then gives it a barcode made from its new ID.
                Dictionary<string, string> dic = new Dictionary<string, string>();

                string newguid = Guid.NewGuid().ToString();
                // The list number comes from IWorkFlow.Sernum.Get with a spec naming the number
                // type and the login name.
                string 移交单编号 = IWorkFlow.Sernum.Get("{'类型':'档案二级移交单-个人','登录名':'" + um.UserName + "'}",um);
                dic.Add("guid", newguid);
                dic.Add("移交单编号", 移交单编号);
                dic.Add("文件数", "0");
                dic.Add("案卷数", "0");
                dic.Add("创建人", um.UserName);
                dic.Add("二级部门代码", um.二级部门代码);
                dic.Add("二级部门名称", um.二级部门名称);
                dic.Add("状态", "待提交");
                dic.Add("创建时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // The value AddDataInfo returns is treated as the new row's ID below; zero or less
                // counts as a failed insert.
                long saveToDB = SQLCommon.AddDataInfo(dic.Keys.ToArray(), dic.Values.ToArray(), "AMS_Document_YJ", "ID", "");
                if (saveToDB > 0)
                {
                    // With ID 57 the barcode is "YJD57"; it is written in a second update because
                    // the ID is known only after the insert.
                    string yjdbh = "YJD" + saveToDB.ToString();
                    SQLCommon.UpdateDataInfo(new string[] { "条码" }, new string[] { yjdbh }, "AMS_Document_YJ", "ID", saveToDB.ToString());
                    InsertLog(um, IP, "档案二级-文件移交-创建移交单", $"创建成功,移交单编号:[{移交单编号}],创建人:[{um.UserName}]", newguid);
                    return msg(true, "");
                }
                else
                {
                    return msg(false, "添加失败");
                }
            }
            catch (Exception e)
            {

                new Error("", e.ToString());
                return msg(false, "网页异常");
            }


        }
        /// <summary>
        /// 删除前检测移交单是否可以删除
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string beforedelyjd()
        {

            try
            {
                // Returns plain text: "OK" when the list may be deleted, or the reason it may not.
                string id = F("id");
                string yjdSql = "select * from AMS_Document_YJ where ID = '" + SqlText(id) + "'";
                DataSet yjdDs = SQLCommon.DataSetSQL(yjdSql);
                if (dbIsNull(yjdDs))
                {
                    return "数据有误,请刷新后重试!";
                }
                string 移交单编号 = yjdDs.Tables[0].Rows[0]["移交单编号"].ToString();
                string 状态 = yjdDs.Tables[0].Rows[0]["状态"].ToString();
                string 项目号 = yjdDs.Tables[0].Rows[0]["项目号"].ToString();
                string guid = yjdDs.Tables[0].Rows[0]["guid"].ToString();
                // Only an empty status or 待提交 can be deleted; a submitted, transferred or rejected
                // list is refused.
                if (状态 != "" && 状态 != "待提交")
                {
                    return "移交单状态为【" + 状态 + "】,不允许删除";
                }
                //移交单下不存在文件
                string selectSql = $@"select * from AMS_Document_WJ where 移交单编号 = '{SqlText(移交单编号)}'";
                DataSet sds = SQLCommon.ExecDataSetSQLScript(selectSql);
                if (sds != null && sds.Tables[0].Rows.Count > 0)
                {
                    return "移交单下已经添加了文件,不允许删除";

                }
                return "OK";
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return "网页异常";
            }
        }
        /// <summary>
        /// 提交移交单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string submitYJD()
        {
            try
            {
                // Submits one transfer list: every file on it goes to 移交中, a log row per file and
                // one for the list are written, the list header is updated, and the file rows are
                // copied into AMS_Document_Received_WJ.
                string id = F("id");
                string yjdSql = "select * from AMS_Document_YJ where ID = '" + SqlText(id) + "'";
                DataSet yjdSDs = SQLCommon.ExecDataSetSQLScript(yjdSql);
                // The list must belong to the current user; otherwise, or when the query returns
                // null, the reply is 参数错误.
                if (yjdSDs != null && yjdSDs.Tables[0].Rows[0]["创建人"].ToString() == um.UserName)
                {
                    string yjdbh = yjdSDs.Tables[0].Rows[0]["移交单编号"].ToString();
                    string 状态 = yjdSDs.Tables[0].Rows[0]["状态"].ToString();
                    string guid = yjdSDs.Tables[0].Rows[0]["guid"].ToString();
                    // A list can be submitted from an empty status, from 待提交 or again after 驳回;
                    // 移交中 and later states are refused.
                    if (状态 != "" && 状态 != "待提交" && 状态 != "驳回")
                    {
                        return msg(false, "移交单状态为【" + 状态 + "】,不允许再次提交");
                    }
                    /////判断状态是否满足要求
                    string sqldrWJ = $@"select * from AMS_Document_WJ where 移交单编号 = '{SqlText(yjdbh)}' and 创建人='{um.UserName}'";
                    // Only files on this list that the current user created take part.
                    DataSet wjds = DBUtility.SQLCommon.GetSql(sqldrWJ);
                    if (wjds == null || wjds.Tables[0].Rows.Count == 0)
                    {
                        return msg(false, "移交单下没有添加文件,不允许提交");
                    }
                    //修改文件状态
                    string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    int saveToDB0;
                    if (wjds != null)
                    {
                        // "top 0" returns no rows but does return the log table's columns, so new
                        // log rows can be built with the right structure.
                        string sqlWJLog = "select top 0 * from AMS_Document_WJ_YJ_Log";
                        DataSet wjLogds = SQLCommon.GetSql(sqlWJLog);
                        // mf is reused for every file; the same six keys are overwritten on each
                        // pass, so the update sent always carries the current file's values.
                        Dictionary<string, string> mf = new Dictionary<string, string>();
                        //更新文件移交状态
                        foreach (DataRow r in wjds.Tables[0].Rows)
                        {
                            r.BeginEdit();
                            // The status is also changed in the in-memory row because this same
                            // table is copied into AMS_Document_Received_WJ after the header
                            // update, and backYJD later removes those copies by matching 状态 =
                            // '移交中'.
                            r["状态"] = "移交中";
                            mf["状态"] = "移交中";
                            r["移交人"] = um.UserName;
                            mf["移交人"] = um.UserName;
                            r["移交时间"] = now;
                            mf["移交时间"] = now;

                            //清空
                            r["驳回时间"] = DBNull.Value;
                            // DBNull.Value.ToString() is an empty string, so the database update
                            // gets empty text for the three 驳回 columns, while the in-memory row
                            // that gets copied holds real DBNull values.
                            mf["驳回时间"] = DBNull.Value.ToString();
                            r["驳回人"] = DBNull.Value;
                            mf["驳回人"] = DBNull.Value.ToString();
                            r["驳回原因"] = DBNull.Value;
                            mf["驳回原因"] = DBNull.Value.ToString();

                            r.EndEdit();
                            //更新操作日志
                            DataRow newRowOfLog = wjLogds.Tables[0].NewRow();
                            newRowOfLog.BeginEdit();
                            newRowOfLog["移交单编号"] = yjdbh;
                            newRowOfLog["wjguid"] = r["guid"];
                            newRowOfLog["文件编号"] = r["文件编号"];
                            newRowOfLog["文件名称"] = r["文件名称"];
                            newRowOfLog["操作"] = "提交";
                            newRowOfLog["操作时间"] = now;
                            newRowOfLog["操作人"] = um.UserName;
                            newRowOfLog.EndEdit();
                            wjLogds.Tables[0].Rows.Add(newRowOfLog);
                            //保存修改
                            saveToDB0 = SQLCommon.UpdateDataInfoS(mf.Keys.ToArray(), mf.Values.ToArray(), "AMS_Document_WJ",  "and", new string[] { "guid" }, new string[] {r["guid"].ToString()});
                        }
                        //追加添加操作日志
                        Dictionary<string, string> mf1 = new Dictionary<string, string>();
                        // Each log row is inserted on its own; columns left unset, such as ID, are
                        // DBNull and become empty strings in mf1.
                        foreach (DataRow item in wjLogds.Tables[0].Rows)
                        {
                            foreach (DataColumn col in wjLogds.Tables[0].Columns)
                            {
                                // Enumerable.Append returns a new sequence that is not kept, so it
                                // is the indexer on the next line that puts each column into mf1.
                                if (!mf1.Keys.Contains(col.ColumnName)) mf1.Keys.Append(col.ColumnName);
                                mf1[col.ColumnName] = item[col.ColumnName].ToString();
                            }
                            SQLCommon.AddDataInfo(mf1.Keys.ToArray(), mf1.Values.ToArray(), "AMS_Document_WJ_YJ_Log", "ID", "");
                        }
                    }
                    // The list header is updated after the files; its affected-row count alone
                    // decides whether the reply is success or 提交失败.
                    string sql = $"update AMS_Document_YJ set 状态 = '移交中',移交人='{um.UserName}',移交时间 = '{now}' where ID = '{SqlText(id)}'";
                    int saveToDB = SQLCommon.ExecuteSQL(sql);
                    if (saveToDB > 0)
                    {
                        // After the list log row is written, the in-memory file rows, now marked
                        // 移交中, are inserted into AMS_Document_Received_WJ; LoadYJDWJ reads them
                        // from there once the list is transferred or archived.
                        Add_YJ_Log(yjdbh, "提交", now, this.SessionUserName);
                        ///插入档案接受WJ表
                        SQLCommon.AddDataBaseInfo("AMS_Document_Received_WJ", wjds.Tables[0],"","");
                        InsertLog(um, IP, "档案二级-文件移交-提交移交单", $"提交成功,移交单编号:[{yjdbh}],移交人:[{um.UserName}]", guid);
                        return msg(true, "");
                    }//end  if (saveToDB > 0)
                    else
                    {
                        return msg(false, "提交失败");
                    }
                }
                else
                {
                    return msg(false, "参数错误");
                }

            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }

        }
        /// <summary>
        /// 移交单操作日志
        /// </summary>
        /// <param name="移交单编号"></param>
        /// <param name="操作"></param>
        /// <param name="操作时间"></param>
        /// <param name="操作人"></param>
        public void Add_YJ_Log(string 移交单编号, string 操作, string 操作时间, string 操作人)
        {

            // Writes one row to AMS_Document_YJ_Log with the list number, the action, its time and
            // the user; submitYJD and backYJD call it only after the list header update succeeds.
            Dictionary<string, string> mlmf = new Dictionary<string, string>();
            mlmf.Add("移交单编号", 移交单编号);
            mlmf.Add("操作", 操作);
            mlmf.Add("操作时间", 操作时间);
            mlmf.Add("操作人", 操作人);
            SQLCommon.AddDataInfo(mlmf.Keys.ToArray(), mlmf.Values.ToArray(), "AMS_Document_YJ_Log", "ID", "");
        }
        /// <summary>
        /// 删除移交单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string delYJD()
        {
            try
            {

                // Deletes a transfer list that has not been submitted and belongs to the current
                // user; whether files remain on it is checked by beforedelyjd, not here.
                string id = F("id");
                //添加条件  未提交/（状态 ='待提交' or 状态 is Null ）
                string yjdSql = "select * from AMS_Document_YJ where ID = '" + SqlText(id) + "' and (状态='待提交' or " + SQLCommon.getIsNull("状态") + ") ";
                DataSet yjdDs = SQLCommon.DataSetSQL(yjdSql);
                if (dbIsNull(yjdDs) || yjdDs.Tables[0].Rows[0]["创建人"].ToString() != um.UserName)
                {
                    return msg(false, "数据有误,请刷新后重试!");
                }
                string 移交单编号 = yjdDs.Tables[0].Rows[0]["移交单编号"].ToString();
                string 项目号 = yjdDs.Tables[0].Rows[0]["项目号"].ToString();
                string guid = yjdDs.Tables[0].Rows[0]["guid"].ToString();
                //添加条件  未提交/（状态 ='待提交' or 状态 is Null ）
                string deleSql = "delete from AMS_Document_YJ where ID = '" + SqlText(id) + "' and (状态='待提交' or " + SQLCommon.getIsNull("状态") + ") ";
                // A count of zero means no row matched at delete time; that case is logged as a
                // failure.
                int saveToDB = SQLCommon.ExecuteSQL(deleSql);
                if (saveToDB > 0)
                {
                    InsertLog(um, IP, "档案二级-文件移交-删除移交单", $"删除成功,移交单编号:[{移交单编号}]", guid);
                    return msg(true, "OK");
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件移交-删除移交单", $"删除失败,移交单编号:[{移交单编号}]", guid);
                    return msg(false, "删除失败");
                }
            }
            catch (Exception e)
            {

                new Error("", e.ToString());
                return msg(false, "操作异常");
            }
        }
        /// <summary>
        /// 打印移交单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string printToPDF()
        {
            try
            {
                try
                {
                    // Returns msgText as a success message without creating any document.
                    return msg(true, msgText);
                }
                catch (Exception ex)
                {
                    return msg(false, ex.ToString());
                }
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }
        }
        protected void InitParams()
        {
        }
        /// <summary>
        /// 撤回移交单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string backYJD()
        {
            try
            {
                // Withdraws a submitted list: the files go back to 待提交 but keep their 移交单编号, the
                // header is reset, and the copies made at submission are deleted.
                string id = F("id");
                string yjdSql = "select * from AMS_Document_YJ where ID = '" + SqlText(id) + "'";
                DataSet yjdDs = SQLCommon.ExecDataSetSQLScript(yjdSql);
                if (yjdDs != null && yjdDs.Tables[0].Rows[0]["创建人"].ToString() == um.UserName)
                {
                    string yjdbh = yjdDs.Tables[0].Rows[0]["移交单编号"].ToString();
                    string 状态 = yjdDs.Tables[0].Rows[0]["状态"].ToString();
                    string 项目号 = yjdDs.Tables[0].Rows[0]["项目号"].ToString();
                    string guid = yjdDs.Tables[0].Rows[0]["guid"].ToString();
                    // An empty status counts as 待提交 here, so a list with no status gets the "only
                    // 移交中" refusal.
                    if (string.IsNullOrEmpty(状态)) 状态 = "待提交";
                    if (状态 != "移交中")
                    {
                        return msg(false, "移交单状态为【" + 状态 + "】,只有移交中的移交单才能撤回");
                    }
                    /////判断移交单下的文件状态是否满足要求
                    string sqldrWJ = $@"select * from AMS_Document_WJ where 移交单编号 = '{SqlText(yjdbh)}'";
                    // All files with this list number are checked, whoever created them.
                    DataSet wjds = DBUtility.SQLCommon.GetSql(sqldrWJ);
                    if (wjds != null)
                    {
                        foreach (DataRow row in wjds.Tables[0].Rows)
                        {
                            string wjzt = row["状态"].ToString();
                            if (string.IsNullOrEmpty(wjzt)) wjzt = "待提交";
                            // One file already received or archived blocks the whole withdrawal,
                            // before any row is changed.
                            if (wjzt == "已移交" || wjzt == "已归档")
                            {
                                return msg(false, "文件【" + row["文件编号"].ToString() + "】状态为【" + wjzt + "】,不允许撤回");
                            }
                        }
                    }
                    //撤回
                    //更新移交文件状态
                    string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    int saveToDB0;

                    if (wjds != null)
                    {
                        string sqlWJLog = "select top 0 * from AMS_Document_WJ_YJ_Log";
                        DataSet wjLogds = SQLCommon.GetSql(sqlWJLog);
                        Dictionary<string ,string> mf = new Dictionary<string, string>();
                        //更新文件移交状态
                        foreach (DataRow r in wjds.Tables[0].Rows)
                        {
                            // Only 状态, 移交人 and 移交时间 are reset; 移交单编号 stays set, so the files
                            // remain on the list and can be submitted again.
                            r.BeginEdit();
                            r["状态"] = "待提交";
                            mf["状态"] = "待提交";
                            // As in submitYJD, DBNull.Value.ToString() is empty text, so the
                            // update writes empty strings into 移交人 and 移交时间.
                            r["移交人"] = DBNull.Value;
                            mf["移交人"] = DBNull.Value.ToString();
                            r["移交时间"] = DBNull.Value;
                            mf["移交时间"] = DBNull.Value.ToString();



                            r.EndEdit();
                            //更新操作日志
                            DataRow newRowOfLog = wjLogds.Tables[0].NewRow();
                            newRowOfLog.BeginEdit();
                            newRowOfLog["移交单编号"] = yjdbh;
                            newRowOfLog["wjguid"] = r["guid"];
                            newRowOfLog["文件编号"] = r["文件编号"];
                            newRowOfLog["文件名称"] = r["文件名称"];
                            newRowOfLog["操作"] = "撤回";
                            newRowOfLog["操作时间"] = now;
                            newRowOfLog["操作人"] = um.UserName;
                            newRowOfLog.EndEdit();
                            wjLogds.Tables[0].Rows.Add(newRowOfLog);
                            //保存修改
                            saveToDB0 = SQLCommon.UpdateDataInfoS(mf.Keys.ToArray(), mf.Values.ToArray(), "AMS_Document_WJ",  "and", new string[] { "guid" }, new string[] { r["guid"].ToString() });
                        }
                        //追加添加操作日志
                        Dictionary<string, string> mf1 = new Dictionary<string, string>();
                        foreach (DataRow item in wjLogds.Tables[0].Rows)
                        {
                            foreach (DataColumn col in wjLogds.Tables[0].Columns)
                            {
                                if (!mf1.Keys.Contains(col.ColumnName)) mf1.Keys.Append(col.ColumnName);
                                mf1[col.ColumnName] = item[col.ColumnName].ToString();
                            }
                            SQLCommon.AddDataInfo(mf1.Keys.ToArray(), mf1.Values.ToArray(), "AMS_Document_WJ_YJ_Log", "ID", "");
                        }
                    }
                    //更新移交单状态
                    string sql = $"update AMS_Document_YJ set 状态 = '待提交',移交人= null ,移交时间 = null where ID = '{SqlText(id)}'";
                    // The header update sets both columns to SQL null; its count decides whether
                    // the list log, the clean-up and the success reply follow.
                    int saveToDB = SQLCommon.ExecuteSQL(sql);
                    if (saveToDB > 0)
                    {
                        // After logging 撤回, the received copies with this list number that are
                        // still 移交中 are deleted, which removes the rows submitYJD inserted.
                        Add_YJ_Log(yjdbh, "撤回", now, this.SessionUserName);
                        //文件归档表相关文件
                        SQLCommon.DelDataInfoS("AMS_Document_Received_WJ", "and", new string[] { "移交单编号", "状态" }, new string[] { yjdbh, "移交中" });
                        InsertLog(um, IP, "档案二级-文件移交-撤回移交单", $"撤回成功,移交单编号:[{yjdbh}],项目号:[{项目号}]", guid);
                        return msg(true, "");
                    }
                    else
                    {
                        return msg(false, "撤回失败");
                    }
                }
                else
                {
                    return msg(false, "参数错误");
                }

            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }

        }
        #endregion

        #region 添加到移交单 移出移交单 页面

        /// <summary>
        /// 条码添加文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string tmyjwj()
        {
            // Adds one file to a list by barcode and answers with plain text: "OK" or a reason.
            try
            {
                //移交单编号
                string yjdbh = Q("yjdbh");
                //条码为卷或文件的条码
                string tm = Q("tm");
                #region  检测条码是否存在
                // The barcode is passed as a parameter; the update further down puts it into the
                // statement text through SqlText.
                string sql = "select * from AMS_Document_WJ where 条码 = @条码";
                SqlParameter pm = new SqlParameter("@条码", tm);
                DataSet ds = SQLCommon.ExecDataSetSQLScript(sql, new SqlParameter[] { pm });

                if (ds == null)
                {
                    return "未找到条码【" + tm + "】的文件信息";
                }
                // Two rows with the same barcode are refused, because the update below matches on
                // the barcode and would change both.
                if (ds.Tables[0].Rows.Count > 1)
                {
                    return "条码【" + tm + "】重复";
                }
                // With zero rows none of the branches runs and the method answers 操作失败.
                if (ds.Tables[0].Rows.Count == 1)
                {
                    string 移交单编号 = ds.Tables[0].Rows[0]["移交单编号"].ToString();
                    string 状态 = ds.Tables[0].Rows[0]["状态"].ToString();
                    string 文件编号 = ds.Tables[0].Rows[0]["文件编号"].ToString();
                    string 文件名称 = ds.Tables[0].Rows[0]["文件名称"].ToString();
                    string 项目号 = ds.Tables[0].Rows[0]["项目号"].ToString();
                    string guid = ds.Tables[0].Rows[0]["guid"].ToString();
                    //判断用户是否有关联权限
                    if (um.UserName != ds.Tables[0].Rows[0]["创建人"].ToString())
                    {
                        return "条码【" + tm + "】属于用户【" + ds.Tables[0].Rows[0]["创建人"]?.ToString() + "】负责";
                    }
                    // A file already on a list can be added again only if it was rejected; a
                    // rejected file moves to the new list and returns to 待提交.
                    if (状态 != "驳回" && 移交单编号 != "")
                    {
                        return "条码【" + tm + "】的文件已经被添加到移交单【" + 移交单编号 + "】中";
                    }
                    #endregion
                    // getdate() is SQL Server syntax; addWJToYJD uses SQLCommon.getDBNow() for the
                    // same time value.
                    string dwsql = "update AMS_Document_WJ set 移交单编号 = '" + SqlText(yjdbh) + "',移交时间=getdate(),移交人='" + SessionUserName + "',状态='待提交',添加类型='直接添加' where  条码 = '" + SqlText(tm) + "'";
                    int saveToDB = SQLCommon.ExecuteSQL(dwsql);


                    if (saveToDB > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件移交-直接添加文件", $"添加成功,文件编号:[{文件编号}],文件名称:[{文件名称}],移交单编号:[{yjdbh}],项目号:[{项目号}]", guid);
                        return "OK";
                    }
                    else
                    {
                        return ("添加失败...");
                    }
                }
                return "操作失败";
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return "网页异常";
            }

        }
        /// <summary>
        /// 从移交单移出案卷、文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string removeYJDWJ()
        {
            try
            {
                //文件的guid
                string guidList = F("guidList");


                // An empty guidList stays empty and the query becomes guid in (''), which normally
                // finds nothing and returns 未找到文件信息.
                if (guidList != "")
                    guidList = SqlInList(guidList);

                // Files created by other users are dropped silently by the owner condition.
                string sql = $@"select * from AMS_Document_WJ where guid in ('{guidList}') and 创建人='{um.UserName}'";
                DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);

                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "未找到文件信息");
                }
                // Files are removed one by one; when a later file is refused or fails, the earlier
                // ones stay removed.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string yjdbhInfo = row["移交单编号"].ToString();
                    string wjbh = row["文件编号"].ToString();
                    string wjmc = row["文件名称"].ToString();
                    string guid = row["guid"].ToString();
                    string wjzt = row["状态"].ToString();
                    // Files that are already submitted (移交中 or later) cannot be taken off a list;
                    // 待提交 and 驳回 can.
                    if (wjzt != "待提交" && wjzt != "驳回")
                    {
                        return msg(false, "文件已经提交,不能移除");
                    }
                    // Clearing 移交单编号, 移交时间, 移交人 and 添加类型 and setting 待提交 puts the file back among
                    // those that can be added to a list.
                    string updateSql = $@"update AMS_Document_WJ set 移交单编号 = null,移交时间=null,移交人=null,状态='待提交',添加类型=null where guid = '{guid}' and 创建人='{um.UserName}'";
                    int saveToDB =  SQLCommon.ExecuteSQL(updateSql);
                    if (saveToDB > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件移交-移除文件", $"移除成功,文件编号:[{wjbh}],文件名称:[{wjmc}],移交单编号:[{yjdbhInfo}]", guid);
                    }
                    else
                    {
                        return msg(false, "移出失败");
                    }
                }
                return msg(true, "");
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }
        }
        /// <summary>
        /// 统计移交单数量、案卷数量、文件数量
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string countNumber()
        {
            try
            {
                // type "ALL" or empty refreshes the file counts of all the user's open lists;
                // "YJD" refreshes one list; any other type replies with 0.
                string type = F("type");
                //移交单编号
                string yjdbh = F("yjdbh");
                long count = 0;
                // The reply carries the summed row counts returned by the updates, not a number of
                // files; the file counts themselves are written to 文件数.
                if (type.ToUpper() == "ALL" || type == "")
                {
                    count = countYJD();
                }
                else if (type.ToUpper() == "YJD")
                {
                    count = countYJDNumber(yjdbh);
                }
                return msg(true, count.ToString());
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }
        }
        /// <summary>
        /// 统计所有移交单的数量
        /// </summary>
        /// <returns></returns>
        public long countYJD()
        {
            // Refreshes 文件数 for every open list of the user (empty, 待提交 or 驳回) and returns the sum
            // of affected header rows, which with one header per list number is the number of such
            // lists.
            long count = 0;
            string selectSql = "select distinct(移交单编号) from AMS_Document_YJ where( (isnull(状态,'')='' or 状态='待提交' or 状态='驳回' ) and 创建人='" + um.UserName + "')";
            DataSet ds = SQLCommon.DataSetSQL(selectSql);

            if (dbIsNull(ds))
                return count;
            // distinct means a list number present on several rows is refreshed once, and that
            // update touches all of those rows.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string yjdbh = row["移交单编号"].ToString();
                count += countYJDNumber(yjdbh);
            }
            //处理默认值问题
            string updateSql = "update AMS_Document_YJ set 文件数 = '0' where isnull(文件数,'')= ''";
            // Afterwards any list in the table whose 文件数 is still null or empty, whatever its
            // owner, is set to '0'.
            SQLCommon.ExecuteSQL(updateSql);
            return count;
        }
        /// <summary>
        /// 更新单个移交单数量
        /// </summary>
        /// <param name="yjdbh"></param>
        /// <returns></returns>
        protected long countYJDNumber(string yjdbh)
        {
            // An empty number returns 0 without touching the database.
            if (yjdbh == "")
                return 0;
            // The same WHERE text serves the subquery on AMS_Document_WJ and the outer update on
            // AMS_Document_YJ, since both tables have 创建人 and 移交单编号 columns.
            string where = $" where 创建人='{um.UserName}' and 移交单编号='{SqlText(yjdbh)}'";
            string updateSql = $"update AMS_Document_YJ set 文件数=(select COUNT(*) " +
                $"from AMS_Document_WJ {where}) {where}";
            // The value returned is the number of header rows updated, usually 1, or 0 if the user
            // has no such list.
            return SQLCommon.ExecuteSQL(updateSql);
        }
        #endregion

        #endregion




        #region 批量添加项目下的文件
        /// <summary>
        /// 检测条码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string checktm()
        {
            // Answers "cf" when the barcode is taken and "OK" otherwise; with an id, that record's
            // own barcode does not count, so editing a file keeps its current barcode.
            string id = Q("id") ?? "";
            string tmh = Q("tmh") ?? "";
            string lx = Q("lx") ?? "";
            string tableName = "";
            // lx "aj" checks the 案卷 table and "wj" the file table; any other value leaves the
            // table name empty.
            if (lx == "aj") tableName = "AMS_Document_AJ";
            if (lx == "wj") tableName = "AMS_Document_WJ";

            DataSet ds = null;
            if (string.IsNullOrEmpty(id))
            {
                ds = SQLCommon.GetDataSet(tableName, "条码", tmh);
            }
            else
            {
                string sql = "select * from " + tableName + " where 条码 = @条码 and ID <> @ID";
                SqlParameter pm = new SqlParameter("@条码", tmh);
                SqlParameter pmId = new SqlParameter("@ID", id);
                ds = SQLCommon.ExecDataSetSQLScript(sql, new SqlParameter[] { pm, pmId });
            }

            // Any matching row counts as a clash.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return "cf";
            }
            else
            {
                return "OK";
            }
        }

        /// <summary>
        /// Creates or edits one file. data holds URL-encoded name=value pairs that are mapped to
        /// columns; wjid empty means a new file, ajid links it to a 案卷, and xmid scopes the number
        /// check to a project.
        /// </summary>
        [HttpPost]
        public string saveWJInfo()
        {
            string wjid = F("wjid") ?? "";
            string ajid = F("ajid") ?? "";
            string xmid = F("xmid") ?? "";
            string data = F("data");
            Dictionary<string, string> req = new Dictionary<string, string>();
            //将对应内容信息添加到req,共需要：id,mlbm,xmid,ajh,wjbh,wjmc,gdbm,mj,scdh,zrz,nd,bgqx,ys,gdr,bz
            string[] splits = data.Split('&');
            // A pair such as "wjbh=A1" becomes wjbh → "A1", "bz" with no '=' becomes bz → "", and
            // "x=1=2" is skipped. A name given twice makes Dictionary.Add throw, and this method
            // has no catch.
            foreach (string str in splits)
            {
                string[] nvobj = str.Split('=');

                if (nvobj.Length > 2)
                {
                    continue;
                }
                if (nvobj.Length < 2)
                {
                    req.Add(EvraroWeb.Server.UrlDecode(nvobj[0]), "");
                }
                else
                {
                    req.Add(EvraroWeb.Server.UrlDecode(nvobj[0]), EvraroWeb.Server.UrlDecode(nvobj[1]));
                }
            }

            //判断该文件编号是否已存在
            long count = 0;
            // 文件编号 must be unique within the project and the user's 二级部门代码; when editing, the
            // file's own ID is excluded. A missing wjbh pair makes req["wjbh"] throw.
            if (string.IsNullOrEmpty(wjid))
                count = SQLCommon.GetRecordCount("AMS_Document_WJ", " 文件编号='" + SqlText(req["wjbh"]) + "' and xmguid='" + SqlText(xmid) + "' and 二级部门代码='" + um.二级部门代码 + "'");
            else
                count = SQLCommon.GetRecordCount("AMS_Document_WJ", " id!='" + SqlText(wjid) + "' and 文件编号 = '" + SqlText(req["wjbh"]) + "' and xmguid='" + SqlText(xmid) + "' and 二级部门代码 = '" + um.二级部门代码 + "'");
            if (count >= 1)
            {
                return this.msg(false, "该文件编号已存在,请修改 文件编号!");
            }

            // The barcode is only checked for new files; for edits checktm is used instead.
            if (string.IsNullOrEmpty(wjid))
            {
                //判断该 条码是否已存在
                DataSet countDs = SQLCommon.GetDataInfo("AMS_Document_WJ", "条码", req["tm"], "ID");
                if (dbIsNotNull(countDs))
                {
                    return msg(false, "该条码已存在！");
                }
            }

            DataRow drajMain = null;
            ///所属案卷信息可为空
            if (!string.IsNullOrEmpty(ajid))
            {
                // A given ajid must match an existing 案卷 guid, or the save stops before anything
                // is written.
                string ajSql = $@"select * from AMS_Document_AJ where guid = '{SqlText(ajid)}'";
                DataSet ajDs = SQLCommon.ExecDataSetSQLScript(ajSql);
                if (ajDs == null || ajDs.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "参数错误,未找到案卷信息");
                }
                drajMain = ajDs.Tables[0].Rows[0];
            }

            // Only fields present in the posted data are written, so on edit a missing field keeps
            // its stored value.
            Dictionary<string, string> param = new Dictionary<string, string>();

            if(req.ContainsKey("wjbh")) param.Add("文件编号", req["wjbh"]);
            if (req.ContainsKey("wjmc")) param.Add("文件名称", req["wjmc"]);
            if (req.ContainsKey("zrz")) param.Add("责任者", req["zrz"]);
            if (req.ContainsKey("gdbm")) param.Add("归档部门", req["gdbm"]);
            if (req.ContainsKey("mj")) param.Add("密级", req["mj"]);
            if (req.ContainsKey("bgqx")) param.Add("保管期限", req["bgqx"]);
            if (req.ContainsKey("ys")) param.Add("页数", req["ys"]);
            if (req.ContainsKey("nd")) param.Add("年度", req["nd"]);
            if (req.ContainsKey("gdr")) param.Add("归档人", req["gdr"]);
            if (req.ContainsKey("tm")) param.Add("条码", req["tm"]);
            if(req.ContainsKey("yajh")) param.Add("案卷号", req["yajh"]);
            if (req.ContainsKey("bz")) param.Add("备注", req["bz"]);
            if(req.ContainsKey("xmh")) param.Add("项目号", req["xmh"]);
            if (req.ContainsKey("xmmc")) param.Add("项目名称", req["xmmc"]);

            // The department code and name always come from um and are not read from the posted
            // data.
            param.Add("二级部门代码", um.二级部门代码);
            param.Add("二级部门名称", um.二级部门名称);
            if (!string.IsNullOrEmpty(ajid))
            {
                // A linked 案卷 overrides any posted yajh value; the indexer works whether or not
                // 案卷号 was already in param.
                param["案卷号"] = drajMain["案卷号"].ToString();
                param.Add("案卷标题", drajMain["案卷名称"].ToString());
            }
                 
            // New rows also get a fresh GUID, the project and 案卷 guids and the creator; these keys
            // are not part of an edit.
            if (string.IsNullOrEmpty(wjid))
            {
                //新增
                string newGuid = Guid.NewGuid().ToString();
                param.Add("GUID", newGuid);
                param.Add("xmguid", xmid);
                param.Add("ajguid", ajid);
                param.Add("创建人", SessionUserName);

                long saveToDB = SQLCommon.AddDataInfo(param.Keys.ToArray(), param.Values.ToArray(), "AMS_Document_WJ", "ID", "");
                if (saveToDB > 0)
                {
                    // The value AddDataInfo returns is used as the ID and as the SerNum, so a new
                    // file's SerNum equals its ID, the same value loadWJList gives rows without
                    // one.
                    SQLCommon.UpdateSerNum("AMS_Document_WJ", saveToDB.ToString(), int.Parse(saveToDB.ToString()));
                    // The log text reads req["mj"] directly. After logging, every file in the
                    // table whose status is empty is set to 待提交.
                    InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", $"添加成功,文件编号:[{req["wjbh"]}],文件名称:[{req["wjmc"]}],密级:[{req["mj"]}]", newGuid);
                    //状态补偿
                    int count1 = SQLCommon.ExecuteSQL(@"update AMS_Document_WJ set 状态='待提交' where " + SQLCommon.getIsNull("状态"));

                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-新增项目文件", $"添加失败,文件编号:[{req["wjbh"]}],文件名称:[{req["wjmc"]}],密级:[{req["mj"]}]", newGuid);
                    return this.msg(false, "添加失败");
                }
                return this.msg(true, "OK");

            }
            else
            {
                //修改时间
                param.Add("修改时间", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // Loads the stored row so each changed field can be listed in the log.
                DataSet ds = SQLCommon.GetDataInfo("AMS_Document_WJ", "ID", wjid, " ID");
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "数据错误");
                }
                string changeInfo = "";
                DataRow dr = ds.Tables[0].Rows[0];
                // For every key whose stored text differs, a piece like ",页数:[3]改为[5] " is added;
                // unchanged fields are left out. 修改时间 is in param too, so it always shows as
                // changed.
                foreach (string key in param.Keys)
                {
                    if (dr[key].ToString() != param[key]) changeInfo += $",{key}:[{dr[key]?.ToString()}]改为[{param[key]}] ";
                }

                long saveToDB = SQLCommon.UpdateDataInfo(param.Keys.ToArray(), param.Values.ToArray(), "AMS_Document_WJ", "ID", wjid);
                if (saveToDB > 0)
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", $"修改成功{changeInfo}", dr["guid"].ToString());
                }
                else
                {
                    InsertLog(um, IP, "档案二级-文件登记与移交-修改文件", $"修改失败{changeInfo}", dr["guid"].ToString());
                    return this.msg(false, "修改失败");
                }
                return this.msg(true, "OK");
            }

        }







        #endregion
        #region 添加、编辑文件页面
        /// <summary>
        /// Returns the choices for one drop-down as {"data":[{"名称":...},...]}; data is null when no
        /// attribute matches the sx name.
        /// </summary>
        [HttpGet]
        public string loadcombox()
        {
            List<string> mjjb = GetMjListWithUserSMDJTemp();
            string name = Q("sx").ToUpper() ?? "";
            // The sx value is upper-cased, so "mj" and "MJ" select the same attribute.
            cShuXing cshuxing = SystemCodeInfo.DefaultCshuxing[name];
            ArrayList combo = null;
            if (cshuxing != null)
            {
                combo = new ArrayList();
                List<cJieDian> jd = cshuxing.JieDians;
                foreach (cJieDian j in jd)
                {
                    // The && binds first, so every node is kept for non-MJ attributes, while for
                    // MJ only the levels the user may see are kept.
                    if (name.ToUpper() == "MJ" && mjjb.Contains(j.Doc) || name.ToUpper() != "MJ")
                    {
                        Hashtable comboData = new Hashtable();
                        comboData["名称"] = j.Doc;
                        combo.Add(comboData);
                    }
                }
            }

            Hashtable jsondata = new Hashtable();
            jsondata["data"] = combo;
            return JSON.Encode(jsondata);
        }
        /// <summary>
        ///  获取当前密级设定中密级以下的密级信息
        /// </summary>
        /// <returns></returns>
        public List<string> GetMjListWithUserSMDJTemp()
        {
            // Starts from four levels and removes the ones above the user's UserSMJB: 核心 and 重要
            // keep all four, 一般 drops 机密, and 非密 keeps only 非密. Any other value keeps all four,
            // since the switch has no default branch.
            List<string> mjjb = new List<string>();
            mjjb.Add("非密");
            mjjb.Add("内部");
            mjjb.Add("秘密");
            mjjb.Add("机密");
            switch (um.UserSMJB)
            {
                case "核心":
                case "重要":
                    break;
                case "一般":
                    mjjb.Remove("机密");
                    break;
                case "非密":
                    mjjb.Remove("机密");
                    mjjb.Remove("秘密");
                    mjjb.Remove("内部");
                    break;
            }
            return mjjb;
        }
        #endregion
        /// <summary>
        /// 获取项目具体信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getinfo_XM()
        {

            // Builds the page set-up text for the project picker from the query configuration
            // found under guid, with a pager of 20 rows and getml_XM as the data URL.
            string guid = Q("guid");
            //文书档案归档移交
            if (guid == "")
            {
                // An empty guid falls back to this fixed configuration guid.
                guid = "3de04054-254e-454d-90cc-b917d73638eb";
            }

            //获取相应数据
            WorkFlowQuery wq = SystemCodeInfo.getWorkFlowQuery(guid);

            // A configuration that is missing or has no display fields ends with 参数错误.
            if (wq == null || wq.DisPlayField.Length == 0)
            {
                return msg(false, "参数错误");
            }

            // The default_ columns go before the configured ones, and TrimEnd removes the last
            // comma before the brackets are added.
            string colinfo = "'default_workcontrol','default_id','default_lx','default_da','default_see','default_sc',";

            string showWord = "";//填充框内容
            string colname = "{header:'序号',field:'default_xh',width:25,align:'left'},";
            colname += "{header:'选择',field:'default_xz',width:25,align:'left'},";  //表格初始化配置

            // showWord always ends with 'id', so the record id is part of every returned row.
            showWord = wq.Showword + "'id'";
            colname = (colname + wq.Colname).TrimEnd(',');
            colinfo = (colinfo + wq.Colinfo).TrimEnd(',');

            colinfo = "[" + colinfo + "]";
            colname = "[" + colname + "]";

            string defaultsort = "";
            if ((wq.DefaultSort ?? "") != "")
                defaultsort = wq.DefaultSort;
            else
                defaultsort = wq.DisPlayField[0].FieldName;
            int pagesize = 20;
            // The result is hand-built object text, not generated by a JSON library, so its
            // quoting follows the page script's parser.
            string pars = "{success:true,sys:{openTab:true},lcbh:'" + EvraroWebCode.Archive.SystemInfo.Service.BorrowInfo.defaultborrowworkflowname + "',info:{pagesize:" + pagesize + ",mlurl:'/AmsDocument_Person/getml_XM?guid=" + guid + "',colinfo:" + colinfo + ",colname:" + colname + ",showword:[" + showWord + "]}}";
            return pars;
        }



        /// <summary>
        /// 获取目录列表 DATA
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getml_XM()
        {

            #region 
            // Adds the configuration's TotalCondition to whatever sqlwhere already holds before
            // the page query runs.
            sqlwhere += wq.TotalCondition;
            ds = SQLCommon.GetPageData(table, "ID", orderby, "*", l, s, sqlwhere, out result, splist.ToArray());


            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return msg(false, "暂无数据");
            else
            {
                // A default_xz column is added and listed in dictionary so the grid shows it.
                ds.Tables[0].Columns.Add("default_xz");
                dictionary.Add("default_xz", "default_xz");

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    try
                    {
                        row.BeginEdit();
                        // Each row gets a link that runs the page's check() script; a failure on
                        // one row is logged and the loop goes on.
                        row["default_xz"] = "<a style='cursor:pointer;' href=javascript:check()>选择</a>";

                        row.EndEdit();

                    }
                    catch (Exception ex)
                    { writelog(ex.ToString()); }
                }

                return write(false, "");
            }
            #endregion
        }

        /// <summary>
        /// 获取可添加到移交单的文件列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string loadAddWJToYJDWJ()
        {
            try
            {
                string yjdbh = Q("yjdbh");
                // Only the user's files with no list and a blank or 待提交 status, or any 驳回 file,
                // can be picked; the yjdbh value read above is not used in the filter.
                string where = $" and ({SQLCommon.getIsNull("移交单编号")}  and ({SQLCommon.getIsNull("状态")} or 状态='待提交') or 状态='驳回') and 创建人='{um.UserName}'";

                // The defaultwhere pairs are read as in loadWJList, without the status codes: each
                // name that passes IsFieldName adds a LIKE filter.
                string defaultwhere = F("defaultwhere");
                string[] splitdefaultwhere = defaultwhere.Split('&');
                if (splitdefaultwhere.Length > 1)
                {
                    for (int i = 1; i < splitdefaultwhere.Length; i++)
                    {
                        string[] onewhere = splitdefaultwhere[i].Split('=');
                        if (onewhere.Length > 1 && onewhere[1].Trim().Length >= 1 && onewhere[0] != "word")
                        {
                            // Here the value goes to SqlText untrimmed, so leading or trailing
                            // spaces take part in the match.
                            if (onewhere[1].Trim() != "" && IsFieldName(onewhere[0].Trim()))
                                where = $"{where} and {onewhere[0].Trim()} like '%{SqlText(onewhere[1])}%'";
                        }
                    }
                }

                //排序条件
                if (!string.IsNullOrEmpty(sortOrder) && !string.IsNullOrEmpty(sortField))
                    orderby = " order by " + sortField + " " + sortOrder;
                else orderby = " order by 创建时间 desc";

                // This action reads AMS_Document_WJ directly and not the inherited table.
                ds = SQLCommon.GetPageData("AMS_Document_WJ", "id", orderby, "*", l, s, where, out result);

                if (dbIsNull(ds))
                {
                    return msg(false, "没有记录!");
                }

                //写列字典
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    dictionary.Add(col.ColumnName, col.ColumnName);
                }

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                    if (row["页数"].ToString().Equals(""))
                        row["页数"] = "0";
                    if (row["状态"].ToString().Equals(""))
                        row["状态"] = "待提交";
                    row.EndEdit();
                }

                return write(false, "");
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "网页异常");
            }
        }

        /// <summary>
        /// 向移交单添加文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string addWJToYJD()
        {
            try
            {
                // Puts chosen files on a list one by one, clearing their 案卷 link. The first file
                // that is already on another list, or whose update fails, ends the loop, and
                // earlier files stay added.
                string yjdbh = this.F("yjdbh");
                //默认直接添加
                string lx = this.F("lx") == "" ? "直接添加" : this.F("lx");
                // Same in-list handling as removeYJDWJ: an empty idList becomes in ('') and the
                // reply is 未找到文件信息.
                string idList = this.F("idList");
                //组装where 
                if (idList != "")
                    idList = SqlInList(idList);
                // Only blank, 待提交 and 驳回 files of the current user are read, so other IDs are
                // dropped silently.
                string sql = $"select * from AMS_Document_WJ where ID in ('{idList}') and ({SQLCommon.getIsNull("状态")} or 状态='待提交' or 状态='驳回') and 创建人='" + um.UserName + "'";
                DataSet ds = SQLCommon.ExecDataSetSQLScript(sql);

                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "未找到文件信息");
                }
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    string yjdInfo = row["移交单编号"].ToString();
                    string wjzt = row["状态"].ToString();
                    string wjbh = row["文件编号"].ToString();
                    string wjmc = row["文件名称"].ToString();
                    string guid = row["guid"].ToString();
                    string id = row["id"].ToString();
                    // A rejected file may move to a new list; any other file that still has a list
                    // number is refused.
                    if (wjzt != "驳回" && !string.IsNullOrEmpty(yjdInfo))
                    {
                        return msg(false, "该文件已经被添加到移交单【" + yjdInfo + "】中");
                    }
                    #region

                    // AJguid and 案卷号 are set to empty strings, so a file placed on a list is no
                    // longer tied to a 案卷.
                    string dwsql = "update AMS_Document_WJ set "
                        + "AJguid='',"
                        + "案卷号='',"
                        + "移交单编号 = '" + SqlText(yjdbh) + "',"
                        + "移交时间=" + SQLCommon.getDBNow() + ","
                        + "移交人='" + um.UserName + "',"
                        + "状态='待提交',"
                        + "添加类型='" + SqlText(lx) + "' where ID = '" + id + "' and 创建人='" + um.UserName + "'";
                    int saveToDB = SQLCommon.ExecuteSQL(dwsql);

                    if (saveToDB > 0)
                    {
                        InsertLog(um, IP, "档案二级-文件移交-直接添加文件", $"添加成功,文件编号:[{wjbh}],文件名称:[{wjmc}],移交单编号:[{yjdbh}]", guid);
                    }
                    else
                    {
                        return msg(false, "添加失败");
                    }
                    #endregion
                }
                return msg(true, "");
            }
            catch (Exception e)
            {
                new Error("", e.ToString());
                return msg(false, "操作异常");
            }




        }

        /// <summary>
        /// 获取一个项目涉及的操作日志
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getinfo_Log()
        {

            // Builds the set-up text for a log grid; the data URL sends type and guid on to
            // getml_Log.
            string guid = Q("guid");
            string type = Q("type");
            //根据type 选择 目录类型
            if (guid == "")
            {
                return msg(false, "参数错误");
            }

            //获取相应数据
            WorkFlowQuery wq = SystemCodeInfo.getWorkFlowQuery(guid);
            // The configuration must exist and list at least one display field.
            if (wq == null || wq.DisPlayField == null || wq.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }

            string colname = "{header:'序号',field:'default_xh',width:30,align:'center'},";

            colname = (colname + wq.Colname).TrimEnd(',');
            colname = "[" + colname + "]";

            // The page size comes from getPageSize for the request path, with 0 as the second
            // argument.
            int pagesize = getPageSize(HttpContext.Request.Path, 0);
            string openTab = "false";
            string btshezhi = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            string pars = "{success:true,btinfo:{" + btshezhi + "},sys:{openTab:" + openTab + "},info:{url:'/AmsDocument_Person/getml_Log?type=" + type + "&guid=" + guid + "',pagesize:" + pagesize + ",colname:" + colname + "}}";
            return pars;
        }

        /// <summary>
        /// 获取目录列表 Data--Log
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getml_Log()
        {

            try
            {
                // Sets the sort order, stores the type and hands over to the matching getLog
                // variant.
                if (sortField != "")
                {
                    //排序字段正常为表中的字段，如果是自定义列表需去掉排序字段中 m_。
                    if (sortField.StartsWith("m_"))
                    {
                        // Grid columns prefixed with m_ sort on the real column: "m_创建时间" becomes
                        // "创建时间".
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + sortField + " " + sortOrder;
                }
                else
                    orderby = " order by guid desc";
                // Stored in the type field because getLog reads that field to choose its filters.
                type = Q("type").ToLower();
                switch (type)
                {
                    // prowj and yjdwj both read file guids from AMS_Document_WJ, and yjd reads
                    // list guids from AMS_Document_YJ; any other type answers 参数错误.
                    case "prowj":
                        {
                            return getLog_ProWJ();
                        }
                    case "yjd":
                        {
                            return getLog_YJD();
                        }
                    case "yjdwj":
                        {
                            return getLog_YJDWJ();
                        }
                    default:
                        {
                            return msg(false, "参数错误");
                        }
                }

            }
            catch (Exception e)
            {
                return msg(false, "系统异常：" + e);
            }

        }

        public string getLog_ProWJ()
        {
            string tableName = "AMS_Document_WJ";
            return getLog(tableName);
        }
        protected string getLog_YJD()
        {
            string tableName = "AMS_Document_YJ";
            return getLog(tableName);
        }
        protected string getLog_YJDWJ()
        {
            string tableName = "AMS_Document_WJ";
            return getLog(tableName);
        }

        /// <summary>
        /// 获取日志信息
        /// </summary>
        /// <param name="tableName">选择从文件操作日志表，还是从移交单操作日志表中取数据</param>
        protected string getLog(string tableName)
        {
            //文件的guid  (尤其在文件页面 可直接过滤)
            string wjguid = this.F("wjguid");
            //移交单编号
            string yjdbh = this.F("yjdbh");
            //移交单guid
            string yjdguid = this.F("yjdguid");
            //添加查询条件
            string where1 = $" select distinct(guid) from {tableName}";
            // Log rows point to their record through 备注, which holds a guid. These subqueries
            // collect the guids in the chosen table and in its _Del table, so logs of deleted
            // records are found as well.
            string where2 = $" select distinct(guid) from {tableName}_Del";

            // Only records the current user created supply guids.
            string where3 = $" where 创建人='{um.UserName}'";

            //定义 ExtJS 流程按钮默认查询条件（定义 1 到 n 个查询条件）
            string defaultwhere = F("defaultwhere");
            // Only commonBH changes the filter, matching 文件编号 for file types or 移交单编号 for yjd.
            string[] splitdefaultwhere = defaultwhere.Split('&');
            if (splitdefaultwhere.Length > 1)
            {
                for (int i = 1; i < splitdefaultwhere.Length; i++)
                {
                    string[] onewhere = splitdefaultwhere[i].Split('=');
                    if (onewhere.Length > 1 && onewhere[1].Trim().Length >= 1 && onewhere[0] != "word")
                    {
                        if (onewhere[0].Trim() == "commonBH")
                        {
                            if (type == "prowj" || type == "yjdwj")
                            {
                                where3 = $"{where3} and 文件编号 like '%{SqlText(onewhere[1])}%'";
                            }
                            else if (type == "yjd")
                            {
                                where3 = $"{where3} and 移交单编号 like '%{SqlText(onewhere[1])}%'";
                            }
                        }
                        else if (type == "yjd")
                        {
                        }
                    }
                }
            }
            // prowj with a file guid keeps logs whose 备注 contains it; yjd with a list guid keeps
            // logs whose 备注 equals it; yjdwj limits the guid subqueries to one list number, and
            // its wjguid narrows to one file, while "-1" replaces the whole filter with "1=2".
            if (type == "prowj")
            {
                if (wjguid != "")
                    sqlwhere = $"{sqlwhere} and 备注 like '%"+SqlText(wjguid)+"%'";
            }
            else if (type == "yjd")
            {
                if (yjdguid != "")
                    sqlwhere = $"{sqlwhere} and 备注 = '" + SqlText(yjdguid) + "'";
            }
            else if (type == "yjdwj")
            {
                //主签订单下的所有文件
                where3 = $"{where3}and 移交单编号='{SqlText(yjdbh)}'";

                //仅显示某一文件相关的日志
                if (wjguid != "" && wjguid !="-1")
                    sqlwhere = $"{sqlwhere} and 备注 like '%"+SqlText(wjguid)+"%'";
                else if (wjguid == "-1")
                    sqlwhere = " and 1=2";
            }
            //非文件页面使用父单位guid限制
            if (yjdguid == ""||type != "yjd") 
                sqlwhere = $"{sqlwhere} and (备注 in ({where1}{where3}) or 备注 in ({where2}{where3}))";
           
            // Unless type is yjd with a list guid, the ownership clause on 备注 is added after the
            // branches, so it is also added after a " and 1=2". A yjdguid of "-1" then replaces
            // everything with 1=2, which returns no rows. The rows come from the inherited table;
            // tableName only feeds the subqueries.
            if (yjdguid == "-1")
                sqlwhere = $" and (1=2)";

            //获取信息
            ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "没有记录！");
            }
            return write(false, "");
        }
        /// <summary>
        /// 获取一个项目涉及的回收站中被删除的信息 
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getinfo_SeeDel()
        {

            // Same set-up text as getinfo_Log, but the grid data URL is getml_SeeDel.
            string guid = Q("guid");
            string type = Q("type");
            //根据type 选择 目录类型
            if (guid == "")
            {
                return msg(false, "加载查询设计器失败");
            }

            //获取相应数据
            WorkFlowQuery wq = SystemCodeInfo.getWorkFlowQuery(guid);
            // A missing configuration, or one without display fields, stops here.
            if (wq == null || wq.DisPlayField == null || wq.DisPlayField.Length == 0)
            {
                return msg(false, "加载配置文件失败");
            }


            string colname = "{header:'序号',field:'default_xh',width:30,align:'center'},";

            colname = (colname + wq.Colname).TrimEnd(',');
            colname = "[" + colname + "]";

            int pagesize = getPageSize(HttpContext.Request.Path, 0);
            string openTab = "false";
            string btshezhi = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:''";
            string pars = "{success:true,btinfo:{" + btshezhi + "},sys:{openTab:" + openTab + "},info:{url:'/AmsDocument_Person/getml_SeeDel?type=" + type + "&guid=" + guid + "',pagesize:" + pagesize + ",colname:" + colname + "}}";
            return pars;
        }

        /// <summary>
        /// 获取目录列表 Data--SeeDEL
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getml_SeeDel()
        {

            try
            {
                // The sort rules match getml_Log, including the m_ prefix.
                if (sortField != "")
                {
                    //排序字段正常为表中的字段，如果是自定义列表需去掉排序字段中 m_。
                    if (sortField.StartsWith("m_"))
                    {
                        sortField = sortField.Substring(2);
                    }
                    orderby = " order by " + sortField + " " + sortOrder;
                }
                else
                    orderby = " order by guid desc";
                // type, yjdguid and yjdbh are stored in fields because getDeleteLog reads them and
                // takes no arguments.
                type = Q("type").ToLower();
                //移交单guid
                yjdguid = this.F("yjdguid");
                //移交单编号
                yjdbh = this.F("yjdbh");
                return getDeleteLog();
            }
            catch (Exception e)
            {
                return msg(false, "系统异常：" + e);
            }

        }

        /// <summary>
        /// 获取目录列表 Data--SeeDEL
        /// </summary>
        /// <returns></returns>
        protected string getDeleteLog()
        {
            #region 添加筛选项处理
            // Reads the same defaultwhere format as loadWJList, but the key is isYJ with capital J
            // and the codes differ.
            string defaultwhere = this.F("defaultwhere");
            string[] splitdefaultwhere = defaultwhere.Split('&');
            if (splitdefaultwhere.Length > 1)
            {
                for (int i = 1; i < splitdefaultwhere.Length; i++)
                {
                    string[] onewhere = splitdefaultwhere[i].Split('=');
                    if (onewhere.Length > 1 && onewhere[1].Trim().Length >= 1 && onewhere[0] != "word")
                    {
                        // Status codes apply only to the prowj and yjdwj types: 1 means 待提交 with
                        // no list, or 驳回; 2 in transfer; 3 transferred or archived; 4 means 待提交
                        // with no list number; 0 or any other code adds nothing.
                        if (onewhere[0].Trim() == "isYJ")
                        {
                            ////是/否在移交单中   0 全部，1未添加，2待提交，3移交中，4可添加订单中（状态==待提交 and 移交单编号不为空）
                            if (type == "prowj" || type == "yjdwj")
                            {
                                // Unlike code 1 in loadWJList, a blank status does not count as
                                // 待提交 here.
                                if (onewhere[1].Trim() == "0")
                                {
                                    //全部
                                    sqlwhere = sqlwhere + "";

                                }
                                else if (onewhere[1].Trim() == "1")
                                {
                                    //未添加
                                    sqlwhere = $"{sqlwhere} and (状态 ='待提交' and {SQLCommon.getIsNull("移交单编号")} or 状态='驳回')";

                                }
                                else if (onewhere[1].Trim() == "2")
                                {
                                    //移交中
                                    sqlwhere = sqlwhere + " and (状态 ='移交中')";
                                }
                                else if (onewhere[1].Trim() == "3")
                                {
                                    //已移交
                                    sqlwhere = sqlwhere + " and (状态 ='已移交' or 状态 ='已归档')";
                                }
                                else if (onewhere[1].Trim() == "4")
                                {
                                    //可添加订单中
                                    sqlwhere = $"{sqlwhere} and (状态 ='待提交' and {SQLCommon.getIsNull("移交单编号")})";
                                }

                            }

                        }
                        else if (onewhere[1].Trim() != "")
                        {
                            //定义的条件 = （定义 ExtJS id 或者 name）：+ （值） 
                            if (IsFieldName(onewhere[0].Trim()))
                                sqlwhere = sqlwhere + $" and {onewhere[0].Trim()} like '%{SqlText(onewhere[1].Trim())}%'";
                        }
                    }
                }
            }
            #endregion
            // No space is added before "and", so a new condition is appended straight after the
            // last character of sqlwhere.
            sqlwhere = $"{sqlwhere}and 创建人='{um.UserName}'";
            // For yjdwj a non-empty list number narrows results to that list.
            if (type == "yjdwj")
            {
                if (yjdbh != "")
                    sqlwhere = $"{sqlwhere} and 移交单编号 = '{SqlText(yjdbh)}'";
            }
            ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());

            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return msg(false, "没有记录！");
            }

            // guid is added to the column dictionary only when it is missing, so calling this when
            // the key exists does not throw.
            if (!dictionary.ContainsKey("guid"))
                dictionary.Add("guid", "guid");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                try
                {
                    row.BeginEdit();
                    // Blank statuses are shown as 待提交 only for file types.
                    if (row["状态"].ToString().Equals("") && (type == "prowj" || type == "yjdwj"))
                        row["状态"] = "待提交";
                    row.EndEdit();
                }
                catch (Exception ex)
                { writelog(ex.ToString()); }
            }
            return write(false, "");
        }


        #region 档案接受
        /// <summary>
        /// 获取档案被移出的文件列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getReceiveYJDWJML()
        {
            try
            {

                // Lists the files of one transfer request (PGUID) that carry a given 选中移交状态, such
                // as the receive or reject values set by reeceiveFiles and rejectFiles.
                EvraroQueryUtils util = new EvraroQueryUtils();
                orderby = util.GetOrderBy(this);

                string rtype = Q("rtype");
                string pguid = Q("pguid");

                string table_bak = table;
                // table and idname are overwritten and are not set back afterwards; table_bak only
                // keeps the old name for this method.
                table = "AMS_DOCUMENT_WJ";//覆盖配置文件的文件名，使其在AMS_DOCUMENT_WJ表中查询
                idname = "ID";
                // PGUID ties the files to the request and 选中移交状态 to the chosen rtype; both values
                // pass through SqlText.
                sqlwhere = $"{sqlwhere} and PGUID='{SqlText(pguid)}' and 选中移交状态='{SqlText(rtype)}'";

                ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());

                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "没有记录！");
                }
                //写列字典
                ds.Tables[0].Columns.Add("default_cz");
                // default_cz and GUID are put in the dictionary first; the loop below skips names
                // already present, so they are not added twice.
                dictionary.Add("default_cz", "default_cz");
                dictionary.Add("GUID", "GUID");
                dictionary.ToString();

                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    if (!dictionary.Keys.Contains(col.ColumnName))
                    {
                        dictionary.Add(col.ColumnName, col.ColumnName);

                    }
                }

                //写列字典
                if (dictionary == null)

                    dictionary = new Dictionary<string, string>();
                DictionaryAdd("default_文件");
                // The delete column holds an HTML link that calls the page's removeFile script
                // with the row's GUID.
                ds.Tables[0].Columns.Add("default_删除");
                foreach (DataColumn col in ds.Tables[0].Columns)
                    DictionaryAdd(col.ColumnName);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    row.BeginEdit();
                    row["default_删除"] = "<a  style='cursor:pointer;'  href=javascript:removeFile('" + row["GUID"]?.ToString() + "')><img  align=absmiddle  border=0  src=/ext/resources/ext-theme-classic/images/icons/fam/cross.gif style=cursor:pointer;    alt=删除  title=删除 /></a>";
                    row.EndEdit();
                }
                // LoadGridUserCName is called on the 责任者 column before the page is written.
                QuaneMex.ProjClass.PersonManage.LoadGridUserCName(ds, "责任者", "责任者");
                return write(false, "");
            }
            catch (Exception e)
            {
                writelog(e.ToString());
                return msg(false, "系统异常：" + e);
            }

        }
        #endregion
        /// <summary>
        /// Returns the user's unit name and code, plus phone number, from USERMNG as
        /// {success:true,yjbm:'名称(代码)',phonenumber:'...'}.
        /// </summary>
        public string getInitMsg()
        {
            string returnStr = "";
            string yjbm = DBUtility.SQLCommon.GetCaptionValue("USERMNG", "登录名", um.UserName, "单位名称");
            string bmdm = DBUtility.SQLCommon.GetCaptionValue("USERMNG", "登录名", um.UserName, "单位代码");
            string tel = DBUtility.SQLCommon.GetCaptionValue("USERMNG", "登录名", um.UserName, "联系电话");
            // Values are placed inside single quotes without escaping, so a quote in a stored
            // value ends up inside the returned text.
            returnStr = returnStr + "{success:true,yjbm:'" + yjbm + "(" + bmdm + ")',phonenumber:'" + tel + "'}";

            return returnStr;
        }
        /// <summary>
        /// Writes an approval value to the auditgreen table: id "00" inserts a new row for the
        /// current user, and any other id updates auditgreen on that row.
        /// </summary>
        public string saveAudit()
        {
            string id = F("id");
            string audit = F("audit");
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (id == "00")
            {
                // The values line up with auditFields on the next line: user, the fixed name
                // "kjdayj", the posted value and the time.
                string[] auditValues = { um.UserName, "kjdayj", audit, time };
                string[] auditFields = { "auditman", "auditname", "auditgreen", "audittime" };
                long saveToDB = SQLCommon.AddDataInfo(auditFields, auditValues, "auditgreen", "ID", "");
                if (saveToDB > 0)
                {
                    return msg(true, "");
                }
                else
                {
                    return msg(false, "添加失败");
                }

            }
            else
            {
                // A count of zero means no row has that id, and the reply is 修改失败.
                int saveToDB = SQLCommon.UpdateDataInfo("auditgreen", audit, "auditgreen", "id", id);
                if (saveToDB > 0)
                {
                    return msg(true, "");
                }
                else
                {
                    return msg(false, "修改失败");
                }
            }
        }

        public string deleteAudit()
        {
            string id = F("id");


            // Deletes the auditgreen row with the posted ID; zero affected rows gives 删除失败.
            int saveToDB = SQLCommon.DelDataInfo("auditgreen", "ID", id);
            if (saveToDB > 0)
            {
                return msg(true, "");
            }
            else
            {
                return msg(false, "删除失败");
            }

        }
        public string reeceiveFiles()
        {
            string guids = F("guids");
            // Marks the listed files as received in 选中移交状态; "g1,g2" becomes in ('g1','g2'). end()
            // later turns these into 已移交.
            string sql = "update AMS_DOCUMENT_WJ set 选中移交状态='receive' where guid in (" + SqlQuotedList(guids) + ")";
            int saveToDB = SQLCommon.ExecuteSQL(sql);
            if (saveToDB > 0)
            {
                return msg(true, "");
            }
            else
            {
                return msg(false, "操作失败");
            }

        }


        public string rejectFiles()
        {
            string guids = F("guids");


            // Marks the listed files as refused; end() leaves them unchanged, and check() treats
            // them as decided.
            string sql = "update AMS_DOCUMENT_WJ set 选中移交状态='reject' where guid in (" + SqlQuotedList(guids) + ")";
            int saveToDB = SQLCommon.ExecuteSQL(sql);
            if (saveToDB > 0)
            {
                return msg(true, "");
            }
            else
            {
                return msg(false, "操作失败");
            }

        }


        /// <summary>
        /// 档案审核阶段提交前的检查工作
        /// </summary>
        /// <returns></returns>
        public string check()
        {
            // pguid is taken from the query string, and from the posted form if that is empty.
            string pguid = Q("pguid");
            if (pguid == "")
                pguid = this.F("pguid");
            // After the status backfill for this request, the task named by taskid is looked up so
            // the rule for its step can be chosen.
            taskID = Q("taskid");
            //设置默认状态
            SQLCommon.ExecuteSQL($@" update AMS_DOCUMENT_WJ set 状态='待提交' where pguid='{SqlText(pguid)}' and (状态 IS NULL OR 状态='')");

            // This local msg hides the msg method, which is why the calls below use this.msg.
            string msg = "";

            //获取表单信息
            wk = new IWorkFlow.WorkflowControl(SessionUserName, IP, Mac);
            // The task lookup may return null; the else branch then only requires at least one
            // file.
            IEntity.WorkFlow.WorkFlowTask tmrow = wk.GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskID, ref msg);
            //检验选择的文件情况
            DataSet ds = SQLCommon.GetDataInfoS("AMS_DOCUMENT_WJ", new string[] { "pguid" }, new string[] { pguid }, "ID");
            // The request's files are loaded first, so both task rules use the same set.
            if (tmrow != null)
            {
                // At the 申请 step at least one file must be on the request.
                if (tmrow.任务名称 == "申请")///申请阶段
                {
                    if (dbIsNull(ds))
                        return msg = this.msg(false, "请选择要移交的文件！");


                }
                else if (tmrow.任务名称 == "归档处事审核意见")
                {
                    // At the 归档处事审核意见 step every file must have a receive or reject choice; the
                    // first file without one stops the check. Any other step passes.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if ((row["选中移交状态"]?.ToString() ?? "") == "")
                            return this.msg(false, "请为所有文件选择接收或拒收！");

                    }

                }
                return this.msg(true, "");
            }
            else
            {
                if (dbIsNull(ds))
                    return msg = this.msg(false, "请选择要移交的文件！");
                else return this.msg(true, "");
            }
        }
        /// <summary>
        /// Ends a transfer request: files marked receive become 已移交, and the receiver, time,
        /// department and phone are written to the list with guid = pguid and to every file of the
        /// request.
        /// </summary>
        public string end()
        {
            string pguid = F("pguid");
            //状态更新已接收和已拒绝
            int saveToDB = SQLCommon.UpdateDataInfoS(new string[] { "状态" }, new string[] { "已移交" }, "AMS_DOCUMENT_WJ", "and", new string[] { "pguid", "选中移交状态" }, new string[] { pguid, "receive" });
            // The receiver data is written only when at least one file was received; if every file
            // was rejected, or the files were deleted, the reply is the failure message.
            if (saveToDB > 0)
            {
                //修改当前文件的接收人、接收时间、接收部门、接收人联系电话
                SQLCommon.UpdateDataInfoS(new string[] { "接收人", "接收时间", "接收部门", "接收人联系电话" }, new string[] { um.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), um.Department, um.PhoneNumber }, "AMS_DOCUMENT_YJ", "ID", new string[] { "guid" }, new string[] { pguid });
                // Every file under the request gets the receiver details, the rejected ones too,
                // since this update matches on pguid alone.
                SQLCommon.UpdateDataInfoS(new string[] { "接收人", "接收时间", "接收部门", "接收人联系电话" }, new string[] { um.Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), um.Department, um.PhoneNumber }, "AMS_DOCUMENT_WJ", "ID", new string[] { "pguid" }, new string[] { pguid });
                return msg(true, "");
            }
            else
            {
                return msg(false, "没有选择要接收的文件或文件在审核过程中被删除！");
            }
        }

        /// <summary>
        /// 获取密级数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string GetMJ()
        {
            // The four fixed levels are the fallback when no MJ attribute is set up.
            var returnValue = "[{\"id\":\"非密\",\"text\":\"非密\"},{\"id\":\"内部\",\"text\":\"内部\"},{\"id\":\"秘密\",\"text\":\"秘密\"},{\"id\":\"机密\",\"text\":\"机密\"}]";
            // With an MJ attribute the list is built from its nodes: nodes A and B give
            // [{"id":"A","text":"A"},{"id":"B","text":"B"}], and an attribute with no nodes gives
            // [].
            if (SystemCodeInfo.DefaultCshuxing != null && SystemCodeInfo.DefaultCshuxing["MJ"] != null)
            {
                returnValue = "";
                foreach (cJieDian jieDian in SystemCodeInfo.DefaultCshuxing["MJ"].JieDians)
                {
                    returnValue += $"{{\"id\":\"{jieDian.Doc}\",\"text\":\"{jieDian.Doc}\"}},";
                }
                returnValue = $"[{returnValue.TrimEnd(',')}]";
            }

            return returnValue;
        }


        //  附件数量变化触发更新档案是否有附件的信息
        /// <summary>
        /// 上传修改附件信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string UpdateElectronicInfo()
        {
            //文件的guid
            string fguid = F("fguid");
            //表名
            string tb = F("tb");
            // Only the two file tables are accepted, in any letter case, so tb never puts another
            // table name into the update.
            if (!new string[] { "AMS_Document_WJ", "AMS_Document_Received_WJ" }.Contains(tb, StringComparer.OrdinalIgnoreCase))
            {
                return msg(false, "更新文件信息失败");
            }
            // Counts the upload rows whose pguid equals the file guid.
            string sql = $"SELECT * FROM WORKFLOWUPLOADFILE WHERE pguid = '{SqlText(fguid)}'";
            DataSet ds = SQLCommon.GetDsSql(sql);
            if (ds == null || ds.Tables.Count == 0)
            {
                return msg(false, "更新文件信息失败");
            }
            // 更新电子文件接收情况，以及文件数量
            string fzxx = "无";
            // A file with no uploads gets ElectronicNum "0" and Electronic "无", and one with any
            // uploads gets the count and "有".
            if (ds.Tables[0].Rows.Count != 0)
            {
                fzxx = "有";
            }
            // The update matches on guid; zero affected rows is reported as a failure.
            int count = SQLCommon.UpdateDataInfo(new string[] { "ElectronicNum", "Electronic" }, new string[] { ds.Tables[0].Rows.Count.ToString() ?? "", fzxx }, tb, "guid", fguid);
            if (count < 1)
            {
                return msg(false, "更新文件信息失败");
            }
            return msg(true, "");
        }

        /// <summary>
        /// 获取 导入模板
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getInportExcel()
        {
            #region 建立列表数据

            //获取导入模板数据

            string name = SqlText(F("lcflmc"));
            // Builds the grid set-up for the import page from the template rows of the named Excel
            // model, or of 文书档案归档移交 when no name is given.
            if (name == "")//模版类型为空时则导入文件 
                name = "文书档案归档移交";
            // The template is found through NSWIZGBYJFL.说明, and its sheetName and bigTitle rows
            // are left out because they are not data columns; sernum sets the column order.
            DataSet ds = SQLCommon.DataSetSQL(@"select * from ExcelModel_ML where ExcelModel_ID = 
                                            (select ID from NSWIZGBYJFL where 说明='" + name + @"') 
                                            and 名称!='sheetName'  and 名称!='bigTitle' order by sernum asc");

            // The 序号, 操作 and 提示信息 columns come before the template columns.
            string colname = "{header:'序号',field:'default_xh',width:30,align:'center'},";
            colname += "{header:'操作',field:'操作',width:45,align:'center'},";
            colname += "{header:'提示信息',field:'default_xd',width:200,align:'left'},";

            string fieldCondition = "";
            if (dbIsNotNull(ds))
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    //此处的列需为导入目录的列名，不一定非得在页面的表格上显示
                    colname += "{header:'<span >" + row["名称"]?.ToString() + "</span> ', dataIndex: '" + row["名称"]?.ToString() + "', field: '" + row["名称"]?.ToString() + "',allowSort:false,  sortable: true,width: " + row["长度"]?.ToString() + ",headerAlign:'left',align:'left'},";
                    // fieldCondition holds each column's 说明, 类型 and 必填 so the page can check
                    // imported cells; a full-width colon in 说明 is turned into an ASCII one.
                    fieldCondition += "{'" + row["名称"]?.ToString() + "':{'说明':'" + row["说明"].ToString().Replace("：", ":") + "','类型':'" + row["类型"]?.ToString() + "','必填':'" + row["必填"]?.ToString() + "'}},";
                }
            }

            // The final commas are trimmed before the arrays are wrapped in brackets.
            colname = colname.TrimEnd(',');
            fieldCondition = fieldCondition.TrimEnd(',');
            colname = "[" + colname + "]";
            string openTab = "false";
            string btshezhi = "reshbtdis:false,reshbttxt:'刷新',newworkbtdis:true,newworkbttxt:'文件版本查询'";
            string pars = "{success:true,btinfo:{" + btshezhi + "},sys:{openTab:" + openTab + "},info:{colname:" + colname + ",fieldCondition:[" + fieldCondition + "]}}";
            return pars;
            #endregion

        }

        /// <summary>
        /// 保存导入的数据
        /// </summary>
        public string saveExcelTaskData()
        {
            // Saves rows from the import page into AMS_DOCUMENT_WJ. Each record is kept only in
            // template columns, given fixed columns, and inserted through ImportTask.
            string pdf_lcguid = F("sguid");
            string parentguid = F("pguid");//项目guid
            string flfw = SqlText(F("lcflmc"));
            if (flfw == "")//模版类型为空时则导入文件
                flfw = "文书档案归档移交";
            // Records are separated by '^' and fields by '&', each field being name=value; for
            // example "文件名称=X&页数=3^..." is one record with two fields.
            string data = F("data");
            #region 获取流程相关常规数据
            // lcbh is written into 移交单编号 of every imported row.
            string lcbh = F("lcbh");
            string msgstr = "";
            string tn = "AMS_DOCUMENT_WJ";

            App_Code.WorkFlowQuery wq = null;
            if (pdf_lcguid != "")
                wq = new App_Code.WorkFlowQuery(pdf_lcguid);

            #endregion

            #region 构造存储表
            DataSet dssave = new DataSet();
            DataTable dtsave = new DataTable();
            dssave.Tables.Add(dtsave);

            List<string> colnames = new List<string>();
            List<Dictionary<string, string>> dicList = new List<Dictionary<string, string>>();
            // Empty records, as made by a trailing '^', are skipped.
            string[] partdata = data.Split('^');

            List<string> requireKeys = new List<string>();

            foreach (string pdata in partdata)
            {
                if (pdata == "") continue;


                string[] onedata = pdata.Split('&');
                #region 拆分一条记录中的数据
                Dictionary<string, string> dic = new Dictionary<string, string>();

                foreach (string one in onedata)
                {
                    if (one == "") continue;
                    //获取多条记录中的 列名列表
                    string[] parts = one.Split('=');
                    // A field with more than one '=' is dropped, as are names starting with '_'
                    // other than "_id" and fields with an empty value.
                    if (parts.Length != 2) continue;
                    // parts[0][0] reads the first character, so a field that starts with '=' has
                    // an empty name and throws here.
                    if (parts[0][0] == '_' && parts[0] != "_id") continue;
                    if (parts[1] == "") continue;
                    if (!colnames.Contains(parts[0]))
                    {
                        dic.Add(parts[0], parts[1]);
                        // 只有电子文件 = 是 also stores 原件借阅状态 = 借出; any other value stores 在库.
                        if(parts[0] == "只有电子文件")
                        {
                            if (parts[1] == "是")
                            {
                                dic.Add("原件借阅状态", "借出");
                            }
                            else
                            {
                                dic.Add("原件借阅状态", "在库");
                            }
                        }
                    }
                    // requireKeys collects every field name seen in any record, in order of first
                    // appearance, plus 原件借阅状态 when 只有电子文件 is present.
                    if (!requireKeys.Contains(parts[0]))
                    {
                        requireKeys.Add(parts[0]);
                        if (parts[0] == "只有电子文件")
                        {
                            requireKeys.Add("原件借阅状态");
                        }
                    }
                }
                // A record needs at least two kept fields to be saved; one with a single field is
                // dropped.
                if (dic.Count > 1) dicList.Add(dic);

                #endregion
            }
            #region  根据字段配置 规定展示顺序
            // Reloads the same template as getInportExcel; its column names decide which posted
            // fields can reach the database.
            Dictionary<string, string> colNameForDb = new Dictionary<string, string>();
            DataSet tmds = SQLCommon.DataSetSQL(@"select * from ExcelModel_ML where ExcelModel_ID = 
                                            (select ID from NSWIZGBYJFL where 说明='" + flfw + @"') 
                                            and 名称!='sheetName'  and 名称!='bigTitle' order by sernum asc");
            foreach (DataRow row in tmds.Tables[0].Rows)
            {
                colNameForDb[row["名称"]?.ToString()??""] = row["名称"]?.ToString()??"";
            }
            // A table column is made for each collected name that the template also has, in the
            // order the names first appeared in the data.
            foreach (string col in requireKeys)
            {
                if (!colNameForDb.ContainsKey(col))
                    continue;
                if (!dtsave.Columns.Contains(col))
                {
                    dtsave.Columns.Add(col);
                }

            }


            #endregion

            // These six columns are always added after the template ones; a template column with
            // one of these names would make Columns.Add throw.
            dtsave.Columns.Add("guid");
            dtsave.Columns.Add("创建人");
            dtsave.Columns.Add("创建时间");
            dtsave.Columns.Add("移交单编号");
            dtsave.Columns.Add("pguid");
            dtsave.Columns.Add("移交人信息");


            //添加新改数据
            for (int i = 0; i < dicList.Count; i++)
            {
                Dictionary<string, string> dic = dicList[i];
                DataRow dr = dtsave.NewRow();
                foreach (string key in dic.Keys)
                {
                    // Fields not in the template are skipped, and table columns with no value in
                    // this record stay DBNull.
                    if (!colNameForDb.ContainsKey(key))
                        continue;
                    if (!colNameForDb.Keys.Contains(key))
                    {
                        continue;
                    }

                    dr[key] = dic[key];
                }
                // Each row gets a new guid, the importing user and time, the lcbh number, the
                // parent guid, and 移交人信息 made as "[" + login name + "]" + name.
                dr["guid"] = Guid.NewGuid().ToString();
                dr["创建人"] = um.UserName;
                dr["创建时间"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                dr["移交单编号"] = lcbh;
                dr["pguid"] = parentguid;
                dr["移交人信息"] = "[" + um.UserName + "]" + um.Name;
                dtsave.Rows.Add(dr);
            }

            #endregion

            #region 保存数据
            // The inherited result is set to ImportTask's 1 or 0, and that decides the reply.
            this.result = ImportTask(dssave, lcbh);
            if (this.result > 0)
                return msg(true, "OK");
            else
                return msg(false, "操作失败");
            #endregion
        }

        /// <summary>
        /// Inserts each row of the first table into AMS_DOCUMENT_WJ using all of its columns, and
        /// returns 1 when every insert reported success and 0 otherwise.
        /// </summary>
        public int ImportTask(DataSet ds, string lcbh)
        {
            List<string> allCountCol = new List<string>();
            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                allCountCol.Add(col.ColumnName);
            }
            //天加不存在的列
            List<string> notRepeatCol = new List<string>();
            // notRepeatCol lists every column except these four, but the inserts below use
            // allCountCol.
            List<string> repeatColumnList = new List<string>() { "移交单编号", "创建人", "创建时间","guid" };
           
            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                if (repeatColumnList.Contains(col.ColumnName))
                {
                    continue;
                }
                notRepeatCol.Add(col.ColumnName);
            }



            int ok = 1;
            // A failed row sets ok to 0 but the loop goes on, so the other rows are still
            // inserted.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                List<string> sl = new List<string>();
                foreach (string cols in allCountCol)
                {
                    // DBNull cells become empty strings, so every column is sent even where the
                    // record had no value.
                    sl.Add(row[cols].ToString());
                }
                string[] nameArr = allCountCol.ToArray();
                string[] nameVal = sl.ToArray();
                long saveToDB = SQLCommon.AddDataInfo(nameArr, nameVal, "AMS_DOCUMENT_WJ", "ID", "");
                if (saveToDB <= 0) ok = 0;
            }
            // With no rows the loop never runs and 1 is returned.
            return ok;
        }

        /// <summary>
        /// 项目下的文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string getProjectFiles_Ml()
        {
            // Lists project files with keyword search, status and time-range filters, then marks
            // matches in red before writing the page.
            try
            {
                EvraroQueryUtils util = new EvraroQueryUtils();
                // EvraroQueryUtils builds the ORDER BY text from this controller and turns
                // defaultwhere into a name-to-value dictionary.
                orderby = util.GetOrderBy(this);
                string defaultwhere = F("defaultwhere");
                // The keys read from it are searchword, searchfield, stime, etime and xmstate; a
                // missing key leaves its filter empty.
                Dictionary<string, string> dictionaryWhere = util.GetWhereDic(defaultwhere);
                string searchWord = "";
                if (dictionaryWhere.ContainsKey("searchword")) searchWord = dictionaryWhere["searchword"];
                string searchField = "";
                if (dictionaryWhere.ContainsKey("searchfield")) searchField = dictionaryWhere["searchfield"];
                string stime = "";
                if (dictionaryWhere.ContainsKey("stime")) stime = dictionaryWhere["stime"];
                string etime = "";
                if (dictionaryWhere.ContainsKey("etime")) etime = dictionaryWhere["etime"];
                string state = "";
                if (dictionaryWhere.ContainsKey("xmstate")) state = dictionaryWhere["xmstate"];
                //检索条件设置
                if (searchField != "" && IsFieldName(searchField))
                    sqlwhere = $"{sqlwhere} and {searchField} like '%{SqlText(searchWord)}%'";
                else
                    sqlwhere = $"{sqlwhere} and  (文件名称  like '%{SqlText(searchWord)}%'" +
                        $" or 责任者  like '%{SqlText(searchWord)}%'" +
                        $" or 项目名称  like '%{SqlText(searchWord)}%' )";
                // A state list "已移交,已归档" becomes in ('已移交','已归档'). The "''" prefix is stripped by
                // the quote trimming in SqlQuotedList, so it only adds '' when state begins with a
                // comma.
                if (state != "")
                    sqlwhere = $"{sqlwhere} and 状态 in ({SqlQuotedList("''" + state)})";
                // Both time limits are exclusive, and their text is compared as the database
                // compares it with 创建时间.
                if (stime != "")
                    sqlwhere = $"{sqlwhere} and 创建时间 > '{SqlText(stime)}'";
                if (etime != "")
                    sqlwhere = $"{sqlwhere} and 创建时间 < '{SqlText(etime)}'";

                //获取项目下的文件
                ds = SQLCommon.GetPageData(table, idname, orderby, "*", l, s, sqlwhere, out result, splist.ToArray());

                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return msg(false, "没有记录！");
                }
                //写列字典
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    if (!dictionary.Keys.Contains(col.ColumnName))
                    {
                        dictionary.Add(col.ColumnName, col.ColumnName);
                    }
                }

                //扩展筛选字段颜色
                if (searchWord != "")
                {
                    // Highlighting runs only when there is a keyword, and it changes only the
                    // DataSet being returned, not the stored data.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        try
                        {
                            dr.BeginEdit();
                            // With a valid search field only that column is marked; otherwise the
                            // same three columns that were searched are marked.
                            if (searchField != "")
                            {
                                foreach (DataColumn col in ds.Tables[0].Columns)
                                {

                                    if (searchField == col.ToString())
                                        dr[col] = dr[col].ToString().Replace(searchWord, "<span style='color:red;'>" + searchWord + "</span>") ?? "";
                                }
                            }
                            else
                            {
                                // String.Replace is case-sensitive, so a match found by LIKE
                                // without the same casing is not marked.
                                dr["文件名称"] = dr["文件名称"].ToString().Replace(searchWord ?? "", "<span style='color:red;'>" + searchWord + "</span>") ?? "";
                                dr["责任者"] = dr["责任者"].ToString().Replace(searchWord ?? "", "<span style='color:red;'>" + searchWord + "</span>") ?? "";
                                dr["项目名称"] = dr["项目名称"].ToString().Replace(searchWord ?? "", "<span style='color:red;'>" + searchWord + "</span>") ?? "";
                            }
                            dr.EndEdit();
                        }
                        catch (Exception e)
                        {
                            writelog(e.ToString());
                            // An error on any row ends the action with the exception text and no
                            // page is written.
                            return msg(false, "系统异常：" + e);
                        }
                    }
                }
                return write(false, "");
            }
            catch (Exception e)
            {
                writelog(e.ToString());
                return msg(false, "系统异常：" + e);
            }

        }

        /// <summary>
        /// 档案登记页面添加 修改手机号
        /// </summary>
        /// <returns></returns>
        public string setUsermngChange()
        {
            // Changes the phone number in USERMNG, but only for the signed-in user; the name check
            // ignores letter case.
            string userName = F("username");
            string phone = F("newphone");
            if (!string.Equals(userName, um.UserName, StringComparison.OrdinalIgnoreCase))
            {
                return msg(false, "无访问权限");
            }
            int saveToDB;
            // A missing phone value is written as an empty string.
            saveToDB = SQLCommon.UpdateDataInfo("联系电话", phone ?? "", "USERMNG", "登录名", userName ?? "");

            // The reply is success whatever count the update returns.
            return msg(true, "");
        }
    }
}
