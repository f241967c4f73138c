// Stand-in for SQL Server, which cannot run here: rewrites the T-SQL this program sends into SQLite's dialect.
// 代替 SQL Server 的替身：把 T-SQL 改写为 SQLite 语法 (只改字符串常量和注释之外的部分)。
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Stubs
{
    internal static class TSql
    {
        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        // getdate() 的 SQLite 写法：本地时间 yyyy-MM-dd HH:mm:ss.fff
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        private static readonly Regex Hidden = new Regex(@"'(?:[^']|'')*'|--[^\n]*");
        private static readonly Regex TopN = new Regex(@"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s+", Opt);
        private static readonly Regex DeleteTrigger = new Regex(@"^\s*create\s+trigger\s+(\S+)\s+on\s+(\S+)\s+(?:after|for)\s+delete\s+as\s+(insert\s+into\s+.+?)\s+from\s+deleted\s*;?\s*$", Opt | RegexOptions.Singleline);

        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            // 字符串常量与注释换成占位符
            List<string> saved = new List<string>();
            string code = Hidden.Replace(sql, m =>
            {
                saved.Add(m.Value);
                return "\u0001" + (saved.Count - 1) + "\u0002";
            });
            if (Regex.IsMatch(code, @"\b(create|alter)\s+table\b", Opt))
            {
                code = Regex.Replace(code, @"\b(big)?int\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+not\s+null)?\s+primary\s+key", "INTEGER PRIMARY KEY AUTOINCREMENT", Opt);
                code = Regex.Replace(code, @"\(\s*max\s*\)", "", Opt);
                // SQL Server 默认排序规则不区分大小写
                code = Regex.Replace(code, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", Opt);
                code = Regex.Replace(code, @"\bdefault\s*(\()?\s*getdate\s*\(\s*\)(?(1)\s*\))", "default (" + Now + ")", Opt);
            }
            // create trigger T on X after delete as insert into Y ... select ... from deleted
            code = DeleteTrigger.Replace(code, "create trigger $1 before delete on $2 for each row begin $3 from $2 where $2.rowid = old.rowid; end");
            code = Regex.Replace(code, @"\bisnull\s*\(", "ifnull(", Opt);
            code = Regex.Replace(code, @"\bgetdate\s*\(\s*\)", Now, Opt);
            code = Regex.Replace(code, @"\bscope_identity\s*\(\s*\)", "last_insert_rowid()", Opt);
            code = Regex.Replace(code, @"\boffset\s+(\d+)\s+rows\s+fetch\s+(next|first)\s+(\d+)\s+rows\s+only", "limit $3 offset $1", Opt);
            code = Top(code);
            return Regex.Replace(code, "\u0001(\\d+)\u0002", m => saved[int.Parse(m.Groups[1].Value)]);
        }

        // select top N ... -> select ... limit N (limit 放在该 select 的结尾)
        private static string Top(string code)
        {
            Match m = TopN.Match(code);
            while (m.Success)
            {
                int start = m.Index + m.Length;
                int end = start;
                int depth = 0;
                for (; end < code.Length; end++)
                {
                    char c = code[end];
                    if (c == '(')
                    {
                        depth++;
                    }
                    else if (c == ')' && depth-- == 0)
                    {
                        break;
                    }
                    else if (c == ';' && depth == 0)
                    {
                        break;
                    }
                }
                string head = "select " + m.Groups[1].Value;
                code = code.Substring(0, m.Index) + head + code.Substring(start, end - start) + " limit " + m.Groups[2].Value + code.Substring(end);
                m = TopN.Match(code, m.Index + head.Length);
            }
            return code;
        }
    }
}
