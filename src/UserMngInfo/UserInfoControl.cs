using System;
using System.Data;

namespace UserMngInfo
{
    public static class UserInfoControl
    {
        public static DataSet UserMngList(string dwdm)
        {
            throw new NotImplementedException();
        }

        public static DataSet GetNoRoleUser(string dwdm)
        {
            throw new NotImplementedException();
        }
    }
}
