using System;

namespace UserMngInfo
{
    public class AdminMemberInfo
    {
        public static AdminMemberInfo Admin { get { throw new NotImplementedException(); } }
        public static AdminMemberInfo Security { get { throw new NotImplementedException(); } }
        public static AdminMemberInfo Auditor { get { throw new NotImplementedException(); } }
        public string Mname { get; set; }
    }
}
