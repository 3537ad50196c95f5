// Stand-in for FastReport's report engine and designer (a renderer is not rebuilt): only the
// members that DesignForm and PrintPrepare call. The report keeps its template XML, parameters
// and data tables; the designer is a window with the XML in an editable box and a Save button.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FastReport.Design;
using FastReport.Design.StandardDesigner;
using FastReport.Utils;

namespace FastReport
{
    public class Report
    {
        public string TemplateXml { get; private set; } = "";
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
        public Dictionary<string, DataTable> DataTables { get; } = new Dictionary<string, DataTable>();
        public PrintSettings PrintSettings { get; } = new PrintSettings();

        /// <summary>
        /// Keeps any text as is, with null becoming empty, whereas FastReport's LoadFromString
        /// parses the XML into report objects.
        /// </summary>
        public void LoadFromString(string xml) { TemplateXml = xml ?? ""; }

        public void SetParameterValue(string name, object value) { Parameters[name] = value; }

        public void RegisterData(DataTable table, string name) { DataTables[name] = table; }

        /// <summary>
        /// Writes a UTF-8 BOM and the stored template text unchanged, whereas FastReport serializes
        /// the report's objects.
        /// </summary>
        public void Save(Stream stream)
        {
            byte[] bytes = new UTF8Encoding(true).GetPreamble();
            stream.Write(bytes, 0, bytes.Length);
            bytes = Encoding.UTF8.GetBytes(TemplateXml);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Always true and builds no pages, whereas FastReport's Prepare runs the report.
        /// </summary>
        public bool Prepare() { return true; }

        public void Design()
        {
            using (var form = new DesignerForm(this)) form.ShowDialog();
        }
    }

    public class PrintSettings
    {
        public string Printer { get; set; } = "";
    }
}

namespace FastReport.Utils
{
    public enum UIStyle { Office2013 }

    public static class Config
    {
        public static DesignerSettings DesignerSettings { get; } = new DesignerSettings();
    }

    public class DesignerSettings
    {
        public event EventHandler<OpenSaveDialogEventArgs> CustomSaveDialog;
        public event EventHandler<OpenSaveReportEventArgs> CustomSaveReport;

        internal void Save(object sender, Report report)
        {
            var dialog = new OpenSaveDialogEventArgs();
            CustomSaveDialog?.Invoke(sender, dialog);
            CustomSaveReport?.Invoke(sender, new OpenSaveReportEventArgs(report, dialog.FileName));
        }
    }
}

namespace FastReport.Design
{
    public class OpenSaveDialogEventArgs : EventArgs
    {
        public string FileName { get; set; } = "";
    }

    public class OpenSaveReportEventArgs : EventArgs
    {
        public OpenSaveReportEventArgs(Report report, string fileName) { Report = report; FileName = fileName; }
        public Report Report { get; }
        public string FileName { get; }
    }

    /// <summary>The template XML in an editable box, the report's parameters and tables beside it, and a Save button.</summary>
    public class DesignerControl : UserControl, ISupportInitialize
    {
        private readonly TextBox xmlBox = new TextBox { Name = "xmlBox", Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private readonly ListBox dataList = new ListBox { Name = "dataList", Dock = DockStyle.Right, Width = 320 };
        private readonly Button saveButton = new Button { Name = "saveButton", Text = "Save", Dock = DockStyle.Bottom };

        public DesignerControl()
        {
            Controls.Add(xmlBox);
            Controls.Add(dataList);
            Controls.Add(saveButton);
            saveButton.Click += (sender, e) =>
            {
                Report.LoadFromString(xmlBox.Text);
                Config.DesignerSettings.Save(this, Report);
            };
        }

        public Report Report { get; set; }
        public bool AskSave { get; set; }
        public string LayoutState { get; set; }
        public UIStyle UIStyle { get; set; }
        public float Zoom { get; set; }

        public void RefreshLayout()
        {
            xmlBox.Text = Report.TemplateXml;
            dataList.Items.Clear();
            foreach (var parameter in Report.Parameters)
                dataList.Items.Add(parameter.Key + " = " + parameter.Value);
            foreach (var table in Report.DataTables)
                dataList.Items.Add(table.Key + " (" + table.Value.Rows.Count + " rows)");
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace FastReport.Design.StandardDesigner
{
    public class DesignerForm : Form
    {
        public DesignerForm(Report report)
        {
            var designer = new DesignerControl { Report = report, Dock = DockStyle.Fill };
            Text = "Designer";
            Size = new System.Drawing.Size(1000, 600);
            Controls.Add(designer);
            designer.RefreshLayout();
        }
    }
}
