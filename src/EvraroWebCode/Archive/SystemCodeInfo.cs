/*
 * Exposes settings read from configuration, plus a code dictionary built from the shuxing and
 * jiedian tables and keyed by upper-cased attribute path. DefaultCshuxing runs its query afresh on
 * every read and returns a new cShuXingList. That list's own indexer upper-cases the lookup path
 * and returns null for unknown paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DBUtility;

namespace EvraroWebCode.Archive
{
    /// <summary>
    /// 系统设置和代码字典（shuxing 为属性，jiedian 为属性下的节点）
    /// </summary>
    public static class SystemCodeInfo
    {
        /// <summary>
        /// "ID"：扫描文件目录按记录 ID 命名，否则按文件编号
        /// </summary>
        public static string DiskRootType
        {
            get { return GetSetting.Configuration["DiskRootType"] ?? ""; }
        }

        public static string SystemProjectNo
        {
            get { return GetSetting.Configuration["SystemProjectNo"] ?? ""; }
        }

        /// <summary>
        /// 按属性路径（MJ、WJLX…）取代码字典
        /// </summary>
        public static cShuXingList DefaultCshuxing
        {
            get
            {
                cShuXingList list = new cShuXingList();
                // The left join keeps attributes that have no nodes: their row has a NULL 名称, so
                // the path is registered with an empty list. Nodes arrive in SerNum order within
                // each attribute, and a failed query yields an empty list.
                DataSet data = SQLCommon.DataSetSQL("select s.路径, j.名称 from shuxing s left join jiedian j on j.sid = s.id order by s.id, j.SerNum");
                if (data == null)
                {
                    return list;
                }
                foreach (DataRow row in data.Tables[0].Rows)
                {
                    string path = row["路径"].ToString().ToUpper();
                    if (!list.ContainsKey(path))
                    {
                        list.Add(path, new cShuXing { JieDians = new List<cJieDian>() });
                    }
                    if (!(row["名称"] is DBNull))
                    {
                        list[path].JieDians.Add(new cJieDian { Doc = row["名称"].ToString() });
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 查询设计器的配置，没有此 guid 时返回 null
        /// </summary>
        public static App_Code.WorkFlowQuery getWorkFlowQuery(string guid)
        {
            App_Code.WorkFlowQuery query = new App_Code.WorkFlowQuery(guid);
            // A null TableName means the constructor found no configuration row.
            return query.TableName == null ? null : query;
        }
    }

    /// <summary>
    /// 属性集合：没有的路径返回 null
    /// </summary>
    public class cShuXingList : Dictionary<string, cShuXing>
    {
        /// <summary>
        /// Declared with new, this indexer applies only when the object is typed as cShuXingList;
        /// through Dictionary&lt;string, cShuXing&gt;, a missing key throws instead.
        /// </summary>
        public new cShuXing this[string path]
        {
            get
            {
                cShuXing shuxing;
                return TryGetValue((path ?? "").ToUpper(), out shuxing) ? shuxing : null;
            }
        }
    }

    public class cShuXing
    {
        public List<cJieDian> JieDians { get; set; }
    }

    public class cJieDian
    {
        public string Doc { get; set; }
    }
}
