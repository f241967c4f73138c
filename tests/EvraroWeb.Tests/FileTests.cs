/*
 * Exercises the AmsDocument_File controller end to end: registering, editing and merging projects,
 * loose files, transfer sheets (移交单) through submit and withdraw, and scanned electronic files on
 * disk. The helpers Pro, Wj and Yjd post to the save or create endpoints, assert success and read
 * the stored row back with SQL. Tests chain them: a project's guid feeds Wj and Yjd, and a file's
 * ID locates its scan folder through Folder. Some tests add SQLite triggers that abort one
 * specific insert to force a write failure.
 */
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace EvraroWeb.Tests
{
    /// <summary>
    /// AmsDocument_File：项目、文件、移交单、电子文件
    /// </summary>
    public class FileTests : WebTest
    {
        /// <summary>
        /// Route prefix for every call to the controller under test.
        /// </summary>
        private const string A = "/AmsDocument_File/";

        public FileTests(AppFactory factory) : base(factory)
        {
        }

        private static DataRow Row(string sql)
        {
            // Returns the first row. Indexing an empty result throws, so a missing row fails the
            // test there.
            return Rows(sql).Rows[0];
        }

        // 登记项目，返回其行
        private DataRow Pro(string user, string xmh, string jd = "施工")
        {
            // No xmid is sent, so this adds a project. Reading back by 项目号 and 阶段 with the newest
            // ID first picks this row even when another department has the same number and stage.
            Assert.Equal("OK", Post(user, A + "SaveProInfo", "data", "xmh=" + xmh + "&xmmc=名称" + xmh + "&jd=" + jd));
            return Row("select * from AMS_Document_XM where 项目号='" + xmh + "' and 阶段='" + jd + "' order by ID desc");
        }

        // 登记散文件，返回其行
        private DataRow Wj(string user, string xmguid, string wjbh, string extra = "")
        {
            // extra is appended to the form body as is, so it must start with &, for example
            // "&tm=AY-TA". The row is found by number within the given project.
            Assert.True(Ok(Post(user, A + "SaveWJInfo", "xmid", xmguid, "data", "wjbh=" + wjbh + "&wjmc=文件" + wjbh + "&mj=非密" + extra)));
            return Row("select * from AMS_Document_WJ where 文件编号='" + wjbh + "' and xmguid='" + xmguid + "'");
        }

        // 新建移交单，返回其行
        private DataRow Yjd(string xmguid)
        {
            // Always posts as zhangsan, whoever owns the project, and returns the project's newest
            // sheet.
            Assert.True(Ok(Post("zhangsan", A + "CreateYJD", "xmguid", xmguid)));
            return Row("select * from AMS_Document_YJ where xmguid='" + xmguid + "' order by ID desc");
        }

        /// <summary>
        /// The ID, padded to nine digits, is split into three groups of three, and the raw ID forms
        /// the last level. For example, ID 42 gives 000000042 and the path
        /// 扫描文件/ERJIWJ/000/000/042/42.
        /// </summary>
        private static string Folder(string diskRoot, DataRow wj)
        {
            string id = wj["ID"].ToString();
            string nine = id.PadLeft(9, '0');
            return Path.Combine(diskRoot, "扫描文件", "ERJIWJ", nine.Substring(0, 3), nine.Substring(3, 3), nine.Substring(6), id);
        }

        [Fact]
        public void GetStaticInfo_ReturnsUser()
        {
            JsonElement info = Json(Post("zhangsan", A + "GetStaticInfo"));
            Assert.Equal("zhangsan", info.GetProperty("um_userName").GetString());
            Assert.Equal("生产部", info.GetProperty("um_erDepartment").GetString());
        }

        [Fact]
        public void LoadCombobox_MjFollowsClearance()
        {
            // zhangsan's clearance gives three levels, lisi's one and dagly's four. sx matches
            // regardless of case, and an unknown sx yields null.
            Assert.Equal("[{\"名称\":\"非密\"},{\"名称\":\"内部\"},{\"名称\":\"秘密\"}]", Json(Post("zhangsan", A + "LoadCombobox?sx=mj")).GetProperty("data").GetRawText());
            Assert.Equal("[{\"名称\":\"非密\"}]", Json(Post("lisi", A + "LoadCombobox?sx=MJ")).GetProperty("data").GetRawText());
            Assert.Equal(4, Json(Post("dagly", A + "LoadCombobox?sx=MJ")).GetProperty("data").GetArrayLength());
            Assert.Equal(JsonValueKind.Null, Json(Post("zhangsan", A + "LoadCombobox?sx=NONE")).GetProperty("data").ValueKind);
        }

        [Fact]
        public void LoadProjectList_OwnDepartmentAndState()
        {
            Pro("zhangsan", "LP-1");
            Pro("lisi", "LP-1");
            // zt=1 lists projects in state 在研. searchwhere LP- matches both LP-1 rows, but
            // zhangsan sees only the SCB one.
            JsonElement list = Json(Post("zhangsan", A + "LoadProjectList", "defaultwhere", "word=&zt=1&searchwhere=LP-"));
            Assert.Equal(1, list.GetProperty("total").GetInt32());
            Assert.Equal("在研", list.GetProperty("data")[0].GetProperty("状态").GetString());
            Assert.Equal("SCB", list.GetProperty("data")[0].GetProperty("二级部门代码").GetString());
            Assert.False(Ok(Post("zhangsan", A + "LoadProjectList", "defaultwhere", "word=&zt=2&searchwhere=LP-")));
        }

        [Fact]
        public void LoadWJList_ClearanceAndTransferState()
        {
            // LW-N is 内部 and saves successfully, yet lisi's list shows only the 非密 file.
            string g = Pro("lisi", "LW-1")["guid"].ToString();
            Wj("lisi", g, "LW-F");
            Assert.True(Ok(Post("lisi", A + "SaveWJInfo", "xmid", g, "data", "wjbh=LW-N&wjmc=内&mj=内部")));
            JsonElement list = Json(Post("lisi", A + "LoadWJList?xmguid=" + g, "defaultwhere", "word=&isYj=1"));
            Assert.Equal(1, list.GetProperty("total").GetInt32());
            Assert.Equal("LW-F", list.GetProperty("data")[0].GetProperty("文件编号").GetString());
            Assert.Equal("待提交", list.GetProperty("data")[0].GetProperty("状态").GetString());
            // With isYj=2 nothing matches, and the reply is a message rather than an empty list.
            Assert.Equal("没有记录!", Text(Post("lisi", A + "LoadWJList?xmguid=" + g, "defaultwhere", "word=&isYj=2")));
        }

        [Fact]
        public void SaveProInfo_AddDuplicateEdit()
        {
            DataRow xm = Pro("zhangsan", "SP-1");
            Assert.Equal("zhangsan", xm["项目负责人"]);
            Assert.Equal("SCB", xm["二级部门代码"]);
            // The same number and stage in the same department is refused; a different stage or
            // department is accepted below.
            Assert.Equal("该项目已存在,请修改 项目号 或 阶段!", Post("zhangsan", A + "SaveProInfo", "data", "xmh=SP-1&xmmc=x&jd=施工"));
            // 另一阶段、另一部门不算重复
            Pro("zhangsan", "SP-1", "设计");
            Pro("lisi", "SP-1");
            string g = xm["guid"].ToString();
            Wj("zhangsan", g, "SP-W");
            // An edit passes xmid in the query and guid in the form. Changing the project number
            // also rewrites 项目号 on the project's files.
            Assert.Equal("OK", Post("zhangsan", A + "SaveProInfo?xmid=" + xm["ID"], "data", "guid=" + g + "&xmh=SP-2&xmmc=新名&jd=施工"));
            Assert.Equal("新名", Row("select 项目名称 from AMS_Document_XM where guid='" + g + "'")[0]);
            Assert.Equal("SP-2", Row("select 项目号 from AMS_Document_WJ where xmguid='" + g + "'")[0]);
            // An xmid with no matching row answers 数据错误.
            Assert.Equal("数据错误", Post("zhangsan", A + "SaveProInfo?xmid=99999", "data", "guid=x&xmh=SP-9&xmmc=x&jd=施工"));
            // 库里写入失败时不答 OK
            DBUtility.SQLCommon.ExecuteSQL("create trigger SP_F before insert on AMS_Document_XM when new.项目号='SP-F' begin select raise(abort,'x'); end");
            // The trigger aborts only the insert whose 项目号 is SP-F, so the helper calls above are
            // unaffected.
            Assert.Equal("添加失败", Post("zhangsan", A + "SaveProInfo", "data", "xmh=SP-F&xmmc=x&jd=施工"));
        }

        [Fact]
        public void SaveProInfo_EditOntoExistingAsksMergeAndMerges()
        {
            DataRow old = Pro("zhangsan", "MG-1");
            DataRow keep = Pro("zhangsan", "MG-2");
            string og = old["guid"].ToString();
            string kg = keep["guid"].ToString();
            Wj("zhangsan", og, "MG-A");
            Yjd(og);
            string form = "guid=" + kg + "&xmh=MG-1&xmmc=合并&jd=施工";
            // Renaming MG-2 to the existing MG-1 first answers Merge. Repeating with type=merge
            // moves the old project's files and sheets to the edited project and deletes the old
            // project.
            Assert.Equal("Merge", Post("zhangsan", A + "SaveProInfo?xmid=" + keep["ID"], "data", form));
            Assert.Equal("OK", Post("zhangsan", A + "SaveProInfo?xmid=" + keep["ID"], "data", form, "type", "merge"));
            Assert.Equal(0, Rows("select * from AMS_Document_XM where guid='" + og + "'").Rows.Count);
            Assert.Equal("MG-1", Row("select 项目号 from AMS_Document_XM where guid='" + kg + "'")[0]);
            // Moved files take the edited project's guid and its new name.
            Assert.Equal(kg + "|合并", string.Join("|", Row("select xmguid, 项目名称 from AMS_Document_WJ where 文件编号='MG-A'").ItemArray));
            Assert.Equal(kg, Row("select xmguid from AMS_Document_YJ where 项目号='MG-1'")[0]);
            // 两边有相同文件编号：相同的不动，原项目保留，本项目不改
            DataRow other = Pro("zhangsan", "MG-3");
            Wj("zhangsan", other["guid"].ToString(), "MG-A");
            Wj("zhangsan", other["guid"].ToString(), "MG-B");
            form = "guid=" + kg + "&xmh=MG-3&xmmc=合并&jd=施工";
            // MG-A exists under both projects. The merge reports the clash and moves only MG-B,
            // while MG-3 keeps its number and its MG-A, and the edited project stays MG-1.
            Assert.Equal("两个项目下存在相同的 文件编号,相同的文件暂未处理", Post("zhangsan", A + "SaveProInfo?xmid=" + keep["ID"], "data", form, "type", "merge"));
            Assert.Equal(other["guid"], Row("select xmguid from AMS_Document_WJ where 文件编号='MG-A' and xmguid!='" + kg + "'")[0]);
            Assert.Equal(kg, Row("select xmguid from AMS_Document_WJ where 文件编号='MG-B'")[0]);
            Assert.Equal("MG-1", Row("select 项目号 from AMS_Document_WJ where 文件编号='MG-A' and xmguid='" + kg + "'")[0]);
            Assert.Equal("MG-3", Row("select 项目号 from AMS_Document_XM where guid='" + other["guid"] + "'")[0]);
            Assert.Equal("MG-1", Row("select 项目号 from AMS_Document_XM where guid='" + kg + "'")[0]);
            // Merging into a number that no project has (MG-0) fails.
            Assert.Equal("合并项目失败", Post("zhangsan", A + "SaveProInfo?xmid=" + keep["ID"], "data", "guid=" + kg + "&xmh=MG-0&xmmc=x&jd=施工", "type", "merge"));
            // 原项目下的文件在移交中：原项目保留
            DataRow busy = Pro("zhangsan", "MG-4");
            Wj("zhangsan", busy["guid"].ToString(), "MG-C");
            DBUtility.SQLCommon.ExecuteSQL("update AMS_Document_WJ set 状态='移交中' where 文件编号='MG-C'");
            // A file in state 移交中 keeps the source project in place even though the merge answers
            // OK.
            Assert.Equal("OK", Post("zhangsan", A + "SaveProInfo?xmid=" + keep["ID"], "data", "guid=" + kg + "&xmh=MG-4&xmmc=x&jd=施工", "type", "merge"));
            Assert.Equal(1, Rows("select * from AMS_Document_XM where guid='" + busy["guid"] + "'").Rows.Count);
        }

        [Fact]
        public void DelPro_RefusedWhileFilesExist()
        {
            DataRow xm = Pro("zhangsan", "DP-1");
            string g = xm["guid"].ToString();
            Wj("zhangsan", g, "DP-W");
            // BeforeDelPro only checks; an unknown guid passes.
            Assert.Equal("请先删除项目【DP-1】下的文件信息！", Text(Post("zhangsan", A + "BeforeDelPro?xmguid=" + g)));
            Assert.True(Ok(Post("zhangsan", A + "BeforeDelPro?xmguid=none")));
            // DelPro succeeds here while DP-W is still under the project, so the refusal comes
            // only from BeforeDelPro.
            Assert.True(Ok(Post("zhangsan", A + "DelPro?xmid=" + xm["ID"])));
            Assert.Equal(0, Rows("select * from AMS_Document_XM where guid='" + g + "'").Rows.Count);
            Assert.Equal("数据错误", Text(Post("zhangsan", A + "DelPro?xmid=99999")));
        }

        [Fact]
        public void SaveWJInfo_AddEditAndDuplicateNumber()
        {
            string g = Pro("zhangsan", "SW-1")["guid"].ToString();
            // A new loose file gets SerNum equal to its ID, state 待提交, the project's number, and
            // 案卷号 taken from yajh.
            DataRow wj = Wj("zhangsan", g, "SW-A", "&ys=3&tm=SWTM&yajh=AJ-7");
            Assert.Equal("待提交", wj["状态"]);
            Assert.Equal("SW-1", wj["项目号"]);
            Assert.Equal("AJ-7", wj["案卷号"]);
            Assert.Equal(wj["ID"], wj["SerNum"]);
            Wj("zhangsan", g, "SW-B");
            // Numbers must be unique within the project, both on add and when an edit renames SW-A
            // to SW-B.
            Assert.Equal("该文件编号已存在,请修改 文件编号!", Text(Post("zhangsan", A + "SaveWJInfo", "xmid", g, "data", "wjbh=SW-A&wjmc=x&mj=非密")));
            Assert.Equal("该文件编号已存在,请修改 文件编号!", Text(Post("zhangsan", A + "SaveWJInfo", "wjid", wj["ID"].ToString(), "xmid", g, "data", "wjbh=SW-B")));
            // An edit that keeps its own number passes without sending mj.
            Assert.True(Ok(Post("zhangsan", A + "SaveWJInfo", "wjid", wj["ID"].ToString(), "xmid", g, "data", "wjbh=SW-A&wjmc=改名")));
            Assert.Equal("改名", Row("select 文件名称 from AMS_Document_WJ where ID=" + wj["ID"])[0]);
            // An unknown project and an unknown volume give separate errors.
            Assert.Equal("参数错误,未找到项目信息", Text(Post("zhangsan", A + "SaveWJInfo", "xmid", "none", "data", "wjbh=SW-C")));
            Assert.Equal("参数错误,未找到案卷信息", Text(Post("zhangsan", A + "SaveWJInfo", "xmid", g, "ajid", "none", "data", "wjbh=SW-C")));
            // 卷内文件：表单也带 yajh，案卷号取自案卷
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/saveajinfo", "xmid", g, "data", "ajh=SW-J&ajmc=卷"));
            string aj = Row("select guid from AMS_Document_AJ where 案卷号='SW-J'")[0].ToString();
            // yajh is sent empty, yet the stored 案卷号 is SW-J, taken from the volume that ajid
            // points to.
            Assert.True(Ok(Post("zhangsan", A + "SaveWJInfo", "xmid", g, "ajid", aj, "data", "wjbh=SW-D&wjmc=x&mj=非密&yajh=")));
            Assert.Equal("SW-J", Row("select 案卷号 from AMS_Document_WJ where 文件编号='SW-D'")[0]);
            // 库里写入失败时不答成功
            DBUtility.SQLCommon.ExecuteSQL("create trigger SW_F before insert on AMS_Document_WJ when new.文件编号='SW-F' begin select raise(abort,'x'); end");
            // The SW-F trigger forces the insert to fail, and the reply is 添加失败.
            Assert.Equal("添加失败", Text(Post("zhangsan", A + "SaveWJInfo", "xmid", g, "data", "wjbh=SW-F&wjmc=x&mj=非密")));
        }

        [Fact]
        public void CheckTM_FreeOwnOrOtherDepartment()
        {
            // Barcode TM-CODE belongs to zhangsan's file in project TM-1.
            Wj("zhangsan", Pro("zhangsan", "TM-1")["guid"].ToString(), "TM-A", "&tm=TM-CODE");
            Assert.True(Ok(Post("zhangsan", A + "CheckTM", "type", "WJ", "tm", "TM-FREE")));
            // For the owner's department, type AJWJ returns data carrying the current user's
            // department instead of refusing.
            Assert.Equal("生产部", Json(Post("zhangsan", A + "CheckTM", "type", "AJWJ", "tm", "TM-CODE")).GetProperty("data")[0].GetProperty("currentUserDpt").GetString());
            // Another user gets a refusal that names the owner and the project number.
            Assert.Equal("操作失败，条码【TM-CODE】 属于用户【zhangsan】负责，编号为【TM-1】的项目", Text(Post("lisi", A + "CheckTM", "type", "WJ", "tm", "TM-CODE")));
            // type is required.
            Assert.Equal("参数错误", Text(Post("zhangsan", A + "CheckTM", "tm", "TM-CODE")));
        }

        [Fact]
        public void DelWJ_OnlyUnsubmittedFiles()
        {
            string g = Pro("zhangsan", "DW-1")["guid"].ToString();
            DataRow free = Wj("zhangsan", g, "DW-A");
            DataRow held = Wj("zhangsan", g, "DW-B");
            string n = Yjd(g)["移交单编号"].ToString();
            // held goes onto the sheet; free stays loose.
            Assert.True(Ok(Post("zhangsan", A + "AddWJToYJD", "xmguid", g, "yjdbh", n, "idList", held["ID"].ToString())));
            Assert.Equal("文件编号【DW-B】在移交单【" + n + "】中，不允许删除！", Text(Post("zhangsan", A + "BeforeDelWJ", "ids", held["ID"].ToString())));
            // DelWJ refuses a file that is on a sheet.
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("zhangsan", A + "DelWJ", "ids", held["ID"].ToString())));
            Assert.True(Ok(Post("zhangsan", A + "BeforeDelWJ", "ids", free["ID"].ToString())));
            // With a mixed list DelWJ still answers OK but deletes only free, so one row is left.
            Assert.True(Ok(Post("zhangsan", A + "DelWJ", "ids", free["ID"] + "," + held["ID"])));
            Assert.Equal(1, Rows("select * from AMS_Document_WJ where xmguid='" + g + "'").Rows.Count);
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("zhangsan", A + "BeforeDelWJ", "ids", "99999")));
        }

        [Fact]
        public void CreateYJD_NumbersFromSernum()
        {
            string g = Pro("zhangsan", "CY-1")["guid"].ToString();
            // The first sheet of CY-1 is YJD-<项目号>-<序号> with 序号 1 and barcode YJD plus its ID; the
            // next one gets 2.
            DataRow first = Yjd(g);
            Assert.Equal("YJD-CY-1-1", first["移交单编号"]);
            Assert.Equal(1, first["序号"]);
            Assert.Equal("YJD" + first["ID"], first["条码"]);
            Assert.Equal("待提交", first["状态"]);
            Assert.Equal("YJD-CY-1-2", Yjd(g)["移交单编号"]);
            Assert.Equal("未找到项目信息", Text(Post("zhangsan", A + "CreateYJD", "xmguid", "none")));
            // dtj=true lists the two 待提交 sheets; jjz=true finds none, so that reply is not OK.
            JsonElement list = Json(Post("zhangsan", A + "LoadYJDList?dtj=true&xmguid=" + g));
            Assert.Equal(2, list.GetProperty("total").GetInt32());
            Assert.False(Ok(Post("zhangsan", A + "LoadYJDList?jjz=true&xmguid=" + g)));
        }

        [Fact]
        public void AddFilesToYJD_BySelectionAndBarcode()
        {
            string g = Pro("zhangsan", "AY-1")["guid"].ToString();
            DataRow a = Wj("zhangsan", g, "AY-A", "&tm=AY-TA");
            Wj("zhangsan", g, "AY-B", "&tm=AY-TB");
            // AY-C sits in another project to test the not-in-project case by barcode.
            Wj("zhangsan", Pro("zhangsan", "AY-2")["guid"].ToString(), "AY-C", "&tm=AY-TC");
            string n = Yjd(g)["移交单编号"].ToString();
            // The candidate list holds AY-1's two loose files.
            Assert.Equal(2, Json(Post("zhangsan", A + "LoadAddWJToYJDWJ?xmguid=" + g)).GetProperty("total").GetInt32());
            Assert.True(Ok(Post("zhangsan", A + "AddWJToYJD", "xmguid", g, "yjdbh", n, "idList", a["ID"].ToString())));
            // Adding the same file again, passing a wrong project or giving an unknown ID each
            // gets its own message.
            Assert.Equal("该文件已经被添加到移交单【" + n + "】中", Text(Post("zhangsan", A + "AddWJToYJD", "xmguid", g, "yjdbh", n, "idList", a["ID"].ToString())));
            Assert.Equal("该文件不属于当前项目", Text(Post("zhangsan", A + "AddWJToYJD", "xmguid", "other", "yjdbh", n, "idList", a["ID"].ToString())));
            Assert.Equal("未找到文件信息", Text(Post("zhangsan", A + "AddWJToYJD", "xmguid", g, "yjdbh", n, "idList", "99999")));
            // Barcode adds report the same errors as adds by selection, naming the barcode.
            Assert.True(Ok(Post("zhangsan", A + "AddBarcodeFileToTransfer", "xmguid", g, "yjdbh", n, "tm", "AY-TB")));
            Assert.Equal("条码为 AY-TB 的文件已经被添加到移交单【" + n + "】中", Text(Post("zhangsan", A + "AddBarcodeFileToTransfer", "xmguid", g, "yjdbh", n, "tm", "AY-TB")));
            Assert.Equal("未找到条码为 AY-NO 的文件信息", Text(Post("zhangsan", A + "AddBarcodeFileToTransfer", "xmguid", g, "yjdbh", n, "tm", "AY-NO")));
            Assert.Equal("条码为 AY-TC 的文件不属于当前项目", Text(Post("zhangsan", A + "AddBarcodeFileToTransfer", "xmguid", g, "yjdbh", n, "tm", "AY-TC")));
            // A file added by selection is tagged 直接添加 and stays 待提交.
            DataRow added = Row("select * from AMS_Document_WJ where ID=" + a["ID"]);
            Assert.Equal(n, added["移交单编号"]);
            Assert.Equal("直接添加", added["添加类型"]);
            Assert.Equal("待提交", added["状态"]);
            // Once both files are on the sheet, no candidates remain.
            Assert.False(Ok(Post("zhangsan", A + "LoadAddWJToYJDWJ?xmguid=" + g)));
        }

        [Fact]
        public void YJD_CountRemoveSubmitWithdrawDelete()
        {
            string g = Pro("zhangsan", "YS-1")["guid"].ToString();
            DataRow a = Wj("zhangsan", g, "YS-A");
            DataRow b = Wj("zhangsan", g, "YS-B");
            DataRow yj = Yjd(g);
            string id = yj["ID"].ToString();
            string n = yj["移交单编号"].ToString();
            // An empty sheet cannot be submitted.
            Assert.Equal("移交单下没有添加文件,不允许提交", Text(Post("zhangsan", A + "SubmitYJD", "id", id)));
            Post("zhangsan", A + "AddWJToYJD", "xmguid", g, "yjdbh", n, "idList", a["ID"] + "," + b["ID"]);
            // CountNumber_YJD answers 1, and afterwards the sheet's 文件数 reads 2.
            Assert.Equal("1", Text(Post("zhangsan", A + "CountNumber_YJD", "XMguid", g, "type", "YJD")));
            Assert.Equal(2, Row("select 文件数 from AMS_Document_YJ where ID=" + id)[0]);
            Assert.Equal(2, Json(Post("zhangsan", A + "LoadYJDWJ?xmguid=" + g + "&yjdbh=" + n)).GetProperty("total").GetInt32());
            // RemoveYJDWJ takes file guids rather than IDs, and clears the file's 移交单编号.
            Assert.True(Ok(Post("zhangsan", A + "RemoveYJDWJ", "guidList", b["guid"].ToString())));
            Assert.Equal(System.DBNull.Value, Row("select 移交单编号 from AMS_Document_WJ where ID=" + b["ID"])[0]);
            // With type AJ the count is also refreshed, and 文件数 drops to 1.
            Post("zhangsan", A + "CountNumber_YJD", "XMguid", g, "type", "AJ");
            Assert.Equal(1, Row("select 文件数 from AMS_Document_YJ where ID=" + id)[0]);
            // A sheet that still holds files cannot be deleted.
            Assert.Equal("移交单下已经添加了文件,不允许删除", Text(Post("zhangsan", A + "BeforeDelYJD", "id", id, "xmguid", g)));

            // Submitting sets 移交中 on the sheet and its remaining file, and writes one row to
            // AMS_Document_Received_WJ.
            Assert.True(Ok(Post("zhangsan", A + "SubmitYJD", "id", id)));
            Assert.Equal("移交中", Row("select 状态 from AMS_Document_YJ where ID=" + id)[0]);
            Assert.Equal("移交中", Row("select 状态 from AMS_Document_WJ where ID=" + a["ID"])[0]);
            Assert.Equal(1, Rows("select * from AMS_Document_Received_WJ where 移交单编号='" + n + "'").Rows.Count);
            // While the sheet is 移交中, resubmitting, removing files, and both the pre-delete check
            // and delete are refused.
            Assert.Equal("移交单状态为【移交中】,不允许再次提交", Text(Post("zhangsan", A + "SubmitYJD", "id", id)));
            Assert.Equal("文件已经提交,不能移除", Text(Post("zhangsan", A + "RemoveYJDWJ", "guidList", a["guid"].ToString())));
            Assert.Equal("移交单状态为【移交中】,不允许删除", Text(Post("zhangsan", A + "BeforeDelYJD", "id", id, "xmguid", g)));
            Assert.Equal("数据有误,请刷新后重试!", Text(Post("zhangsan", A + "DelYJD", "id", id, "xmguid", g)));

            // Withdrawing reverts the sheet to 待提交, keeps the file on it and removes the received
            // row.
            Assert.True(Ok(Post("zhangsan", A + "BackYJD", "id", id)));
            Assert.Equal("待提交", Row("select 状态 from AMS_Document_YJ where ID=" + id)[0]);
            Assert.Equal(n, Row("select 移交单编号 from AMS_Document_WJ where ID=" + a["ID"])[0]);
            Assert.Equal(0, Rows("select * from AMS_Document_Received_WJ where 移交单编号='" + n + "'").Rows.Count);
            Assert.Equal("移交单状态为【待提交】,只有移交中的移交单才能撤回", Text(Post("zhangsan", A + "BackYJD", "id", id)));
            // An unknown sheet ID answers 参数错误.
            Assert.Equal("参数错误", Text(Post("zhangsan", A + "SubmitYJD", "id", "99999")));

            // The sheet must be empty before the delete check passes.
            Post("zhangsan", A + "RemoveYJDWJ", "guidList", a["guid"].ToString());
            Assert.True(Ok(Post("zhangsan", A + "BeforeDelYJD", "id", id, "xmguid", g)));
            Assert.Equal("OK", Text(Post("zhangsan", A + "DelYJD", "id", id, "xmguid", g)));
            Assert.Equal(0, Rows("select * from AMS_Document_YJ where ID=" + id).Rows.Count);
        }

        [Fact]
        public void GetAllowFileType_GlobalTypes()
        {
            // The reply lists six extensions, more than the four in GetElectronicsInfo's
            // limitType.
            Assert.Equal(".pdf,.doc,.docx,.jpg,.xls,.xlsx", Text(Post("zhangsan", A + "GetAllowFileType")));
        }

        // 在记录的扫描目录中放一份明文文件
        private string Scan(DataRow wj, string name)
        {
            // Returns the full path so tests can check that the file has been removed.
            string folder = Folder(Factory.DiskRoot, wj);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "plain");
            return Path.Combine(folder, name);
        }

        [Fact]
        public void ElectronicFiles_LiveInTheScanFolderOfTheRecordID()
        {
            // The number EF/A contains a slash; the folder follows the ID, not the number.
            DataRow wj = Wj("zhangsan", Pro("zhangsan", "EF-1")["guid"].ToString(), "EF/A");
            string guid = wj["guid"].ToString();
            Assert.Equal("没有文件", Text(Post("zhangsan", A + "GetElectronicsML?iguid=" + guid)));
            string path = Scan(wj, "扫描.pdf");
            // 别的记录的目录不算
            Directory.CreateDirectory(Path.GetDirectoryName(path) + "0");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(path) + "0", "x.pdf"), "x");
            JsonElement list = Json(Post("zhangsan", A + "GetElectronicsML?iguid=" + guid, "pageIndex", "0"));
            Assert.Equal(1, list.GetProperty("total").GetInt32());
            Assert.Equal("扫描.pdf", list.GetProperty("data")[0].GetProperty("filename").GetString());
            Assert.Equal(".pdf", list.GetProperty("data")[0].GetProperty("类型").GetString());
            // An existing scan blocks deletion of the record.
            Assert.Equal("文件编号【EF/A】下已存在文件,不允许删除！", Text(Post("zhangsan", A + "BeforeDelWJ", "ids", wj["ID"].ToString())));
        }

        [Fact]
        public async Task ElectronicFiles_InfoDownloadDelete()
        {
            DataRow wj = Wj("zhangsan", Pro("zhangsan", "ED-1")["guid"].ToString(), "ED-A");
            string guid = wj["guid"].ToString();
            string path = Scan(wj, "扫描.pdf");
            string info = Post("zhangsan", A + "GetElectronicsInfo?guid=" + guid);
            // limitType lists four types, while GetAllowFileType returns six.
            Assert.StartsWith("{\"success\":true,isgo:false,\"limitType\":\"*.pdf;*.doc;*.docx;*.jpg\"", info);
            Assert.Contains("\"url\":\"/AmsDocument_File/GetElectronicsML?iguid=" + guid + "\"", info);

            HttpClient client = Factory.CreateClient();
            client.DefaultRequestHeaders.Add("X-Remote-User", "zhangsan");
            // 页面的链接把文件名编码两次
            HttpResponseMessage down = await client.GetAsync(A + "DownloadElectronicsFile?guid=" + guid + "&filename=" + System.Uri.EscapeDataString(System.Uri.EscapeDataString("扫描.pdf")));
            Assert.Equal("plain", await down.Content.ReadAsStringAsync());
            Assert.Equal("扫描.pdf", down.Content.Headers.ContentDisposition.FileNameStar);
            // A failed download returns a JSON string that wraps the message, so it is
            // deserialized before Text.
            string missing = await (await client.GetAsync(A + "DownloadElectronicsFile?guid=" + guid + "&filename=nope.pdf")).Content.ReadAsStringAsync();
            Assert.Equal("文件不存在", Text(JsonSerializer.Deserialize<string>(missing)));

            // 别的部门看不到、下载不了、删不掉
            HttpClient other = Factory.CreateClient();
            other.DefaultRequestHeaders.Add("X-Remote-User", "lisi");
            // lisi's refusal also comes back as a JSON string.
            Assert.Equal("错误的数据", Text(JsonSerializer.Deserialize<string>(await other.GetStringAsync(A + "DownloadElectronicsFile?guid=" + guid + "&filename=" + System.Uri.EscapeDataString("扫描.pdf")))));
            Assert.Equal("错误的数据", Text(Post("lisi", A + "GetElectronicsML?iguid=" + guid)));
            Assert.Equal("错误的数据", Text(Post("lisi", A + "DelElectronicsFile?guid=" + guid + "&filename=" + System.Uri.EscapeDataString("扫描.pdf"))));
            // Delete takes the name escaped once and removes the file on disk. A second delete
            // reports 文件不存在, and a request without guid gets 异常操作.
            Assert.True(Ok(Post("zhangsan", A + "DelElectronicsFile?guid=" + guid + "&filename=" + System.Uri.EscapeDataString("扫描.pdf"))));
            Assert.False(File.Exists(path));
            Assert.Equal("文件不存在", Text(Post("zhangsan", A + "DelElectronicsFile?guid=" + guid + "&filename=扫描.pdf")));
            Assert.Equal("异常操作", Text(Post("zhangsan", A + "DelElectronicsFile?filename=x.pdf")));
        }
    }
}
