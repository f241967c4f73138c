/*
 * Integration tests for borrowing documents, the lending desk, personal borrow lists, receiving
 * transfers and the workflow engine's task rules. Helpers seed archive files and workflow tasks
 * straight into the database. Borrow drives the real request path: select files, then submit. Each
 * test posts form actions as different users and checks both the message text in the reply and the
 * rows changed. Guids are unique per test because all tests in the class share one database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.Json;
using System.Text.RegularExpressions;
using DBUtility;
using Xunit;

namespace EvraroWeb.Tests
{
    /// <summary>
    /// 借阅 (流程 0-11)、借阅台、我的借阅、档案接收，以及流程引擎的规则
    /// </summary>
    public class WorkflowTests : WebTest
    {
        private const string W = "/AmsDocumentWork/";

        public WorkflowTests(AppFactory factory) : base(factory)
        {
            // The client is discarded; the call only starts the host so the app is built with this
            // class's settings before helpers use SQLCommon directly.
            factory.CreateClient();
        }

        // 已归档的文件，返回 ID
        private static string File(string guid, string dept, string mj)
        {
            // The number and barcode are derived from the guid: guid "br2" gives number "WJ-br2"
            // and barcode "TM-br2", which tests later look up by.
            return SQLCommon.AddDataInfo(new string[] { "guid", "文件编号", "文件名称", "密级", "条码", "二级部门代码" }, new string[] { guid, "WJ-" + guid, "名称" + guid, mj, "TM-" + guid, dept }, "AMS_Document_WJ", "ID", "").ToString();
        }

        // 流程任务，返回 ID
        private static string Task(string pguid, string node, string start, string attr, string user, string status, string delflag, string result)
        {
            // Always workflow 1; pguid ties the task to a borrow request's guid, and status,
            // delflag and result set the state the rule tests need.
            return SQLCommon.AddDataInfo(new string[] { "流程ID", "表单guid", "任务名称", "起始节点", "属性", "办理人", "Workstatus", "Delflag", "执行结果" }, new string[] { "1", pguid, node, start, attr, user, status, delflag, result }, "WORKFLOWTASK", "ID", "").ToString();
        }

        private static string One(string sql, string value)
        {
            DataSet ds = SQLCommon.DataSetSQL(sql, new SqlParameter("@v", value));
            // Returns null when no row matches, and the first column of the first row otherwise.
            return ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows[0][0].ToString();
        }

        // 选文件并提交借阅单，返回 {taskid, bh, pguid}
        private string[] Borrow(string user, params string[] ids)
        {
            foreach (string id in ids)
            {
                Post(user, W + "AmsDocumentSearch_SaveSelect", "sid", id, "type", "add");
            }
            string reply = Post(user, W + "AmsDocumentSearch_sumbit");
            // Task ID and request number are scraped from the script-like reply text, since it is
            // not plain JSON.
            string task = Regex.Match(reply, "taskid:'(\\d+)'").Groups[1].Value;
            string bh = Regex.Match(reply, ",bh:'([^']+)'").Groups[1].Value;
            // The request guid is looked up by number, giving {taskid, bh, pguid} for the caller.
            return new string[] { task, bh, One("select guid from AMS_Document_WJ_apply where 编号=@v", bh) };
        }

        [Fact]
        public void BorrowRequest()
        {
            string f1 = File("br1", "SCB", "机密"), f2 = File("br2", "SCB", "秘密");
            Assert.Equal("", Text(Post("zhangsan", W + "AmsDocumentSearch_SaveSelect", "sid", f1, "type", "add")));
            Post("zhangsan", W + "AmsDocumentSearch_SaveSelect", "sid", f2, "type", "add");
            // The selection list is kept per user, so lisi's pick of f2 survives zhangsan deleting
            // his own.
            Post("lisi", W + "AmsDocumentSearch_SaveSelect", "sid", f2, "type", "add");
            Assert.Equal("", Text(Post("zhangsan", W + "AmsDocumentSearch_SaveSelect", "sid", f2, "type", "delete")));
            Assert.Equal("1", One("select count(*) from AMS_Document_WJ_select where username=@v", "lisi"));
            Assert.Equal("参数错误", Text(Post("zhangsan", W + "AmsDocumentSearch_SaveSelect", "sid", f2, "type", "foo")));
            string reply = Post("zhangsan", W + "AmsDocumentSearch_sumbit");
            // Only f1 remains selected at submit time, hence one imported row.
            Assert.Contains("且导入1条数据", reply);
            string task = Regex.Match(reply, "taskid:'(\\d+)'").Groups[1].Value;
            string bh = Regex.Match(reply, ",bh:'([^']+)'").Groups[1].Value;
            DataRow apply = Rows("select * from AMS_Document_WJ_apply where 编号='" + bh + "'").Rows[0];
            Assert.Equal("1", apply["delflag"].ToString());
            // The applicant's display name is stored as (login)name.
            Assert.Equal("(zhangsan)张三", apply["借阅人姓名"]);
            DataRow jy = Rows("select * from AMS_Document_jieyue where wjguid='br1'").Rows[0];
            Assert.Equal(apply["guid"], jy["PGguid"]);
            Assert.Equal(task, jy["taskid"]);
            // Rounded day count between lend and due time: the default loan period is seven days.
            Assert.Equal(7, (int)Math.Round((Convert.ToDateTime(jy["到期时间"]) - Convert.ToDateTime(jy["借出时间"])).TotalDays));
            Assert.Equal("借阅审核中", One("select 状态 from AMS_Document_WJ where ID=@v", f1));
            // Submitting empties the user's selection list.
            Assert.Equal("0", One("select count(*) from AMS_Document_WJ_select where username=@v", "zhangsan"));

            Post("zhangsan", W + "AmsDocumentSearch_SaveSelect", "sid", f2, "type", "add");
            // Adding more selected files to an existing request needs its number; an empty djh is
            // refused.
            Assert.Equal("缺少参数", Text(Post("zhangsan", W + "AmsDocumentSearch_insertselect", "taskid", task, "djh", "", "pguid", apply["guid"].ToString())));
            Assert.Equal("", Text(Post("zhangsan", W + "AmsDocumentSearch_insertselect", "taskid", task, "djh", bh, "pguid", apply["guid"].ToString())));
            Assert.Equal(task, One("select taskid from AMS_Document_jieyue where wjguid=@v", "br2"));
            Assert.Equal("TM-br2", One("select 条码 from AMS_Document_jieyue where wjguid=@v", "br2"));
            Assert.Equal("借阅审核中", One("select 状态 from AMS_Document_WJ where ID=@v", f2));
        }

        [Fact]
        public void RequestForm()
        {
            string[] r = Borrow("zhangsan", File("rf1", "SCB", "内部"), File("rf2", "SCB", "内部"));
            string reply = Post("zhangsan", W + "AmsDocumentWorkflow_getInfo?TaskID=" + r[0]);
            Assert.Contains("wkguid:'" + r[1] + "',guid:'" + r[2] + "'", reply);
            // The applicant on their own start task may both save and submit.
            Assert.Contains("savedis:false,savetxt:'保存',nextdis:false,nexttxt:'提交'", reply);
            Assert.Equal("错误的单据", Text(Post("zhangsan", W + "AmsDocumentWorkflow_getInfo?TaskID=999999")));
            JsonElement ml = Json(Post("zhangsan", W + "AmsDocumentWorkflow_getml?pguid=" + r[2] + "&taskid=" + r[0]));
            Assert.Equal(2, ml.GetProperty("total").GetInt32());
            Assert.Equal("OK", Text(Post("zhangsan", W + "AmsDocumentWorkflow_check?djh=" + r[1])));

            string jy1 = One("select ID from AMS_Document_jieyue where wjguid=@v", "rf1"), jy2 = One("select ID from AMS_Document_jieyue where wjguid=@v", "rf2");
            string item = ml.GetProperty("data")[0].GetProperty("jyID").ToString();
            // stype=2 with tt=true sets the view flag of a single request item, checked next as
            // 浏览=1.
            Assert.Equal("1", Text(Post("zhangsan", W + "AmsDocumentWorkflow_select?id=" + item + "&stype=2&tt=true&taskid=" + r[0])));
            Assert.Equal("1", One("select 浏览 from 借阅申请_借阅单目录信息 where id=@v", item));
            // 别人借阅单的条目，不能借自己的任务修改或删除
            Borrow("lisi", File("rf3", "JSB", "非密"));
            string jy3 = One("select ID from AMS_Document_jieyue where wjguid=@v", "rf3");
            // Editing or deleting another user's item through one's own task is refused, with
            // different texts for each action.
            Assert.Equal("修改数据异常", Text(Post("zhangsan", W + "AmsDocumentWorkflow_select?id=" + jy3 + "&stype=2&tt=true&taskid=" + r[0])));
            Assert.Equal("删除失败", Text(Post("zhangsan", W + "AmsDocumentWorkflow_del?taskid=" + r[0] + "&id=" + jy3)));
            Assert.Equal("删除成功", Text(Post("zhangsan", W + "AmsDocumentWorkflow_del?taskid=" + r[0] + "&id=" + jy1)));
            // Deleting an item releases the file, clearing its status to empty.
            Assert.Equal("", One("select 状态 from AMS_Document_WJ where guid=@v", "rf1"));
            Assert.Equal("删除失败", Text(Post("zhangsan", W + "AmsDocumentWorkflow_del?taskid=" + r[0] + "&id=" + jy1)));
            Post("zhangsan", W + "AmsDocumentWorkflow_del?taskid=" + r[0] + "&id=" + jy2);
            // With no items left, the request can no longer be checked.
            Assert.Equal("获取流程失败或没有添加图号！", Text(Post("zhangsan", W + "AmsDocumentWorkflow_check?djh=" + r[1])));
        }

        [Fact]
        public void LendingDesk()
        {
            string ld1 = File("ld1", "BGS", "非密");
            Assert.Contains("url:'/AmsDocumentWork/AmsDocumentBorrowmng_getml?type=manager'", Post("dagly", W + "AmsDocumentBorrowmng_getinfo?type=manager"));
            Assert.Equal("条码异常", Text(Post("dagly", W + "AmsDocumentBorrowmng_lendto?type=borrow", "tm", "NOPE", "user", "lisi")));
            // A lend by barcode needs the borrower's user, name and department; an unknown barcode
            // is rejected first.
            Assert.Equal("", Text(Post("dagly", W + "AmsDocumentBorrowmng_lendto?type=borrow", "tm", "TM-ld1", "name", "李四", "user", "lisi", "bmcode", "JSB", "bmname", "技术部")));
            Assert.Equal("已借阅", One("select 状态 from AMS_Document_WJ where guid=@v", "ld1"));
            // 多选借出：已借出的和别的二级部门的文件不借
            string ld3 = File("ld3", "BGS", "非密"), ld4 = File("ld4", "SCB", "非密");
            // ld1 is already lent and ld4 belongs to another second-level department, so only ld3
            // is lent.
            Assert.Equal("", Text(Post("dagly", W + "AmsDocumentBorrowmng_lendto?type=borrowmul", "ids", ld1 + "," + ld3 + "," + ld4, "name", "张三", "user", "zhangsan")));
            // Still one loan row for ld1: the multi-lend did not lend it twice.
            Assert.Equal("1", One("select count(*) from AMS_Document_jieyue where wjguid=@v", "ld1"));
            Assert.Equal("已借阅", One("select 状态 from AMS_Document_WJ where guid=@v", "ld3"));
            Assert.Equal("", One("select 状态 from AMS_Document_WJ where guid=@v", "ld4"));
            Assert.Contains("TM-ld1", Post("dagly", W + "AmsDocumentBorrowmng_getml?type=manager"));
            Assert.Contains("TM-ld1", Post("dagly", W + "AmsDocumentBorrowmng_getml?type=borrow"));
            string jy = One("select ID from AMS_Document_jieyue where wjguid=@v", "ld1");
            Assert.Equal("已发送催还信息", Text(Post("dagly", W + "AmsDocumentBorrowmng_sendask", "ids", jy)));
            // The reminder text is built from the file's number and name.
            Assert.Equal("您有文件  [WJ-ld1]名称ld1 需要归还", One("select 内容 from SYS_MESSAGE where 接收人=@v and 发送人='dagly'", "lisi"));
            Assert.Equal("", Text(Post("dagly", W + "AmsDocumentBorrowmng_backto?type=back", "tm", "TM-ld1")));
            // Return by barcode marks the loan returned and clears the file status.
            Assert.Equal("是", One("select 是否归还 from AMS_Document_jieyue where ID=@v", jy));
            Assert.Equal("", One("select 状态 from AMS_Document_WJ where guid=@v", "ld1"));

            // 审批通过的借阅单：只借给申请人
            Borrow("zhangsan", File("ld2", "BGS", "非密"));
            // Forces the file into the approved state, as if the request had passed review.
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='已审核' where guid='ld2'");
            // An approved file can only go to its applicant; any other borrower is refused.
            Assert.Equal("该文件当前无法被借出", Text(Post("dagly", W + "AmsDocumentBorrowmng_lendto?type=borrow", "tm", "TM-ld2", "user", "lisi")));
            Assert.Equal("", Text(Post("dagly", W + "AmsDocumentBorrowmng_lendto?type=borrow", "tm", "TM-ld2", "user", "zhangsan")));
        }

        [Fact]
        public void MyBorrowings()
        {
            string[] r = Borrow("zhangsan", File("mb1", "SCB", "非密"));
            string mine = Post("zhangsan", W + "AmsDocumentBorrowmng_getml?type=myborrow");
            Assert.Contains("\"条码\":\"TM-mb1\"", mine);
            Assert.Contains("\"编号\":\"" + r[1] + "\"", mine);
            // Each user sees only their own borrowings.
            Assert.DoesNotContain("TM-mb1", Post("lisi", W + "AmsDocumentBorrowmng_getml?type=myborrow"));
            // An empty type is refused.
            Assert.Equal("操作异常", Text(Post("zhangsan", W + "AmsDocumentBorrowmng_getml?type=")));
        }

        [Fact]
        public void ReceiveTransfer()
        {
            const string P = "/AmsDocument_Person/";
            SQLCommon.AddDataInfo(new string[] { "guid", "移交单编号", "状态" }, new string[] { "rcv", "YJ-rcv", "移交中" }, "AMS_Document_YJ", "ID", "");
            foreach (string g in new string[] { "rc1", "rc2", "rc3" })
            {
                SQLCommon.AddDataInfo(new string[] { "guid", "pguid", "文件名称", "责任者" }, new string[] { g, "rcv", g, "zhangsan" }, "AMS_Document_WJ", "ID", "");
            }
            // Workflow 2 task on the transfer form, handled by dagly, so dagly can check and end
            // it.
            string task = SQLCommon.AddDataInfo(new string[] { "流程ID", "表单guid", "任务名称", "起始节点", "属性", "办理人", "Workstatus", "Delflag" }, new string[] { "2", "rcv", "归档处事审核意见", "否", "普通", "dagly", "3", "1" }, "WORKFLOWTASK", "ID", "").ToString();
            Assert.Equal("", Text(Post("dagly", P + "reeceiveFiles", "guids", "rc1,rc2")));
            // Check fails until every file of the transfer is marked as received or rejected.
            Assert.Equal("请为所有文件选择接收或拒收！", Text(Post("dagly", P + "check?pguid=rcv&taskid=" + task)));
            Assert.Equal("", Text(Post("dagly", P + "rejectFiles", "guids", "rc3")));
            string list = Post("dagly", P + "getReceiveYJDWJML?pguid=rcv&rtype=receive");
            Assert.Equal(2, Json(list).GetProperty("total").GetInt32());
            // The responsible person is shown here as name(login), the reverse of the borrow
            // request format.
            Assert.Contains("张三(zhangsan)", list);
            Assert.Equal("", Text(Post("dagly", P + "check?pguid=rcv&taskid=" + task)));
            Assert.Equal("", Text(Post("dagly", P + "end", "pguid", "rcv")));
            // Ending the transfer marks only received files as transferred; rc3, which was
            // rejected, is left out.
            Assert.Equal("已移交", One("select 状态 from AMS_Document_WJ where guid=@v", "rc1"));
            Assert.NotEqual("已移交", One("select 状态 from AMS_Document_WJ where guid=@v", "rc3"));
            // The receiver is stored as dagly's display name, not the login.
            Assert.Equal("王档案", One("select 接收人 from AMS_Document_YJ where guid=@v", "rcv"));
        }

        [Fact]
        public void StartTaskAndEditRule()
        {
            string[] r = Borrow("zhangsan", File("er1", "SCB", "非密"));
            DataRow t = Rows("select * from WORKFLOWTASK where ID=" + r[0]).Rows[0];
            // Submitting creates the start task "申请" for the applicant, with Workstatus 3 and
            // Delflag 1, linked to the request by guid and number.
            Assert.Equal(new object[] { "申请", "是", "zhangsan", 3L, 1L, r[2], r[1] }, new object[] { t["任务名称"], t["起始节点"], t["办理人"], Convert.ToInt64(t["Workstatus"]), Convert.ToInt64(t["Delflag"]), t["表单guid"], t["编号"] });
            Assert.Equal("zhangsan", One("select 创建人 from AMS_Document_WJ_apply where guid=@v", r[2]));

            // 可修改时删除不存在的条目答 删除失败，不可修改时答 参数错误
            Func<string, string, string> edit = (user, task) => Text(Post(user, W + "AmsDocumentWorkflow_del?taskid=" + task + "&id=0"));
            Assert.Equal("删除失败", edit("zhangsan", r[0]));
            Assert.Equal("参数错误", edit("lisi", r[0]));
            // An ordinary review task held by the applicant does not allow edits, but a rejected
            // (驳回) one does.
            Assert.Equal("参数错误", edit("zhangsan", Task(r[2], "借阅审核", "否", "普通", "zhangsan", "2", "1", "")));
            Assert.Equal("删除失败", edit("zhangsan", Task(r[2], "借阅审核", "否", "驳回", "zhangsan", "2", "1", "")));
            string withdrawn = Task(r[2], "申请", "是", "普通", "zhangsan", "2", "0", "撤回");
            // A withdrawn task (Delflag 0, result 撤回) allows no edits, and getInfo reports it as
            // withdrawn.
            Assert.Equal("参数错误", edit("zhangsan", withdrawn));
            Assert.Equal("已经撤回的任务", Text(Post("zhangsan", W + "AmsDocumentWorkflow_getInfo?TaskID=" + withdrawn)));
            // Once the start task's Workstatus changes to 1, editing through it is refused.
            SQLCommon.ExecuteSQL("update WORKFLOWTASK set Workstatus=1 where ID=" + r[0]);
            Assert.Equal("参数错误", edit("zhangsan", r[0]));
        }

        [Fact]
        public void ClaimBySFTaskOnlyOneUsed()
        {
            string[] r = Borrow("zhangsan", File("cl1", "SCB", "非密"));
            string mine = Task(r[2], "借阅审核", "否", "普通", "dagly", "2", "1", "");
            string other = Task(r[2], "借阅审核", "否", "普通", "lisi", "2", "1", "");
            string notice = Task(r[2], "借阅审核", "否", "知会", "zhangsan", "2", "1", "");
            Assert.Contains("nexttxt:'同意'", Post("dagly", W + "AmsDocumentWorkflow_getInfo?TaskID=" + mine));
            // Opening the same task twice must keep working for the holder.
            Assert.Contains("nexttxt:'同意'", Post("dagly", W + "AmsDocumentWorkflow_getInfo?TaskID=" + mine));
            Assert.Equal("3", One("select Workstatus from WORKFLOWTASK where ID=@v", mine));
            // Opening one task at a node sets it to Workstatus 3 and sets Delflag 0 on the sibling
            // task held by another user, which then reports as deleted.
            Assert.Equal("0", One("select Delflag from WORKFLOWTASK where ID=@v", other));
            Assert.Equal("已经删除的任务", Text(Post("lisi", W + "AmsDocumentWorkflow_getInfo?TaskID=" + other)));
            // Notice (知会) tasks are not removed by the claim.
            Assert.Equal("1", One("select Delflag from WORKFLOWTASK where ID=@v", notice));
            Post("zhangsan", W + "AmsDocumentWorkflow_getInfo?TaskID=" + notice);
            // Opening the notice task only sets its Workstatus to 1.
            Assert.Equal("1", One("select Workstatus from WORKFLOWTASK where ID=@v", notice));
        }
    }
}
