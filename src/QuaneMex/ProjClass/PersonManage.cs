/*
 * Keeps a process-wide cache that maps login names (登录名) to display names (姓名) from the UserMng
 * table, and uses it to format grid columns. The first lookup on an empty cache loads the whole
 * table, and later misses query a single login and cache it if found. GetName and GetCName read
 * the cache after LoadPerson fills it. The two grid methods call GetCName row by row to rewrite a
 * display column.
 */
using DBUtility;
using System;
using System.Data;
using System.Text;

using System.Collections.Generic;
namespace QuaneMex.ProjClass
{
    class PersonManage
    {
        public static Dictionary<string, string> dcPerson = new Dictionary<string, string>();

        public static void UpdateContactPerson(string personID, string personName)
        {
            // Sets or replaces an entry without touching the database. On an empty cache this also
            // makes Count nonzero, so the full load in Init is then skipped.
            dcPerson[personID] = personName;
        }
        private static void Init()
        {

            dcPerson.Clear();
            //初始化 登录名 姓名
            DataSet ds = SQLCommon.GetDsSql("select 登录名,姓名 from UserMng");
            if (ds != null)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string key = dr["登录名"].ToString();
                    string CName = dr["姓名"].ToString();
                    // When a login appears twice, the first name read is kept. If the table has no
                    // rows, the cache stays empty and the next lookup runs Init again.
                    if (!dcPerson.ContainsKey(key))
                    {
                        dcPerson.Add(key, CName);
                    }
                }
            }
        }

        private static void LoadPerson(string personID)
        {
            if (dcPerson.Count == 0)
            {
                Init();
            }
            else
            {
                // A login not found in UserMng is not cached, so each later call for it queries
                // the database again.
                if (dcPerson.ContainsKey(personID))
                    return;
                DataSet ds = SQLCommon.GetDsSql("select 登录名,姓名 from UserMng where 登录名='" + personID.Replace("'", "''") + "'");
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    string name = ds.Tables[0].Rows[0]["姓名"].ToString();
                    if (!dcPerson.ContainsKey(personID))
                        dcPerson.Add(personID, name);
                }
            }

        }

        public static string GetName(string personID)
        {
            LoadPerson(personID);

            // Unknown logins return '(空)' rather than null.
            string personName = "(空)";
            if (dcPerson.ContainsKey(personID))
            {
                personName = dcPerson[personID];
            }
            return personName;

        }

        /// <summary>
        /// 用于返回同户人员列表带姓名(登录名)
        /// </summary>
        /// <param name="personID">登录名</param>
        /// <returns></returns>
        public static string GetCName(string personID)
        {
            LoadPerson(personID);

            // Found logins give 'name(login)', unknown ones give the login itself, and an empty
            // login gives an empty string.
            string personName = "";
            if (dcPerson.ContainsKey(personID))
            {
                personName = dcPerson[personID] + "(" + personID + ")";

            }
            else if (personID != "")
            {
                personName = personID;
            }
            return personName;

        }
        #region inst from master
        /// <summary>
        /// 用于返回data.tables[0]中存在的personid(登录名)转换为 姓名(登录名)格式中
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="loginNameField"></param>
        /// <param name="gridNameField"></param>
        public static void LoadGridUserCName(DataSet ds, string loginNameField, string gridNameField)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr.BeginEdit();
                // If either column is missing, every row is left unchanged.
                if (ds.Tables[0].Columns.Contains(loginNameField) && ds.Tables[0].Columns.Contains(gridNameField))
                {
                    dr[gridNameField] = GetCName(dr[loginNameField].ToString());
                }
                dr.EndEdit();
            }
        }
        /// <summary>
        /// 用于返回data.tables[0]中存在的personid(登录名),休息列表中,转换为 姓名(登录名)格式中
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="loginNameField"></param>
        /// <param name="gridNameField"></param>
        public static void LoadGridUserListCName(DataSet ds, string loginNameField, string gridNameField)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr.BeginEdit();
                if (ds.Tables[0].Columns.Contains(loginNameField) && ds.Tables[0].Columns.Contains(gridNameField))
                {
                    string loginNameList = dr[loginNameField].ToString();
                    // Empty pieces are dropped, so 'a,,b' becomes two names joined as
                    // 'nameA(a),nameB(b)'. Each name is prefixed with a comma and the leading one
                    // is cut below, so an empty list leaves the column as an empty string.
                    string[] loginNames = loginNameList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    StringBuilder sBuilder = new StringBuilder();
                    foreach (string loginName in loginNames)
                    {
                        string CName = GetCName(loginName);
                        sBuilder.Append("," + CName);
                    }
                    string retVal = sBuilder.ToString();
                    if (retVal.Length > 1)
                        retVal = retVal.Substring(1);
                    dr[gridNameField] = retVal;


                }
                dr.EndEdit();
            }
        }
        #endregion
    }
}
