/*
 * Process-wide mutable state for the plug-in: the current call context, center interface settings,
 * HIS and insurance middleware endpoints, the operator, the patient and the business type, plus
 * log writers. ReadYBCard's constructor fills the path and settings, the host sets user and
 * businessType, and later code reads them all. Logging therefore needs curEvt.path set before the
 * first write. Being static, the values persist across calls and across instances.
 */
using FileInfoClass;
using Ini;

namespace DordaVik.Variables
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public static class Global
    {
        public static CurrentEvent curEvt = new CurrentEvent();
        public static InterfaceInfo inf = new InterfaceInfo();
        public static ServiceConfig hisConfig = new ServiceConfig();
        public static ServiceConfig insuConfig = new ServiceConfig();
        public static User user = new User();
        public static Patient pat = new Patient();
        public static string businessType;

        public class CurrentEvent
        {
            public string path;     //插件目录
            public string URL;      //当前调用地址
            public bool enabledDebug;
        }

        public class InterfaceInfo
        {
            public string hospitalNO, CreditID, BusinessID, centerURL, uploadURL, downURL, ecURL, fileName, hospitalDr;
            public int interfaceDr;
        }

        public class ServiceConfig
        {
            public string ip, url, authorization;
        }

        public class User
        {
            public string ID, name, officeID, officeName;
        }

        public class Patient
        {
            public string psn_no, name, IDType, IDNO, insuplc_admdvs, ecToken, mdtrtcertNO, certType, certNO;
        }

        private static string logPath()
        {
            // The ini is read again on every log write. If curEvt.path is still null, the path
            // becomes "\INSUConfigure.ini", at the root of the current drive.
            return new IniFile(curEvt.path + "\\INSUConfigure.ini").IniReadLogPath();
        }

        /// <summary>
        /// 写日志到 INSUConfigure.ini [LOG] path 目录
        /// </summary>
        public static void writeLog(string msg)
        {
            new FileClass().WriteLogFile(logPath(), msg);
        }

        public static void writeLog(string title, string inParam, string outParam)
        {
            // Both overloads lay out one entry as the title, then an 入参 line and an 出参 line,
            // separated by CRLF.
            writeLog(string.Format("{0}\r\n入参:{1}\r\n出参:{2}", title, inParam, outParam));
        }

        /// <summary>
        /// 写HIS与中间件调用日志，在日志目录的 Iris 子目录
        /// </summary>
        public static void writeLog_Iris(string msg)
        {
            new FileClass().WriteLogFile(logPath() + "\\Iris", msg);
        }

        public static void writeLog_Iris(string title, string inParam, string outParam)
        {
            writeLog_Iris(string.Format("{0}\r\n入参:{1}\r\n出参:{2}", title, inParam, outParam));
        }
    }
}
