/*
 * Gives the function code for second-level management of archive borrowing as a constant string.
 */
namespace EvraroWebCode
{
    public static class SystemFunction
    {
        public static class 档案借阅
        {
            /// <summary>
            /// 档案借阅-二级管理 的功能代码
            /// </summary>
            public static string 二级管理
            {
                get { return "DAJY_EJGL"; }
            }
        }
    }
}
