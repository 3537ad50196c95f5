/*
 * Fills a FastReport Report from a template and a JSON result. Callers set reportTemplateDateObj,
 * which holds reportTemplate.contentXML, and may set dataResultObj before calling
 * PrintPrepareParams. The template is loaded first. Then each top-level scalar becomes a report
 * parameter, and each array made only of objects becomes a data table of the same name, with every
 * cell kept as text.
 */
using System.Data;
using System.Linq;
using FastReport;
using Newtonsoft.Json.Linq;

namespace FastReportFrom
{
    /// <summary>
    /// 报表参数准备
    /// </summary>
    public class PrintPrepare
    {
        public JObject dataResultObj;
        public JObject reportTemplateDateObj;

        /// <summary>
        /// 载入模板(reportTemplate.contentXML)，数据的标量作为报表参数，对象数组作为数据表
        /// </summary>
        public Report PrintPrepareParams(Report report)
        {
            report.LoadFromString((string)reportTemplateDateObj["reportTemplate"]["contentXML"]);
            if (dataResultObj == null)
            {
                return report;
            }
            foreach (var property in dataResultObj.Properties())
            {
                // Nested objects and mixed arrays are skipped. An empty array passes All and
                // registers a table with no columns.
                if (property.Value is JValue value)
                {
                    report.SetParameterValue(property.Name, value.Value);
                }
                else if (property.Value is JArray rows && rows.All(row => row is JObject))
                {
                    report.RegisterData(ToDataTable(property.Name, rows), property.Name);
                }
            }
            return report;
        }

        private static DataTable ToDataTable(string name, JArray rows)
        {
            DataTable table = new DataTable(name);
            foreach (JObject row in rows)
            {
                // Columns grow as new names appear, so a row that lacks a column another row has
                // leaves that cell DBNull.
                foreach (var cell in row.Properties().Where(cell => !table.Columns.Contains(cell.Name)))
                {
                    table.Columns.Add(cell.Name);
                }
                DataRow dataRow = table.NewRow();
                foreach (var cell in row.Properties())
                {
                    dataRow[cell.Name] = cell.Value.ToString();
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
