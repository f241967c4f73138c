/*
 * Exercises the personal archive endpoints under /AmsDocument_Person/. These cover profile and
 * phone changes, file registration, the secrecy-level list filtered by clearance, the my-files
 * list by state, file deletion rules, and transfer orders through fill, submit, withdraw and
 * delete. They also cover audit phrases and Excel import. Helpers post as a named user, then read
 * the database back with Val or Rows to check what the endpoint stored. Some tests call the query,
 * person and contract classes directly. Two tests change seeded USERMNG rows and set them back at
 * the end, so later tests see the seeded values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using DBUtility;
using PelroDex.Base;
using PelroDex.ProjClass;
using QuaneMex.ProjClass;
using Xunit;

namespace EvraroWeb.Tests
{
    public class PersonTests : WebTest
    {
        private const string P = "/AmsDocument_Person/";
        // 查询配置 (seed.sql)：我的文件、我的移交单、项目下的文件
        private const string MyFiles = "?guid=c0000000-0000-0000-0000-000000000011";
        private const string MyOrders = "?guid=c0000000-0000-0000-0000-000000000012";
        private const string ProjectFiles = "?guid=c0000000-0000-0000-0000-000000000013";

        public PersonTests(AppFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// Sends a GET with the user name in the X-Remote-User header and blocks for the body. A
        /// fresh client is made for each call, so one call's header never carries into another.
        /// </summary>
        private string Get(string user, string path)
        {
            HttpClient client = Factory.CreateClient();
            client.DefaultRequestHeaders.Add("X-Remote-User", user);
            return client.GetStringAsync(path).Result;
        }

        /// <summary>
        /// 查询结果：列以 | 连接，行以 , 连接
        /// </summary>
        private static string Val(string sql)
        {
            // For example, rows (1,a) and (2,b) give 1|a,2|b. No rows give an empty string, and a
            // DBNull cell prints as empty, which the import checks rely on.
            return string.Join(",", Rows(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        /// <summary>
        /// 表格回复中各行的 文件编号 (排序后以逗号连接)；没有表格时返回消息
        /// </summary>
        private static string Codes(string reply)
        {
            JsonElement data;
            if (!Json(reply).TryGetProperty("data", out data))
            {
                return Text(reply);
            }
            // The ordinal sort makes the result independent of the grid's own row order, so
            // MF-1,MF-5 compares equal whatever sort the server applies.
            return string.Join(",", data.EnumerateArray().Select(r => r.GetProperty("文件编号").GetString()).OrderBy(c => c, StringComparer.Ordinal));
        }

        /// <summary>
        /// 登记一个文件，返回它的 ID
        /// </summary>
        private string AddWJ(string user, string wjbh)
        {
            // The file goes under project X-user and gets barcode T plus its code. The barcode
            // tests rely on this: OR-2 gets TOR-2.
            Assert.True(Ok(Post(user, P + "saveWJInfo", "xmid", "X-" + user, "data", "wjbh=" + wjbh + "&wjmc=文件" + wjbh + "&mj=非密&tm=T" + wjbh)));
            // The ID is looked up by 文件编号, so every test must use file codes that no other test
            // uses.
            return Val("select ID from AMS_Document_WJ where 文件编号='" + wjbh + "'");
        }

        private string NewYJD(string user)
        {
            Assert.True(Ok(Post(user, P + "createYJD")));
            // Relies on the order just created having the highest ID among that user's orders.
            return Val("select max(ID) from AMS_Document_YJ where 创建人='" + user + "'");
        }

        [Fact]
        public void Me_ShowsAndChangesPhone()
        {
            JsonElement me = Json(Post("zhangsan", P + "getStaticInfo"));
            Assert.Equal("zhangsan", me.GetProperty("um_userName").GetString());
            Assert.Equal("生产部", me.GetProperty("um_erDepartment").GetString());
            // lisi may change his own phone, but zhangsan changing lisi's phone is refused, and
            // the stored phone stays the one lisi set.
            Assert.True(Ok(Post("lisi", P + "setUsermngChange", "username", "lisi", "newphone", "13911112222")));
            Assert.Equal("无访问权限", Text(Post("zhangsan", P + "setUsermngChange", "username", "lisi", "newphone", "13800000000")));
            Assert.Equal("13911112222", Val("select 联系电话 from USERMNG where 登录名='lisi'"));
            // The reply is a JavaScript-style literal with unquoted keys and single quotes, so it
            // is compared as a string rather than parsed as JSON.
            Assert.Equal("{success:true,yjbm:'技术部(JSB)',phonenumber:'13911112222'}", Post("lisi", P + "getInitMsg"));
        }

        [Fact]
        public void RegisterFile_SavesEditsAndRefusesDuplicates()
        {
            Assert.Contains(".pdf", Get("zhangsan", P + "loadcombox?sx=WJLX"));
            Assert.Equal(4, Json(Post("zhangsan", P + "GetMJ")).GetArrayLength());
            // checktm answers OK for a free barcode and cf once the barcode is taken. It answers
            // OK again when the owning file's id is passed, so editing a file does not clash with
            // its own barcode.
            Assert.Equal("OK", Get("zhangsan", P + "checktm?lx=wj&tmh=RG-T1"));
            SQLCommon.ExecuteSQL("insert into AMS_Document_AJ (guid, 案卷号, 案卷名称) values ('RG-AJ', 'AJ-9', '卷一')");
            // wjmc is URL-encoded inside the data field and is stored decoded, as the 文件名称 check
            // in the next assertion shows.
            Assert.Equal("OK", Text(Post("zhangsan", P + "saveWJInfo", "xmid", "RG-X", "ajid", "RG-AJ", "data", "wjbh=RG-1&wjmc=%E7%99%BB%E8%AE%B0&mj=非密&tm=RG-T1")));
            DataRow r = Rows("select * from AMS_Document_WJ where 条码='RG-T1'").Rows[0];
            string id = r["ID"].ToString();
            // The new row copies 案卷号 and 案卷标题 from the chosen 案卷, starts as 待提交, records the
            // creator and department code, and sets SerNum equal to its ID.
            Assert.Equal("登记|AJ-9|卷一|待提交|zhangsan|SCB|" + id, string.Join("|", r["文件名称"], r["案卷号"], r["案卷标题"], r["状态"], r["创建人"], r["二级部门代码"], r["SerNum"]));
            Assert.Equal("cf", Get("zhangsan", P + "checktm?lx=wj&tmh=RG-T1"));
            Assert.Equal("OK", Get("zhangsan", P + "checktm?lx=wj&tmh=RG-T1&id=" + id));
            // The 文件编号 and 条码 duplicates are each refused with their own message. An ajid that
            // names no 案卷 is also refused.
            Assert.Equal("该文件编号已存在,请修改 文件编号!", Text(Post("zhangsan", P + "saveWJInfo", "xmid", "RG-X", "data", "wjbh=RG-1&wjmc=x&mj=非密&tm=RG-T2")));
            Assert.Equal("该条码已存在！", Text(Post("zhangsan", P + "saveWJInfo", "xmid", "RG-X", "data", "wjbh=RG-2&wjmc=x&mj=非密&tm=RG-T1")));
            Assert.Equal("参数错误,未找到案卷信息", Text(Post("zhangsan", P + "saveWJInfo", "xmid", "RG-X", "ajid", "none", "data", "wjbh=RG-3&wjmc=x&mj=非密&tm=RG-T3")));
            // 修改：案卷号取自 yajh
            Assert.True(Ok(Post("zhangsan", P + "saveWJInfo", "wjid", id, "xmid", "RG-X", "data", "wjbh=RG-1&wjmc=改&yajh=AJ-7")));
            r = Rows("select * from AMS_Document_WJ where ID=" + id).Rows[0];
            Assert.Equal("改|AJ-7", r["文件名称"] + "|" + r["案卷号"]);
            Assert.False(r["修改时间"] is DBNull);
            Assert.True(Ok(Post("zhangsan", P + "UpdateElectronicInfo", "fguid", r["guid"].ToString(), "tb", "AMS_Document_WJ")));
            Assert.Equal("无|0", Val("select Electronic, ElectronicNum from AMS_Document_WJ where ID=" + id));
            // 选了案卷时案卷号取自案卷
            Assert.Equal("OK", Text(Post("zhangsan", P + "saveWJInfo", "xmid", "RG-X", "ajid", "RG-AJ", "data", "wjbh=RG-4&wjmc=x&mj=非密&tm=RG-T4&yajh=AJ-7")));
            Assert.Equal("AJ-9", Val("select 案卷号 from AMS_Document_WJ where 条码='RG-T4'"));
        }

        [Fact]
        public void MjList_FollowsClearance()
        {
            // Choices grow with clearance: dagly sees four, zhangsan three and lisi only 非密.
            // Raising lisi to 重要 gives all four, and the last line restores 非密 for other tests.
            Assert.Equal("非密,内部,秘密,机密", MjList("dagly"));
            Assert.Equal("非密,内部,秘密", MjList("zhangsan"));
            Assert.Equal("非密", MjList("lisi"));
            SQLCommon.ExecuteSQL("update USERMNG set 涉密级别='重要' where 登录名='lisi'");
            Assert.Equal("非密,内部,秘密,机密", MjList("lisi"));
            SQLCommon.ExecuteSQL("update USERMNG set 涉密级别='非密' where 登录名='lisi'");
        }

        private string MjList(string user)
        {
            return string.Join(",", Json(Get(user, P + "loadcombox?sx=MJ")).GetProperty("data").EnumerateArray().Select(j => j.GetProperty("名称").GetString()));
        }

        [Fact]
        public void MyFiles_ListsByStateAndSearch()
        {
            // There are seven slots so that ids[i] belongs to MF-i. Slot 0 stays null.
            string[] ids = new string[7];
            for (int i = 1; i <= 6; i++)
            {
                ids[i] = AddWJ("dagly", "MF-" + i);
            }
            // Files 2 to 6 get different states and order links, while MF-1 stays 待提交 with no
            // order. This lets each isYj value below select a known subset.
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 移交单编号='B' where ID=" + ids[2]);
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='移交中', 移交单编号='B' where ID=" + ids[3]);
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='已移交' where ID=" + ids[4]);
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='驳回', 移交单编号='B' where ID=" + ids[5]);
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='已借阅' where ID=" + ids[6]);
            // Each entry reads isYj:codes. Traced against the updates above: 2 gives the 移交中 file,
            // 3 the 已移交 file, 4 the 待提交 file already in order B, 5 the 已借阅 file, and 6 the 驳回
            // file. 1 gives MF-1 and MF-5, 16 gives MF-1, MF-2 and MF-5, and 0 gives all six.
            string[] expect = { "0:MF-1,MF-2,MF-3,MF-4,MF-5,MF-6", "1:MF-1,MF-5", "2:MF-3", "3:MF-4", "4:MF-2", "5:MF-6", "6:MF-5", "16:MF-1,MF-2,MF-5" };
            foreach (string e in expect)
            {
                string isYj = e.Split(':')[0];
                Assert.Equal(e, isYj + ":" + Codes(Post("dagly", P + "loadWJList" + MyFiles, "defaultwhere", "&isYj=" + isYj + "&searchwhere=MF-")));
            }
            Assert.Equal("没有记录!", Text(Post("dagly", P + "loadWJList" + MyFiles, "defaultwhere", "&searchwhere=NO-SUCH")));
            // A field named in defaultwhere filters exactly, so 文件编号=MF-1 yields one file, while
            // searchwhere=MF- matched all six.
            Assert.Equal("MF-1", Codes(Post("dagly", P + "loadWJList" + MyFiles, "defaultwhere", "&文件编号=MF-1")));
            // xmstate keeps only 移交中 and 已移交 files, and m_文件编号 desc puts MF-4 before MF-3. The
            // matched search word comes back wrapped in a red span inside the field.
            string files = Post("dagly", P + "getProjectFiles_Ml" + ProjectFiles, "defaultwhere", "searchword=MF-&searchfield=文件编号&xmstate=移交中,已移交", "sortField", "m_文件编号", "sortOrder", "desc");
            Assert.Equal("<span style='color:red;'>MF-</span>4,<span style='color:red;'>MF-</span>3", string.Join(",", Json(files).GetProperty("data").EnumerateArray().Select(r => r.GetProperty("文件编号").GetString())));
        }

        [Fact]
        public void DeleteFiles_OnlyUnsubmitted()
        {
            string free = AddWJ("lisi", "DL-1");
            string inOrder = AddWJ("lisi", "DL-2");
            string sent = AddWJ("lisi", "DL-3");
            string scanned = AddWJ("lisi", "DL-4");
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 移交单编号='B-1' where ID=" + inOrder);
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='移交中' where ID=" + sent);
            // The scan folder splits the ID, padded to nine digits, into three-digit parts. For
            // example, ID 1234 gives 000001234, so the path is 000/001/234/1234.
            string pad = scanned.PadLeft(9, '0');
            string dir = Path.Combine(Factory.DiskRoot, "扫描文件", "ERJIWJ", pad.Substring(0, 3), pad.Substring(3, 3), pad.Substring(6), scanned);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.pdf"), "x");
            // beforeDelWJ gives its own message for a file in an order, one no longer 待提交, and one
            // with scanned files. An id that matches nothing gives the generic error.
            Assert.Equal("OK", Post("lisi", P + "beforeDelWJ", "ids", free));
            Assert.Equal("文件编号【DL-2】在移交单【B-1】中，不允许删除！", Post("lisi", P + "beforeDelWJ", "ids", inOrder));
            Assert.Equal("文件编号【DL-3】的状态为【移交中】，不允许删除！", Post("lisi", P + "beforeDelWJ", "ids", sent));
            Assert.Equal("文件编号【DL-4】下已存在文件,不允许删除！", Post("lisi", P + "beforeDelWJ", "ids", scanned));
            Assert.Equal("数据有误,请刷新后重试!", Post("lisi", P + "beforeDelWJ", "ids", "0"));
            // 一并提交的移交单中的文件不删
            Assert.Equal("OK", Post("lisi", P + "delWJ", "ids", free + "," + inOrder));
            // Only the free file was deleted. The file in an order survives, even though the call
            // still answered OK.
            Assert.Equal(inOrder, Val("select ID from AMS_Document_WJ where ID in (" + free + "," + inOrder + ")"));
            Assert.Equal("删除成功,文件编号:[DL-1],文件名称:[文件DL-1]", Val("select 内容 from SYS_OPERATELOG where 类别='档案二级-文件登记与移交-删除文件' and 登录名='lisi'"));
            // Deleting an id already gone, or another user's file, gives the generic error.
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("lisi", P + "delWJ", "ids", free)));
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("lisi", P + "delWJ", "ids", AddWJ("zhangsan", "DL-5"))));
        }

        [Fact]
        public void TransferOrder_FillSubmitWithdraw()
        {
            string yjd = NewYJD("zhangsan");
            DataRow o = Rows("select * from AMS_Document_YJ where ID=" + yjd).Rows[0];
            string bh = o["移交单编号"].ToString();
            // A new order's code starts with YJD, the creator and a dash. Its barcode is YJD plus
            // its ID, and it starts as 待提交 with no files.
            Assert.StartsWith("YJD-zhangsan-", bh);
            Assert.Equal("YJD" + yjd + "|待提交|0", o["条码"] + "|" + o["状态"] + "|" + o["文件数"]);
            Assert.Contains(bh, Post("zhangsan", P + "loadYJDList" + MyOrders + "&dtj=true"));
            // With jjz=true the new 待提交 order is not listed, so the reply is the no-records
            // message.
            Assert.Equal("没有记录!", Text(Post("zhangsan", P + "loadYJDList" + MyOrders + "&jjz=true&yjdbh=" + bh)));
            Assert.Equal("无访问权限", Text(Post("lisi", P + "loadYJDList" + MyOrders)));
            string f1 = AddWJ("zhangsan", "OR-1");
            AddWJ("zhangsan", "OR-2");
            Assert.Equal("OR-1,OR-2", Codes(Post("zhangsan", P + "loadAddWJToYJDWJ?yjdbh=" + bh, "defaultwhere", "&文件编号=OR-")));
            Assert.True(Ok(Post("zhangsan", P + "addWJToYJD", "yjdbh", bh, "idList", f1)));
            Assert.Equal("该文件已经被添加到移交单【" + bh + "】中", Text(Post("zhangsan", P + "addWJToYJD", "yjdbh", bh, "idList", f1)));
            // checkTM returns the owner's file for its barcode, tells another user who owns it,
            // and accepts an unknown barcode.
            Assert.Equal("OR-2", Codes(Post("zhangsan", P + "checkTM", "type", "wj", "tm", "TOR-2")));
            Assert.Equal("操作失败，条码【TOR-2】 属于用户【zhangsan】负责", Text(Post("lisi", P + "checkTM", "type", "wj", "tm", "TOR-2")));
            Assert.True(Ok(Post("zhangsan", P + "checkTM", "type", "wj", "tm", "NEW")));
            // tmyjwj adds a file by barcode, refuses a second add, and reports a barcode that
            // matches no file.
            Assert.Equal("OK", Post("zhangsan", P + "tmyjwj?yjdbh=" + bh + "&tm=TOR-2"));
            Assert.Equal("条码【TOR-2】的文件已经被添加到移交单【" + bh + "】中", Post("zhangsan", P + "tmyjwj?yjdbh=" + bh + "&tm=TOR-2"));
            Assert.Equal("未找到条码【NONE】的文件信息", Post("zhangsan", P + "tmyjwj?yjdbh=" + bh + "&tm=NONE"));
            Assert.Equal("OR-1,OR-2", Codes(Post("zhangsan", P + "LoadYJDWJ?yjdbh=" + bh)));
            Assert.Equal("1", Text(Post("zhangsan", P + "countNumber", "type", "YJD", "yjdbh", bh)));
            // 文件数 on the order counts both files, the one added by id and the one added by
            // barcode.
            Assert.Equal("2", Val("select 文件数 from AMS_Document_YJ where ID=" + yjd));
            // A file added by id is marked 直接添加 and takes the adding user as 移交人.
            Assert.Equal("直接添加|zhangsan", Val("select 添加类型, 移交人 from AMS_Document_WJ where ID=" + f1));
            Assert.True(Ok(Post("zhangsan", P + "removeYJDWJ", "guidList", Val("select guid from AMS_Document_WJ where 文件编号='OR-2'"))));
            // Removing a file from the order clears its 移交单编号.
            Assert.Equal("", Val("select isnull(移交单编号,'') from AMS_Document_WJ where 文件编号='OR-2'"));
            Assert.True(Ok(Post("zhangsan", P + "submitYJD", "id", yjd)));
            Assert.Equal("移交中|zhangsan", Val("select 状态, 移交人 from AMS_Document_YJ where ID=" + yjd));
            Assert.Equal("移交中", Val("select 状态 from AMS_Document_WJ where ID=" + f1));
            Assert.Equal("OR-1", Codes(Post("zhangsan", P + "LoadYJDWJ?yjdbh=" + bh + "&yjdzt=移交中")));
            // Submitting moves the order and its file to 移交中. It writes one file log entry, one
            // order log entry and one received-file entry.
            Assert.Equal("1|1|1", Val("select (select count(*) from AMS_Document_WJ_YJ_Log where 操作='提交' and 移交单编号='" + bh + "'), (select count(*) from AMS_Document_YJ_Log where 移交单编号='" + bh + "'), (select count(*) from AMS_Document_Received_WJ where 移交单编号='" + bh + "')"));
            // lisi cannot withdraw zhangsan's order. The owner's withdraw returns both order and
            // file to 待提交, removes the received-file entry and logs 撤回.
            Assert.Equal("参数错误", Text(Post("lisi", P + "backYJD", "id", yjd)));
            Assert.True(Ok(Post("zhangsan", P + "backYJD", "id", yjd)));
            Assert.Equal("待提交|待提交|0|1", Val("select y.状态, w.状态, (select count(*) from AMS_Document_Received_WJ where 移交单编号='" + bh + "'), (select count(*) from AMS_Document_WJ_YJ_Log where 操作='撤回' and 移交单编号='" + bh + "') from AMS_Document_YJ y, AMS_Document_WJ w where y.ID=" + yjd + " and w.ID=" + f1));
            // The withdrawn order still holds f1, so deletion is refused.
            Assert.Equal("移交单下已经添加了文件,不允许删除", Post("zhangsan", P + "beforedelyjd", "id", yjd));
            Assert.True(Ok(Post("zhangsan", P + "printToPDF")));
        }

        [Fact]
        public void TransferOrder_DeleteEmpty()
        {
            string yjd = NewYJD("lisi");
            Assert.Equal("OK", Post("lisi", P + "beforedelyjd", "id", yjd));
            // Another user's delete gives the generic error, the owner's delete removes the row,
            // and deleting it again gives the generic error.
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("zhangsan", P + "delYJD", "id", yjd)));
            Assert.Equal("OK", Text(Post("lisi", P + "delYJD", "id", yjd)));
            Assert.Equal(0, Rows("select * from AMS_Document_YJ where ID=" + yjd).Rows.Count);
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("lisi", P + "delYJD", "id", yjd)));
        }

        [Fact]
        public void OrderStates_AllowOnlyTheirSteps()
        {
            string empty = NewYJD("lisi");
            // An order with no files cannot be submitted.
            Assert.Equal("移交单下没有添加文件,不允许提交", Text(Post("lisi", P + "submitYJD", "id", empty)));
            string yjd = NewYJD("lisi");
            string bh = Val("select 移交单编号 from AMS_Document_YJ where ID=" + yjd);
            string f = AddWJ("lisi", "ST-1");
            Assert.True(Ok(Post("lisi", P + "addWJToYJD", "yjdbh", bh, "idList", f)));
            // Withdrawal needs 移交中. A 驳回 order, however, may be submitted again.
            Assert.Equal("移交单状态为【待提交】,只有移交中的移交单才能撤回", Text(Post("lisi", P + "backYJD", "id", yjd)));
            // 驳回的移交单可再次提交
            SQLCommon.ExecuteSQL("update AMS_Document_YJ set 状态='驳回' where ID=" + yjd);
            Assert.True(Ok(Post("lisi", P + "submitYJD", "id", yjd)));
            // Once 移交中, the order cannot be resubmitted or deleted, and its submitted file cannot
            // be removed.
            Assert.Equal("移交单状态为【移交中】,不允许再次提交", Text(Post("lisi", P + "submitYJD", "id", yjd)));
            Assert.Equal("移交单状态为【移交中】,不允许删除", Post("lisi", P + "beforedelyjd", "id", yjd));
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("lisi", P + "delYJD", "id", yjd)));
            Assert.Equal("文件已经提交,不能移除", Text(Post("lisi", P + "removeYJDWJ", "guidList", Val("select guid from AMS_Document_WJ where ID=" + f))));
            SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='已移交' where ID=" + f);
            // A file already 已移交 blocks withdrawal, and the order stays 移交中, so the refused
            // withdraw changed nothing.
            Assert.Equal("文件【ST-1】状态为【已移交】,不允许撤回", Text(Post("lisi", P + "backYJD", "id", yjd)));
            Assert.Equal("移交中", Val("select 状态 from AMS_Document_YJ where ID=" + yjd));
        }

        [Fact]
        public void AuditPhrases_AddEditDelete()
        {
            // Id 00 creates a new phrase, an existing id edits it, and an id with no row fails
            // with 修改失败.
            Assert.True(Ok(Post("dagly", P + "saveAudit", "id", "00", "audit", "同意接收")));
            string id = Val("select max(ID) from auditgreen where auditman='dagly'");
            Assert.True(Ok(Post("dagly", P + "saveAudit", "id", id, "audit", "同意")));
            Assert.Equal("同意|kjdayj", Val("select auditgreen, auditname from auditgreen where ID=" + id));
            Assert.Equal("修改失败", Text(Post("dagly", P + "saveAudit", "id", "99999", "audit", "x")));
            Assert.True(Ok(Post("dagly", P + "deleteAudit", "id", id)));
            Assert.Equal("删除失败", Text(Post("dagly", P + "deleteAudit", "id", id)));
        }

        [Fact]
        public void Import_TemplateColumnsAndRows()
        {
            // The template columns come back as script text rather than JSON. A template name with
            // no definition yields no dataIndex entries.
            string cols = Post("zhangsan", P + "getInportExcel", "lcflmc", "");
            Assert.Contains("field: '文件编号'", cols);
            Assert.Contains("{'文件名称':{'说明':'文件题名','类型':'txt','必填':'是'}}", cols);
            Assert.DoesNotContain("sheetName", cols);
            Assert.DoesNotContain("dataIndex", Post("zhangsan", P + "getInportExcel", "lcflmc", "无此模板"));
            // Records split on ^ and fields on &. Each stored row takes 移交单编号 from lcbh, 创建人 from
            // the caller, and 移交人信息 as [login]name.
            Assert.Equal("OK", Text(Post("zhangsan", P + "saveExcelTaskData", "sguid", "3de04054-254e-454d-90cc-b917d73638eb", "pguid", "IMP-P", "lcflmc", "文书档案归档移交", "lcbh", "LC-1", "data", "_id=1&文件编号=IM-1&文件名称=导入一&页数=2^_id=2&文件编号=IM-2&文件名称=导入二")));
            Assert.Equal("IM-1|导入一|LC-1|zhangsan|[zhangsan]张三,IM-2|导入二|LC-1|zhangsan|[zhangsan]张三", Val("select 文件编号, 文件名称, 移交单编号, 创建人, 移交人信息 from AMS_Document_WJ where pguid='IMP-P' order by 文件编号"));
            Assert.Equal("2", Val("select 页数 from AMS_Document_WJ where 文件编号='IM-1'"));
        }

        [Fact]
        public void Import_ParsesPostedRows()
        {
            // 记录以 ^ 分隔、字段以 & 分隔；去掉 _ 开头 (除 _id)、空值、多个 = 与模板外的字段；只剩一个字段的记录不存
            string data = "_id=1&文件编号=IQ-1&只有电子文件=是&备注=&无此列=x^文件编号=IQ-2^_id=3&文件编号=IQ-3&只有电子文件=否&责任者=a=b^_uid=4&文件编号=IQ-4^_id=5&文件编号=IQ-5";
            Assert.Equal("OK", Text(Post("zhangsan", P + "saveExcelTaskData", "pguid", "IMP-Q", "lcflmc", "", "data", data)));
            // IQ-2 and IQ-4 are missing: each record is left with one field, once _uid is dropped
            // from IQ-4. 只有电子文件 是 sets 原件借阅状态 to 借出, while 否 gives 在库. 责任者=a=b is dropped for its
            // extra =. IQ-5 leaves all three empty.
            Assert.Equal("IQ-1|是|借出||,IQ-3|否|在库||,IQ-5||||", Val("select 文件编号, 只有电子文件, 原件借阅状态, 责任者, 备注 from AMS_Document_WJ where pguid='IMP-Q' order by 文件编号"));
        }

        [Fact]
        public void QueryUtils_BuildsOrderAndWhere()
        {
            EvraroQueryUtils u = new EvraroQueryUtils();
            // Empty keys and pairs without = are skipped, and a repeated key keeps its last value.
            // Only the first = splits the pair, so b keeps x=y.
            Dictionary<string, string> d = u.GetWhereDic("a=1&b=x=y&=z&c&a=2");
            Assert.Equal("a=2,b=x=y", string.Join(",", d.Select(p => p.Key + "=" + p.Value)));
            // The value's single quote is doubled. A key that is missing from the input gives and
            // 1=2, which matches nothing.
            Assert.Equal(" and t.项目号 = 'O''K'", u.GetWhereBy("xmh=O'K", "t.项目号", "xmh"));
            Assert.Equal(" and 1=2", u.GetWhereBy("xmh=1", "t.项目号", "nd"));
            Assert.Equal(" and 项目号 = '1' and 年度 = '2024'", u.GetWhereBys("xmh=1&nd=2024", new string[] { "项目号", "年度" }, new string[] { "xmh", "nd" }));
            Assert.Equal(" and 1=2", u.GetWhereBys("", new string[] { "项目号" }, new string[] { "xmh" }));
            // Only columns in the list use like with both wildcards. The other columns compare
            // with =.
            Assert.Equal(" and 项目名称 like '%厂%' and 年度 = '2024'", u.GetWhereByLike("mc=厂&nd=2024", new string[] { "项目名称", "年度" }, new string[] { "mc", "nd" }, new List<string> { "项目名称" }));
            WebPage.Page.GridMiniUIListController page = new WebPage.Page.GridMiniUIListController();
            // With no sort field, the order falls back to ID desc. The m_ prefix is stripped, a
            // direction other than asc or desc is left blank, and a field holding other characters
            // falls back to the default.
            Assert.Equal(" order by ID desc", u.GetOrderBy(page));
            page.sortField = "m_文件编号";
            page.sortOrder = "DESC";
            Assert.Equal(" order by 文件编号 DESC", u.GetOrderBy(page));
            page.sortOrder = "sideways";
            Assert.Equal(" order by 文件编号 ", u.GetOrderBy(page));
            page.sortField = "ID;drop table x";
            Assert.Equal(" order by ID desc", u.GetOrderBy(page));
        }

        [Fact]
        public void PersonManage_NamesFromUsermng()
        {
            // A client is created first so the app is running before the static PersonManage
            // calls.
            Factory.CreateClient();
            Assert.Equal("张三", PersonManage.GetName("zhangsan"));
            // For an unknown login, GetName gives (空), while GetCName returns the login itself.
            Assert.Equal("(空)", PersonManage.GetName("nobody"));
            Assert.Equal("李四(lisi)", PersonManage.GetCName("lisi"));
            Assert.Equal("nobody", PersonManage.GetCName("nobody"));
            DataSet ds = new DataSet();
            ds.Tables.Add(new DataTable());
            ds.Tables[0].Columns.Add("责任者");
            ds.Tables[0].Columns.Add("经办");
            ds.Tables[0].Rows.Add("dagly", "zhangsan,,lisi");
            PersonManage.LoadGridUserCName(ds, "责任者", "责任者");
            PersonManage.LoadGridUserListCName(ds, "经办", "经办");
            // Both columns are rewritten in place as name(login). In the comma list, the empty
            // item between commas is dropped.
            Assert.Equal("王档案(dagly)|张三(zhangsan),李四(lisi)", ds.Tables[0].Rows[0][0] + "|" + ds.Tables[0].Rows[0][1]);
            PersonManage.UpdateContactPerson("lisi", "李小四");
            Assert.Equal("李小四", PersonManage.GetName("lisi"));
            // Restores the seeded name so other tests are unaffected.
            PersonManage.UpdateContactPerson("lisi", "李四");
        }

        [Fact]
        public void ContractWJ_WritesHtgkTables()
        {
            Factory.CreateClient();
            EvraroContractWJ c = new EvraroContractWJ(new UserMngInfo.UserMng { UserName = "zhangsan", Name = "张三" });
            Assert.True(c.AddXM(new Dictionary<string, string> { { "GUID", "HX-1" }, { "项目编号", "1906-0022" }, { "项目名称", "合同项目" } }));
            Assert.True(c.EditXM(new Dictionary<string, string> { { "状态", "执行" } }, "HX-1"));
            Assert.False(c.EditXM(new Dictionary<string, string> { { "状态", "执行" } }, "none"));
            // Editing a GUID that matches no row returns false and leaves 修改失败 in msg.
            Assert.Equal("修改失败", c.msg);
            Assert.True(c.AddWJ(new Dictionary<string, string> { { "GUID", "HW-1" }, { "HTGK_XM_GUID", "HX-1" }, { "文件类型", "合同" }, { "文件名称", "合同" } }));
            Assert.True(c.EditWJ(new Dictionary<string, string> { { "备注", "b" } }, "HW-1"));
            Assert.True(c.EditHT(new Dictionary<string, string> { { "文件名称", "新合同" } }, "HX-1"));
            // Add mode takes no GUID, so the new file's GUID is read back by its name.
            Assert.True(c.editHTJD(new Dictionary<string, string> { { "HTGK_XM_GUID", "HX-1" }, { "文件名称", "验收" } }, "", "add"));
            string later = Val("select GUID from HTGK_WJ where 文件名称='验收'");
            Assert.True(c.editHTJD(new Dictionary<string, string> { { "备注", "c" } }, later, "edit"));
            // A mode other than add or edit fails with 操作失败.
            Assert.False(c.editHTJD(new Dictionary<string, string>(), later, "x"));
            Assert.Equal("操作失败", c.msg);
            Assert.Equal("执行", Val("select 状态 from HTGK_XM where GUID='HX-1'"));
            // In ID order: EditHT renamed the 合同 file of project HX-1, and EditWJ set its 备注. The
            // file added by editHTJD is typed 后期 and starts as 待提交. The first row's empty 状态
            // prints as empty.
            Assert.Equal("新合同|b|合同|,验收|c|后期|待提交", Val("select 文件名称, 备注, 文件类型, 状态 from HTGK_WJ where HTGK_XM_GUID='HX-1' order by ID"));
        }
    }
}
