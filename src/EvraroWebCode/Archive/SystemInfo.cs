/*
 * Holds fixed codes for the archive borrowing service; each read-only static property returns the
 * same constant string on every read.
 */
namespace EvraroWebCode.Archive
{
    public static class SystemInfo
    {
        public static class Service
        {
            public static class BorrowInfo
            {
                /// <summary>
                /// 功能代码：借阅的文件可在线浏览
                /// </summary>
                public static string functionlist_borrow_onlineshow
                {
                    // To pass CheckFucntion, a user's 功能代码 must hold this code wrapped in single
                    // quotes, as 'DAJY_ZXLL'.
                    get { return "DAJY_ZXLL"; }
                }

                /// <summary>
                /// 默认流程（档案移交接收）的流程编号
                /// </summary>
                public static string defaultborrowworkflowname
                {
                    get { return "0-12"; }
                }
            }
        }
    }
}
