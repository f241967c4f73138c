/*
 * Appends a timestamped context line and detail text to a daily log file, swallowing every
 * failure, including missing configuration.
 */
using System;
using System.IO;
using DBUtility;

namespace EvraroWebCode.Archive
{
    /// <summary>
    /// 错误日志：把出错的上下文和错误内容追加到日志文件，自身从不抛出异常
    /// </summary>
    public class Error
    {
        public Error(string context, string detail)
        {
            try
            {
                string folder = Path.Combine(GetSetting.ContentRoot ?? "", GetSetting.Configuration?["LogFolder"] ?? "App_Data/log");
                Directory.CreateDirectory(folder);
                // The file name is the local date formatted as yyyyMMdd, so each day gets a new
                // file under LogFolder, which is relative to ContentRoot.
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("HH:mm:ss ") + context + "\n" + detail + "\n");
            }
            catch
            {
            }
        }
    }
}
