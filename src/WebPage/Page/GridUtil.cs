using System;

namespace WebPage.Page
{
    public static class GridUtil
    {
        public static string GetSMJBSQL(UserMngInfo.UserMng user)
        {
            throw new NotImplementedException();
        }
    }
}
