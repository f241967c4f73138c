/*
 * Exercises the /AmsDocument_AJ/ actions over HTTP for projects, their volumes, files held in a
 * volume or loose under a project, and transfer orders that carry volumes and files. Helpers post
 * alternating form names and values as user zhangsan. The tests then read the stored rows back
 * through SQLCommon.GetDataInfo, so each check covers both the reply text and the database state.
 * Each test keeps to its own number prefix, P1- to P9-, so rows are found by value alone. Failed
 * writes are forced by adding a trigger that aborts inserts for one key, and calls made as lisi
 * check that another user sees none of zhangsan's rows.
 */
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using DBUtility;
using Xunit;

namespace EvraroWeb.Tests
{
    /// <summary>
    /// AmsDocument_AJ：项目、案卷、文件、移交单（zhangsan，生产部）
    /// </summary>
    public class AJTests : WebTest
    {
        /// <summary>
        /// Almost every request runs as this user; the few calls made as "lisi" check that rows
        /// saved here are not listed for that user.
        /// </summary>
        private const string U = "zhangsan";

        public AJTests(AppFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// form holds alternating names and values; action may carry its own query string, as in
        /// "delaj?ajid=…", when no form is needed.
        /// </summary>
        private string Aj(string action, params string[] form)
        {
            return Post(U, "/AmsDocument_AJ/" + action, form);
        }

        /// <summary>
        /// Looks rows up through SQLCommon.GetDataInfo with "ID" as the last argument and returns
        /// the first table; an empty table means no match.
        /// </summary>
        private static DataTable Find(string table, string column, string value)
        {
            return SQLCommon.GetDataInfo(table, column, value, "ID").Tables[0];
        }

        /// <summary>
        /// Takes the first match; on an empty table DataRowCollection throws
        /// IndexOutOfRangeException, so a missing row fails the test at this lookup.
        /// </summary>
        private static DataRow Row(string table, string column, string value)
        {
            return Find(table, column, value).Rows[0];
        }

        /// <summary>
        /// An empty xmid makes saveproinfo insert. The guid is then found by 项目号 alone, so when one
        /// number exists with several 阶段, Rows[0] decides which one comes back.
        /// </summary>
        private string NewProject(string xmh, string jd = "方案")
        {
            Assert.Equal("OK", Aj("saveproinfo", "xmid", "", "data", "xmh=" + xmh + "&xmmc=" + xmh + "名&xmfzr=张三&jd=" + jd));
            return Row("AMS_Document_XM", "项目号", xmh)["guid"].ToString();
        }

        private string NewVolume(string xmguid, string ajh, string tm = "")
        {
            // For volumes the xmid field carries the project guid, unlike saveproinfo, where xmid
            // is the project's ID.
            Assert.Equal("OK", Aj("saveajinfo", "ajid", "", "xmid", xmguid, "data", "ajh=" + ajh + "&ajmc=" + ajh + "卷&tm=" + tm));
            // The same 案卷号 may exist under other projects, so the match is filtered within this
            // project's volumes with DataTable.Select.
            return Find("AMS_Document_AJ", "xmguid", xmguid).Select("案卷号='" + ajh + "'")[0]["guid"].ToString();
        }

        private DataRow NewFile(string xmguid, string ajguid, string wjbh, int ys, string tm = "")
        {
            // An empty ajguid leaves the file loose under the project. ys is its page count,
            // summed later into the volume's 总页数.
            Assert.Equal("OK", Aj("savewjinfo", "wjid", "", "ajid", ajguid, "xmid", xmguid, "data", "wjbh=" + wjbh + "&wjmc=" + wjbh + "名&mj=非密&ys=" + ys + "&tm=" + tm));
            return Row("AMS_Document_WJ", "文件编号", wjbh);
        }

        private static string[] Column(string grid, string column)
        {
            // A grid reply is JSON with a data array of row objects; a reply without data, such as
            // the "没有记录" text, makes GetProperty throw KeyNotFoundException, so those replies are
            // checked with Contains instead.
            JsonElement data = Json(grid).GetProperty("data");
            string[] values = new string[data.GetArrayLength()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = data[i].GetProperty(column).ToString();
            }
            return values;
        }

        [Fact]
        public void StaticInfoGivesDepartmentAndName()
        {
            JsonElement info = Json(Aj("getStaticInfo"));
            Assert.Equal("生产部", info.GetProperty("um_erDepartment").GetString());
            Assert.Equal("zhangsan", info.GetProperty("um_userName").GetString());
            // The same action sent as a plain GET with the user header must be refused with 405.
            HttpRequestMessage get = new HttpRequestMessage(HttpMethod.Get, "/AmsDocument_AJ/getStaticInfo");
            get.Headers.Add("X-Remote-User", U);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Factory.CreateClient().SendAsync(get).Result.StatusCode);
        }

        [Fact]
        public void ProjectsAreAddedListedEditedAndDeleted()
        {
            string guid = NewProject("P1-001");
            string id = Row("AMS_Document_XM", "guid", guid)["ID"].ToString();
            // The form sends no department code, so SCB is filled in on the server from this user.
            Assert.Equal("SCB", Row("AMS_Document_XM", "guid", guid)["二级部门代码"]);
            // A new project is listed under zt=1 but not under zt=2. searchwhere "P1-0" is only
            // part of the number and still finds it.
            Assert.Equal(new[] { "P1-001" }, Column(Aj("loadprojectlist", "defaultwhere", "&zt=1&searchwhere=P1-0"), "项目号"));
            Assert.Contains("没有记录", Aj("loadprojectlist", "defaultwhere", "&zt=2&searchwhere=P1-0"));
            Assert.Contains("没有记录", Post("lisi", "/AmsDocument_AJ/loadprojectlist", "defaultwhere", "&searchwhere=P1-0"));

            string aj = NewVolume(guid, "P1-AJ");
            // An edit passes the project's ID as xmid and its guid inside data; the new 项目负责人 is
            // copied onto the project's existing volume.
            Assert.Equal("OK", Aj("saveproinfo", "xmid", id, "data", "guid=" + guid + "&xmh=P1-001&xmmc=改名&xmfzr=李四&jd=方案"));
            Assert.Equal("改名", Row("AMS_Document_XM", "guid", guid)["项目名称"]);
            Assert.Equal("李四", Row("AMS_Document_AJ", "guid", aj)["项目负责人"]);

            // beforedelpro answers "aj" while a volume remains and "OK" once it is removed. A
            // second delpro of the same ID answers 数据错误.
            Assert.Equal("aj", Post(U, "/AmsDocument_AJ/beforedelpro?xmguid=" + guid));
            Aj("delaj?ajid=" + Row("AMS_Document_AJ", "guid", aj)["ID"]);
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/beforedelpro?xmguid=" + guid));
            Assert.Equal("OK", Aj("delpro", "xmid", id));
            Assert.Equal("数据错误", Aj("delpro", "xmid", id));
        }

        [Fact]
        public void DuplicateAndMergeDecisions()
        {
            NewProject("P2-001");
            // The same 项目号 and 阶段 is refused, while a different 阶段 is accepted. An empty 阶段 is a
            // value of its own that can also collide. lisi may still save P2-001/方案, so zhangsan's
            // project does not block that key for lisi.
            Assert.Equal("该项目已存在,请修改 项目号 或 阶段!", Aj("saveproinfo", "xmid", "", "data", "xmh=P2-001&jd=方案"));
            NewProject("P2-001", "施工");
            NewProject("P2-002", "");
            Assert.Equal("该项目已存在,请修改 项目号 或 阶段!", Aj("saveproinfo", "xmid", "", "data", "xmh=P2-002&jd="));
            Assert.Equal("OK", Post("lisi", "/AmsDocument_AJ/saveproinfo", "xmid", "", "data", "xmh=P2-001&jd=方案"));
            // 库里写入失败时不答 OK
            SQLCommon.ExecuteSQL("create trigger P2_F before insert on AMS_Document_XM when new.项目号='P2-F' begin select raise(abort,'x'); end");
            Assert.Equal("添加失败", Aj("saveproinfo", "xmid", "", "data", "xmh=P2-F&jd=方案"));

            // 改成已有的 项目号/阶段：先问 Merge，不改；type=merge 后并入，原项目删除
            string a = Find("AMS_Document_XM", "项目号", "P2-001").Select("阶段='方案' and 二级部门代码='SCB'")[0]["guid"].ToString();
            string b = NewProject("P2-003");
            string bid = Row("AMS_Document_XM", "guid", b)["ID"].ToString();
            string ajA = NewVolume(a, "P2-A");
            string ajB = NewVolume(b, "P2-B");
            string edit = "guid=" + b + "&xmh=P2-001&xmmc=合并&xmfzr=王&jd=方案";
            Assert.Equal("Merge", Aj("saveproinfo", "xmid", bid, "data", edit));
            Assert.Equal("P2-003", Row("AMS_Document_XM", "guid", b)["项目号"]);
            Assert.Equal("OK", Aj("saveproinfo", "xmid", bid, "type", "merge", "data", edit));
            Assert.Equal(0, Find("AMS_Document_XM", "guid", a).Rows.Count);
            Assert.Equal("P2-001", Row("AMS_Document_XM", "guid", b)["项目号"]);
            // a's volume now points at b and carries b's new name, and b's own volume takes the
            // new 项目号. The merge rewrites the copied project fields on the volumes of both sides.
            Assert.Equal(b, Row("AMS_Document_AJ", "guid", ajA)["xmguid"]);
            Assert.Equal("合并", Row("AMS_Document_AJ", "guid", ajA)["项目名称"]);
            Assert.Equal("P2-001", Row("AMS_Document_AJ", "guid", ajB)["项目号"]);

            // 两边有相同案卷号：相同的不动，被并项目保留，本项目不改
            string c = NewProject("P2-004");
            string d = NewProject("P2-005");
            string did = Row("AMS_Document_XM", "guid", d)["ID"].ToString();
            string same = NewVolume(c, "P2-S");
            string other = NewVolume(c, "P2-O");
            string own = NewVolume(d, "P2-S");
            // Volumes without a clash still move. P2-O goes to d even though the reply reports the
            // clash, and d keeps P2-005.
            Assert.Equal("两个项目下存在相同的 案卷号,相同的案卷暂未处理", Aj("saveproinfo", "xmid", did, "type", "merge", "data", "guid=" + d + "&xmh=P2-004&xmmc=x&xmfzr=王&jd=方案"));
            Assert.Equal(1, Find("AMS_Document_XM", "guid", c).Rows.Count);
            Assert.Equal("P2-005", Row("AMS_Document_XM", "guid", d)["项目号"]);
            Assert.Equal(c, Row("AMS_Document_AJ", "guid", same)["xmguid"]);
            Assert.Equal(d, Row("AMS_Document_AJ", "guid", other)["xmguid"]);
            Assert.Equal("P2-005", Row("AMS_Document_AJ", "guid", own)["项目号"]);

            // Merging into a 项目号/阶段 that matches no project is refused even with type=merge.
            Assert.Equal("合并项目失败", Aj("saveproinfo", "xmid", did, "type", "merge", "data", "guid=" + d + "&xmh=P2-999&xmmc=x&jd=方案"));
        }

        [Fact]
        public void VolumesAreAddedEditedCountedAndDeleted()
        {
            string xm = NewProject("P3-001");
            string aj = NewVolume(xm, "P3-AJ", "P3TM");
            DataRow row = Row("AMS_Document_AJ", "guid", aj);
            // A new volume starts as 待提交 and copies its project's 项目号.
            Assert.Equal("待提交", row["状态"]);
            Assert.Equal("P3-001", row["项目号"]);
            string id = row["ID"].ToString();
            Assert.Equal("该案卷已存在,请修改 案卷号!", Aj("saveajinfo", "ajid", "", "xmid", xm, "data", "ajh=P3-AJ&ajmc=x"));
            // "none" matches no project guid, so the volume is rejected before any insert.
            Assert.Equal("参数错误,未找到项目信息", Aj("saveajinfo", "ajid", "", "xmid", "none", "data", "ajh=P3-X&ajmc=x"));
            SQLCommon.ExecuteSQL("create trigger P3_F before insert on AMS_Document_AJ when new.案卷号='P3-F' begin select raise(abort,'x'); end");
            Assert.Equal("添加失败", Aj("saveajinfo", "ajid", "", "xmid", xm, "data", "ajh=P3-F&ajmc=x"));
            Assert.Equal("OK", Aj("saveajinfo", "ajid", id, "xmid", xm, "data", "ajh=P3-AJ&ajmc=新名"));
            Assert.Equal("新名", Row("AMS_Document_AJ", "guid", aj)["案卷名称"]);
            // isYj=1 with searchwhere "新" finds the volume by part of its renamed 案卷名称.
            Assert.Equal(new[] { "P3-AJ" }, Column(Post(U, "/AmsDocument_AJ/loadajlist?xmguid=" + xm, "defaultwhere", "&isYj=1&searchwhere=新"), "案卷号"));

            NewFile(xm, aj, "P3-W1", 12);
            NewFile(xm, aj, "P3-W2", 5);
            // countNumber_AJ with type AJ answers "1" and recounts the volume: pages 12 + 5 = 17,
            // and 2 files.
            Assert.Contains("\"1\"", Aj("countNumber_AJ", "type", "AJ", "XMguid", xm));
            Assert.Equal("17", Row("AMS_Document_AJ", "guid", aj)["总页数"].ToString());
            Assert.Equal("2", Row("AMS_Document_AJ", "guid", aj)["文件数"].ToString());

            // beforedelaj answers "wj" while files remain. delwj takes a comma-separated list of
            // IDs, and after it the volume can be deleted, but only once.
            Assert.Equal("wj", Post(U, "/AmsDocument_AJ/beforedelaj?ajguid=" + aj));
            Aj("delwj", "ids", Row("AMS_Document_WJ", "文件编号", "P3-W1")["ID"] + "," + Row("AMS_Document_WJ", "文件编号", "P3-W2")["ID"]);
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/beforedelaj?ajguid=" + aj));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/delaj?ajid=" + id));
            Assert.Equal("数据错误", Post(U, "/AmsDocument_AJ/delaj?ajid=" + id));
        }

        [Fact]
        public void FilesAreAddedListedTakenOutAndDeleted()
        {
            string xm = NewProject("P4-001");
            string aj = NewVolume(xm, "P4-AJ");
            // A file saved into a volume copies its 案卷号 and title (ajmc, which NewVolume builds as
            // number plus 卷), and its SerNum equals its own ID.
            DataRow inVolume = NewFile(xm, aj, "P4-W1", 3);
            Assert.Equal("P4-AJ", inVolume["案卷号"]);
            Assert.Equal("P4-AJ卷", inVolume["案卷标题"]);
            Assert.Equal(inVolume["ID"].ToString(), inVolume["SerNum"].ToString());
            Assert.Equal("待提交", inVolume["状态"]);
            DataRow loose = NewFile(xm, "", "P4-W2", 4);
            // A duplicate 文件编号 is refused both for a new file and when another file is edited to
            // that number.
            Assert.Equal("该文件编号已存在,请修改 文件编号!", Aj("savewjinfo", "wjid", "", "ajid", "", "xmid", xm, "data", "wjbh=P4-W1&wjmc=x&mj=非密"));
            Assert.Equal("该文件编号已存在,请修改 文件编号!", Aj("savewjinfo", "wjid", loose["ID"].ToString(), "ajid", "", "xmid", xm, "data", "wjbh=P4-W1&wjmc=x&mj=非密"));
            Assert.Equal("参数错误,未找到案卷信息", Aj("savewjinfo", "wjid", "", "ajid", "none", "xmid", xm, "data", "wjbh=P4-W3&wjmc=x&mj=非密"));
            SQLCommon.ExecuteSQL("create trigger P4_F before insert on AMS_Document_WJ when new.文件编号='P4-F' begin select raise(abort,'x'); end");
            Assert.Equal("添加失败", Aj("savewjinfo", "wjid", "", "ajid", "", "xmid", xm, "data", "wjbh=P4-F&wjmc=x&mj=非密"));
            Assert.Equal("OK", Aj("savewjinfo", "wjid", loose["ID"].ToString(), "ajid", "", "xmid", xm, "data", "wjbh=P4-W2&wjmc=改&mj=非密&ys=9"));
            Assert.Equal("改", Row("AMS_Document_WJ", "guid", loose["guid"].ToString())["文件名称"]);

            // With ajguid the list holds that volume's files; without it only loose files show, so
            // P4-W1 is absent.
            Assert.Equal(new[] { "P4-W1" }, Column(Post(U, "/AmsDocument_AJ/loadwjlist?xmguid=" + xm + "&ajguid=" + aj), "文件编号"));
            Assert.Equal(new[] { "P4-W2" }, Column(Post(U, "/AmsDocument_AJ/loadwjlist?xmguid=" + xm), "文件编号"));

            Assert.Equal("参数错误", Post(U, "/AmsDocument_AJ/cancelajwj"));
            // Taking a file out of its volume stores an empty ajguid, not null, and the file then
            // appears among the loose files, making two.
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/cancelajwj?wjids=" + inVolume["guid"] + "&AJguid=" + aj + "&ajh=P4-AJ"));
            Assert.Equal("", Row("AMS_Document_WJ", "guid", inVolume["guid"].ToString())["ajguid"]);
            Assert.Equal(2, Column(Post(U, "/AmsDocument_AJ/loadwjlist?xmguid=" + xm), "文件编号").Length);

            Assert.Equal("OK", Aj("beforedelwj", "ids", loose["ID"].ToString()));
            Assert.Equal("OK", Aj("delwj", "ids", loose["ID"].ToString()));
            Assert.Equal(0, Find("AMS_Document_WJ", "文件编号", "P4-W2").Rows.Count);
            // Deleting an ID that is already gone answers with the refresh message rather than OK.
            Assert.Equal("数据有误,请刷新后重试!", Aj("delwj", "ids", loose["ID"].ToString()));
        }

        [Fact]
        public void DeleteGuardSeesDocumentsInTheScanFolder()
        {
            string xm = NewProject("P5-001");
            string id = NewFile(xm, "", "P5-W1", 1)["ID"].ToString();
            // The scan folder path is the ID padded to nine digits and split 3/3/3, then the ID
            // itself: ID 42 gives 000000042, so the path runs 000/000/042/42 under 扫描文件/ERJIWJ.
            string nine = id.PadLeft(9, '0');
            string folder = Path.Combine(Factory.DiskRoot, "扫描文件", "ERJIWJ", nine.Substring(0, 3), nine.Substring(3, 3), nine.Substring(6), id);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.pdf"), "x");
            // Any file in that folder blocks the delete; once the folder is removed the guard
            // answers OK.
            Assert.Equal("文件编号【P5-W1】下已存在文件，不允许删除！", Aj("beforedelwj", "ids", id));
            Directory.Delete(folder, true);
            Assert.Equal("OK", Aj("beforedelwj", "ids", id));
        }

        [Fact]
        public void SearchFindsTheDepartmentsFiles()
        {
            string xm = NewProject("P6-001");
            NewFile(xm, NewVolume(xm, "P6-AJ"), "P6-W1", 1);
            NewFile(xm, "", "P6-W2", 1);
            // zt=1 narrowed by project and volume finds only the file in P6-AJ; zt=0 finds both
            // files, while zt=2 and lisi find none.
            Assert.Equal(new[] { "P6-W1" }, Column(Post(U, "/AmsDocument_AJ/loadsearchfile?xmh=P6-001&ajh=P6-AJ&zt=1"), "文件编号"));
            Assert.Equal(2, Column(Post(U, "/AmsDocument_AJ/loadsearchfile?wjbh=P6-W&zt=0"), "文件编号").Length);
            Assert.Contains("没有记录", Post(U, "/AmsDocument_AJ/loadsearchfile?wjbh=P6-W&zt=2"));
            Assert.Contains("没有记录", Post("lisi", "/AmsDocument_AJ/loadsearchfile?wjbh=P6-W"));
        }

        [Fact]
        public void TransferOrdersCarryVolumesAndFiles()
        {
            string xm = NewProject("P7-001");
            string other = NewProject("P7-002");
            string aj = NewVolume(xm, "P7-AJ", "P7TMAJ");
            string ajid = Row("AMS_Document_AJ", "guid", aj)["ID"].ToString();
            NewFile(xm, aj, "P7-W1", 2);
            DataRow loose = NewFile(xm, "", "P7-W2", 3, "P7TMW2");
            DataRow loose2 = NewFile(xm, "", "P7-W3", 3);

            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/createyjd?xmguid=" + xm));
            DataRow yj = Row("AMS_Document_YJ", "xmguid", xm);
            string bh = yj["移交单编号"].ToString();
            // The order number is YJD-, the project number and -1 for this project's first order;
            // 条码 is YJD plus the row ID.
            Assert.Equal("YJD-P7-001-1", bh);
            Assert.Equal("待提交", yj["状态"]);
            Assert.Equal("YJD" + yj["ID"], yj["条码"]);
            Assert.Equal(new[] { bh }, Column(Aj("loadyjdlist", "xmguid", xm, "dtj", "true"), "移交单编号"));

            Assert.Equal(new[] { "P7-AJ" }, Column(Aj("loadaddajtoyjdajlist", "xmguid", xm), "案卷号"));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/idyjaj?yjdbh=" + bh + "&ajid=" + ajid + "&xmguid=" + xm));
            // A second add of the volume is refused by ID and by its 条码, and the reply names the
            // order. The volume's files are marked 案卷添加.
            Assert.Equal("该案卷已经被添加到移交单【" + bh + "】中", Post(U, "/AmsDocument_AJ/idyjaj?yjdbh=" + bh + "&ajid=" + ajid + "&xmguid=" + xm));
            Assert.Equal("条码为 P7TMAJ 的案卷已经被添加到移交单【" + bh + "】中", Post(U, "/AmsDocument_AJ/tmyjaj?yjdbh=" + bh + "&tm=P7TMAJ&xmguid=" + xm));
            Assert.Equal("案卷添加", Row("AMS_Document_WJ", "文件编号", "P7-W1")["添加类型"]);

            // Only the two loose files are offered for adding; a file's barcode sent with another
            // project's guid is refused.
            Assert.Equal(2, Column(Aj("loadaddwjtoyjdwjlist", "xmguid", xm), "文件编号").Length);
            Assert.Equal("条码为 P7TMW2 的文件不属于当前项目", Post(U, "/AmsDocument_AJ/tmyjwj?yjdbh=" + bh + "&tm=P7TMW2&xmguid=" + other));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/tmyjwj?yjdbh=" + bh + "&tm=P7TMW2&xmguid=" + xm));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/idyjwj?yjdbh=" + bh + "&wjid=" + loose2["ID"] + "&xmguid=" + xm));
            Assert.Equal("该文件已经被添加到移交单【" + bh + "】中", Post(U, "/AmsDocument_AJ/idyjwj?yjdbh=" + bh + "&wjid=" + loose2["ID"] + "&xmguid=" + xm));

            Assert.Equal(new[] { "P7-AJ" }, Column(Post(U, "/AmsDocument_AJ/loadyjdaj?xmguid=" + xm + "&yjdbh=" + bh + "&yjdzt=待提交"), "案卷号"));
            // The order's file list holds three: the volume's P7-W1 and both loose files.
            Assert.Equal(3, Column(Aj("loadyjdwj", "xmguid", xm, "yjdbh", bh, "yjdzt", "待提交"), "文件编号").Length);
            Assert.Equal(new[] { "P7-W1" }, Column(Aj("loadyjdajwjlist", "xmguid", xm, "ajguid", aj, "yjdbh", bh), "文件编号"));

            // Deleting an order is blocked by volumes first, then by files, so both kinds must be
            // removed before delete succeeds.
            Assert.Equal("移交单下已经添加了案卷,不允许删除", Aj("beforedelyjd", "id", yj["ID"].ToString(), "xmguid", xm));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/removeyjdaj?ajguid=" + aj + "&yjdbh=" + bh));
            Assert.Equal("移交单下已经添加了文件,不允许删除", Aj("beforedelyjd", "id", yj["ID"].ToString(), "xmguid", xm));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/removeyjdwj?wjguid=" + loose["guid"]));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/removeyjdwj?wjguid=" + loose2["guid"]));
            Assert.Equal("OK", Aj("beforedelyjd", "id", yj["ID"].ToString(), "xmguid", xm));
            Assert.Equal("OK", Aj("delyjd", "id", yj["ID"].ToString(), "xmguid", xm));
            Assert.Equal(0, Find("AMS_Document_YJ", "xmguid", xm).Rows.Count);

            // 移出后回到 待提交、不在移交单中
            foreach (string wjbh in new[] { "P7-W1", "P7-W2", "P7-W3" })
            {
                DataRow wj = Row("AMS_Document_WJ", "文件编号", wjbh);
                Assert.Equal("待提交", wj["状态"]);
                Assert.Equal("", wj["移交单编号"].ToString());
            }
            // After the delete, all three files are found again under zt=1, the state new files
            // have.
            Assert.Equal(3, Column(Post(U, "/AmsDocument_AJ/loadsearchfile?wjbh=P7-W&zt=1"), "文件编号").Length);
        }

        [Fact]
        public void OrderStatesSubmitAndWithdraw()
        {
            string xm = NewProject("P8-001");
            string aj = NewVolume(xm, "P8-AJ", "P8TMAJ");
            NewFile(xm, aj, "P8-W1", 2);
            DataRow loose = NewFile(xm, "", "P8-W2", 3, "P8TMW2");
            DataRow free = NewFile(xm, "", "P8-W3", 1);
            Post(U, "/AmsDocument_AJ/createyjd?xmguid=" + xm);
            DataRow yj = Row("AMS_Document_YJ", "xmguid", xm);
            string id = yj["ID"].ToString(), bh = yj["移交单编号"].ToString();

            // An order with nothing on it cannot be submitted, and ID 0 answers 参数错误.
            Assert.Equal("移交单下没有添加文件,不允许提交", Post(U, "/AmsDocument_AJ/submityjd?yjdid=" + id));
            Assert.Equal("参数错误", Post(U, "/AmsDocument_AJ/submityjd?yjdid=0"));
            Post(U, "/AmsDocument_AJ/tmyjaj?yjdbh=" + bh + "&tm=P8TMAJ&xmguid=" + xm);
            Post(U, "/AmsDocument_AJ/tmyjwj?yjdbh=" + bh + "&tm=P8TMW2&xmguid=" + xm);

            // Submitting moves the order, the volume and its files to 移交中 and sets 移交人. It writes
            // one log row per file (the volume's file plus the loose one) and per volume, plus a
            // 提交 order log. It also copies the rows into the Received tables.
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/submityjd?yjdid=" + id));
            Assert.Equal("移交中", Row("AMS_Document_YJ", "ID", id)["状态"]);
            Assert.Equal("移交中", Row("AMS_Document_AJ", "guid", aj)["状态"]);
            foreach (DataRow wj in Find("AMS_Document_WJ", "移交单编号", bh).Rows)
            {
                Assert.Equal("移交中", wj["状态"]);
                Assert.Equal(U, wj["移交人"]);
            }
            Assert.Equal(2, Find("AMS_Document_WJ_YJ_Log", "移交单编号", bh).Rows.Count);
            Assert.Equal(1, Find("AMS_Document_AJ_YJ_Log", "移交单编号", bh).Rows.Count);
            Assert.Equal("提交", Row("AMS_Document_YJ_Log", "移交单编号", bh)["操作"]);
            Assert.Equal(2, Find("AMS_Document_Received_WJ", "移交单编号", bh).Rows.Count);
            Assert.Equal(1, Find("AMS_Document_Received_AJ", "移交单编号", bh).Rows.Count);
            // jjz=true lists the order once submitted, as dtj=true listed a 待提交 order.
            Assert.Equal(new[] { bh }, Column(Aj("loadyjdlist", "xmguid", xm, "jjz", "true"), "移交单编号"));

            // 移交中：不能再提交、删除、移出，文件不能删
            Assert.Equal("移交单状态为【移交中】,不允许再次提交", Post(U, "/AmsDocument_AJ/submityjd?yjdid=" + id));
            Assert.Equal("移交单状态为【移交中】,不允许删除", Aj("beforedelyjd", "id", id, "xmguid", xm));
            Assert.Equal("数据有误,请刷新后重试!", Aj("delyjd", "id", id, "xmguid", xm));
            Assert.Equal("文件已经提交,不能移除", Post(U, "/AmsDocument_AJ/removeyjdwj?wjguid=" + loose["guid"]));
            Assert.Equal("文件已经提交,不能移除", Post(U, "/AmsDocument_AJ/removeyjdaj?ajguid=" + aj + "&yjdbh=" + bh));
            Assert.Equal("文件编号【P8-W2】在移交单【" + bh + "】中，不允许删除！", Aj("beforedelwj", "ids", loose["ID"].ToString()));
            // The batch answers OK yet deletes only the file that is not on the order; the
            // submitted file stays.
            Assert.Equal("OK", Aj("delwj", "ids", loose["ID"] + "," + free["ID"]));
            Assert.Equal(1, Find("AMS_Document_WJ", "guid", loose["guid"].ToString()).Rows.Count);
            Assert.Equal(0, Find("AMS_Document_WJ", "guid", free["guid"].ToString()).Rows.Count);

            // 移交中：改案卷不改状态；并入别的项目时原项目留着
            Assert.Equal("OK", Aj("saveajinfo", "ajid", Row("AMS_Document_AJ", "guid", aj)["ID"].ToString(), "xmid", xm, "data", "ajh=P8-AJ&ajmc=改名"));
            Assert.Equal("移交中", Row("AMS_Document_AJ", "guid", aj)["状态"]);
            string m = NewProject("P8-002");
            Assert.Equal("OK", Aj("saveproinfo", "xmid", Row("AMS_Document_XM", "guid", m)["ID"].ToString(), "type", "merge", "data", "guid=" + m + "&xmh=P8-001&xmmc=x&xmfzr=王&jd=方案"));
            Assert.Equal(1, Find("AMS_Document_XM", "guid", xm).Rows.Count);

            // 撤回：回到 待提交，仍在移交单中，接收副本删除
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/backyjd?yjdid=" + id));
            Assert.Equal("待提交", Row("AMS_Document_YJ", "ID", id)["状态"]);
            Assert.Equal("待提交", Row("AMS_Document_AJ", "guid", aj)["状态"]);
            Assert.Equal("待提交", Row("AMS_Document_WJ", "guid", loose["guid"].ToString())["状态"]);
            Assert.Equal(bh, Row("AMS_Document_WJ", "guid", loose["guid"].ToString())["移交单编号"]);
            Assert.Equal(0, Find("AMS_Document_Received_WJ", "移交单编号", bh).Rows.Count);
            Assert.Equal(0, Find("AMS_Document_Received_AJ", "移交单编号", bh).Rows.Count);
            Assert.Equal(4, Find("AMS_Document_WJ_YJ_Log", "移交单编号", bh).Rows.Count);
            Assert.Equal("移交单状态为【待提交】,只有移交中的移交单才能撤回", Post(U, "/AmsDocument_AJ/backyjd?yjdid=" + id));
            Assert.Equal("OK", Post(U, "/AmsDocument_AJ/submityjd?yjdid=" + id));
        }

        [Fact]
        public void OrderAndVolumeCounts()
        {
            string xm = NewProject("P9-001");
            string aj = NewVolume(xm, "P9-AJ", "P9TMAJ");
            NewFile(xm, aj, "P9-W1", 4);
            NewFile(xm, aj, "P9-W2", 6);
            string takenOut = NewFile(xm, aj, "P9-W3", 5)["guid"].ToString();
            NewFile(xm, "", "P9-W4", 1, "P9TMW4");
            // With only wjids, P9-W3 is taken out of its volume.
            Post(U, "/AmsDocument_AJ/cancelajwj?wjids=" + takenOut);
            Assert.Contains("\"1\"", Aj("countNumber_AJ", "type", "WJ", "XMguid", xm, "AJguid", aj));
            // The recount leaves out the taken-out file: pages 4 + 6 = 10, and 2 files.
            Assert.Equal("10", Row("AMS_Document_AJ", "guid", aj)["总页数"].ToString());
            Assert.Equal("2", Row("AMS_Document_AJ", "guid", aj)["文件数"].ToString());

            Post(U, "/AmsDocument_AJ/createyjd?xmguid=" + xm);
            string bh = Row("AMS_Document_YJ", "xmguid", xm)["移交单编号"].ToString();
            Post(U, "/AmsDocument_AJ/tmyjaj?yjdbh=" + bh + "&tm=P9TMAJ&xmguid=" + xm);
            Post(U, "/AmsDocument_AJ/tmyjwj?yjdbh=" + bh + "&tm=P9TMW4&xmguid=" + xm);
            // 两种统计都是：案卷数 = 案卷，文件数 = 直接添加的散文件
            foreach (string type in new[] { "", "YJD" })
            {
                Assert.Contains("\"1\"", Aj("countNumber_YJD", "XMguid", xm, "type", type));
                // The order row is read again on each pass, so each type's recount is checked
                // against fresh data.
                DataRow yj = Row("AMS_Document_YJ", "xmguid", xm);
                Assert.Equal("1", yj["案卷数"].ToString());
                Assert.Equal("1", yj["文件数"].ToString());
            }
        }
    }
}
