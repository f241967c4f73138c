using System;

namespace SendMSG
{
    public static class SendMessage
    {
        public static void SendNormalMessage(string module, string fromUser, string toUser, string content)
        {
            throw new NotImplementedException();
        }
    }
}
