// The host's part and no more: creates the plug-in's entry class (or the designer form), hands it
// the JSON input read from a file and prints the JSON result.
using System;
using System.IO;
using DordaVik.Variables;
using FastReportFrom;
using MileRen;
using Newtonsoft.Json.Linq;

static class Host
{
    const string Usage = "Host.exe init | center FUNNO FILE | mp FUNNO FILE | his FILE DESC | insu FILE DESC"
        + " | download FILE | downloaddll FILE | ec TYPE OPERATORFILE | design FILE DATAFILE";

    /// <summary>
    /// STAThread is needed because the design job shows Windows Forms dialogs.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : "";
        if (job == "design")
        {
            var form = new DesignForm(File.ReadAllText(args[1]));
            // The designer is shown only when the constructor reported errorCode 0. Otherwise the
            // form's error JSON is printed as is.
            if ((string)JObject.Parse(form.outstring)["errorCode"] == "0")
            {
                form.dataResultObj = JObject.Parse(File.ReadAllText(args[2]));
                form.ShowDialog();
            }
            // Printed after the dialog closes, so any change a save made to outstring is included.
            Console.WriteLine(form.outstring);
            return 0;
        }
        // Every other job goes through the entry class, whose constructor loads the ini files
        // first.
        var card = new ReadYBCard();
        switch (job)
        {
            case "init": Console.WriteLine(card.Init()); break;
            case "center": Console.WriteLine(card.CenterService(args[1], File.ReadAllText(args[2]))); break;
            case "mp": Console.WriteLine(card.MPService(args[1], File.ReadAllText(args[2]))); break;
            case "his": Console.WriteLine(card.HISService(File.ReadAllText(args[1]), args[2])); break;
            case "insu": Console.WriteLine(card.InsuService(File.ReadAllText(args[1]), args[2])); break;
            case "download": Console.WriteLine(card.DownloadCenterFile(File.ReadAllText(args[1]))); break;
            case "downloaddll":
                // Init runs before the DLL download, unlike the plain download job, and both
                // results are printed.
                Console.WriteLine(card.Init());
                Console.WriteLine(card.DownloadCenterFileByDll(File.ReadAllText(args[1])));
                break;
            case "ec":
                JObject op = JObject.Parse(File.ReadAllText(args[2]));
                // The operator file supplies what the host would set, Global.user and
                // businessType, before ECQuery runs. Global.pat is printed afterwards.
                Global.user = op["user"].ToObject<Global.User>();
                Global.businessType = (string)op["businessType"];
                Console.WriteLine(card.ECQuery(args[1]));
                Console.WriteLine(JObject.FromObject(Global.pat));
                break;
            default:
                // An unknown or missing job prints the usage to stderr and exits with 2. A known
                // job with missing arguments throws instead.
                Console.Error.WriteLine(Usage);
                return 2;
        }
        return 0;
    }
}
