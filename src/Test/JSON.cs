using System.Text.Json;

namespace Test
{
    public static class JSON
    {
        /// <summary>
        /// 把 Hashtable / ArrayList / 字符串 组成的对象写成 JSON
        /// </summary>
        public static string Encode(object value)
        {
            return JsonSerializer.Serialize(value, WebPage.Page.GridMiniUIListController.JsonOptions);
        }
    }
}
