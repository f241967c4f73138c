/*
 * Static access to application settings, with ContentRoot used to turn relative configured paths
 * into absolute ones.
 */
using System.IO;
using Microsoft.Extensions.Configuration;

namespace DBUtility
{
    /// <summary>
    /// 读取配置 (src/appsettings.json)
    /// </summary>
    public static class GetSetting
    {
        // 由 Program.cs 设置
        public static IConfiguration Configuration;
        /// <summary>
        /// Base for relative paths in Resolve; while it is null, relative paths are returned
        /// unchanged.
        /// </summary>
        public static string ContentRoot;

        /// <summary>
        /// 电子文件根目录，相对路径以 ContentRoot 为基准
        /// </summary>
        public static string DiskRoot
        {
            get
            {
                return Resolve(Configuration["DiskRoot"]);
            }
        }

        /// <summary>
        /// 密级为空时视作的密级
        /// </summary>
        public static string nullMj
        {
            get
            {
                return Configuration["NullMj"];
            }
        }

        /// <summary>
        /// 把 Windows 的 '\' 换成本机的分隔符，并合并重复的分隔符
        /// </summary>
        public static string ReplacePath(string path)
        {
            if (path == null)
            {
                return null;
            }
            string sep = Path.DirectorySeparatorChar.ToString();
            string p = path.Replace("\\", sep);
            // Looped because one Replace pass is not enough: three separators become two, so it
            // repeats until none are doubled.
            while (p.Contains(sep + sep))
            {
                p = p.Replace(sep + sep, sep);
            }
            return p;
        }

        // 相对路径 -> ContentRoot 下的绝对路径
        internal static string Resolve(string path)
        {
            // Null becomes ""; rooted paths pass through unchanged, and for example 'files' with
            // ContentRoot '/app' becomes '/app/files'.
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || ContentRoot == null)
            {
                return path ?? "";
            }
            return Path.Combine(ContentRoot, path);
        }
    }
}
