/*
 * Checks framework-wide behaviour in two ways: HTTP requests to the app built by the shared
 * AppFactory, and direct calls to SQLCommon. The tests cover who may read the signed-in user's
 * static info, how the project grid pages and numbers its rows, and how SQLCommon reports empty
 * results and errors. Each test sends requests as a named user and then asserts on the JSON reply
 * or on rows read back from the database.
 */
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Text.Json;
using DBUtility;
using Xunit;

namespace EvraroWeb.Tests
{
    public class FrameworkTests : WebTest
    {
        public FrameworkTests(AppFactory factory) : base(factory)
        {
        }

        [Fact]
        public void StaticInfoIsTheSignedInUsersAndOthersAreRefused()
        {
            JsonElement info = Json(Post("zhangsan", "/FileMove/getStaticInfo"));
            Assert.Equal("zhangsan", info.GetProperty("um_userName").GetString());
            Assert.Equal("生产部", info.GetProperty("um_erDepartment").GetString());
            Assert.Equal("生产部", info.GetProperty("um_department").GetString());
            Assert.Equal(HttpStatusCode.Unauthorized, Send(null, "/FileMove/getStaticInfo").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Send("nobody", "/FileMove/getStaticInfo").StatusCode);
        }

        [Fact]
        public void GridPageIndexIsZeroBasedAndNumbersRowsAcrossPages()
        {
            Post("dagly", "/AmsDocument_File/SaveProInfo", "data", "xmh=G-1&xmmc=一&jd=设计");
            Post("dagly", "/AmsDocument_File/SaveProInfo", "data", "xmh=G-2&xmmc=二&jd=设计");
            Post("dagly", "/AmsDocument_File/SaveProInfo", "data", "xmh=G-3&xmmc=三&jd=设计");
            // pageIndex 1 with pageSize 2 is the second page. Sorting the three projects by 项目号
            // ascending leaves only G-3 on it. default_xh counts on from the first page's rows, so
            // that row is numbered 3, not 1.
            JsonElement grid = Json(Post("dagly", "/AmsDocument_File/LoadProjectList", "pageIndex", "1", "pageSize", "2", "sortField", "项目号", "sortOrder", "asc"));
            Assert.Equal(3, grid.GetProperty("total").GetInt32());
            JsonElement row = Assert.Single(grid.GetProperty("data").EnumerateArray());
            Assert.Equal("G-3", row.GetProperty("项目号").GetString());
            Assert.Equal(3, row.GetProperty("default_xh").GetInt32());
        }

        [Fact]
        public void SqlCommonKeepsItsConventions()
        {
            // A request is sent first so that the app is running before SQLCommon is called
            // directly below.
            Post("dagly", "/FileMove/getStaticInfo");
            DataSet empty = SQLCommon.DataSetSQL("select top 0 * from AMS_Document_YJ");
            Assert.Empty(empty.Tables[0].Rows);
            Assert.True(empty.Tables[0].Columns.Contains("移交单编号"));
            // A query that matches no rows gives null rather than an empty DataSet, unlike the top
            // 0 query above, which keeps its columns.
            Assert.Null(SQLCommon.ExecDataSetSQLScript("select * from USERMNG where 登录名=@n", new SqlParameter("@n", "nobody")));
            // ID is both the key column and an empty value in the field list. The call returns the
            // new row's ID, which must be positive.
            long id = SQLCommon.AddDataInfo(new string[] { "ID", "移交单编号" }, new string[] { "", "Y-1" }, "AMS_Document_YJ", "ID", "");
            Assert.True(id > 0);
            Assert.Equal("Y-1", SQLCommon.GetCaptionValue("AMS_Document_YJ", "ID", id.ToString(), "移交单编号"));
            // The two where pairs are joined with and. Matching y-1 against the stored Y-1 still
            // updates one row, so the comparison here ignores case.
            Assert.Equal(1, SQLCommon.UpdateDataInfoS(new string[] { "状态" }, new string[] { "移交中" }, "AMS_Document_YJ", "and", new string[] { "ID", "移交单编号" }, new string[] { id.ToString(), "y-1" }));
            Assert.Equal(1, SQLCommon.GetRecordCount("AMS_Document_YJ", " 状态='移交中'"));
            // 出错不抛出：查询得 null，写入得 <= 0
            Assert.Null(SQLCommon.DataSetSQL("select * from 没有这张表"));
            Assert.True(SQLCommon.ExecuteSQL("update 没有这张表 set a=1") <= 0);
            Assert.True(SQLCommon.AddDataInfo(new string[] { "没有这列" }, new string[] { "" }, "AMS_Document_YJ", "ID", "") < 0);
            int total = 0;
            // total counts every matching row, here the single inserted one, no matter which page
            // of the table is returned.
            Assert.NotNull(SQLCommon.GetPageData("AMS_Document_YJ", "ID", "", "*", 10, 1, " and 1=1", out total, new SqlParameter()));
            Assert.Equal(1, total);
        }
    }
}
