/*
 * Gives the three built-in admin accounts; each property returns a new instance, so changing Mname
 * on one doesn't affect later reads.
 */
namespace UserMngInfo
{
    /// <summary>
    /// 三员 (系统管理员、安全保密员、安全审计员) 的内置账号，不在选人列表中出现；Mname 为小写登录名
    /// </summary>
    public class AdminMemberInfo
    {
        public static AdminMemberInfo Admin { get { return new AdminMemberInfo { Mname = "admin" }; } }
        public static AdminMemberInfo Security { get { return new AdminMemberInfo { Mname = "secadmin" }; } }
        public static AdminMemberInfo Auditor { get { return new AdminMemberInfo { Mname = "audadmin" }; } }
        public string Mname { get; set; }
    }
}
