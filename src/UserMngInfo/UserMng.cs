/*
 * Holds the signed-in user's row as LoadUser fills it; function codes in FunctionCode must be
 * wrapped in single quotes for CheckFucntion to find them.
 */
namespace UserMngInfo
{
    /// <summary>
    /// 登录用户，取自 USERMNG
    /// </summary>
    public class UserMng
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public string 二级部门代码 { get; set; }
        public string 二级部门名称 { get; set; }
        public string PhoneNumber { get; set; }
        public string Role { get; set; }
        public string UserSMJB { get; set; }
        public string FunctionCode { get; set; }
    }
}
