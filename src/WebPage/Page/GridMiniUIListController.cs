/*
 * Base for grid data controllers. Before each action it loads the signed-in user from USERMNG,
 * refusing with 403 if the user is absent, and reads paging and sort from the posted form. When
 * the query string names a guid, it also loads a query configuration that supplies the table, id
 * column, displayed columns and default sort. Actions then fill ds and result, and write turns
 * them into the grid JSON; the other members help with parameters, messages, logs, permission
 * checks and workflow-edit checks. All state sits in instance fields, which MVC creates per
 * request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using DBUtility;
using EvraroWebCode.Archive;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WebPage.Page
{
    /// <summary>
    /// MiniUI 表格页面的基类：每个请求先读入用户、分页、排序和查询配置，再执行 action
    /// </summary>
    public class GridMiniUIListController : Controller
    {
        /// <summary>
        /// UnsafeRelaxedJsonEscaping leaves Chinese text and characters such as &lt; and &amp;
        /// unescaped, so the span tags added by write reach the client as written.
        /// </summary>
        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private const int DefaultPageSize = 20;

        public UserMngInfo.UserMng um;
        public string sqlwhere = "";
        public string orderby = "";
        public DataSet ds;
        public Dictionary<string, string> dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Written by write as total; actions must set it, because write doesn't count ds.
        /// </summary>
        public int result;
        /// <summary>
        /// l and s get the same values as pagesize and pageindex in OnActionExecuting.
        /// </summary>
        public int l;
        public int s;
        public int pagesize;
        /// <summary>
        /// 1-based page number.
        /// </summary>
        public int pageindex;
        public string sortField = "";
        public string sortOrder = "";
        public string table = "";
        public string idname = "";
        public List<SqlParameter> splist = new List<SqlParameter>();
        public string defaultwherevalue = "";
        public string logmsg = "";
        public string taskID = "";
        public App_Code.WorkFlowQuery wq;
        public IWorkFlow.WorkflowControl wk;

        public string SessionUserName
        {
            // Falls back to the authenticated name while um is still null.
            get { return um != null ? um.UserName : User.Identity.Name; }
        }

        public string IP
        {
            get { return HttpContext.Connection.RemoteIpAddress?.ToString() ?? ""; }
        }

        public string Mac
        {
            get { return ""; }
        }

        public string msgno
        {
            // Gives {"success":false,"msg":{"text":"没有数据"}}.
            get { return msg(false, "没有数据"); }
        }

        public string msge
        {
            get { return msg(false, "参数错误"); }
        }

        [NonAction]
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // A login name missing from USERMNG ends the request with 403, and neither the action
            // nor base.OnActionExecuting runs.
            um = LoadUser(User.Identity.Name);
            if (um == null)
            {
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
                return;
            }
            sortField = F("sortField");
            sortOrder = F("sortOrder");
            int size;
            // A missing, non-numeric or non-positive pageSize falls back to 20.
            pagesize = l = int.TryParse(F("pageSize"), out size) && size > 0 ? size : DefaultPageSize;
            int index;
            // MiniUI 的 pageIndex 从 0 开始
            pageindex = s = (int.TryParse(F("pageIndex"), out index) && index > 0 ? index : 0) + 1;
            defaultwherevalue = F("defaultwhere");
            string guid = Q("guid");
            if (guid != "")
            {
                // Without a guid, wq stays null and the configuration block below is skipped.
                wq = SystemCodeInfo.getWorkFlowQuery(guid);
            }
            // An m_ prefix is dropped, and the name must be only word characters or dots because
            // it is spliced into SQL; sortField 'm_创建时间' with 'DESC' gives ' order by 创建时间 desc',
            // and any order other than desc is asc.
            string sort = sortField.StartsWith("m_") ? sortField.Substring(2) : sortField;
            if (sort != "" && Regex.IsMatch(sort, @"^[\w\.]+$"))
            {
                orderby = " order by " + sort + (sortOrder.ToLower() == "desc" ? " desc" : " asc");
            }
            if (wq != null)
            {
                table = wq.TableName;
                idname = wq.IdName;
                // 配置的条件以 @当前二级部门代码 指当前用户的二级部门
                splist.Add(new SqlParameter("@当前二级部门代码", um.二级部门代码));
                // Each displayed field maps to itself, so write outputs it under its own name; a
                // duplicate field name is added only once.
                foreach (App_Code.WorkFlowQueryField field in wq.DisPlayField ?? new App_Code.WorkFlowQueryField[0])
                {
                    DictionaryAdd(field.FieldName);
                }
                if (orderby == "")
                {
                    // Configured DefaultSort first, else the first displayed field, else no order;
                    // a valid client sort set above always wins.
                    string defaultSort = (wq.DefaultSort ?? "") != "" ? wq.DefaultSort : (wq.DisPlayField != null && wq.DisPlayField.Length > 0 ? wq.DisPlayField[0].FieldName : "");
                    orderby = defaultSort != "" ? " order by " + defaultSort : "";
                }
            }
            base.OnActionExecuting(context);
        }

        /// <summary>
        /// 按登录名从 USERMNG 读入用户，没有此用户时返回 null
        /// </summary>
        private static UserMngInfo.UserMng LoadUser(string loginName)
        {
            if (string.IsNullOrEmpty(loginName))
            {
                return null;
            }
            // If several rows match, only the first is used.
            DataSet data = SQLCommon.DataSetSQL("select * from USERMNG where 登录名=@登录名", new SqlParameter("@登录名", loginName));
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = data.Tables[0].Rows[0];
            UserMngInfo.UserMng user = new UserMngInfo.UserMng();
            user.UserName = row["登录名"].ToString();
            user.Name = row["姓名"].ToString();
            user.Department = row["单位名称"].ToString();
            user.二级部门代码 = row["二级部门代码"].ToString();
            user.二级部门名称 = row["二级部门名称"].ToString();
            user.PhoneNumber = row["联系电话"].ToString();
            user.Role = row["角色"].ToString();
            user.UserSMJB = row["涉密级别"].ToString();
            user.FunctionCode = row["功能代码"].ToString();
            return user;
        }

        protected string F(string name)
        {
            // For requests without form content every field reads as "", and so does a missing
            // field.
            return Request.HasFormContentType ? Request.Form[name].ToString() : "";
        }

        protected string Q(string name)
        {
            return Request.Query[name].ToString();
        }

        /// <summary>
        /// 从 "a=1&amp;b=2" 形式的字符串中取 key 的值，没有时返回 ""
        /// </summary>
        protected string QueryString(string query, string key)
        {
            // Parts without '=' or starting with it are skipped, the first match wins and nothing
            // is URL-decoded, so 'a=1&b=x%20y' with key 'b' gives 'x%20y'.
            foreach (string part in (query ?? "").Split('&'))
            {
                int at = part.IndexOf('=');
                if (at > 0 && part.Substring(0, at) == key)
                {
                    return part.Substring(at + 1);
                }
            }
            return "";
        }

        protected int getPageSize(string path, int defaultSize)
        {
            return DefaultPageSize;
        }

        protected string msg(bool success, string message)
        {
            // The text is JSON-encoded, so quotes in it are escaped; null becomes an empty text.
            return "{\"success\":" + (success ? "true" : "false") + ",\"msg\":{\"text\":" + JsonSerializer.Serialize(message ?? "", JsonOptions) + "}}";
        }

        protected string write(bool flag = false, string extra = "")
        {
            return write("", null, null);
        }

        /// <summary>
        /// 把 ds 的第一张表按 dictionary 的列映射写成表格 JSON：{total:…,data:[…]}；mode 为 "redtext" 时把 words 标红
        /// </summary>
        protected string write(string mode, List<string> words, List<string> skipColumns)
        {
            Regex red = null;
            // Highlighting needs redtext mode and at least one word; the words are escaped, so
            // they match literally and ignore case.
            if (mode == "redtext" && words != null && words.Count > 0)
            {
                // The first alternative matches whole HTML tags and keeps them as they are, so
                // words inside markup are never wrapped; words ['档案'] turn 'a档案b' into 'a<span
                // style='color:red;'>档案</span>b'.
                red = new Regex("(<[^>]*>)|(" + string.Join("|", words.Select(Regex.Escape)) + ")", RegexOptions.IgnoreCase);
            }
            StringBuilder json = new StringBuilder("{\"total\":" + result + ",\"data\":[");
            if (!dbIsNull(ds))
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Keys are column names and values are JSON names; a column missing from the
                    // table gives "".
                    foreach (KeyValuePair<string, string> pair in dictionary)
                    {
                        object value = dt.Columns.Contains(pair.Key) ? dt.Rows[i][pair.Key] : "";
                        if (value is DBNull)
                        {
                            value = "";
                        }
                        else if (value is DateTime)
                        {
                            value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (value is string)
                        {
                            // Backslash-quote pairs in stored text become plain quotes before
                            // encoding.
                            string text = ((string)value).Replace("\\\"", "\"");
                            // skipColumns is compared with the JSON names, not the column names.
                            if (red != null && (skipColumns == null || !skipColumns.Contains(pair.Value)))
                            {
                                text = red.Replace(text, m => m.Groups[1].Success ? m.Value : "<span style='color:red;'>" + m.Value + "</span>");
                            }
                            value = text;
                        }
                        item[pair.Value] = value;
                    }
                    // 序号
                    item["default_xh"] = (pageindex - 1) * pagesize + i + 1;
                    json.Append(i > 0 ? "," : "").Append(JsonSerializer.Serialize(item, JsonOptions));
                }
            }
            return json.Append("]}").ToString();
        }

        protected void DictionaryAdd(string column)
        {
            if (!dictionary.ContainsKey(column))
            {
                dictionary.Add(column, column);
            }
        }

        /// <summary>
        /// Every cell becomes its ToString() text, with DBNull as "", keyed by column name.
        /// </summary>
        protected ArrayList DataTable2ArrayList(DataTable table)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in table.Rows)
            {
                Hashtable item = new Hashtable();
                foreach (DataColumn column in table.Columns)
                {
                    item[column.ColumnName] = row[column] is DBNull ? "" : row[column].ToString();
                }
                list.Add(item);
            }
            return list;
        }

        protected string ParseDateTime(string value)
        {
            DateTime time;
            // Parsed with the current culture; empty or unparsable input gives "".
            return DateTime.TryParse(value, out time) ? time.ToString("yyyy-MM-dd") : "";
        }

        protected bool dbIsNull(DataSet data)
        {
            // Only the first table is checked.
            return data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0;
        }

        protected bool dbIsNotNull(DataSet data)
        {
            return !dbIsNull(data);
        }

        protected bool CheckFucntion(string functionCode)
        {
            // Matching the quoted code means a code that is only part of another isn't matched; um
            // must be loaded first.
            return (um.FunctionCode ?? "").Contains("'" + functionCode + "'");
        }

        /// <summary>
        /// 当前用户是否还能修改此流程任务：未删除、待他办理，且在起始节点或被驳回
        /// </summary>
        protected bool isWorkFlowEdit(string taskId)
        {
            string error;
            // The cast reaches the base method with out msg, which finds only tasks whose 办理人 is
            // the current user, so another user's task gives false.
            IEntity.WorkFlow.WorkFlowTask task = ((IWorkFlow.WorkFlow)new IWorkFlow.WorkflowControl(SessionUserName, IP, Mac)).GetWorkFlowTaskInfoWFOnlyWorkflowAndForm("", taskId, out error);
            // Any 起始节点 other than '否' counts as a start node, so an empty value also passes.
            return task != null && task.Delflag != 0 && (task.Workstatus == 2 || task.Workstatus == 3) && (task.起始节点 != "否" || task.属性 == "驳回");
        }

        /// <summary>
        /// 写一条操作日志，备注一般为所操作记录的 guid
        /// </summary>
        protected void InsertLog(UserMngInfo.UserMng user, string ip, string module, string content, string remark)
        {
            string[] fields = new string[] { "guid", "登录名", "姓名", "二级部门代码", "二级部门名称", "IP", "类别", "内容", "备注" };
            // user is read directly and must not be null; fields and values pair by position.
            string[] values = new string[] { Guid.NewGuid().ToString(), user.UserName, user.Name, user.二级部门代码, user.二级部门名称, ip, module, content, remark };
            SQLCommon.AddDataInfo(fields, values, "SYS_OPERATELOG", "ID", "");
        }

        protected void writelog(object log)
        {
            // Passes the request path and the log's text to Error; a null log gives empty text.
            new Error(Request.Path, log == null ? "" : log.ToString());
        }
    }
}
