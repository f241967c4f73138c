/*
 * Runs T-SQL against the configured database through DbProviderFactory, reading the provider name
 * and connection string from configuration on each call. Public helpers build SQL text and turn
 * values into generated @sc_N parameters via Param and Pairs. They then hand the statement to one
 * of three runners: Query for result sets, Scalar for one value and Execute for affected-row
 * counts. Each runner opens and disposes its own connection, while WriteRows uses one connection
 * for its schema read and all its rows. Failures are caught and logged through Error, so callers
 * see null, -1 or 0 instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

namespace DBUtility
{
    /// <summary>
    /// 数据访问 (T-SQL)，经 DbProviderFactory 访问配置的数据库。
    /// 不向调用方抛异常：出错时记日志，DataSet 返回 null，计数返回 &lt;=0。
    /// </summary>
    public static class SQLCommon
    {
        // 生成的参数名前缀，避免与调用方的参数重名
        private const string Prefix = "@sc_";

        #region 查询

        /// <summary>
        /// Returns a DataSet holding an empty table when the query has no rows, and null only on
        /// failure.
        /// </summary>
        public static DataSet DataSetSQL(string sql, params SqlParameter[] parameters)
        {
            return Query(SQL.strConn, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 同 DataSetSQL，但没有行时返回 null
        /// </summary>
        public static DataSet ExecDataSetSQLScript(string sql, params SqlParameter[] parameters)
        {
            // Folds failure, no result set and no rows into one null, so a non-null result always
            // has a first row that callers can index.
            DataSet ds = Query(SQL.strConn, CommandType.Text, sql, parameters);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            return ds;
        }

        public static DataSet GetSql(string sql)
        {
            return Query(SQL.strConn, CommandType.Text, sql, null);
        }

        public static DataSet GetDsSql(string sql)
        {
            return Query(SQL.strConn, CommandType.Text, sql, null);
        }

        /// <summary>
        /// Uses the given connection string, but the provider still comes from configuration.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            return Query(connectionString, commandType, commandText, null);
        }

        public static DataSet GetDataSet(string tableName, string fieldName, string value)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // Builds, for example, 'select * from T where 编号=@sc_0', with the value passed as a
            // parameter.
            string sql = "select * from " + tableName + " where " + Pairs(new string[] { fieldName }, new string[] { value }, " and ", ps);
            return Query(SQL.strConn, CommandType.Text, sql, ps.ToArray());
        }

        public static DataSet GetDataInfo(string tableName, string fieldName, string value, string orderField)
        {
            return GetDataInfoS(tableName, new string[] { fieldName }, new string[] { value }, orderField);
        }

        /// <summary>
        /// fieldNames and values pair by index and are joined with ' and '; values needs at least
        /// as many entries as fieldNames.
        /// </summary>
        public static DataSet GetDataInfoS(string tableName, string[] fieldNames, string[] values, string orderField)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string sql = "select * from " + tableName + " where " + Pairs(fieldNames, values, " and ", ps);
            if (!IsBlank(orderField))
            {
                sql += " order by " + orderField.Trim();
            }
            return Query(SQL.strConn, CommandType.Text, sql, ps.ToArray());
        }

        public static DataSet GetPageData(string tableName, string keyField, string orderBy, string fields, int pageSize, int pageIndex, string where, ref int recordCount)
        {
            // Forwards to the out overload with no extra parameters.
            return GetPageData(tableName, keyField, orderBy, fields, pageSize, pageIndex, where, out recordCount);
        }

        /// <summary>
        /// 分页查询：pageIndex 从 1 开始，pageSize &lt;= 0 不分页；recordCount 为总行数
        /// </summary>
        public static DataSet GetPageData(string tableName, string keyField, string orderBy, string fields, int pageSize, int pageIndex, string where, out int recordCount, params SqlParameter[] parameters)
        {
            recordCount = 0;
            string table = (tableName ?? "").Trim();
            // SQL Server needs an alias on a derived table, so text such as '(select ...)' gets '
            // t' appended.
            if (table.StartsWith("("))
            {
                table += " t";
            }
            // where is appended after '1=1', so it must be empty or start with a connective, for
            // example ' and 状态=@s'; parameters serve both the count query and the page query.
            string filter = " where 1=1 " + where;
            object total = Scalar("select count(1) from " + table + filter, parameters);
            // A null count means the count query failed, so the page query is skipped and
            // recordCount stays 0.
            if (total == null)
            {
                return null;
            }
            recordCount = Convert.ToInt32(total);
            // orderBy must include its own 'order by'. With neither orderBy nor keyField, 'order
            // by (select null)' is used because OFFSET/FETCH requires an ORDER BY clause.
            string order = !IsBlank(orderBy) ? " " + orderBy.Trim() : (!IsBlank(keyField) ? " order by " + keyField : " order by (select null)");
            string sql = "select " + (IsBlank(fields) ? "*" : fields) + " from " + table + filter + order;
            if (pageSize > 0)
            {
                // Pages start at 1 and lower values count as 1; for example, pageIndex 3 with
                // pageSize 20 skips 40 rows. The long multiplication keeps large page numbers from
                // overflowing int.
                sql += " offset " + ((long)(Math.Max(pageIndex, 1) - 1) * pageSize) + " rows fetch next " + pageSize + " rows only";
            }
            return Query(SQL.strConn, CommandType.Text, sql, parameters);
        }

        public static int GetRecordCount(string tableName, string where)
        {
            // where is given without the keyword; a failed count returns 0, the same as an empty
            // table.
            object n = Scalar("select count(*) from " + tableName + (IsBlank(where) ? "" : " where " + where), null);
            return n == null ? 0 : Convert.ToInt32(n);
        }

        /// <summary>
        /// 取一个字段的值，没有时返回 ""
        /// </summary>
        public static string GetCaptionValue(string tableName, string keyField, string keyValue, string captionField)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string sql = "select top 1 " + captionField + " from " + tableName + " where " + Pairs(new string[] { keyField }, new string[] { keyValue }, " and ", ps);
            // No row gives DBNull and a failure gives null; both of these, like a NULL value, end
            // up as "".
            object v = Scalar(sql, ps.ToArray());
            return v == null ? "" : v.ToString();
        }

        public static string getIsNull(string field)
        {
            // True for NULL and for an empty string, for example ISNULL(备注,'')=''.
            return "ISNULL(" + field + ",'')=''";
        }

        public static string getDBNow()
        {
            // SQL text for the server's current time, to embed in statements instead of a
            // client-side value.
            return "getdate()";
        }

        #endregion

        #region 增删改

        public static int ExecuteSQL(string sql)
        {
            return Execute(sql, null);
        }

        /// <summary>
        /// 插入一行，返回新的标识值；无标识列时返回 0，失败返回 -1
        /// </summary>
        public static long AddDataInfo(string[] fieldNames, string[] values, string tableName, string identityField, string extra)
        {
            List<string> names = new List<string>();
            List<string> marks = new List<string>();
            List<SqlParameter> ps = new List<SqlParameter>();
            // The identity field is left out by a trimmed, case-insensitive match, so
            // identityField 'id' drops 'ID'; values pair with fieldNames by index.
            for (int i = 0; i < fieldNames.Length; i++)
            {
                if (!Same(fieldNames[i], identityField))
                {
                    names.Add(fieldNames[i]);
                    marks.Add(Param(ps, values[i]));
                }
            }
            // SCOPE_IDENTITY() returns the identity generated by this insert in the same batch and
            // scope, and NULL when the table has none.
            string sql = "insert into " + tableName + " (" + string.Join(",", names) + ") values (" + string.Join(",", marks) + "); select SCOPE_IDENTITY()";
            object id = Scalar(sql, ps.ToArray());
            // Null here means failure (-1), while DBNull from SCOPE_IDENTITY means there is no
            // identity column (0).
            if (id == null)
            {
                return -1;
            }
            return id is DBNull ? 0 : Convert.ToInt64(id);
        }

        public static int AddDataBaseInfo(string tableName, DataSet rows)
        {
            // Only the first table of the DataSet is inserted.
            return AddDataBaseInfo(tableName, rows.Tables[0], "", "");
        }

        public static int AddDataBaseInfo(string tableName, DataTable rows, string arg3, string arg4)
        {
            // A null key field makes WriteRows insert every row that is not deleted or detached.
            return WriteRows(tableName, rows, null);
        }

        public static int UpdateDataInfo(string[] fieldNames, string[] values, string tableName, string keyField, string keyValue)
        {
            return UpdateDataInfoS(fieldNames, values, tableName, "and", new string[] { keyField }, new string[] { keyValue });
        }

        public static int UpdateDataInfo(string fieldName, string value, string tableName, string keyField, string keyValue)
        {
            return UpdateDataInfo(new string[] { fieldName }, new string[] { value }, tableName, keyField, keyValue);
        }

        public static int UpdateDataInfo(Dictionary<string, string> fieldValues, string tableName, string keyField, string keyValue)
        {
            // Keys and Values come from the same dictionary, so their positions correspond.
            return UpdateDataInfo(new List<string>(fieldValues.Keys).ToArray(), new List<string>(fieldValues.Values).ToArray(), tableName, keyField, keyValue);
        }

        public static int UpdateDataInfo(DataSet rows, string tableName, string keyField)
        {
            // Only Modified and Added rows are written; rows taken straight from Query are
            // Unchanged, so they must be edited first.
            return WriteRows(tableName, rows.Tables[0], keyField);
        }

        /// <summary>
        /// keyField 为 null 时把每一行 (已删除的除外) 插入 tableName，否则把修改过或新增的行按 keyField 写回；
        /// 列取目标表中存在的列，去掉目标表的标识列
        /// </summary>
        private static int WriteRows(string tableName, DataTable dt, string keyField)
        {
            // Starts empty so a failure before the statement is built still has text to log.
            string sql = "";
            try
            {
                using (DbConnection conn = Open(SQL.strConn))
                {
                    // The key column is passed as skip, so it never appears in the SET list.
                    List<DataColumn> cols = TargetColumns(conn, tableName, dt, keyField);
                    List<string> names = new List<string>();
                    List<string> marks = new List<string>();
                    for (int i = 0; i < cols.Count; i++)
                    {
                        names.Add(cols[i].ColumnName + (keyField == null ? "" : "=" + Prefix + i));
                        marks.Add(Prefix + i);
                    }
                    // Example: columns A and B with key ID give 'update T set A=@sc_0,B=@sc_1
                    // where ID=@sc_2'; the key parameter's index equals the column count.
                    sql = keyField == null
                        ? "insert into " + tableName + " (" + string.Join(",", names) + ") values (" + string.Join(",", marks) + ")"
                        : "update " + tableName + " set " + string.Join(",", names) + " where " + keyField + "=" + Prefix + cols.Count;
                    int count = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        // In update mode an Added row is sent as an update, so it changes nothing
                        // unless a row with that key already exists.
                        bool skip = keyField == null
                            ? row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached
                            : row.RowState != DataRowState.Modified && row.RowState != DataRowState.Added;
                        if (skip)
                        {
                            continue;
                        }
                        // A fresh list per row restarts numbering at @sc_0, so Param's names match
                        // those built into sql as long as column values are added before the key.
                        List<SqlParameter> ps = new List<SqlParameter>();
                        foreach (DataColumn c in cols)
                        {
                            Param(ps, row[c]);
                        }
                        if (keyField != null)
                        {
                            Param(ps, row[keyField]);
                        }
                        using (DbCommand cmd = Command(conn, CommandType.Text, sql, ps.ToArray()))
                        {
                            // Rows already written stay written if a later row fails, because no
                            // transaction wraps the loop; the method then returns -1.
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    return count;
                }
            }
            catch (Exception ex)
            {
                Log(sql, ex);
                return -1;
            }
        }

        public static int UpdateDataInfoS(string[] fieldNames, string[] values, string tableName, string conjunction, string[] whereFields, string[] whereValues)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // The SET pairs take @sc_0 onwards and the WHERE pairs continue on the same list;
            // conjunction is padded with spaces, for example 'and' or 'or'.
            string sql = "update " + tableName + " set " + Pairs(fieldNames, values, ",", ps) + " where " + Pairs(whereFields, whereValues, " " + conjunction + " ", ps);
            return Execute(sql, ps.ToArray());
        }

        public static int UpdateTableData(string tableName, string[] fieldNames, string[] values, string where, params SqlParameter[] parameters)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // Generated parameters come first; the caller's where uses its own parameters, which
            // must not reuse @sc_N names.
            string sql = "update " + tableName + " set " + Pairs(fieldNames, values, ",", ps) + " where " + where;
            if (parameters != null)
            {
                ps.AddRange(parameters);
            }
            return Execute(sql, ps.ToArray());
        }

        public static int UpdateSerNum(string tableName, string id, int serNum)
        {
            // The fixed names @sc_0 and @sc_1 carry the sequence number and the ID.
            return Execute("update " + tableName + " set SerNum=" + Prefix + "0 where ID=" + Prefix + "1", new SqlParameter[] { new SqlParameter(Prefix + "0", (object)serNum), new SqlParameter(Prefix + "1", id) });
        }

        public static int DeleteTableData(string tableName, string where, params SqlParameter[] parameters)
        {
            // where is given without the keyword and must not be empty, since ' where ' is always
            // added.
            return Execute("delete from " + tableName + " where " + where, parameters);
        }

        public static int DelDataInfo(string tableName, string fieldName, string value)
        {
            return DelDataInfoS(tableName, "and", new string[] { fieldName }, new string[] { value });
        }

        public static int DelDataInfoS(string tableName, string conjunction, string[] fieldNames, string[] values)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string sql = "delete from " + tableName + " where " + Pairs(fieldNames, values, " " + conjunction + " ", ps);
            return Execute(sql, ps.ToArray());
        }

        #endregion

        #region 内部

        private static DbConnection Open(string connectionString)
        {
            DbConnection conn = DbProviderFactories.GetFactory(SQL.ProviderName).CreateConnection();
            // The caller owns the opened connection and must dispose it.
            conn.ConnectionString = connectionString;
            conn.Open();
            return conn;
        }

        // 建命令；调用方的参数复制为提供程序的参数 (跳过 null 与无名参数)
        private static DbCommand Command(DbConnection conn, CommandType type, string sql, SqlParameter[] parameters)
        {
            DbCommand cmd = DbProviderFactories.GetFactory(SQL.ProviderName).CreateCommand();
            cmd.Connection = conn;
            cmd.CommandType = type;
            cmd.CommandText = sql;
            if (parameters != null)
            {
                foreach (SqlParameter p in parameters)
                {
                    if (p == null || string.IsNullOrEmpty(p.ParameterName))
                    {
                        continue;
                    }
                    // Only name and value are copied: type, size and direction set on the
                    // SqlParameter are not carried over, and a null value becomes DBNull.
                    DbParameter dp = cmd.CreateParameter();
                    dp.ParameterName = p.ParameterName;
                    dp.Value = p.Value ?? DBNull.Value;
                    cmd.Parameters.Add(dp);
                }
            }
            return cmd;
        }

        private static DataSet Query(string connectionString, CommandType type, string sql, SqlParameter[] parameters)
        {
            try
            {
                using (DbConnection conn = Open(connectionString))
                using (DbCommand cmd = Command(conn, type, sql, parameters))
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataSet ds = new DataSet();
                    // 跳过无结果集的语句 (如 update)
                    while (reader.FieldCount == 0)
                    {
                        // If no statement returns columns, the DataSet has no tables, which
                        // ExecDataSetSQLScript treats as no rows.
                        if (!reader.NextResult())
                        {
                            return ds;
                        }
                    }
                    // Only the first result set is loaded; any later ones are not read.
                    ds.Tables.Add(Fill(reader));
                    return ds;
                }
            }
            catch (Exception ex)
            {
                Log(sql, ex);
                return null;
            }
        }

        // 按读取器的列名与类型建表并读入所有行
        private static DataTable Fill(DbDataReader reader)
        {
            DataTable dt = new DataTable("Table");
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (string.IsNullOrEmpty(name))
                {
                    // An unnamed column, for example the third, becomes 'Column3'.
                    name = "Column" + (i + 1);
                }
                string col = name;
                // Duplicate names get a number suffix, so two 名称 columns become 名称 and 名称1.
                for (int n = 1; dt.Columns.Contains(col); n++)
                {
                    col = name + n;
                }
                dt.Columns.Add(col, reader.GetFieldType(i));
            }
            object[] values = new object[reader.FieldCount];
            // BeginLoadData suspends notifications, index upkeep and constraints while loading,
            // and EndLoadData restores them.
            dt.BeginLoadData();
            while (reader.Read())
            {
                reader.GetValues(values);
                // Passing true accepts each row and leaves it Unchanged, which matters for
                // WriteRows in update mode.
                dt.LoadDataRow(values, true);
            }
            dt.EndLoadData();
            return dt;
        }

        // 第一行第一列；出错返回 null，无行返回 DBNull
        private static object Scalar(string sql, SqlParameter[] parameters)
        {
            try
            {
                using (DbConnection conn = Open(SQL.strConn))
                using (DbCommand cmd = Command(conn, CommandType.Text, sql, parameters))
                {
                    // ExecuteScalar gives null when there is no row; mapping that to DBNull keeps
                    // null meaning failure only.
                    return cmd.ExecuteScalar() ?? DBNull.Value;
                }
            }
            catch (Exception ex)
            {
                Log(sql, ex);
                return null;
            }
        }

        private static int Execute(string sql, SqlParameter[] parameters)
        {
            try
            {
                using (DbConnection conn = Open(SQL.strConn))
                using (DbCommand cmd = Command(conn, CommandType.Text, sql, parameters))
                {
                    // ExecuteNonQuery returns the affected row count, or -1 for statements other
                    // than insert, update and delete, which looks the same as the failure value
                    // below.
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log(sql, ex);
                return -1;
            }
        }

        // 源表中在目标表里存在的列，去掉目标表的标识列和 skip 列
        private static List<DataColumn> TargetColumns(DbConnection conn, string tableName, DataTable source, string skip)
        {
            List<DataColumn> cols = new List<DataColumn>();
            // 'top 0' returns the table's column schema without reading any rows.
            using (DbCommand cmd = Command(conn, CommandType.Text, "select top 0 * from " + tableName, null))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                DataTable schema = reader.GetSchemaTable();
                foreach (DataRow s in schema.Rows)
                {
                    string name = s["ColumnName"].ToString();
                    // true.Equals treats a DBNull IsAutoIncrement as false. Matching against the
                    // source table is case-insensitive, and the list follows the target table's
                    // column order.
                    if (true.Equals(s["IsAutoIncrement"]) || Same(name, skip) || !source.Columns.Contains(name))
                    {
                        continue;
                    }
                    cols.Add(source.Columns[name]);
                }
            }
            return cols;
        }

        // 生成参数并返回其名字
        private static string Param(List<SqlParameter> ps, object value)
        {
            // Names come from the list's current count, so parameters must be added to one list in
            // order: @sc_0, @sc_1 and so on.
            string name = Prefix + ps.Count;
            ps.Add(new SqlParameter(name, value ?? DBNull.Value));
            return name;
        }

        // f0=@sc_0 <separator> f1=@sc_1 ...
        private static string Pairs(string[] fields, string[] values, string separator, List<SqlParameter> ps)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(separator);
                }
                // Each value goes through Param, so fields and values pair by index.
                sb.Append(fields[i]).Append('=').Append(Param(ps, values[i]));
            }
            return sb.ToString();
        }

        private static bool IsBlank(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        private static bool Same(string a, string b)
        {
            // Null never matches, not even null against null; otherwise the match is trimmed and
            // case-insensitive, so ' id ' equals 'ID'.
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static void Log(string sql, Exception ex)
        {
            new EvraroWebCode.Archive.Error(sql, ex.ToString());
        }

        #endregion
    }
}
