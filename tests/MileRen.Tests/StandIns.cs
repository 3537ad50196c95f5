using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;

/// <summary>The InsuCenter stand-in on the port the shipped INI files name, with a copy of its data folder.</summary>
public class StandIns : IDisposable
{
    public static readonly string BinDir = Path.GetDirectoryName(typeof(StandIns).Assembly.Location);
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "insucenter-" + Guid.NewGuid().ToString("N"));
    private readonly HttpListener server;

    public StandIns()
    {
        Directory.CreateDirectory(DataDir);
        foreach (string file in Directory.GetFiles(Path.Combine(BinDir, "data")))
            File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
        server = InsuCenter.Program.Start(18600, DataDir);
    }

    public void Dispose()
    {
        server.Stop();
        Directory.Delete(DataDir, true);
    }

    /// <summary>Runs act on each open form every 100 ms while the test's dialogs are shown.</summary>
    public static Timer Drive(Action<Form> act)
    {
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) act(form); };
        timer.Start();
        return timer;
    }

    public static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();
}

[CollectionDefinition("stand-ins")]
public class StandInsCollection : ICollectionFixture<StandIns> { }
