/*
 * Builds the condition on 密级 for a user's clearance, with a leading ' and' for appending to a
 * where clause.
 */
namespace WebPage.Page
{
    public static class GridUtil
    {
        /// <summary>
        /// 按用户涉密级别过滤密级：核心、重要不限；一般不含机密；非密只看非密；其他级别看不到
        /// </summary>
        public static string GetSMJBSQL(UserMngInfo.UserMng user)
        {
            switch (user.UserSMJB)
            {
                case "核心":
                case "重要":
                    return "";
                case "一般":
                    return " and isnull(密级,'') not like '%机密%'";
                case "非密":
                    // A null 密级 counts as GetSetting.nullMj, so such rows pass only if that
                    // setting is '非密'.
                    return " and isnull(密级,'" + DBUtility.GetSetting.nullMj + "')='非密'";
                default:
                    return " and 1=2";
            }
        }
    }
}
