/*
 * Reads a patient's medical-insurance electronic credential by calling the native NationEcTrans
 * routine, either directly or after a face-authentication step, and copies the identity it returns
 * into the shared global patient record. ECQuery builds an ECTokenData request from the global
 * hospital and user settings. callECQuery wraps that request in an ECTokenInput envelope,
 * serializes it to JSON and sends it to the configured ecURL. It then hands back the response
 * text, or an empty string when the response code is not "0". faceAuth reuses the same call path
 * with a different transaction type.
 */
using Newtonsoft.Json.Linq;
using DordaVik.Helper;
using System;
using System.Runtime.InteropServices;
using System.Text;
using Variables = DordaVik.Variables;

namespace MileRen.Common
{
    /// <summary>
    /// 读取电子凭证token
    /// </summary>
    class ECTokenReader
    {
        //加载电子凭证接口驱动
        [DllImport("NationECCode.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr NationEcTrans(StringBuilder strUrl, StringBuilder InData, StringBuilder OutData);
        /// <summary>
        /// 扫码获取mdtrtID
        /// </summary>
        /// <returns></returns>
        public static string ECQuery(string EcCertDecodeType)
        {
            // The business number is the current time as yyyyMMddHHmmss, then the hospital number,
            // then the first five digits of a random non-negative integer. The same value is later
            // sent as outBizNo.
            Random ran = new Random();
            int num = ran.Next();
            string bizNo = DateTime.Now.ToString("yyyyMMddHHmmss") + DordaVik.Variables.Global.inf.hospitalNO + num.ToString().Substring(0, 5);
            ECTokenData tokendata = new ECTokenData();
            // Organisation and operator fields are copied from the global session, so the session
            // must already hold the hospital info and the logged-in user.
            tokendata.orgId = Variables.Global.inf.hospitalNO;
            tokendata.operatorId = Variables.Global.user.ID;
            tokendata.operatorName = Variables.Global.user.name;
            tokendata.officeId = Variables.Global.user.officeID;
            tokendata.officeName = Variables.Global.user.officeName;
            tokendata.businessType = Variables.Global.businessType;
            tokendata.outBizNo = bizNo;
            tokendata.extData = "";

            // Only "0", "1" and "2" add branch-specific fields. Any other value still sends
            // ec.query with just the common fields.
            if (EcCertDecodeType == "0")  //扫电子凭证获取PID
            {
                // The device type is filled from the business type, not from a separate device
                // setting.
                tokendata.deviceType = Variables.Global.businessType;
            }
            else if (EcCertDecodeType == "1")    //扫电子凭证获取信息
            {
                tokendata.outBizNo = bizNo;
            }
            else if (EcCertDecodeType == "2")   //人脸认定获取信息
            { 
                string outParam = "";
                // Face authentication runs as its own native transaction before ec.query. Its
                // whole response text becomes authNo.
                faceAuth(out outParam, bizNo);
                if (!string.IsNullOrEmpty(outParam))
                {
                    tokendata.authNo = outParam;
                }
                else
                {
                    // A failed or empty face authentication stops here, so ec.query is never sent
                    // and the caller gets an empty string.
                    return "";
                }
            }
            string outData = "";
            // outData comes back empty when the native call reported a non-zero code, which skips
            // the global update below.
            callECQuery(tokendata, "ec.query", out outData);
            if (!string.IsNullOrEmpty(outData))
            {
                // Each field is read by dotted path under "data" and written into the global
                // patient, overwriting whatever the previous patient left there.
                Variables.Global.pat.ecToken = JsonHelper.getDestValue(JObject.Parse(outData), "data.ecToken");
                Variables.Global.pat.name = JsonHelper.getDestValue(JObject.Parse(outData), "data.userName");
                Variables.Global.pat.IDType = JsonHelper.getDestValue(JObject.Parse(outData), "data.idType");
                Variables.Global.pat.IDNO = JsonHelper.getDestValue(JObject.Parse(outData), "data.idNo");
                Variables.Global.pat.insuplc_admdvs = JsonHelper.getDestValue(JObject.Parse(outData), "data.insuOrg");
                // The token doubles as the medical certificate number, and the ID type and number
                // double as the certificate type and number.
                Variables.Global.pat.mdtrtcertNO = Variables.Global.pat.ecToken;
                Variables.Global.pat.certType = Variables.Global.pat.IDType;
                Variables.Global.pat.certNO = Variables.Global.pat.IDNO;

            }
            return outData;
        }
        //人脸认定
        public static void faceAuth(out string outParam, string bizNo)
        {
            // Only outBizNo and extData are set, so orgId and the operator fields go out unset in
            // both the data unit and the envelope.
            ECTokenData tokendata = new ECTokenData();

            tokendata.outBizNo = bizNo;
            tokendata.extData = "";
            callECQuery(tokendata, "cn.nhsa.ec.auth", out outParam);
        }

        //调用驱动交易方法
        private static void callECQuery(ECTokenData tokenData, string transType, out string sOutPar)
        {
            // The envelope carries the organisation id twice: at top level and inside data.
            ECTokenInput input = new ECTokenInput();
            input.data = tokenData;
            input.orgId = tokenData.orgId;
            input.transType = transType;
            input.extra = "";
            StringBuilder strUrl = new StringBuilder(Variables.Global.inf.ecURL);
            StringBuilder inData = new StringBuilder(JsonHelper.toJsonString(input));
            // The native routine writes its reply into this buffer, created with an initial
            // capacity of 2048 characters.
            StringBuilder outData = new StringBuilder(2048);
            IntPtr retStr = NationEcTrans(strUrl, inData, outData);

            string outDataString = outData.ToString();
            // The returned pointer is read as an ANSI string, but the result is taken from the
            // output buffer.
            string retStrString = Marshal.PtrToStringAnsi(retStr);
            sOutPar = outDataString;
            // Success is a top-level "code" equal to "0". Any other code is logged with the full
            // response, and the caller receives an empty string.
            string infocode = JsonHelper.getDestValue(JObject.Parse(outDataString), "code");
            if (infocode != "0")
            {
                Variables.Global.writeLog("调用认证接口" + transType + "失败：" + outDataString);
                sOutPar = "";
            }

        }
    }
    /// <summary>
    /// Request envelope serialized to JSON for NationEcTrans: organisation id, transaction type,
    /// the ECTokenData payload and an extra field that callECQuery sets to empty.
    /// </summary>
    class ECTokenInput
    {
        /// <summary>
        /// 机构编号
        /// </summary>
        public string orgId { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string transType { get; set; }


        /// <summary>
        /// 数据单元
        /// </summary>
        public ECTokenData data { get; set; }
        /// <summary>
        /// 扩展字段
        /// </summary>
        public string extra { get; set; }
    }


}
