/*
 * Reads and writes INI values through the Win32 private-profile functions. The default constructor
 * uses INSUConfigure.ini beside the executable when it exists, and otherwise a fixed path under
 * ProgramData.
 */
namespace Ini
{
    using System.Runtime.InteropServices;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;

    public class IniFile
    {
        public string path;
        public string HISIP;
        public string HISURL;
        public string HISauthorization;
           
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,int size, string filePath);

        public IniFile() 
        {           
            try 
            {
                // Windows accepts the doubled forward slashes as separators.
                path = Application.StartupPath+"//INSUConfigure.ini";
                if (!File.Exists(path)) 
                {
                    path = "C://ProgramData//LORBEVEL//LORBEVELService//plugins//ReadYBCard//INSUConfigure.ini";                                  
                }                
            }
            catch(System.Exception)
            {
                path = "C://ProgramData//LORBEVEL//LORBEVELService//plugins//ReadYBCard//INSUConfigure.ini";
            }          
        }

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section,string Key,string Value)
        {
           // The Win32 call creates the file, section or key if any is missing.
           WritePrivateProfileString(Section,Key,Value, this.path);
        }

        public string IniReadValue(string Section,string Key)
        {
            // The 255-character buffer keeps at most 254 characters of a value; a missing file,
            // section or key returns the empty default.
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
        public string IniReadLogPath() {                
            // Reads the same "LOG"/"path" value that RestClient uses for its log folder.
            return IniReadValue("LOG","path");                            
        }                        
    }
}
