/*
 * Wraps the outbound calls of this client: JSON POSTs over HttpWebRequest to a hospital service,
 * an insurance service and a center service; downloads of center files into a Download folder
 * under Global.curEvt.path; and P/Invoke calls into a native interface library for init, business,
 * upload and download. Endpoints come from shared state rather than arguments. The constructor may
 * overwrite Global.inf URLs, the center overloads write the full address into Global.curEvt.URL
 * before the private invokeCenterService(string) reads it, and invokeHISService and
 * invokeInsuService set the serviceURL and authorization fields that invokeIrisService then uses.
 * The invoke and download methods turn failures into a JSON error object or a negative code plus
 * message, and log request and response in finally blocks.
 */
using MileRen.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ini;
using DordaVik.Variables;
using System;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DordaVik.Helper
{
    /// <summary>
    /// Its only instance state is serviceURL and authorization, and it also reads and writes the
    /// global Global.inf and Global.curEvt objects, so calls that overlap on one instance or across
    /// threads share these values.
    /// </summary>
    internal class InvokeHelper
    {
        /**
        * 函数名    : Init
        * 函数描述    : 初始化
        * 函数功能    : 摘要接口本地请求和中心请求初始化
        * @param infosyscode     信息系统代码
        * @param infosyssign 信息系统 Keyid
        * @param url       URL 和端口
        * @param pErrMsg  返回的错误信息，提前分配好内存
        * @return 0-成功 1-失败
        * int Init(char *infosyscode,
                   char *infosyssign,
                   char *url,
                   char *pErrMsg);
        */
        [DllImport("CHSInterface.dll", EntryPoint = "Init", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int Init(string fixmedins_code, string infosyscode, string infosyssign, string url, StringBuilder pErrMsg);

        /**
         * 函数名    : DownloadFile
         * 函数描述    : 文件下载
         * 函数功能    : （1）传入国家约定的 json 字符串，解密后返回前置下载业务，函数 BusinessHandle（）获取的解密 json 字符串；（2）读取字符串文件；（3）写文件；
         * @param infosyscode     信息系统代码
         * @param infosyssign 信息系统 Keyid
         * @param inputData     国家约定的 json 业务请求参数
         * @param outputData 返回下载的字符串文件
         * @param errmsg      返回的错误信息，提前分配好内存
         * @return 0-成功 1-失败
         * int DownloadFile(char *infosyscode,
                              char *infosyssign,
                              char *inputData,
                              char *outputData,
                              char *pErrMsg);
         */
        [DllImport("CHSInterface.dll", EntryPoint = "DownloadFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int DownloadFile(string fixmedins_code, string infosyscode, string infosyssign, string inputData, StringBuilder outputData, StringBuilder pErrMsg);

        /**
               * 函数名    : UploadFile
               * 函数描述    : 文件上传
               * 函数功能    : （1）传入国家约定的 json 字符串，解密后返回前置上传业务 json 字符串；（2）读取字符串文件；（3）写文件；
               * @param infosyscode     信息系统代码
               * @param infosyssign 信息系统 Keyid
               * @param filename     文件路径名称
               * @param inputData     国家约定的 json 业务请求参数
               * @param outputData 返回 json 字符串
               * @param errmsg      返回的错误信息，提前分配好内存
               * @return 0-成功 1-失败
               * int UploadFile(char *infosyscode,
                                  char *infosyssign,
                                  char *filename,
                                  char *inputData,
                                  char *outputData,
                                  char *pErrMsg);
               */
        [DllImport("CHSInterface.dll", EntryPoint = "UploadFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int UploadFile(string fixmedins_code, string infosyscode, string infosyssign, string fileName, string inputData, StringBuilder outputData, StringBuilder pErrMsg);

        /**
                * 函数名    : BusinessHandle
                * 函数描述    : 通用业务交易
                * 函数功能    : （1）业务数据（字符串）加密。输入参数为 json 字符串，输出参数为 json 字符串（2）反序列化（JSON转业务数据）；（3）通用业务数据和安徽省数据之间的转换；（4）通用业务数据加密（业务数据转JSON）；（4）通用业务交易http请求
                * @param infosyscode  信息系统代码
                * @param infosyssign      信息系统 Keyid
                * @param inputData     国家约定的 json 业务请求参数
                * @param outputData 返回 json 字符串
                * @param errmsg      返回的错误信息，提前分配好内存
                * @return 0-成功 1-失败
                * int BusinessHandle(char *infosyscode,
                                     char *infosyssign,
                                     char *inputData,
                                     char *outputData,
                                     char *errmsg);
                */
        [DllImport("CHSInterface.dll", EntryPoint = "BusinessHandle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int BusinessHandle(
                    string fixmedins_code,  //基本信息定点医药机构编号
                    string infosyscode,     //基本信息信息系统代码
                    string infosyssign,     //基本信息信息系统 Keyid
                    string inputData,       //国家约定的 json 业务请求参数
                    StringBuilder outputData,
                    StringBuilder errmsg
            );


        /*int BusinessHandleW(char const* infosyscode, 
                    char const* infosyssign,
                    char const* inputData,
                    char* outputData,
                    char *errmsg
            );*/
        [DllImport("CHSInterface.dll", EntryPoint = "BusinessHandleW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int BusinessHandleW(
                    StringBuilder fixmedins_code,  //基本信息定点医药机构编号
                    StringBuilder infosyscode,     //基本信息信息系统代码
                    StringBuilder infosyssign,     //基本信息信息系统 Keyid
                    StringBuilder inputData,       //国家约定的 json 业务请求参数
                    StringBuilder outputData,
                    StringBuilder errmsg
            );

        /// <summary>
        /// Written by invokeHISService and invokeInsuService just before they call
        /// invokeIrisService, which reads it as the POST target; calling invokeIrisService without
        /// one of them first uses whatever address the previous call left here.
        /// </summary>
        private string serviceURL;
        /// <summary>
        /// Sent unchanged as the Authorization header by invokeIrisService, and set together with
        /// serviceURL by the same two callers.
        /// </summary>
        private string authorization;
        /// <summary>
        /// Constructing a helper can change global configuration: the Global.inf upload, download
        /// and QR-query URLs may be replaced here, and later calls to invokeCenterService and
        /// DownloadCenterFile read those URLs.
        /// </summary>
        public InvokeHelper()
        {
            var ini = new IniFile(Global.curEvt.path + "\\CenterServiceURL.ini");
            // When Global.inf.interfaceDr is 12 or 16, the three URLs are overwritten with fixed
            // values on every construction. For any other value they keep whatever they held
            // before.
            if (Global.inf.interfaceDr == 12)
            {
                Global.inf.uploadURL = "http://203.0.113.1:80/fsi/api/fileupload/upload";
                Global.inf.downURL = "http://203.0.113.1:80/fsi/api/fileupload/download";
                Global.inf.ecURL = "http://203.0.113.2:8080/localcfc/api/hsecfc/localQrCodeQuery";
            }
            if (Global.inf.interfaceDr == 16)
            {
                Global.inf.uploadURL = "http://203.0.113.3:80/fsi/api/fileupload/upload";
                Global.inf.downURL = "http://203.0.113.3:80/fsi/api/fileupload/download";
                Global.inf.ecURL = "http://203.0.113.4:8080/localcfc/api/hsecfc/localQrCodeQuery";
            }
        }

        /// <summary>
        /// Posts data as a UTF-8 JSON body to this.serviceURL and returns the response parsed as a
        /// JObject. It never throws; any failure comes back as the JsonHelper exception object with
        /// code -1 and serviceDesc.
        /// </summary>
        public JObject invokeIrisService(string data, string serviceDesc)
        {
            string result = "";
            // This local has the same name as the field and is filled from it on the next step, so
            // the field's value at call time is the one used.
            string serviceURL = "";
            JObject retJObj = new JObject();
            try
            {
                // A null field makes WebRequest.Create throw, and that exception ends up in the
                // catch below as a -1 error object.
                serviceURL = this.serviceURL;
                // ServicePointManager settings are process-wide, so this callback and the protocol
                // choice below also apply to every later HttpWebRequest in the process. The
                // callback accepts a server certificate only when there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
                // Limits outgoing HTTPS connections to TLS 1.1 or 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                //1、初始化HTTP请求
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceURL);
                byte[] bytes = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(data);//body部分的数据的编码方式
                httpWebRequest.Method = "POST";//请求方式
                httpWebRequest.ContentLength = bytes.Length;//发送数据的长度
                httpWebRequest.ContentType = "application/json";//发送数据的类型
                httpWebRequest.Headers.Add("Authorization", authorization);
                // Allows at most one automatic redirect; a longer redirect chain makes GetResponse
                // throw, which the catch turns into an error object.
                httpWebRequest.MaximumAutomaticRedirections = 1;
                httpWebRequest.AllowAutoRedirect = true;
                Stream newStream = httpWebRequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);//写入body的请求数据
                newStream.Close();

                //2、获取并解析响应流
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // GetResponse throws a WebException for HTTP error statuses, so a non-success
                // response never reaches this line. It is reported through the catch instead.
                result = this.getResponseData(httpWebResponse);
                // A body that is not a JSON object makes JObject.Parse throw, which also yields
                // the -1 error object rather than raw text.
                retJObj = JObject.Parse(result);
                return retJObj;
            }
            catch (Exception ex)
            {
                retJObj = JsonHelper.setExceptionJson(-1, serviceDesc, ex.Message);
                result = JsonConvert.SerializeObject(retJObj);
                return retJObj;
            }

        }

        /// <summary>
        /// Points the shared fields at the hospital service from Global.hisConfig, then delegates
        /// to invokeIrisService.
        /// </summary>
        public JObject invokeHISService(string data, string serviceDesc)
        {
            JObject retJObj = new JObject();
            try
            {
                // Joins ip and url with a slash; for example, ip "h" and url "p" give "h/p". No
                // slash handling is done, so a trailing slash on ip produces a double slash.
                serviceURL = string.Format("{0}/{1}", Global.hisConfig.ip, Global.hisConfig.url);
                authorization = Global.hisConfig.authorization;
                // invokeIrisService catches its own failures, so the catch below only sees
                // exceptions from reading Global.hisConfig.
                retJObj = this.invokeIrisService(data, serviceDesc);
                return retJObj;
            }
            catch (Exception ex)
            {
                retJObj = JsonHelper.setExceptionJson(-1, serviceDesc, ex.Message);
                return retJObj;
            }
            finally
            {
                // Runs on success and failure alike, logging the target address with the
                // compressed request and response.
                Global.writeLog_Iris(serviceDesc + "(" + serviceURL + ")", JsonHelper.Compress(data), JsonHelper.Compress(retJObj));
            }
        }

        /// <summary>
        /// Same flow as invokeHISService but against Global.insuConfig. saveCenterLog also goes
        /// through here, so each center call overwrites serviceURL and authorization.
        /// </summary>
        public JObject invokeInsuService(string data, string serviceDesc)
        {
            string result = "";
            JObject retJObj = new JObject();
            try
            {
                serviceURL = string.Format("{0}/{1}", Global.insuConfig.ip, Global.insuConfig.url);
                authorization = Global.insuConfig.authorization;
                retJObj = this.invokeIrisService(data, serviceDesc);
                // The log in the finally block uses this serialized text rather than a compressed
                // copy of the response.
                result = JsonConvert.SerializeObject(retJObj);
                return retJObj;
            }
            catch (Exception ex)
            {
                retJObj = JsonHelper.setExceptionJson(-1, serviceDesc, ex.Message);
                result = JsonConvert.SerializeObject(retJObj);
                return retJObj;
            }
            finally
            {
                Global.writeLog_Iris(serviceDesc + "(" + serviceURL + ")", JsonHelper.Compress(data), result);
            }
        }

        /// <summary>
        /// Posts raw JSON text to Global.curEvt.URL, which the public overloads set to base URL
        /// plus trade number before calling. It returns the parsed response, or its "body" member
        /// when present.
        /// </summary>
        private JObject invokeCenterService(string data)
        {
            string result = "";
            JObject retJObj = new JObject();

            try
            {
                //初始化HTTP请求
                Global.writeLog(string.Format("调用中心{0}接口入参:{1}", Global.curEvt.URL, data));
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Global.curEvt.URL);

                httpWebRequest.Method = "POST";

                httpWebRequest.ContentType = "application/json";

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
                httpWebRequest.ContentLength = bytes.Length;

                Stream newStream = httpWebRequest.GetRequestStream();

                newStream.Write(bytes, 0, bytes.Length);

                newStream.Close();

                //获取并解析响应 

                HttpWebResponse httpWebResponse = null;
                // A failure while waiting for the response, including an HTTP error status, is
                // reported with code -99. The outer catch and its infcode/err_msg shape are not
                // used for it.
                try
                {
                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                }
                catch (Exception ex)
                {
                    return JsonHelper.setExceptionJson(-99, "centerServeiceInvok中获得响应流异常", ex.Message);
                }


                result = this.getResponseData(httpWebResponse);

                retJObj = JObject.Parse(result);

                // Responses wrapped as {"body": {...}} are unwrapped, so callers get the inner
                // object. A body that is not a JSON object makes the cast throw, which the catch
                // below handles.
                if (retJObj.ContainsKey("body"))
                {
                    retJObj = (JObject)(retJObj.GetValue("body"));
                }

                return retJObj;
            }
            catch (Exception ex)
            {
                result = "调用中心服务异常" + ex.Message;
                retJObj.Add("infcode", -1);
                retJObj.Add("err_msg", "invokeCenterService(1):" + ex.Message);
                return retJObj;
            }

        }

        /// <summary>
        /// Reads the whole response body as text and closes both the reader and the response. A
        /// null response gives an empty string, which JObject.Parse in the callers then rejects.
        /// </summary>
        private string getResponseData(HttpWebResponse response)
        {
            string result = "";
            if (response != null)
            {
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                result = reader.ReadToEnd();
                reader.Close();
                response.Close();
            }
            return result;
        }

        //通过DLL技术下载中心文件
        private int invokeDownloadFileByDLL(string fixmedins_code, string infosyscode, string infosyssign, string inputData, ref string outputData, ref string pErrMsg)
        {
            // Calls the native DownloadFile with fixed-size output buffers and copies the results
            // into the ref strings. Both ref strings are cleared first, so a caller never sees
            // values left over from an earlier call.
            pErrMsg = "";
            outputData = "";
            try
            {
                // The native side writes into these preallocated buffers: up to 4096 characters of
                // error text and 40960 characters of file content.
                StringBuilder strErr = new StringBuilder(4096);
                StringBuilder strOut = new StringBuilder(40960);
                // Per the native convention noted here, any code of 0 or more counts as success
                // and is passed through unchanged. Only negative codes become -1 with the error
                // text.
                int retcode = DownloadFile(fixmedins_code, infosyscode, infosyssign, inputData, strOut, strErr);  //函数返回值小于0，为调用失败。返回值大于等于0为调用成功
                if (retcode < 0)
                {
                    pErrMsg = strErr.ToString();
                    return -1;
                }
                else
                {
                    outputData = strOut.ToString();
                    return retcode;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.DownloadFile 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                // On failure outputData is still empty, so the log shows only the request.
                Global.writeLog("invokeInitByDLL.DownloadFile 医保动态库文件下载函数", inputData, outputData);
            }
        }

        /// <summary>
        /// Chooses the endpoint from the trade number, posts the object's JSON text, and records
        /// the exchange both in the local log and through saveCenterLog.
        /// </summary>
        public JObject invokeCenterService(string funNO, JObject data)
        {
            JObject retJObj = new JObject();
            string invokeResultZip = "";
            try
            {
                // In debug mode a dialog can supply the response instead of the network.
                // Confirming it returns the parsed text directly, while closing it another way
                // continues to the real call. The finally block still runs on the early return and
                // logs the still-empty retJObj.
                if (Global.curEvt.enabledDebug)
                {
                    var frmInput = new MileRen.Forms.CenterResult();
                    frmInput.setTradeNo(funNO);
                    if (frmInput.ShowDialog() == DialogResult.OK)
                    {
                        invokeResultZip = frmInput.returnData;
                        return JObject.Parse(invokeResultZip);
                    }
                }

                string URL = Global.inf.centerURL;
                // For example, trade "9101" posts to Global.inf.uploadURL + "9101", "9102" to
                // Global.inf.downURL + "9102", and any other number to Global.inf.centerURL plus
                // that number.
                switch (funNO)
                {
                    case "9101":
                        URL = Global.inf.uploadURL;
                        break;
                    case "9102":
                        URL = Global.inf.downURL;
                        break;
                    default:
                        URL = Global.inf.centerURL;
                        break;
                }
                // The private overload reads the address only from Global.curEvt.URL, so this
                // assignment must come before the call.
                Global.curEvt.URL = URL + funNO;
                retJObj = this.invokeCenterService(data.ToString());

                invokeResultZip = JsonHelper.Compress(retJObj);
                return retJObj;
            }
            catch (Exception ex)
            {
                // Keys are added only when absent, so an infcode or err_msg already present from
                // the server response is kept.
                if (retJObj["infcode"] == null)
                {
                    retJObj.Add("infcode", -1);
                }
                if (retJObj["err_msg"] == null)
                {
                    retJObj.Add("err_msg", "invokeCenterService(2):" + ex.Message);
                }
                invokeResultZip = JsonHelper.Compress(retJObj);
                return retJObj;
            }
            finally
            {
                // Both logs run even on the debug return. saveCenterLog gets the same compressed
                // request and response twice, as its encrypted and plain pairs.
                Global.writeLog(funNO + "(" + Global.curEvt.URL + ")", JsonHelper.Compress(data), retJObj.ToString());
                this.saveCenterLog(JsonHelper.Compress(data), retJObj.ToString(), JsonHelper.Compress(data), retJObj.ToString());      //日志保存到新表
            }
        }

        /// <summary>
        /// Same flow as the JObject overload, but it sends the given text unchanged and always
        /// targets Global.inf.centerURL, with no upload or download special case.
        /// </summary>
        public JObject invokeCenterService(string funNO, string data)
        {

            JObject retJObj = new JObject();
            try
            {
                if (Global.curEvt.enabledDebug)
                {
                    var frmInput = new MileRen.Forms.CenterResult();
                    frmInput.setTradeNo(funNO);
                    if (frmInput.ShowDialog() == DialogResult.OK)
                    {
                        string invokeResult = frmInput.returnData;
                        return JObject.Parse(invokeResult);
                    }
                }
                // Unlike the JObject overload, trades 9101 and 9102 are not redirected here.
                Global.curEvt.URL = Global.inf.centerURL + funNO;
                retJObj = this.invokeCenterService(data);

                return retJObj;
            }
            catch (Exception ex)
            {
                if (retJObj["infcode"] == null)
                {
                    retJObj.Add("infcode", -1);
                }
                if (retJObj["err_msg"] == null)
                {
                    retJObj.Add("err_msg", "invokeCenterService(3):" + ex.Message);
                }
                return retJObj;
            }
            finally
            {
                Global.writeLog(funNO + "(" + Global.curEvt.URL + ")", JsonHelper.Compress(data), retJObj.ToString());
                this.saveCenterLog(JsonHelper.Compress(data), retJObj.ToString(), JsonHelper.Compress(data), retJObj.ToString());          //日志保存到新表
            }
        }

        /// <summary>
        /// Center call without the debug dialog: it always posts to Global.inf.centerURL plus
        /// funNO, and logs locally and through saveCenterLog like the other overloads.
        /// </summary>
        public JObject invokeMPService(string funNO, string data)
        {
            JObject retJObj = new JObject();
            string invokeResultZip = "";
            try
            {
                Global.curEvt.URL = Global.inf.centerURL + funNO;
                retJObj = this.invokeCenterService(data);
                invokeResultZip = JsonHelper.Compress(retJObj);
                return retJObj;
            }
            catch (Exception ex)
            {
                if (retJObj["infcode"] == null)
                {
                    retJObj.Add("infcode", -1);
                }
                if (retJObj["err_msg"] == null)
                {
                    retJObj.Add("err_msg", "invokeCenterService(3):" + ex.Message);
                }
                invokeResultZip = JsonHelper.Compress(retJObj);
                return retJObj;
            }
            finally
            {
                Global.writeLog(funNO + "(" + Global.curEvt.URL + ")", JsonHelper.Compress(data), retJObj.ToString());
                this.saveCenterLog(JsonHelper.Compress(data), retJObj.ToString(), JsonHelper.Compress(data), retJObj.ToString());          //日志保存到新表
            }
        }

        private void invokeSetDirByOCX(ref string pErrMsg)
        {
            try
            {
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.SetDir 异常:" + ex.Message;
                MessageBox.Show(pErrMsg);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Posts the request to Global.inf.downURL and streams the response body into
        /// Download\&lt;filename&gt; under Global.curEvt.path. It returns errorCode 0 with filePath
        /// on success, or -100 with the exception message and an empty filePath.
        /// </summary>
        public JObject DownloadCenterFile(string data)
        {
            string pErrMsg = string.Empty;
            int iRet = 0;
            string strValue = "";
            FileStream fs = null;
            Stream responseStream = null;
            try
            {
                JObject inputJSON = JObject.Parse(data);
                var inParamPlain = Utils.removeWrapper(inputJSON);
                // The file name must sit at input.fsDownloadIn.filename. If it is missing, the
                // lookup throws and the result is the -100 error object.
                string fileName = (string)inputJSON["input"]["fsDownloadIn"]["filename"];

                string savePath = Global.curEvt.path + "\\Download\\" + fileName;
                // Rejects names that would place the file outside the Download folder before any
                // directory is created or file deleted.
                checkDownloadPath(savePath);
                if (!System.IO.Directory.Exists(Global.curEvt.path + "\\" + "Download"))
                {
                    DirectoryInfo dir = System.IO.Directory.CreateDirectory(Global.curEvt.path + "\\" + "Download");
                }

                // Deleting first means the Append mode below starts from an empty file instead of
                // adding to an earlier download.
                if (System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);
                }

                fs = new FileStream(savePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // Written to the global so the finally log names the address used.
                Global.curEvt.URL = Global.inf.downURL;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Global.curEvt.URL);

                request.Method = "POST";

                request.ContentType = "application/json";


                // The whole parsed input, wrapper included, is sent as the body.
                string jsonParam = JsonHelper.toJsonString(inputJSON);

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonParam);

                request.ContentLength = bytes.Length;


                Stream writer;
                // A failure to open the request stream is rethrown as a WebException with the
                // connection-failure message. The outer catch returns that message with errorCode
                // -100.
                try
                {

                    writer = request.GetRequestStream();
                }
                catch (Exception)
                {
                    writer = null;
                    iRet = -100;
                    pErrMsg = "连接服务器失败!";
                    throw new WebException(pErrMsg);
                }

                writer.Write(bytes, 0, bytes.Length);

                writer.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();


                //创建本地文件写入流
                responseStream = response.GetResponseStream();//从服务器接收信息到本地保存

                // Copies the body in 1 KB chunks until Read returns 0. The content is not
                // inspected, so whatever the server sends is saved as the file.
                byte[] buffer = new byte[1024];

                int size = 0;

                int result = responseStream.Read(buffer, 0, buffer.Length);

                while (result > 0)
                {
                    size += result;
                    //数据写入本地保存的文件
                    fs.Write(buffer, 0, result);

                    result = responseStream.Read(buffer, 0, buffer.Length);

                }
                fs.Close();
                responseStream.Close();


                // iRet is still 0 here because only the failure paths change it.
                dynamic retJson = new JObject();
                retJson.errorCode = iRet;
                retJson.errorMessage = pErrMsg;
                retJson.filePath = savePath;
                strValue = retJson.ToString();
                return retJson;
            }
            catch (Exception ex)
            {
                iRet = -100;
                pErrMsg = ex.Message;
                dynamic retJson = new JObject();
                retJson.errorCode = iRet;
                retJson.errorMessage = pErrMsg;
                retJson.filePath = "";
                strValue = retJson.ToString();
                return retJson;
            }
            finally
            {
                // Null-conditional closes cover failures before the streams were opened; closing
                // again after a normal close is harmless for these stream types.
                fs?.Close();
                responseStream?.Close();
                Global.writeLog("DownloadCenterFile(" + Global.curEvt.URL + ")", data, strValue);
            }
        }

        //通过DLL技术进行初始化
        private int invokeInitByOCX(string fixmedins_code, string infosyscode, string infosyssign, string url, ref string pErrMsg)
        {
            var retJObj = new JObject();
            try
            {
                if (retJObj["infcode"].ToString() != "0")
                {
                    pErrMsg = retJObj["err_msg"].ToString();
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.Init 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                Global.writeLog("invokeInitByDLL.Init医保动态库初始化(" + url + ")", "", pErrMsg);
            }
        }

        //通过OCX技术进行业务交互
        private int invokeBusinessByOCX(string fixmedins_code, string infosyscode, string infosyssign, string inputData, ref string outputData, ref string pErrMsg)
        {
            pErrMsg = "";
            outputData = "";
            var retJObj = new JObject();

            try
            {
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.SetDir 异常:" + ex.Message;
                MessageBox.Show(pErrMsg);
            }
            finally
            {
            }

            try
            {
                inputData = inputData.Replace("\n", "").Replace("\t", "").Replace("\r", "");

                if (retJObj["infcode"].ToString() != "0")
                {
                    pErrMsg = retJObj["err_msg"].ToString();
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.BusinessHandle 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                Global.writeLog("invokeInitByDLL.BusinessHandle医保动态库通用业务函数", inputData, outputData);
            }
        }

        //通过DLL技术下载中心文件
        public JObject DownloadCenterFileByDll(string data)
        {
            // Downloads through the native DownloadFile instead of HTTP and writes the returned
            // text into Download\<filename>, with the same result shape and path checks as
            // DownloadCenterFile.
            string pErrMsg = string.Empty;
            int iRet = 0;
            string retVal = "";
            try
            {
                JObject inputJSON = JObject.Parse(data);
                string fileName = (string)inputJSON["input"]["fsDownloadIn"]["filename"];

                string savePath = Global.curEvt.path + "\\Download\\" + fileName;
                checkDownloadPath(savePath);
                if (!System.IO.Directory.Exists(Global.curEvt.path + "\\" + "Download"))
                {
                    DirectoryInfo dir = System.IO.Directory.CreateDirectory(Global.curEvt.path + "\\" + "Download");
                }

                if (System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);
                }

                FileStream fs = new FileStream(savePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // The native call receives no URL; this value is set so the finally log names it.
                Global.curEvt.URL = Global.inf.centerURL;

                // The original request text is passed as-is, together with hospitalNO, CreditID
                // and BusinessID from Global.inf.
                int result = this.invokeDownloadFileByDLL(Global.inf.hospitalNO, Global.inf.CreditID, Global.inf.BusinessID, data.ToString(), ref retVal, ref pErrMsg);
                // The text is written with the system default ANSI encoding, matching the Ansi
                // marshalling of the native call. The file is written before the result is
                // checked, so a failed call leaves an empty file behind.
                byte[] fileData = Encoding.Default.GetBytes(retVal);
                fs.Write(fileData, 0, fileData.Length);
                fs.Close();
                // Only exactly 0 counts as success here. A positive code, which
                // invokeDownloadFileByDLL passes through as success, is reported as -100 with an
                // empty message.
                if (result == 0)
                {
                    dynamic retJson = new JObject();
                    retJson.errorCode = iRet;
                    retJson.errorMessage = pErrMsg;
                    retJson.filePath = savePath;
                    retVal = retJson.ToString();
                    return retJson;
                }
                else
                {
                    iRet = -100;
                    dynamic retJson = new JObject();
                    retJson.errorCode = iRet;
                    retJson.errorMessage = pErrMsg;
                    retJson.filePath = "";
                    retVal = retJson.ToString();
                    return retJson;
                }


            }
            catch (Exception ex)
            {
                iRet = -100;
                pErrMsg = ex.Message;
                dynamic retJson = new JObject();
                retJson.errorCode = iRet;
                retJson.errorMessage = pErrMsg;
                retJson.filePath = "";
                retVal = retJson.ToString();
                return retJson;
            }
            finally
            {
                Global.writeLog("DownloadCenterFile(" + Global.curEvt.URL + ")", data, retVal);
            }
        }

        //下载文件须位于下载目录内
        private static void checkDownloadPath(string savePath)
        {
            // Both paths are normalized with GetFullPath, so ".." segments are resolved before
            // comparing. The base keeps its trailing separator, so a sibling folder such as
            // "Download2" does not match the prefix.
            string baseDir = Path.GetFullPath(Global.curEvt.path + "\\Download\\");
            string fullPath = Path.GetFullPath(savePath);
            // For example, filename "..\x.txt" resolves outside the base and throws, and an empty
            // filename resolves to the base itself, whose length is not greater, so it also
            // throws. Case is ignored, as in Windows paths.
            if (fullPath.Length <= baseDir.Length || !fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("文件名无效:" + savePath);
            }
        }

        //中心保存日志
        private void saveCenterLog(string inParam, string outParam, string inParamPlain, string outParamPlain)
        {
            // Builds a log record with one params entry holding the request, the response and the
            // current hospital, interface, user and patient ids, and posts it under code 09010021
            // via invokeInsuService. Failures are only written to the Iris log, never thrown,
            // which matters because the center overloads call this from their finally blocks.
            dynamic mylogs = new JObject();
            string retStr = "";
            try
            {
                // Each argument must be JSON object text; anything else throws here and is logged
                // as a -100 error.
                var inParamJObj = new JObject(JObject.Parse(inParam));
                // The request without its wrapper becomes inParam, while inParamPlain keeps the
                // full text.
                var inParamPlainJObj = Utils.removeWrapper(inParamJObj);
                var outParamJObj = new JObject(JObject.Parse(outParam));

                var inParamPlainJObj2 = new JObject(JObject.Parse(inParamPlain));
                var outParamPlainJObj2 = new JObject(JObject.Parse(outParamPlain));


                JArray _params = new JArray();
                JObject nparams = new JObject();
                nparams.Add("inParam", JObject.FromObject(inParamPlainJObj));  //中心接口加密前或相应接口数据,需要输入
                nparams.Add("outParam", JObject.FromObject(outParamJObj));     //中心接口加密后或相应接口数据,需要输入
                nparams.Add("inParamPlain", JObject.FromObject(inParamPlainJObj2));    //参数明文,需要输入
                nparams.Add("outParamPlain", JObject.FromObject(outParamPlainJObj2));  //返回参数明文,需要输入
                // These read the Global user and patient objects, so a missing current user or
                // patient also ends in the catch.
                nparams.Add("HospitalDr", Global.inf.hospitalDr);        //医院院区表ID,需要输入
                nparams.Add("InterfaceDr", Global.inf.interfaceDr);      //数据接口表ID,需要输入
                nparams.Add("updateUserID", Global.user.ID);              //操作人ID,需要输入
                nparams.Add("psn_no", Global.pat.psn_no);                  //人员编号,需要输入
                _params.Add(nparams);

                mylogs.code = "09010021";    //需要输入
                mylogs.Add("params", _params);
                // The call changes the shared serviceURL and authorization fields to the insurance
                // service values.
                retStr = this.invokeInsuService(mylogs.ToString(), "保存日志到数据库").ToString();
            }
            catch (Exception ex)
            {
                retStr = JsonHelper.setExceptionJson(-100, "保存日志异常", ex.Message).ToString();
                Global.writeLog_Iris("保存日志异常:" + retStr);
            }
        }

        //通过DLL技术进行初始化
        public int InvokeInitByDLL(ref string pErrMsg)
        {
            // Initializes the native library with the hospital number, system code, key id and
            // center URL from Global.inf. It returns 0 on success, or -1 with the library's error
            // text or the exception message in pErrMsg.
            int returnValue = -1;
            var retJObj = new JObject();
            try
            {
                // Error buffer of 40960 characters, sized for the longest message the native call
                // may write.
                StringBuilder strErr = new StringBuilder(40960);
                returnValue = Init(Global.inf.hospitalNO, Global.inf.CreditID, Global.inf.BusinessID, Global.inf.centerURL, strErr);
                // Any nonzero native result, positive or negative, counts as failure.
                if (returnValue != 0)
                {
                    pErrMsg = strErr.ToString();
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.Init 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                // Logs the raw native return code followed by any error text; after an exception
                // it is still the initial -1.
                Global.writeLog("InvokeInitByDLL(" + Global.inf.centerURL + ")", Global.inf.CreditID, returnValue.ToString() + pErrMsg);
            }
        }

        //通过DLL技术进行业务交互
        private int invokeBusinessByDLL(string inputData, ref string outputData, ref string pErrMsg)
        {
            // Sends one business request through the native Ansi BusinessHandle using the
            // Global.inf credentials. It returns 0 or -1, and copies output text in both cases so
            // a caller can read partial results.
            pErrMsg = "";
            outputData = "";
            var retJObj = new JObject();
            try
            {
                // Newlines, tabs and carriage returns are removed everywhere, including inside
                // JSON string values, before the text reaches the native side. The finally log
                // then shows the stripped text.
                inputData = inputData.Replace("\n", "").Replace("\t", "").Replace("\r", "");


                StringBuilder strErr = new StringBuilder(4096);
                // Output is capped at 40960 characters and errors at 4096 by these preallocated
                // buffers.
                StringBuilder strOut = new StringBuilder(4096 * 10);

                int returnValue = BusinessHandle(Global.inf.hospitalNO, Global.inf.CreditID, Global.inf.BusinessID, inputData, strOut, strErr);
                // Nonzero means failure, but outputData is still filled because the library may
                // put a response there alongside the error.
                if (returnValue != 0)
                {
                    outputData = strOut.ToString();
                    pErrMsg = strErr.ToString();
                    return -1;
                }
                else
                {
                    outputData = strOut.ToString();
                    return 0;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.BusinessHandle 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                Global.writeLog("CreditID11", Global.inf.CreditID, "");
                Global.writeLog("invokeInitByDLL.BusinessHandle医保动态库通用业务函数", inputData, outputData);
            }
        }

        /// <summary>
        /// Unicode counterpart of invokeBusinessByDLL, calling BusinessHandleW with every argument
        /// as a StringBuilder. Unlike the Ansi version it does not strip line breaks or tabs from
        /// the input.
        /// </summary>
        private int invokeBusinessWByDLL(string inputData, ref string outputData, ref string pErrMsg)
        {
            pErrMsg = "";
            outputData = "";
            var retJObj = new JObject();
            try
            {
                StringBuilder strErr = new StringBuilder(4096);
                StringBuilder strOut = new StringBuilder(4096 * 10);
                // The inputs are StringBuilders because the native signature takes them that way;
                // their initial capacity is just the length of each value.
                StringBuilder bbi_iFixmedins_code = new StringBuilder(Global.inf.hospitalNO);
                StringBuilder bbi_iInfo_sys_code = new StringBuilder(Global.inf.CreditID);
                StringBuilder bbi_iInfo_sys_sign = new StringBuilder(Global.inf.BusinessID);
                StringBuilder ret_i_inputData = new StringBuilder(inputData);
                int returnValue = BusinessHandleW(bbi_iFixmedins_code, bbi_iInfo_sys_code, bbi_iInfo_sys_sign, ret_i_inputData, strOut, strErr);
                if (returnValue != 0)
                {
                    outputData = strOut.ToString();
                    pErrMsg = strErr.ToString();
                    return -1;
                }
                else
                {
                    outputData = strOut.ToString();
                    return 0;
                }
            }
            catch (Exception ex)
            {
                pErrMsg = "invokeInitByDLL.BusinessHandle 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                Global.writeLog("CreditID12", Global.inf.CreditID, "");
                Global.writeLog("invokeInitByDLL.BusinessHandleW医保动态库通用业务函数", inputData, outputData);
            }
        }

        /// <summary>
        /// Uploads through the native UploadFile. The file to send comes from Global.inf.fileName
        /// rather than a parameter, so it must be set before calling.
        /// </summary>
        private int invokeUploadFileByDLL(string inputData, ref string outputData, ref string pErrMsg)
        {
            pErrMsg = "";
            outputData = "";
            var retJObj = new JObject();
            try
            {
                // Strips the same control characters as invokeBusinessByDLL before the native
                // call.
                inputData = inputData.Replace("\n", "").Replace("\t", "").Replace("\r", "");
                StringBuilder strErr = new StringBuilder(4096);
                StringBuilder strOut = new StringBuilder(4096 * 10);
                int returnValue = UploadFile(Global.inf.hospitalNO, Global.inf.CreditID, Global.inf.BusinessID, Global.inf.fileName, inputData, strOut, strErr);
                // As in the business call, output text is returned even when the native code
                // reports failure.
                if (returnValue != 0)
                {
                    outputData = strOut.ToString();
                    pErrMsg = strErr.ToString();
                    return -1;
                }
                else
                {
                    outputData = strOut.ToString();
                    return 0;
                }

            }
            catch (Exception ex)
            {
                pErrMsg = "invokeUploadFileByDLL.UploadFile 异常:" + ex.Message;
                return -1;
            }
            finally
            {
                Global.writeLog("invokeUploadFileByDLL.UploadFile医保动态库上传业务函数", inputData, outputData);
            }
        }
    }
}
