/*
 * Hosts a FastReport designer for a report template received as JSON and posts the edited template
 * back over HTTP when the user saves. The constructor parses the input. It keeps
 * params[0].reportTemplateDate and its templateID, and a parse failure goes into outstring instead
 * of being thrown. On Load the form hooks the global designer save events, builds the report
 * through PrintPrepare from the public dataResultObj, and opens the designer; FormClosed removes
 * the hooks. Saving turns the report into XML and sends it, with the templateID and session,
 * through RestClient to the dataURL given in the input. outstring holds a JSON status that starts
 * as success and becomes errorCode -1 on any caught failure.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FastReport;
using HttpServices;
using FastReport.Design;
using FastReport.Design.StandardDesigner;
using FastReport.Utils;
using Newtonsoft.Json.Linq;
using System.IO;

namespace FastReportFrom
{
    /// <summary>
    /// 报表设计
    /// </summary>  
	public class DesignForm : System.Windows.Forms.Form
	{
        private Report dReport;
        /// <summary>
        /// Collects the error fields for outstring; the constructor adds to it once, while
        /// SaveReport uses the indexer so repeated failures overwrite the same keys.
        /// </summary>
        private JObject jObject = new JObject();
        private JObject inParamsObj;
        private JObject reportTemplateDateObj;
        public JObject dataResultObj;
        private DesignerControl designerControl1;
        public string outstring = "{\r\n\"errorCode\": \"0\",\r\n\"errorMessage\": \"成功\"\r\n}";
        private string templateID = "";
        public string reportTemplate = "";
        private IContainer components = null;
        public DesignForm(string inParams)
        {
            try
            {
                InitializeComponent();
                // Expected input shape: {"session":...,
                // "params":[{"reportTemplateDate":{"reportTemplate":{"templateID":...,
                // "printer":...}}, "dataURL":{"dataIP","urlAddress","authorization"}}]}; a missing
                // key makes an indexer return null and the next access throws, which lands in the
                // catch below.
                inParamsObj = JObject.Parse(inParams);
                var param = inParamsObj["params"][0];
                reportTemplateDateObj = JObject.FromObject(param["reportTemplateDate"]);
                templateID = reportTemplateDateObj["reportTemplate"]["templateID"].ToString();
            }
            catch (Exception e)
            {
                jObject.Add("errorCode", "-1");
                jObject.Add("errorMessage", e.Message);
                outstring = jObject.ToString();
            }
        }

        [STAThread]
        private void WireupDesignerEvents()
        {
            // Config.DesignerSettings is static, so these handlers apply to every designer in the
            // process until FormClosed removes them.
            Config.DesignerSettings.CustomSaveDialog += DesignerSettings_CustomSaveDialog;
            Config.DesignerSettings.CustomSaveReport += DesignerSettings_CustomSaveReport;
        }

        [STAThread]
        private void DesignForm_Load(object sender, EventArgs e)
        {
            WireupDesignerEvents();
            PrintPrepare pp = new PrintPrepare();
            pp.dataResultObj = dataResultObj;
            pp.reportTemplateDateObj = reportTemplateDateObj;
            this.dReport = new Report();
            //报表参数准备
            this.dReport = pp.PrintPrepareParams(this.dReport);
            designerControl1.Report = dReport;
            designerControl1.RefreshLayout();
            //默认打印机配置
            if (!string.IsNullOrEmpty(reportTemplateDateObj["reportTemplate"]["printer"].ToString())) {
                dReport.PrintSettings.Printer = reportTemplateDateObj["reportTemplate"]["printer"].ToString();
            }
            //报表准备并打开设计器
            dReport.Prepare();
            dReport.Design();
        }

        private void DesignForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Config.DesignerSettings.CustomSaveDialog -= DesignerSettings_CustomSaveDialog;
            Config.DesignerSettings.CustomSaveReport -= DesignerSettings_CustomSaveReport;
        }

        private void DesignerSettings_CustomSaveDialog(object sender, OpenSaveDialogEventArgs e)
        {
            // Handling this event takes the place of the save dialog; the name stays empty because
            // the save goes to the server, not to a file.
            e.FileName = "";
        }

        private void DesignerSettings_CustomSaveReport(object sender, OpenSaveReportEventArgs e)
        {
            SaveReport(e.Report, e.FileName);
        }
        private void SaveReport(Report report, string reportName)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Serializes the report as XML into memory so it can be sent as text.
                report.Save(stream);
                byte[] fromBytes = stream.ToArray();
                string contentXML = Encoding.UTF8.GetString(fromBytes);
                byte[] toBytes = { 239, 187, 191};  //ef bb bf
                 // When the serialized bytes start with the three bytes in toBytes, they are
                 // dropped so contentXML starts at the first XML character; for 1000 bytes,
                 // readSize is 997 and copying begins at offset 3.
                 if(fromBytes[0]==toBytes[0]&&fromBytes[1]==toBytes[1]&&fromBytes[2]==toBytes[2])
                {
                    int readSize = fromBytes.Length - 3;
                    byte[] readUnicode = new byte[readSize];
                    Buffer.BlockCopy(fromBytes, 3, readUnicode,0,readSize); 
                    contentXML = Encoding.UTF8.GetString(readUnicode);
                }
               
                try
                {                   
                    // Request body:
                    // {"params":[{"templateID","contentXML"}],"code":"01040307","session":...},
                    // with the session copied unchanged from the input.
                    JObject saveObj = new JObject();
                    JArray parObj = new JArray();
                    JObject subPar = new JObject();
                    subPar.Add("templateID", templateID);
                    subPar.Add("contentXML", contentXML);
                    parObj.Add(subPar);
                    saveObj.Add("params", parObj);
                    saveObj.Add("code", "01040307");
                    saveObj.Add("session", inParamsObj["session"]);  
                    var data = inParamsObj["params"][0]["dataURL"];
                    RestClient restclient = new RestClient();
                    // The endpoint comes from dataURL; HISHTTPServices reads the INI "HIS" section
                    // only for values passed as empty strings.
                    string response = restclient.HISHTTPServices(saveObj.ToString(), data["dataIP"].ToString(), data["urlAddress"].ToString(), data["authorization"].ToString());                    
                    JObject json = JObject.Parse(response);
                    // The reply must be JSON with errorCode and errorMessage; only "0" counts as
                    // success, and any other code shows the server's message.
                    string errorCode = json["errorCode"].ToString();
                    string errorMessage = json["errorMessage"].ToString();
                    if (errorCode != "0")
                    {
                        MessageBox.Show(errorMessage);
                    }
                    else {
                        MessageBox.Show(@"保存成功");
                    }                    
                }
                catch (Exception ex)
                {
                    // Network, HTTP or parse failures are reported both in a message box and
                    // through outstring.
                    jObject["errorCode"] = "-1";
                    jObject["errorMessage"] = ex.Message;
                    outstring = jObject.ToString();
                    MessageBox.Show(ex.Message);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [STAThread]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DesignForm));
            this.designerControl1 = new DesignerControl();
            ((ISupportInitialize)(this.designerControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // designerControl1
            // 
            this.designerControl1.AskSave = true;
            this.designerControl1.Dock = DockStyle.Fill;
            this.designerControl1.LayoutState = resources.GetString("designerControl1.LayoutState");
            this.designerControl1.Location = new Point(0, 0);
            this.designerControl1.Name = "designerControl1";
            this.designerControl1.RightToLeft = RightToLeft.No;
            this.designerControl1.Size = new Size(1303, 606);
            this.designerControl1.TabIndex = 0;
            this.designerControl1.UIStyle = UIStyle.Office2013;
            this.designerControl1.Zoom = 1F;
            // 
            // DesignForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1303, 606);
            this.Controls.Add(this.designerControl1);
            this.Name = "DesignForm";
            this.Text = "DesignForm";
            this.Load += new EventHandler(this.DesignForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.DesignForm_FormClosed);
            ((ISupportInitialize)(this.designerControl1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
