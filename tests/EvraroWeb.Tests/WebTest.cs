/*
 * Test plumbing shared by the integration tests. AppFactory hosts the web app in memory, with its
 * database file and disk root placed in a fresh temp folder. WebTest hands one such factory to
 * each test class through xUnit's class fixture. Tests post forms as a named user with Send or
 * Post, and read the JSON replies with Ok and Text. They then check the affected rows by querying
 * the database directly with Rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Xunit;

// 程序的设置是静态的，测试类依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvraroWeb.Tests
{
    /// <summary>
    /// 每个测试类一个新的数据库文件和文件目录
    /// </summary>
    public class AppFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Each factory instance gets a new GUID, so each test class gets its own folder, database
        /// file and disk root.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "evraro-" + Guid.NewGuid().ToString("N"));

        public string DiskRoot
        {
            get { return Path.Combine(Folder, "disk"); }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The folder must exist before the app opens test.db inside it; the disk subfolder is
            // not created here.
            Directory.CreateDirectory(Folder);
            // Values added here come after the app's own configuration sources, so they win for
            // these two keys.
            builder.ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                { "Database:ConnectionString", "Data Source=" + Path.Combine(Folder, "test.db") },
                { "DiskRoot", DiskRoot },
            }));
        }
    }

    public abstract class WebTest : IClassFixture<AppFactory>
    {
        protected readonly AppFactory Factory;

        protected WebTest(AppFactory factory)
        {
            Factory = factory;
        }

        /// <summary>
        /// 以 user 身份 POST 表单（"名=值" 成对给出）到 path，返回状态和回复
        /// </summary>
        protected HttpResponseMessage Send(string user, string path, params string[] form)
        {
            HttpClient client = Factory.CreateClient();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path);
            // A null user sends the request with no X-Remote-User header at all.
            if (user != null)
            {
                request.Headers.Add("X-Remote-User", user);
            }
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            // Arguments are read as name/value pairs, and an odd trailing name has no value and is
            // dropped: ("a","1","b") posts only a=1.
            for (int i = 0; i + 1 < form.Length; i += 2)
            {
                pairs.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            }
            request.Content = new FormUrlEncodedContent(pairs);
            // Blocks on the async call and returns the response whatever its status code; Post and
            // the tests read the body themselves.
            return client.SendAsync(request).Result;
        }

        protected string Post(string user, string path, params string[] form)
        {
            return Send(user, path, form).Content.ReadAsStringAsync().Result;
        }

        protected static JsonElement Json(string text)
        {
            return JsonDocument.Parse(text).RootElement;
        }

        /// <summary>
        /// msg(...) 回复的 success 和 text
        /// </summary>
        protected static bool Ok(string reply)
        {
            // Throws if the reply is not JSON or has no boolean success property.
            return Json(reply).GetProperty("success").GetBoolean();
        }

        protected static string Text(string reply)
        {
            // Most actions answer with an empty text on success and a message text on refusal,
            // which the tests compare exactly.
            return Json(reply).GetProperty("msg").GetProperty("text").GetString();
        }

        /// <summary>
        /// 直接查库，核对 action 改动的行
        /// </summary>
        protected static System.Data.DataTable Rows(string sql)
        {
            // Goes straight to the static database helper rather than through HTTP, so it sees
            // whatever the app last wrote.
            return DBUtility.SQLCommon.DataSetSQL(sql).Tables[0];
        }
    }
}
