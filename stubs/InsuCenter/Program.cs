// Stand-in for the servers the plug-in calls: the insurance center (calls and file download), its
// e-credential platform, the HIS and the insurance middleware. HttpListener on 127.0.0.1; every
// reply is computed from the request and the data folder.
//   usage: InsuCenter.exe [port=18600] [data folder=data beside the exe]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace InsuCenter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18600;
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Start(port, dataDir);
            Console.WriteLine("InsuCenter listening on http://127.0.0.1:{0}/ with data in {1}", port, dataDir);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataDir)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try { Answer(context, dataDir); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string dataDir)
        {
            string path = context.Request.Url.AbsolutePath;
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject request;
            try { request = JObject.Parse(body == "" ? "{}" : body); }
            catch (Exception) { Reply(context, 400, Encoding.UTF8.GetBytes("the body is not JSON")); return; }

            string download = (string)request.SelectToken("input.fsDownloadIn.filename");
            JObject reply;
            if (download != null)
            {
                string file = Path.Combine(dataDir, Path.GetFileName(download));
                if (File.Exists(file)) Reply(context, 200, File.ReadAllBytes(file));
                else Reply(context, 404, Encoding.UTF8.GetBytes("no such file: " + download));
                return;
            }
            if (path.StartsWith("/center/") || path.StartsWith("/upload/"))
                reply = new JObject { ["infcode"] = 0, ["err_msg"] = "", ["output"] = request["input"] };
            else if (path.StartsWith("/ec"))
                reply = ElectronicCredential(request, dataDir);
            else if (path.StartsWith("/insu") && (string)request["code"] == "09010021")
            {
                File.AppendAllText(Path.Combine(dataDir, "insu.log"), request["params"].ToString(Newtonsoft.Json.Formatting.None) + "\n");
                reply = new JObject { ["errorCode"] = "0", ["errorMessage"] = "成功" };
            }
            else if (path.StartsWith("/his") || path.StartsWith("/insu"))
                reply = His(request, dataDir);
            else
            {
                Reply(context, 404, Encoding.UTF8.GetBytes("no service at " + path));
                return;
            }
            Reply(context, 200, Encoding.UTF8.GetBytes(reply.ToString()));
        }

        private static JObject ElectronicCredential(JObject request, string dataDir)
        {
            string personFile = Path.Combine(dataDir, "person.json");
            if (!File.Exists(personFile))
                return new JObject { ["code"] = "-1", ["message"] = "未读取到电子凭证" };
            JObject person = JObject.Parse(File.ReadAllText(personFile));
            switch ((string)request["transType"])
            {
                case "ec.query":
                    person["ecToken"] = Guid.NewGuid().ToString("N");
                    return new JObject { ["code"] = "0", ["message"] = "成功", ["data"] = person };
                case "cn.nhsa.ec.auth":
                    return new JObject { ["code"] = "0", ["message"] = "成功", ["data"] = new JObject { ["authNo"] = Guid.NewGuid().ToString("N") } };
                default:
                    return new JObject { ["code"] = "-1", ["message"] = "unknown transType " + request["transType"] };
            }
        }

        private static JObject His(JObject request, string dataDir)
        {
            if ((string)request["code"] != "01040307")
                return new JObject { ["errorCode"] = "0", ["errorMessage"] = "成功", ["result"] = request["params"] };
            string templateID = (string)request.SelectToken("params[0].templateID");
            if (string.IsNullOrEmpty(templateID))
                return new JObject { ["errorCode"] = "-1", ["errorMessage"] = "templateID 不能为空" };
            File.WriteAllText(Path.Combine(dataDir, "template_" + Path.GetFileName(templateID) + ".xml"), (string)request.SelectToken("params[0].contentXML"));
            return new JObject { ["errorCode"] = "0", ["errorMessage"] = "成功" };
        }

        private static void Reply(HttpListenerContext context, int status, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
