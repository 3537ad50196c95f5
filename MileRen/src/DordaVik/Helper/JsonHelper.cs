/*
 * Small Newtonsoft.Json helpers for building the error reply object, flattening JSON text,
 * serializing objects and reading a value by path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DordaVik.Helper
{
    public static class JsonHelper
    {
        /// <summary>
        /// 异常返回 {"errorCode": code, "errorMessage": desc + msg}
        /// </summary>
        public static JObject setExceptionJson(int code, string desc, string msg)
        {
            JObject json = new JObject();
            json.Add("errorCode", code);
            json.Add("errorMessage", desc + msg);
            return json;
        }

        /// <summary>
        /// 去掉换行与制表符
        /// </summary>
        public static string Compress(string json)
        {
            // Only line breaks and tabs go; spaces inside or between values stay.
            return json.Replace("\n", "").Replace("\t", "").Replace("\r", "");
        }

        public static string Compress(JObject json)
        {
            return json.ToString(Formatting.None);
        }

        public static string toJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 按点分路径取值，如 "data.idNo"，无此值时为空串
        /// </summary>
        public static string getDestValue(JObject json, string path)
        {
            // A string value comes back without quotes, while an object or array comes back as
            // indented JSON text.
            JToken token = json.SelectToken(path);
            return token == null ? "" : token.ToString();
        }
    }
}
