using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FastReport.Design.StandardDesigner;
using FastReportFrom;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("stand-ins")]
public class DesignFormTests
{
    private readonly StandIns standIns;

    public DesignFormTests(StandIns standIns) { this.standIns = standIns; }

    /// <summary>Opens the designer, types xml, presses Save the given times (answering each message box), closes it.</summary>
    private static DesignForm Design(string templateID, string dataIP, string xml, int saves, out string[] shown, out Exception escaped)
    {
        var inParams = new JObject
        {
            ["session"] = new JArray(new JObject { ["userID"] = "1" }),
            ["params"] = new JArray(new JObject
            {
                ["reportTemplateDate"] = new JObject { ["reportTemplate"] = new JObject { ["templateID"] = templateID, ["printer"] = "", ["contentXML"] = "<Report/>" } },
                ["dataURL"] = new JObject { ["dataIP"] = dataIP, ["urlAddress"] = "his", ["authorization"] = "Basic x" }
            })
        };
        // One scalar and one array of objects, to be listed as a parameter and a one-row table.
        var form = new DesignForm(inParams.ToString()) { dataResultObj = JObject.Parse("{\"title\":\"结算单\",\"items\":[{\"code\":\"1\"}]}") };
        string[] listed = null;
        Exception caught = null;
        int clicks = 0, answers = 0;
        using (StandIns.Drive(open =>
        {
            // Clicks again only after every earlier click has been answered, so one save runs at a
            // time.
            if (open is DesignerForm && clicks < saves && answers == clicks)
            {
                if (clicks++ == 0)
                {
                    listed = ((ListBox)open.Controls.Find("dataList", true)[0]).Items.Cast<string>().ToArray();
                    open.Controls.Find("xmlBox", true)[0].Text = xml;
                }
                // Posted with BeginInvoke so the click runs on the message loop after this
                // callback returns, letting the result box open as a new window.
                open.BeginInvoke((MethodInvoker)(() =>
                {
                    try { StandIns.Click(open, "saveButton"); }
                    catch (Exception e) { caught = e; answers++; }    // escaped the save handler: no message box
                }));
            }
            else if (!(open is DesignerForm) && !(open is DesignForm))
            {
                answers++;    // the message box that tells how the save went
                open.Close();
            }
            else if (answers >= saves && (open is DesignerForm || Application.OpenForms.OfType<DesignerForm>().Count() == 0))
            {
                open.Close();
            }
        }))
            form.ShowDialog();
        shown = listed;
        escaped = caught;
        return form;
    }

    [Fact]
    public void SaveInTheDesignerStoresTheEditedTemplateAtTheHisAndOnlyTheOpenDesignerSaves()
    {
        DesignForm form = Design("T9", "http://127.0.0.1:18600", "<Report Edited=\"1\"/>", 1, out string[] shown, out _);

        // Follows from PrintPrepare and the stub's list lines: title shows as key = value, and
        // items as a table with its row count.
        Assert.Equal(new[] { "title = 结算单", "items (1 rows)" }, shown);
        Assert.Equal("<Report Edited=\"1\"/>", File.ReadAllText(Path.Combine(standIns.DataDir, "template_T9.xml")));
        Assert.Equal("0", (string)JObject.Parse(form.outstring)["errorCode"]);

        Design("T10", "http://127.0.0.1:18600", "<Report Edited=\"2\"/>", 1, out _, out _);
        Assert.Equal("<Report Edited=\"2\"/>", File.ReadAllText(Path.Combine(standIns.DataDir, "template_T10.xml")));
        // Config.DesignerSettings is static, so a save handler left attached by the first form
        // would also run for the second. An unchanged T9 shows it did not.
        Assert.Equal("<Report Edited=\"1\"/>", File.ReadAllText(Path.Combine(standIns.DataDir, "template_T9.xml")));
    }

    [Fact]
    public void EverySaveThatFailsIsShownAndLeftInOutstring()
    {
        // Port 1 is expected to refuse the connection, so both saves fail. The failure must not
        // escape the Save click.
        DesignForm form = Design("T11", "http://127.0.0.1:1", "<Report/>", 2, out _, out Exception escaped);
        Assert.Null(escaped);
        Assert.Equal("-1", (string)JObject.Parse(form.outstring)["errorCode"]);
    }

    [Fact]
    public void BadInParamsLeaveAnErrorInOutstring()
    {
        Assert.Equal("-1", (string)JObject.Parse(new DesignForm("{\"params\":[]}").outstring)["errorCode"]);
    }
}
