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

    [Fact]
    public void SaveInTheDesignerStoresTheEditedTemplateAtTheHis()
    {
        var inParams = new JObject
        {
            ["session"] = new JArray(new JObject { ["userID"] = "1" }),
            ["params"] = new JArray(new JObject
            {
                ["reportTemplateDate"] = new JObject { ["reportTemplate"] = new JObject { ["templateID"] = "T9", ["printer"] = "", ["contentXML"] = "<Report/>" } },
                ["dataURL"] = new JObject { ["dataIP"] = "http://127.0.0.1:18600", ["urlAddress"] = "his", ["authorization"] = "Basic x" }
            })
        };
        var form = new DesignForm(inParams.ToString()) { dataResultObj = JObject.Parse("{\"title\":\"结算单\",\"items\":[{\"code\":\"1\"}]}") };
        string[] shown = null;
        bool saved = false, answered = false;
        using (StandIns.Drive(open =>
        {
            if (open is DesignerForm && !saved)
            {
                saved = true;
                shown = ((ListBox)open.Controls.Find("dataList", true)[0]).Items.Cast<string>().ToArray();
                open.Controls.Find("xmlBox", true)[0].Text = "<Report Edited=\"1\"/>";
                open.BeginInvoke((MethodInvoker)(() => StandIns.Click(open, "saveButton")));
            }
            else if (!(open is DesignerForm) && !(open is DesignForm))
            {
                answered = true;    // the message box that tells how the save went
                open.Close();
            }
            else if (answered && (open is DesignerForm || Application.OpenForms.OfType<DesignerForm>().Count() == 0))
            {
                open.Close();
            }
        }))
            form.ShowDialog();

        Assert.Equal(new[] { "title = 结算单", "items (1 rows)" }, shown);
        Assert.Equal("<Report Edited=\"1\"/>", File.ReadAllText(Path.Combine(standIns.DataDir, "template_T9.xml")));
        Assert.Equal("0", (string)JObject.Parse(form.outstring)["errorCode"]);
    }

    [Fact]
    public void BadInParamsLeaveAnErrorInOutstring()
    {
        Assert.Equal("-1", (string)JObject.Parse(new DesignForm("{\"params\":[]}").outstring)["errorCode"]);
    }
}
