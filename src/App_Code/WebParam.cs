using System;
using Microsoft.AspNetCore.Http;

namespace App_Code
{
    public static class WebParam
    {
        public static void AddJson(string json, UserMngInfo.UserMng user, HttpRequest request, HttpResponse response)
        {
            throw new NotImplementedException();
        }
    }
}
