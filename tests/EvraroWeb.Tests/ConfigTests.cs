/*
 * Drives the archive web app through HTTP posts and direct SQL to check reference data: dictionary
 * dropdowns, the department and user picker tree, search column configuration, search filtered by
 * clearance, operation logs, the deleted-records lists, the project picker and transfer-sheet
 * serial numbers. Each test seeds rows either with SQLCommon.ExecuteSQL or through the save
 * endpoints via AddProject and AddFile. It then compares the reply text or JSON against exact
 * expected strings. Every SQLCommon call relies on the client the constructor has already created.
 */
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using DBUtility;
using Xunit;

namespace EvraroWeb.Tests
{
    /// <summary>
    /// 配置与参考数据：下拉框、选人、查询列与检索、操作日志、回收站、项目选择、流水号
    /// </summary>
    public class ConfigTests : WebTest
    {
        /// <summary>
        /// These guids are passed as the guid parameter. Log selects the operation-log grid; DelXM,
        /// DelWJ and DelYJ select the deleted-project, deleted-file and deleted-transfer-sheet
        /// grids. SCB is the department node whose children the picker tree returns.
        /// </summary>
        private const string Log = "c0000000-0000-0000-0000-000000000001";
        private const string DelXM = "c0000000-0000-0000-0000-000000000002";
        private const string DelWJ = "c0000000-0000-0000-0000-000000000004";
        private const string DelYJ = "c0000000-0000-0000-0000-000000000005";
        private const string SCB = "d0000000-0000-0000-0000-000000000003";

        public ConfigTests(AppFactory factory) : base(factory)
        {
            // 先启动程序，直接读写库时才连到本类的库
            factory.CreateClient();
        }

        /// <summary>
        /// An empty xmid makes saveproinfo add a project, and the guid is then read back by project
        /// number. Only the first row is taken, so a test must use each project number once.
        /// </summary>
        private string AddProject(string user, string xmh)
        {
            Assert.Equal("OK", Post(user, "/AmsDocument_AJ/saveproinfo", "xmid", "", "data", "xmh=" + xmh + "&xmmc=项目" + xmh + "&jd=施工"));
            return Rows("select guid from AMS_Document_XM where 项目号='" + xmh + "'").Rows[0][0].ToString();
        }

        /// <summary>
        /// Adds a loose file as zhangsan under project guid xg, with empty wjid and ajid. For
        /// example, LW-1 gets name 文件LW-1 and barcode TLW-1. Returns the numeric ID, which delwj
        /// expects in ids.
        /// </summary>
        private string AddFile(string xg, string wjbh)
        {
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/savewjinfo", "wjid", "", "ajid", "", "xmid", xg, "data", "wjbh=" + wjbh + "&wjmc=文件" + wjbh + "&mj=非密&tm=T" + wjbh));
            return Rows("select ID from AMS_Document_WJ where 文件编号='" + wjbh + "'").Rows[0][0].ToString();
        }

        /// <summary>
        /// Reads total from a paged JSON reply; a reply without that property, such as an error
        /// message, makes GetProperty throw.
        /// </summary>
        private static int Total(string reply)
        {
            return Json(reply).GetProperty("total").GetInt32();
        }

        [Fact]
        public void DropdownsListTheDictionary()
        {
            // The security-level list depends on who asks: zhangsan gets three levels, lisi only
            // one. An unknown sx gives data null rather than an empty array.
            Assert.Equal("{\"data\":[{\"名称\":\"非密\"},{\"名称\":\"内部\"},{\"名称\":\"秘密\"}]}", Post("zhangsan", "/AmsDocument_AJ/loadcombox?sx=mj"));
            Assert.Equal("{\"data\":null}", Post("zhangsan", "/AmsDocument_AJ/loadcombox?sx=NOPE"));
            Assert.Contains("\"name\":\"已借阅\"", Post("lisi", "/AmsDocument_AJ/loadzt"));
            Assert.Equal("{\"data\":[{\"名称\":\"非密\"}]}", Post("lisi", "/AmsDocument_File/LoadCombobox?sx=MJ"));
            Assert.Equal("{\"data\":[{\"名称\":\"永久\"},{\"名称\":\"长期\"},{\"名称\":\"短期\"}]}", Post("lisi", "/AmsDocument_File/LoadCombobox?sx=bgqx"));
            Assert.Contains(".pdf,.doc", Post("lisi", "/AmsDocument_File/GetAllowFileType"));
            // This call is a GET, so the request is built by hand and the user header is set
            // directly rather than through Post.
            HttpRequestMessage get = new HttpRequestMessage(HttpMethod.Get, "/AmsDocument_Person/loadcombox?sx=JD");
            get.Headers.Add("X-Remote-User", "lisi");
            Assert.Equal("{\"data\":[{\"名称\":\"立项\"},{\"名称\":\"设计\"},{\"名称\":\"施工\"},{\"名称\":\"验收\"}]}", Factory.CreateClient().SendAsync(get).Result.Content.ReadAsStringAsync().Result);
            // GetMJ returns a bare array, and for lisi it holds four entries even though lisi's
            // LoadCombobox list holds one.
            Assert.Equal(4, Json(Post("lisi", "/AmsDocument_Person/GetMJ")).GetArrayLength());
        }

        [Fact]
        public void PickerShowsDepartmentTreeAndUsers()
        {
            // admin has an empty role and zhaoliu has 禁止=1. Both sit in SCB, so the default SCB
            // tree must leave them out.
            SQLCommon.ExecuteSQL("insert into USERMNG (登录名, 姓名, 单位代码, 二级部门代码, 角色, 涉密级别, 禁止) values ('admin', '管理员', 'SCB', 'SCB', '', '核心', 0), ('zhaoliu', '赵六', 'SCB', 'SCB', '', '一般', 1)");
            // Empty guid and id request the top level. Nodes come back as script objects with
            // unquoted keys, so the checks match text:"..." fragments.
            string top = Post("dagly", "/AmsDocument_AJ/loadtree", "guid", "", "id", "");
            Assert.Contains("text:\"公司总部\"", top);
            Assert.Contains("isLeaf:false", top);
            string sub = Post("dagly", "/AmsDocument_AJ/loadtree", "guid", "d0000000-0000-0000-0000-000000000001", "id", "1");
            Assert.Contains("text:\"生产部\",father_id:\"1\"", sub);
            Assert.Contains("DWDM:\"JSB\"", sub);
            string scb = Post("dagly", "/AmsDocument_AJ/loadtree", "guid", SCB, "id", "3");
            Assert.Contains("text:\"［zhangsan］张三\"", scb);
            Assert.DoesNotContain("admin", scb);
            Assert.DoesNotContain("zhaoliu", scb);
            // With jzuser=true, the disabled user zhaoliu is listed and marked with icon-close.
            Assert.Contains("［zhaoliu］赵六\",user:\"zhaoliu\",loginname:\"zhaoliu\",iconCls:'icon-close'", Post("dagly", "/AmsDocument_AJ/loadtree", "guid", SCB, "id", "3", "jzuser", "true"));
            // With norole also set, zhangsan (who has a role) drops out, while zhaoliu, whose role
            // is empty, stays.
            string norole = Post("dagly", "/AmsDocument_AJ/loadtree", "guid", SCB, "id", "3", "norole", "true", "jzuser", "true");
            Assert.DoesNotContain("zhangsan", norole);
            Assert.Contains("zhaoliu", norole);
            // Search matches part of 姓名 and returns the parent department guid with each user.
            // admin is left out even when its name matches.
            string people = Post("dagly", "/AmsDocument_AJ/getSearchPeople", "namestr", "张");
            Assert.StartsWith("{success:true,data:[{id:\"2\",GUID:\"a0000000-0000-0000-0000-000000000002\",Father_GUID:\"" + SCB + "\",text:\"［zhangsan］张三\"", people);
            Assert.DoesNotContain("admin", Post("dagly", "/AmsDocument_AJ/getSearchPeople", "namestr", "管理"));
        }

        [Fact]
        public void SearchColumnsComeFromTheColumnConfiguration()
        {
            // With no AMS_BMCOL rows the default columns apply. Each header embeds a search icon
            // id s_<column> and a sort marker m_<column>, and the 题名 column binds to field 文件名称.
            string info = Post("zhangsan", "/AmsDocumentWork/AmsDocumentSearch_getinfo");
            Assert.Contains("{header:'<span >题名</span><img onclick=search(this.id) style=cursor:pointer id=\\\"s_题名\\\"", info);
            Assert.Contains("id=\\\"m_题名\\\" sort=\\\"asc\\\"", info);
            Assert.Contains("dataIndex: '文件名称', field: '文件名称',allowSort:false, sortable: true,width: 220, align:'left'}", info);
            Assert.Contains("{header:'<span >责任者</span><img onclick=search(this.id) style=cursor:pointer id=\\\"s_责任者\\\" align=absmiddle border=0 alt=查询 src=/images/query.gif > ', dataIndex: '责任者', field: '责任者',allowSort:false, sortable: false", info);
            // A selection column default_workcontrol comes before the data columns.
            Assert.Contains("{header:'选择',field:'default_workcontrol',width:30},{header:'<span >文件编号</span>", info);
            Assert.Contains("selinfo:[{name:'文件编号'},{name:'文件名称'},{name:'项目号'}", info);
            Assert.Contains("showword:['文件编号','文件名称','项目号','项目名称','案卷号','责任者','密级','保管期限','年度','移交单编号','id','ml_id','dalx']", info);
            // 部门的配置优先于缺省，用户的优先于部门
            SQLCommon.ExecuteSQL("insert into AMS_BMCOL (二级部门代码, 登录名, 表名, 列名, 别名, 宽度, 对齐, 排序号, 可排序, 可查询) values ('JSB', '', 'AMS_Document_WJ', '文件编号', '编号', 90, 'right', 2, 1, 0), ('JSB', '', 'AMS_Document_WJ', '密级', '密级', 60, 'left', 1, 0, 1), ('JSB', 'lisi', 'AMS_Document_WJ', '年度', '年', 50, 'left', 1, 0, 0)");
            // Only 年度 appears in selinfo, so lisi's own row replaces the JSB rows rather than
            // adding to them.
            Assert.Contains("selinfo:[{name:'年度'}]", Post("lisi", "/AmsDocumentWork/AmsDocumentSearch_getinfo"));
            SQLCommon.ExecuteSQL("delete from AMS_BMCOL where 登录名='lisi'");
            info = Post("lisi", "/AmsDocumentWork/AmsDocumentSearch_getinfo");
            // With the user row gone, the JSB rows apply in 排序号 order: 密级 (1) before 文件编号 (2),
            // which shows under alias 编号. 文件编号 has 可查询 0, so it gets the sort marker m_编号 but no
            // search icon s_编号.
            Assert.Contains("selinfo:[{name:'密级'},{name:'文件编号'}]", info);
            Assert.Contains("m_编号", info);
            Assert.DoesNotContain("s_编号", info);
            // Removes the JSB rows; left in place, they would change the columns later requests
            // see from this database.
            SQLCommon.ExecuteSQL("delete from AMS_BMCOL where 二级部门代码='JSB'");
        }

        [Fact]
        public void SearchFindsArchivedFilesWithinDepartmentAndClearance()
        {
            // wangwu belongs to SCB; between rounds only 涉密级别 changes.
            SQLCommon.ExecuteSQL("insert into USERMNG (登录名, 姓名, 单位代码, 二级部门代码, 二级部门名称, 角色, 涉密级别, 禁止) values ('wangwu', '王五', 'SCB', 'SCB', '生产部', '生产部档案员', '一般', 0)");
            // Seven files cover the cases: levels 非密 to 机密, one with null 密级, M-6 in department
            // BGS and M-7 with null 状态. Every name contains 清单, so one keyword finds them all.
            SQLCommon.ExecuteSQL("insert into AMS_Document_WJ (guid, 文件编号, 文件名称, 密级, 状态, 二级部门代码) values ('g1', 'M-1', '密级清单', '非密', '已归档', 'SCB'), ('g2', 'M-2', '密级清单', '内部', '已移交', 'SCB'), ('g3', 'M-3', '密级清单', '秘密', '已归档', 'SCB'), ('g4', 'M-4', '密级清单', '机密', '已归档', 'SCB'), ('g5', 'M-5', '密级清单', null, '已归档', 'SCB'), ('g6', 'M-6', '密级清单', '非密', '已归档', 'BGS'), ('g7', 'M-7', '密级清单', '非密', null, 'SCB')");
            // 核心 and 重要 see up to 机密, 一般 stops at 秘密 and 非密 sees only M-1. M-5 with null 密级 shows
            // at every level that sees anything. M-6 and M-7 never appear to wangwu, and 无 sees
            // nothing.
            Dictionary<string, string> seen = new Dictionary<string, string>
            {
                { "核心", "M-1,M-2,M-3,M-4,M-5" }, { "重要", "M-1,M-2,M-3,M-4,M-5" }, { "一般", "M-1,M-2,M-3,M-5" }, { "非密", "M-1,M-5" }, { "无", "" },
            };
            // Expected length of the 密级 dropdown for each clearance, checked inside the loop.
            Dictionary<string, int> levels = new Dictionary<string, int> { { "核心", 4 }, { "重要", 4 }, { "一般", 3 }, { "非密", 1 } };
            foreach (KeyValuePair<string, string> level in seen)
            {
                SQLCommon.ExecuteSQL("update USERMNG set 涉密级别='" + level.Key + "' where 登录名='wangwu'");
                // With yyj=true, the 已移交 file M-2 is returned along with the 已归档 files.
                string reply = Post("wangwu", "/AmsDocumentWork/AmsDocumentSearch_getml", "defaultwhere", "defaultinfo=清单", "defaultwhereState", "yyj=true");
                List<string> found = new List<string>();
                if (level.Value == "")
                {
                    // A clearance with no visible files gets a failure reply instead of an empty
                    // data array.
                    Assert.Equal("{\"success\":false,\"msg\":{\"text\":\"没有数据\"}}", reply);
                    continue;
                }
                foreach (System.Text.Json.JsonElement row in Json(reply).GetProperty("data").EnumerateArray())
                {
                    found.Add(row.GetProperty("文件编号").GetString());
                    // The matched keyword is wrapped in a red span inside the name, and null 年度
                    // comes back as an empty string.
                    Assert.Equal("密级<span style='color:red;'>清单</span>", row.GetProperty("文件名称").GetString());
                    Assert.Equal("", row.GetProperty("年度").GetString());
                }
                // Sorting makes the check independent of the reply's row order.
                found.Sort();
                Assert.Equal(level.Value, string.Join(",", found));
                Assert.Equal(levels[level.Key], Json(Post("wangwu", "/AmsDocument_AJ/loadcombox?sx=MJ")).GetProperty("data").GetArrayLength());
            }
            // dagly's total of 6 is above the five wangwu ever sees, so the department and
            // clearance limits do not narrow dagly's search the same way.
            Assert.Equal(6, Total(Post("dagly", "/AmsDocumentWork/AmsDocumentSearch_getml", "defaultwhere", "defaultinfo=清单", "defaultwhereState", "yyj=true")));
        }

        [Fact]
        public void OperationLogListsTheProjectsRows()
        {
            // Creating the project, then adding and deleting one file, leaves one project log row
            // and two file log rows, which the totals below check.
            string xg = AddProject("zhangsan", "L-1");
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/delwj", "ids", AddFile(xg, "LW-1")));
            foreach (string c in new string[] { "AmsDocument_AJ", "AmsDocument_File" })
            {
                // The info reply holds the grid's data url with the same type and guid. The
                // comparison ignores case, so the controller segment may differ in case.
                Assert.Contains("url:'/" + c + "/getml_Log?type=pro&guid=" + Log + "'", Post("zhangsan", "/" + c + "/getinfo_Log?type=pro&guid=" + Log), System.StringComparison.OrdinalIgnoreCase);
                string pro = Post("zhangsan", "/" + c + "/getml_Log?type=pro&guid=" + Log, "xmguid", xg);
                Assert.Equal(1, Total(pro));
                Assert.Contains("新增项目", pro);
                string wj = Post("zhangsan", "/" + c + "/getml_Log?type=prowj&guid=" + Log, "xmguid", xg);
                Assert.Equal(2, Total(wj));
                Assert.Contains("删除成功,文件编号:[LW-1]", wj);
                // Without guid the grid definition cannot load, and an error message comes back.
                Assert.Contains("加载查询设计器失败", Post("zhangsan", "/" + c + "/getinfo_Log?type=pro"));
            }
            // The Person controller filters by file number through commonBH in defaultwhere
            // instead of by xmguid.
            Assert.Equal(2, Total(Post("zhangsan", "/AmsDocument_Person/getml_Log?type=prowj&guid=" + Log, "defaultwhere", "&commonBH=LW-1")));
            Assert.Contains("没有记录！", Post("zhangsan", "/AmsDocument_Person/getml_Log?type=prowj&guid=" + Log, "defaultwhere", "&commonBH=NONE"));
            // On Person, a missing guid and an unknown guid give different error messages.
            Assert.Contains("参数错误", Post("zhangsan", "/AmsDocument_Person/getinfo_Log?type=prowj"));
            Assert.Contains("加载配置文件失败", Post("zhangsan", "/AmsDocument_Person/getinfo_Log?type=prowj&guid=nope"));
        }

        [Fact]
        public void DeletedRecordsAreListed()
        {
            // Leaves one deleted item of each kind: file DW-1, transfer sheet YJD-D-1-1 and
            // project D-1.
            string xg = AddProject("zhangsan", "D-1");
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/delwj", "ids", AddFile(xg, "DW-1")));
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/createyjd?xmguid=" + xg));
            // delyjd takes the sheet's numeric ID together with the project guid.
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/delyjd", "id", Rows("select ID from AMS_Document_YJ where xmguid='" + xg + "'").Rows[0][0].ToString(), "xmguid", xg));
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/delpro", "xmid", Rows("select ID from AMS_Document_XM where guid='" + xg + "'").Rows[0][0].ToString()));
            foreach (string c in new string[] { "AmsDocument_AJ", "AmsDocument_File" })
            {
                Assert.Contains("getml_SeeDel?type=pro&guid=" + DelXM, Post("zhangsan", "/" + c + "/getinfo_SeeDel?type=pro&guid=" + DelXM), System.StringComparison.OrdinalIgnoreCase);
                // type chooses the list: pro for projects, prowj for files and yjd for sheets. The
                // last two are narrowed by xmguid.
                Assert.Contains("\"项目号\":\"D-1\"", Post("zhangsan", "/" + c + "/getml_SeeDel?type=pro&guid=" + DelXM));
                Assert.Contains("\"文件编号\":\"DW-1\"", Post("zhangsan", "/" + c + "/getml_SeeDel?type=prowj&guid=" + DelWJ, "xmguid", xg));
                Assert.Contains("\"移交单编号\":\"YJD-D-1-1\"", Post("zhangsan", "/" + c + "/getml_SeeDel?type=yjd&guid=" + DelYJ, "xmguid", xg));
            }
            // Without xmguid, Person still finds zhangsan's deleted file, while lisi gets no
            // records.
            Assert.Contains("\"文件编号\":\"DW-1\"", Post("zhangsan", "/AmsDocument_Person/getml_SeeDel?type=prowj&guid=" + DelWJ));
            Assert.Contains("没有记录！", Post("lisi", "/AmsDocument_Person/getml_SeeDel?type=prowj&guid=" + DelWJ));
            Assert.Contains("加载查询设计器失败", Post("zhangsan", "/AmsDocument_Person/getinfo_SeeDel?type=prowj"));
        }

        [Fact]
        public void ProjectPickerListsProjects()
        {
            string xg = AddProject("lisi", "X-1");
            string info = Post("lisi", "/AmsDocument_Person/getinfo_XM");
            // The info reply carries the list url with the guid that getml_XM expects; any other
            // guid gets 参数错误.
            Assert.Contains("mlurl:'/AmsDocument_Person/getml_XM?guid=3de04054-254e-454d-90cc-b917d73638eb'", info);
            Assert.Contains("{header:'选择',field:'default_xz',width:25,align:'left'},{header:'项目号',field:'项目号',width:100}", info);
            Assert.Contains("参数错误", Post("lisi", "/AmsDocument_Person/getinfo_XM?guid=nope"));
            string list = Post("lisi", "/AmsDocument_Person/getml_XM?guid=3de04054-254e-454d-90cc-b917d73638eb");
            Assert.Contains("\"guid\":\"" + xg + "\",\"项目号\":\"X-1\"", list);
            // Each row has a 选择 link that calls check().
            Assert.Contains("href=javascript:check()>选择</a>", list);
            // 只列出本二级部门的项目
            AddProject("zhangsan", "X-2");
            // zhangsan's X-2 belongs to another second-level department, so lisi's total stays 1.
            Assert.Equal(1, Json(Post("lisi", "/AmsDocument_Person/getml_XM?guid=3de04054-254e-454d-90cc-b917d73638eb")).GetProperty("total").GetInt32());
        }

        [Fact]
        public void SernumCountsPerPrefix()
        {
            // Projects S-1 and S give prefixes YJD-S-1 and YJD-S. The sheet for S is numbered
            // YJD-S-1 with 序号 1, so each exact prefix keeps its own counter.
            string a = AddProject("zhangsan", "S-1");
            string b = AddProject("zhangsan", "S");
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/createyjd?xmguid=" + a));
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/createyjd?xmguid=" + a));
            // The File controller's CreateYJD continues the same counter as createyjd, giving
            // YJD-S-1-3.
            Assert.Contains("true", Post("zhangsan", "/AmsDocument_File/CreateYJD", "xmguid", a));
            Assert.Equal("OK", Post("zhangsan", "/AmsDocument_AJ/createyjd?xmguid=" + b));
            // Person's createYJD takes no project. Its numbers use the login name as prefix and
            // leave 序号 empty.
            Assert.Contains("true", Post("lisi", "/AmsDocument_Person/createYJD"));
            Assert.Contains("true", Post("lisi", "/AmsDocument_Person/createYJD"));
            List<string> numbers = new List<string>();
            // Ordering by ID follows creation order. Each entry is number/序号/whether guid is
            // non-empty.
            foreach (DataRow row in Rows("select 移交单编号, 序号, guid from AMS_Document_YJ where xmguid in ('" + a + "', '" + b + "') or 创建人='lisi' order by ID").Rows)
            {
                numbers.Add(row[0] + "/" + row[1] + "/" + (row[2].ToString() != ""));
            }
            Assert.Equal("YJD-S-1-1/1/True,YJD-S-1-2/2/True,YJD-S-1-3/3/True,YJD-S-1/1/True,YJD-lisi-1//True,YJD-lisi-2//True", string.Join(",", numbers));
        }
    }
}
