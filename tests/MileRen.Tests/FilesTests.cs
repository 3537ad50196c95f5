/*
 * Exercises the IniFile wrapper and the FileClass helpers against real files. An INI file is
 * seeded, written and read back. Files and folders are created, appended to and deleted. A dated
 * log is written under the application's startup folder. Each test uses a GUID-named path so runs
 * don't collide.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FileInfoClass;
using Ini;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void WrittenValuesReadBackAndOtherKeysStay()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
        File.WriteAllText(path, "[HIS]\nip=http://127.0.0.1:1\n[LOG]\npath=\\Log\n");
        var ini = new IniFile(path);
        ini.IniWriteValue("HIS", "url", "his");
        ini.IniWriteValue("HIS", "ip", "http://127.0.0.1:2");
        ini.IniWriteValue("New", "key", "value");
        Assert.Equal("http://127.0.0.1:2", ini.IniReadValue("HIS", "ip"));
        // Section and key are given in a different case from how they were written, so the read
        // must match without regard to case.
        Assert.Equal("his", ini.IniReadValue("his", "URL"));
        Assert.Equal("value", ini.IniReadValue("New", "key"));
        Assert.Equal("\\Log", ini.IniReadLogPath());
        // An absent key reads back as an empty string.
        Assert.Equal("", ini.IniReadValue("HIS", "missing"));
        File.Delete(path);
    }
}

public class FileClassTests
{
    private readonly FileClass files = new FileClass();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
    /// </summary>
    private readonly string dir = Path.GetTempPath().TrimEnd('/') + "\\" + Guid.NewGuid().ToString("N");

    [Fact]
    public void WriteFileCreatesFolderAndAppendsAndDeleteFileRemovesIt()
    {
        Directory.CreateDirectory(dir);
        string path = dir + "\\sub\\a.txt";
        // The sub folder doesn't exist yet, so WriteFile has to create it before writing.
        files.WriteFile(path, "one");
        files.WriteFile(path, "two");
        // The second write appends rather than overwrites, and each call adds its own line.
        Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(path));
        files.DeleteFile(path);
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void CreateFolderNeedsAnExistingParent()
    {
        // The parent of the requested folder is missing, so CreateFolder returns false.
        Assert.False(files.CreateFolder(dir + "\\missing\\child"));
        Assert.True(files.CreateFolder(dir));
        Assert.True(Directory.Exists(dir));
    }

    [Fact]
    public void WriteLogFileAppendsToTheDaysLogUnderTheStartupPath()
    {
        string logDir = "\\TestLog" + Guid.NewGuid().ToString("N");
        files.WriteLogFile(logDir, "hello log");
        // The expected path is the startup folder, then the given relative folder, then today's
        // date as yyyyMMdd with a .log extension.
        string log = Application.StartupPath + logDir + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        Assert.Contains("hello log", File.ReadAllText(log));
        Directory.Delete(Application.StartupPath + logDir, true);
    }
}
