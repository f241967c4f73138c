/*
 * Writes project rows to HTGK_XM and file rows to HTGK_WJ through SQLCommon, taking column names
 * from a dictionary's keys and values from its values. Each write method returns true or false and
 * sets msg to 'OK' or a failure text, so callers read msg after the call, and every call
 * overwrites it. Inserts are confirmed by reading the row back by its GUID, while updates rely on
 * the affected-row count from UpdateDataInfoS.
 */
using DBUtility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace PelroDex.ProjClass
{
    class EvraroContractWJ
    {
        public UserMngInfo.UserMng um;
        public string msg = "";
        private string xmbh = "";       // 1906-0022
        private string userName = "";   // 我的电脑登录的名称（域账户）
        public string userCName = "";   // 我的中文名
        public EvraroContractWJ(string xmbh, string userName, string userCName)
        {
            this.xmbh = xmbh;
            this.userName = userName;
            this.userCName = userCName;
        }
        public EvraroContractWJ(UserMngInfo.UserMng um)
        {
            this.um = um;
            this.userName = um.UserName;
            this.userCName = um.Name;
        }
        /// <summary>
        /// 增加项目
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public bool AddXM(Dictionary<string, string> dc)
        {
            // Keys and Values of one Dictionary enumerate in matching order, so each column lines
            // up with its value. dc must hold a 'GUID' entry, which is read after the insert to
            // find the new row.
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            long ret = 0;
            SQLCommon.AddDataInfo(ziduan, zhi, "HTGK_XM", "ID", "");
            // 验证
            DataSet ds = SQLCommon.GetDataInfo("HTGK_XM", "guid", dc["GUID"], "ID");
            // Success is judged only by the read-back, meaning at least one row with this GUID now
            // exists.
            if (dbIsNotNull(ds))
                ret = 1;
            if (ret < 1)
            {
                msg = "增加失败";
                return false;
            }
            msg = "OK";
            return true;
        }

        public bool EditXM(Dictionary<string, string> dc, string guid)
        {
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            long ret = SQLCommon.UpdateDataInfoS(ziduan, zhi, "HTGK_XM", "and", new string[] { "GUID" }, new string[] { guid });

            // A count below 1 means no row had this GUID, so nothing was changed.
            if (ret < 1)
            {
                msg = "修改失败";
                return false;
            }
            msg = "OK";
            return true;
        }

        /// <summary>
        /// 增加文件
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public bool AddWJ(Dictionary<string, string> dc)
        {
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            long ret = 0;
            SQLCommon.AddDataInfo(ziduan, zhi, "HTGK_WJ", "ID", "");
            // 验证
            DataSet ds = SQLCommon.GetDataInfo("HTGK_WJ", "guid", dc["GUID"], "ID");
            if (dbIsNotNull(ds))
                ret = 1;
            if (ret < 1)
            {
                msg = "增加失败";
                return false;
            }
            msg = "OK";
            return true;
        }

        public bool EditWJ(Dictionary<string, string> dc, string guid)
        {
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            long ret = SQLCommon.UpdateDataInfoS(ziduan, zhi, "HTGK_WJ", "and", new string[] { "GUID" }, new string[] { guid });

            if (ret < 1)
            {
                msg = "修改失败";
                return false;
            }
            msg = "OK";
            return true;
        }

        public bool EditHT(Dictionary<string, string> dc, string guid)
        {
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            // Here guid is matched against HTGK_XM_GUID, not GUID. Every file row linked that way
            // whose 文件类型 is '合同' gets the same values.
            long ret = SQLCommon.UpdateDataInfoS(ziduan, zhi, "HTGK_WJ", "and", new string[] { "HTGK_XM_GUID", "文件类型" }, new string[] { guid, "合同" });

            if (ret < 1)
            {
                msg = "修改失败";
                return false;
            }
            msg = "OK";
            return true;
        }

        public bool dbIsNull(DataSet dataSet)
        {
            // Only the first table is checked; dbIsNotNull returns the exact opposite.
            if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                return true;
            }
            return false;
        }

        public bool dbIsNotNull(DataSet dataSet)
        {
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 上传合同阶段文件
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public bool editHTJD(Dictionary<string, string> dc, string guid, string type)
        {
            // For 'add', these four entries are written into the caller's dictionary, replacing
            // any values it passed. The new GUID is what the read-back below looks for, and the
            // guid parameter is not used in this branch.
            if (type == "add")
            {
                dc["状态"] = "待提交";
                dc["文件类型"] = "后期";
                dc["GUID"] = Guid.NewGuid().ToString();
                // Local time as a 24-hour timestamp in the form yyyy/MM/dd HH:mm:ss.
                dc["创建时间"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            }
            string[] ziduan = dc.Keys.ToArray();
            string[] zhi = dc.Values.ToArray();
            long count = 0;
            // type is compared case-sensitively. Any value other than 'add' or 'edit' writes
            // nothing, leaves count at 0 and returns false with '操作失败'.
            if (type == "add")
            {
                SQLCommon.AddDataInfo(ziduan, zhi, "HTGK_WJ", "ID", "");
                // 验证
                DataSet ds = SQLCommon.GetDataInfo("HTGK_WJ", "guid", dc["GUID"], "ID");
                if (dbIsNotNull(ds))
                    count = 1;
            }
            else if (type == "edit")
            {
                count = SQLCommon.UpdateDataInfoS(ziduan, zhi, "HTGK_WJ", "AND", new string[] { "GUID" }, new string[] { guid });
            }
            if (count < 1)
            {
                msg = "操作失败";
                return false;
            }
            msg = "OK";
            return true;
        }


    }
}
