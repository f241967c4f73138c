/*
 * Writes the page-bound JSON to the error log under the request path and user name, leaving the
 * response untouched.
 */
using Microsoft.AspNetCore.Http;

namespace App_Code
{
    public static class WebParam
    {
        /// <summary>
        /// 跟踪：把返回给页面的内容记入日志，不写响应
        /// </summary>
        public static void AddJson(string json, UserMngInfo.UserMng user, HttpRequest request, HttpResponse response)
        {
            new EvraroWebCode.Archive.Error(request.Path + " " + (user == null ? "" : user.UserName), json);
        }
    }
}
