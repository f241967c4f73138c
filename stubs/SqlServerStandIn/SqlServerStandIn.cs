// Stand-in for SQL Server, which cannot run here: SQLite (Microsoft.Data.Sqlite) that accepts the T-SQL this program sends.
// 代替 SQL Server 的替身：SQLite + T-SQL 改写 (TSql.cs) + 按 SQL Server 的类型返回数据 (TypedReader.cs)。
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// ADO.NET 提供程序工厂，注册名 "SqlServerStandIn"
    /// </summary>
    public class SqlServerStandIn : DbProviderFactory
    {
        public static readonly SqlServerStandIn Instance = new SqlServerStandIn();

        public override DbConnection CreateConnection()
        {
            // Gives a SqliteConnection where SqlClientFactory gives a SqlConnection, so the
            // connection string must be in SQLite form.
            return new SqliteConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            // Gives a SqliteParameter, not the SqlParameter that SqlClientFactory gives.
            return new SqliteParameter();
        }

        /// <summary>
        /// 数据库文件不存在时创建它，并执行 scriptFolder 下的 schema.sql、seed.sql (以单独一行 GO 分批)
        /// </summary>
        public static void CreateIfMissing(string connectionString, string scriptFolder)
        {
            string file = new SqliteConnectionStringBuilder(connectionString).DataSource;
            if (file == ":memory:" || File.Exists(file))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();
                    using (SqliteTransaction tx = conn.BeginTransaction())
                    {
                        foreach (string name in new string[] { "schema.sql", "seed.sql" })
                        {
                            string path = Path.Combine(scriptFolder, name);
                            if (!File.Exists(path))
                            {
                                continue;
                            }
                            foreach (string batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            {
                                if (batch.Trim().Length == 0)
                                {
                                    continue;
                                }
                                using (StandInCommand cmd = new StandInCommand())
                                {
                                    cmd.Connection = conn;
                                    cmd.Transaction = tx;
                                    cmd.CommandText = batch;
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (SqliteException ex)
                                    {
                                        throw new InvalidOperationException(name + ": " + ex.Message + Environment.NewLine + cmd.CommandText, ex);
                                    }
                                }
                            }
                        }
                        tx.Commit();
                    }
                }
            }
            catch
            {
                // 建库失败：删掉半成品，下次启动重建
                SqliteConnection.ClearAllPools();
                File.Delete(file);
                throw;
            }
        }
    }

    // 命令：设置 CommandText 时改写 T-SQL，读取器按 SQL Server 的类型返回
    internal class StandInCommand : SqliteCommand
    {
        public override string CommandText
        {
            get
            {
                return base.CommandText;
            }
            set
            {
                // Unlike SqlCommand, which keeps the text as set, this stores the TSql.Translate
                // result, so reading CommandText back gives the rewritten SQL.
                base.CommandText = TSql.Translate(value);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new TypedReader(base.ExecuteReader(behavior));
        }
    }
}
