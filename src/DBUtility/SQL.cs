using System.Data.Common;

namespace DBUtility
{
    public enum SQLType
    {
        SqlServer,
        Oracle
    }

    /// <summary>
    /// 数据库连接配置 (设置 Database:Provider / Database:ConnectionString)
    /// </summary>
    public static class SQL
    {
        /// <summary>
        /// 连接字符串；替身 (SQLite) 的相对 Data Source 以 ContentRoot 为基准
        /// </summary>
        public static string strConn
        {
            get
            {
                string conn = GetSetting.Configuration["Database:ConnectionString"];
                if (ProviderName != "SqlServerStandIn")
                {
                    return conn;
                }
                DbConnectionStringBuilder b = new DbConnectionStringBuilder();
                b.ConnectionString = conn;
                object source;
                if (b.TryGetValue("Data Source", out source) && (string)source != ":memory:")
                {
                    b["Data Source"] = GetSetting.Resolve((string)source);
                }
                return b.ConnectionString;
            }
        }

        // ADO.NET 提供程序名 (DbProviderFactories 中注册的名字)
        internal static string ProviderName
        {
            get
            {
                return GetSetting.Configuration["Database:Provider"] ?? "System.Data.SqlClient";
            }
        }

        /// <summary>
        /// 数据库类型：SQL Server (替身也按 SQL Server 对待)
        /// </summary>
        public static SQLType GetSQLtype()
        {
            return SQLType.SqlServer;
        }
    }
}
