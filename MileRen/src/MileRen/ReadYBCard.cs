/*
 * Entry class the host creates. The constructor fills Global from two ini files in the plug-in's
 * own folder: CenterServiceURL.ini section Center, and INSUConfigure.ini sections HIS and InsuPT.
 * It then creates an InvokeHelper. Each public method passes its arguments to that helper, or to
 * ECTokenReader for ECQuery, and returns the result as JSON text. Because Global is static,
 * creating a second instance reloads the settings for every caller in the process.
 */
using System.IO;
using DordaVik.Helper;
using DordaVik.Variables;
using Ini;
using MileRen.Common;
using Newtonsoft.Json.Linq;

namespace MileRen
{
    /// <summary>
    /// 插件入口：宿主创建本类并调用，配置从插件目录读取。宿主在调用前设置 Global.user 与 Global.businessType。
    /// </summary>
    public class ReadYBCard
    {
        private readonly InvokeHelper invoker;

        public ReadYBCard()
        {
            // Uses the assembly's own location, not the host's working folder, so the ini files
            // and logs resolve next to the plug-in DLL.
            Global.curEvt.path = Path.GetDirectoryName(typeof(ReadYBCard).Assembly.Location);
            var center = new IniFile(Global.curEvt.path + "\\CenterServiceURL.ini");
            Global.inf.hospitalNO = center.IniReadValue("Center", "hospitalNO");
            Global.inf.CreditID = center.IniReadValue("Center", "CreditID");
            Global.inf.BusinessID = center.IniReadValue("Center", "BusinessID");
            Global.inf.hospitalDr = center.IniReadValue("Center", "hospitalDr");
            // A missing or non-numeric value leaves interfaceDr at 0.
            int.TryParse(center.IniReadValue("Center", "interfaceDr"), out Global.inf.interfaceDr);
            Global.inf.centerURL = center.IniReadValue("Center", "centerURL");
            Global.inf.uploadURL = center.IniReadValue("Center", "uploadURL");
            Global.inf.downURL = center.IniReadValue("Center", "downURL");
            Global.inf.ecURL = center.IniReadValue("Center", "ecURL");
            // Only the exact text 1 turns debug mode on; true, yes or blank leave it off.
            Global.curEvt.enabledDebug = center.IniReadValue("Center", "enabledDebug") == "1";
            var insu = new IniFile(Global.curEvt.path + "\\INSUConfigure.ini");
            readServiceConfig(insu, "HIS", Global.hisConfig);
            readServiceConfig(insu, "InsuPT", Global.insuConfig);
            invoker = new InvokeHelper();
        }

        private static void readServiceConfig(IniFile ini, string section, Global.ServiceConfig config)
        {
            config.ip = ini.IniReadValue(section, "ip");
            config.url = ini.IniReadValue(section, "url");
            config.authorization = ini.IniReadValue(section, "authorization");
        }

        public string Init()
        {
            string pErrMsg = "";
            int ret = invoker.InvokeInitByDLL(ref pErrMsg);
            // Wraps the helper's return code and message as errorCode and errorMessage, with an
            // empty description prefix.
            return JsonHelper.setExceptionJson(ret, "", pErrMsg).ToString();
        }

        public string CenterService(string funNO, string data)
        {
            // data must be JSON object text. Anything else makes JObject.Parse throw here, before
            // the helper is called.
            return invoker.invokeCenterService(funNO, JObject.Parse(data)).ToString();
        }

        public string MPService(string funNO, string data)
        {
            return invoker.invokeMPService(funNO, data).ToString();
        }

        public string HISService(string data, string serviceDesc)
        {
            return invoker.invokeHISService(data, serviceDesc).ToString();
        }

        public string InsuService(string data, string serviceDesc)
        {
            return invoker.invokeInsuService(data, serviceDesc).ToString();
        }

        public string DownloadCenterFile(string data)
        {
            return invoker.DownloadCenterFile(data).ToString();
        }

        public string DownloadCenterFileByDll(string data)
        {
            return invoker.DownloadCenterFileByDll(data).ToString();
        }

        public string ECQuery(string ecCertDecodeType)
        {
            return ECTokenReader.ECQuery(ecCertDecodeType);
        }
    }
}
