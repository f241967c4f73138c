// Stand-in for SQL Server, which cannot run here: a reader that gives SQLite's values the .NET types SQL Server would give.
// 代替 SQL Server 的替身：按列的声明类型 (int、datetime、decimal…) 转换 SQLite 的值。
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Stubs
{
    internal sealed class TypedReader : DbDataReader
    {
        private readonly DbDataReader inner;
        private Type[] types;

        public TypedReader(DbDataReader inner)
        {
            this.inner = inner;
            LoadTypes();
        }

        // 列类型取自声明类型；表达式 (无声明类型) 取 SQLite 的值类型，未知时为 string
        private void LoadTypes()
        {
            types = new Type[inner.FieldCount];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = TypeOf(inner.GetDataTypeName(i));
            }
        }

        private static Type TypeOf(string declared)
        {
            string d = (declared ?? "").ToLowerInvariant();
            if (d.Contains("char") || d.Contains("text") || d == "blob")
            {
                return typeof(string);
            }
            if (d.Contains("bigint"))
            {
                return typeof(long);
            }
            if (d.Contains("int"))
            {
                return typeof(int);
            }
            if (d.Contains("date"))
            {
                return typeof(DateTime);
            }
            if (d.Contains("dec") || d.Contains("numeric") || d.Contains("money"))
            {
                return typeof(decimal);
            }
            if (d.Contains("float") || d.Contains("real") || d.Contains("double"))
            {
                return typeof(double);
            }
            if (d == "bit")
            {
                return typeof(bool);
            }
            if (d.Contains("binary") || d.Contains("image"))
            {
                return typeof(byte[]);
            }
            return typeof(string);
        }

        public override object GetValue(int ordinal)
        {
            object v = inner.GetValue(ordinal);
            Type t = types[ordinal];
            if (v is DBNull || t == typeof(byte[]))
            {
                return v;
            }
            if (t == typeof(string))
            {
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            string s = v as string;
            if (t == typeof(DateTime))
            {
                DateTime dt;
                if (s != null && s.Trim().Length == 0)
                {
                    // SQL Server 把 '' 存成 1900-01-01
                    return new DateTime(1900, 1, 1);
                }
                // Non-text values, and text that does not parse as a date, read as DBNull. SQL
                // Server stores datetime as a date, so its reader gives a DateTime for any
                // non-null value.
                return s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? (object)dt : DBNull.Value;
            }
            if (s != null && s.Trim().Length == 0)
            {
                // '' 存入数值列在 SQL Server 中为 0
                v = 0;
            }
            try
            {
                if (t == typeof(bool))
                {
                    return s != null && s.Trim().Length > 0 ? s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(v) != 0;
                }
                return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // A value that cannot be converted to the column type reads as DBNull here. SQL
                // Server rejects such a value when it is written, so its reader never meets one.
                return DBNull.Value;
            }
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
            {
                values[i] = GetValue(i);
            }
            return n;
        }

        public override Type GetFieldType(int ordinal)
        {
            return types[ordinal];
        }

        public override bool NextResult()
        {
            bool more = inner.NextResult();
            LoadTypes();
            return more;
        }

        public override object this[int ordinal]
        {
            get
            {
                return GetValue(ordinal);
            }
        }

        public override object this[string name]
        {
            get
            {
                return GetValue(GetOrdinal(name));
            }
        }

        public override int Depth
        {
            get
            {
                return inner.Depth;
            }
        }

        public override int FieldCount
        {
            get
            {
                return inner.FieldCount;
            }
        }

        public override bool HasRows
        {
            get
            {
                return inner.HasRows;
            }
        }

        public override bool IsClosed
        {
            get
            {
                return inner.IsClosed;
            }
        }

        public override int RecordsAffected
        {
            get
            {
                return inner.RecordsAffected;
            }
        }

        public override bool Read()
        {
            return inner.Read();
        }

        public override bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        public override string GetName(int ordinal)
        {
            return inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return inner.GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return inner.GetDataTypeName(ordinal);
        }

        public override DataTable GetSchemaTable()
        {
            return inner.GetSchemaTable();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        /// <summary>
        /// These typed getters convert through Convert, so asking for a type other than the
        /// column's can still succeed, where SqlDataReader throws InvalidCastException on a
        /// mismatch.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal));
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal));
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal));
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(GetValue(ordinal));
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal));
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal));
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal));
        }

        public override Guid GetGuid(int ordinal)
        {
            // The column's text is parsed here, where SqlDataReader throws InvalidCastException
            // unless the column is uniqueidentifier.
            return Guid.Parse(GetString(ordinal));
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal));
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal));
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal));
        }

        public override string GetString(int ordinal)
        {
            return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override void Close()
        {
            inner.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
