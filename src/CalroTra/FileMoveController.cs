/*
 * Exposes two POST actions; getStaticInfo copies the Department, 二级部门名称 and UserName values of um
 * into a Hashtable and returns it JSON-encoded.
 */
using IBLL;
using System.Collections;
using WebPage.Page;
using WebPage.Extension;
using Microsoft.AspNetCore.Mvc;

namespace CalroTra
{
    public class FileMoveController : GridMiniUIListController
    {
        [HttpPost]
        public string getStaticInfo()
        {
            // Each key becomes a property name in the returned JSON, so renaming a key changes the
            // response.
            Hashtable table = new Hashtable();
            table["um_department"] = um.Department;
            table["um_erDepartment"] = um.二级部门名称;
            table["um_userName"] = um.UserName;
            return Test.JSON.Encode(table);
        }
        [HttpPost]
        public string setWjChange()
        { 
            return "";
        }
    }
}
