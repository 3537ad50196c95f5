/*
 * Sends JSON by HTTP POST, or a plain GET, to endpoints passed in or read from IniFile sections.
 * HISHTTPServices falls back to the "HIS" section for any argument left as an empty string.
 * InsuPTHTTPServices always reads the "InsuPT" section and logs the request and the response
 * through FileClass under the LOG path. Both hand the call to Post on a new RestClient. No method
 * catches errors, so network and HTTP failures reach the caller as exceptions.
 */
namespace HttpServices
{
    using FileInfoClass;
    using Ini;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    public class RestClient
    {
        private FileClass fileclass = new FileClass();
        string logPath = "";
        /// <summary>
        /// His http服务，参数传空值时，从配置文件HIS节读取。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string HISHTTPServices(string data,string ip="",string url="", string authorization="")
        {
            IniFile ini = new IniFile();
            if (ip == "") {
                ip = ini.IniReadValue("HIS", "ip");
            }
            if (url == "")
            {
                url = ini.IniReadValue("HIS", "url");
            }
            if (authorization == "")
            {
                authorization = ini.IniReadValue("HIS", "authorization");
            }            
            if (ip.IndexOf(url) > -1) {
                url = "";
            }
            RestClient rest = new RestClient();
            string result = rest.Post(data, ip, url, authorization);
            return result;
        }

        /// <summary>
        /// 调用InsuPT中间件http服务
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string InsuPTHTTPServices(string methodName, string data)
        {
            IniFile ini = new IniFile();
            logPath = ini.IniReadValue("LOG", "path");
            // Entries go to the daily log under the startup directory plus the INI LOG path; input
            // and output share the method name so they can be paired.
            fileclass.WriteLogFile(logPath, DateTime.Now.TimeOfDay.ToString() + "-->" + methodName + " in: " + data);
            string ip = ini.IniReadValue("InsuPT","ip");
            string url = ini.IniReadValue("InsuPT", "url");
            string authorization = ini.IniReadValue("InsuPT", "authorization");
            RestClient rest = new RestClient();
            string result = rest.Post(data, ip, url, authorization);
            fileclass.WriteLogFile(logPath, DateTime.Now.TimeOfDay.ToString() + "-->" + methodName + " out: " + result);
            return result;
        }

        /// <summary>
        /// GET的httpServices
        /// </summary>
        /// <param name="hisip"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public string Get(string hisip, string uri)
        {
            // Base address and path are joined with one "/", so neither should carry its own
            // separator there.
            string fullUrl = string.Format("{0}/{1}", hisip, uri);
            var request = (HttpWebRequest)WebRequest.Create(fullUrl);
            var response = (HttpWebResponse)request.GetResponse();
            var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string result = reader.ReadToEnd();
            reader.Close();
            response.Close();
            return result;
        }
         
        /// <summary>
        /// POST的httpServices
        /// </summary>
        /// <param name="data"></param>
        /// <param name="hisip"></param>
        /// <param name="hisurl"></param>
        /// <returns></returns>
        public string Post(string data, string hisip, string hisurl, string hisauthorization)
        {
            string httpUrl = string.Format("{0}/{1}", hisip, hisurl);
            // This property is process-wide and sets the allowed protocols for every later
            // connection in the application, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(httpUrl);
            byte[] payload = Encoding.GetEncoding("UTF-8").GetBytes(data);
            request.Method = "POST";
            // ContentLength is the UTF-8 byte count, not the character count; "保存" is 2 characters
            // but 6 bytes.
            request.ContentLength = payload.Length;
            request.ContentType = "application/json";
            // Only null skips the header; an empty string read from the INI file is still sent.
            if (hisauthorization != null)
            {
                request.Headers.Add("Authorization", hisauthorization);
            }
            // At most one redirect is followed automatically.
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            var writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            // GetResponse throws WebException for error status codes, and that exception goes to
            // the caller, such as SaveReport's catch.
            var response = (HttpWebResponse)request.GetResponse();
            var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string strResult = reader.ReadToEnd();
            reader.Close();
            response.Close();
            return strResult;
        }      
    }

}
