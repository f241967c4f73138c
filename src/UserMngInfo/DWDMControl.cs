using System;
using System.Data;

namespace UserMngInfo
{
    public static class DWDMControl
    {
        public static DataSet DepartmentList(string parentGuid)
        {
            throw new NotImplementedException();
        }
    }
}
