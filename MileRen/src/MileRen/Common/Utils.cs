/*
 * Static helpers that convert between date-times and Unix-style timestamps on a fixed +8-hour
 * offset. They also rewrite a numeric JSON date field as a yyyy-MM-dd string, and add or remove an
 * "arg0" wrapper around a JSON request body. The date helpers work on DateTime values with no
 * time-zone conversion of their own, apart from the ConvertTime call in GetDateTime.
 */
using Newtonsoft.Json.Linq;
using DordaVik.Variables;
using System;

namespace MileRen.Common
{
    /// <summary>
    /// 工具类
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 获取时间戳(秒)
        /// </summary>
        /// <param name="dateTime">指定的时间</param>
        /// <returns></returns>
        public static long GetTimeStamp(DateTime dateTime)
        {
            // The epoch is taken as 08:00 on 1970-01-01, so input is treated as +8 wall-clock
            // time. For example, 08:01:30 that day yields 90. The seconds are rounded to an Int32.
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0);
            long timestamp = Convert.ToInt32(dateTime.Subtract(dt).TotalSeconds);
            return timestamp;
        }

        /// <summary>
        /// 获取时间
        /// </summary>
        /// <param name="timestamp">时间戳(毫秒)</param>
        /// <returns></returns>
        public static DateTime GetDateTime(long timestamp)
        {
            // The input is milliseconds, unlike the seconds returned by GetTimeStamp. 86400000
            // gives 08:00 one day after the epoch date.
            DateTime dt = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.Local).AddMilliseconds(timestamp).AddHours(8);
            return dt;
        }


        /// <summary>
        /// 转化时间戳为格式化时间
        /// </summary>
        /// <param name="joObject"></param>
        /// <param name="key"></param>
        public static void convertTimestamp(JObject joObject, string key)
        {
            // The token type is logged whenever the key exists, even when no conversion follows.
            if (joObject.ContainsKey(key))
            {
                Global.writeLog(String.Format("当前对象[{0}]的类型为:{1}", key, joObject.GetValue(key).Type));
            }
            // Only non-string values are converted, so a field already holding a date string is
            // left alone. A missing key changes nothing.
            if (joObject.ContainsKey(key) && joObject.GetValue(key).Type != JTokenType.String)
            {
                // The value's text must parse as a whole number of milliseconds. A timestamp of 0
                // becomes "1970-01-01".
                long timestamp = Int64.Parse(joObject.GetValue(key).ToString());
                string dateStr = Utils.GetDateTime(timestamp).ToString("yyyy-MM-dd");
                joObject[key] = dateStr;
                Global.writeLog(String.Format("转换后的日期为:{0}", dateStr));
            }
        }

        /// <summary>
        /// SM前置处理
        /// </summary>
        /// <param name="jsonInParam"></param>
        /// <returns></returns>
        public static JObject Wrapper(JObject jsonInParam)
        {
            // The body is nested as {"arg0": body}, the form removeWrapper undoes.
            dynamic json = new JObject();
            json.arg0 = jsonInParam;
            return json;
        }

        /// <summary>
        /// SM后置处理
        /// </summary>
        /// <param name="jsonInParam"></param>
        /// <returns></returns>
        public static JObject removeWrapper(JObject jsonInParam)
        {
            // An object without "arg0" is returned as is. When present, arg0 must hold a JSON
            // object for the cast to succeed.
            if (jsonInParam.ContainsKey("arg0"))
            {
                return (JObject)jsonInParam.GetValue("arg0");
            }
            else
            {
                return jsonInParam;
            }
        }
    }
}
