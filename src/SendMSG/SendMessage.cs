/*
 * Records one message row in SYS_MESSAGE (category, sender, receiver and content) through
 * SQLCommon.AddDataInfo; the insert's result is discarded.
 */
using DBUtility;

namespace SendMSG
{
    public static class SendMessage
    {
        /// <summary>
        /// 记一条普通消息到 SYS_MESSAGE (消息中心读取)
        /// </summary>
        public static void SendNormalMessage(string module, string fromUser, string toUser, string content)
        {
            SQLCommon.AddDataInfo(new string[] { "类别", "发送人", "接收人", "内容" }, new string[] { module, fromUser, toUser, content }, "SYS_MESSAGE", "ID", "");
        }
    }
}
