/*
 * Small file helpers that swallow every exception. Only CreateFolder reports failure, through its
 * bool result. CreateFolder makes only one level, so the parent must already exist. CreateFile
 * builds on CreateFolder and WriteFile builds on CreateFile. WriteLogFile appends timestamped
 * entries to one file per day under the application's startup directory.
 */
namespace FileInfoClass
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// 文件操作类
    /// </summary>
    public class FileClass
    {
        /// <summary>
        /// CreateFolder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CreateFolder(string path) {
            try
            {
                // An existing folder counts as success with no further work.
                if (Directory.Exists(path))
                {                
                    return true;
                }

                // Only the last level is created: for "C:\a\b", "C:\a" must exist. A path with no
                // backslash makes LastIndexOf return -1, Substring throws, and the catch returns
                // false.
                if (!Directory.Exists(path.Substring(0, path.LastIndexOf("\\"))))
                {                
                    return false;
                }
                DirectoryInfo df = Directory.CreateDirectory(path);
                return true;

            }catch(Exception)
            {
                return false;            
            }
        }

        /// <summary>
        /// 创建文件夹跟文件
        /// </summary>
        /// <param name="path"></param>
        public void CreateFile(string path) {

            try
            {
                // The file's folder is created only when its parent exists, so "C:\a\b\f.txt"
                // needs "C:\a" to be present; otherwise the method returns without creating
                // anything.
                if (!this.CreateFolder(path.Substring(0, path.LastIndexOf("\\"))))
                {              
                    return;
                }
                // An existing file is left untouched, and the new-file stream is closed at once so
                // later writers can open it.
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                }               
            }
            catch (Exception)
            {
                return;
            }        
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path"></param>
        public void DeleteFile(string path) {
            try
            {
                if (!File.Exists(path))
                {                
                    return;
                }
                File.Delete(path);
            }catch(Exception){
                return;
            }
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        public void WriteFile(string path, string content) {
            try
            {
                if (!File.Exists(path)) {
                    this.CreateFile(path);
                }
                // Append mode adds content plus a line break at the end of the file on every call,
                // creating the file if it is still missing.
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(content);
                sw.Close();            
            }catch(Exception){
            
            }
        }

        /// <summary>
        /// 写入到指定文件夹的日志文件
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="content"></param>
        public void WriteLogFile(string directoryPath, string content)
        {
            string startPath = Application.StartupPath;
            // The two strings are joined as they are, so a directoryPath such as "\log" under
            // startup "C:\app" gives "C:\app\log".
            directoryPath = startPath+directoryPath;
            if (!Directory.Exists(directoryPath))
            {                
               this.CreateFolder(directoryPath);
            }

            try {
                // One log file per day, named with the eight-digit year-month-day date and the
                // .log extension.
                string path = directoryPath + "\\" + DateTime.Now.Date.ToString("yyyyMMdd") + ".log";
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                string datetimeMsg = DateTime.Now.ToLocalTime().ToString();
                // The added "\r\n" plus WriteLine's own line break leave a blank line after each
                // entry.
                content = datetimeMsg + ": " + content + "\r\n";             
                sw.WriteLine(content);
                sw.Close();
                fs.Close();           
            }catch (Exception){
                return;
            }
        }
    }
}
