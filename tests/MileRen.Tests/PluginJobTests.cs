/*
 * Drives ReadYBCard and RestClient end to end against the HTTP server that the shared StandIns
 * fixture starts on port 18600 with a copied data folder. The tests check the JSON replies, the
 * address recorded in Global.curEvt.URL, and the files and logs left behind. Several tests repoint
 * Global settings such as centerURL or hisConfig.ip at a closed port. All the tests belong to one
 * xUnit collection, so they run one at a time over the same fixture.
 */
using System.IO;
using System.Net;
using System.Windows.Forms;
using DordaVik.Variables;
using HttpServices;
using MileRen;
using MileRen.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("stand-ins")]
public class PluginJobTests
{
    /// <summary>
    /// The server echoes the input data back under output, so psn_no P001 comes back as the proof
    /// that the request arrived intact.
    /// </summary>
    private const string Input = "{\"infno\":\"1101\",\"input\":{\"data\":{\"psn_no\":\"P001\"}}}";
    private const string HisInput = "{\"code\":\"01010101\",\"params\":[{\"id\":\"7\"}]}";
    private readonly StandIns standIns;

    public PluginJobTests(StandIns standIns) { this.standIns = standIns; }

    /// <summary>
    /// Builds a 9102 download request with the file name nested at input.fsDownloadIn.filename.
    /// </summary>
    private static string Download(string fileName) =>
        new JObject { ["infno"] = "9102", ["input"] = new JObject { ["fsDownloadIn"] = new JObject { ["filename"] = fileName } } }.ToString();

    [Fact]
    public void CenterCallsEchoByRouteAndSaveTheCenterLogThroughTheMiddleware()
    {
        var card = new ReadYBCard();
        JObject ret = JObject.Parse(card.CenterService("1101", Input));
        Assert.Equal(0, (int)ret["infcode"]);
        Assert.Equal("P001", (string)ret["output"]["data"]["psn_no"]);
        Assert.Equal(Global.inf.centerURL + "1101", Global.curEvt.URL);

        // Transaction 9101 is routed to uploadURL rather than centerURL. MPService sends 2201 to
        // centerURL, the same as 1101.
        Assert.Equal(0, (int)JObject.Parse(card.CenterService("9101", Input))["infcode"]);
        Assert.Equal(Global.inf.uploadURL + "9101", Global.curEvt.URL);
        Assert.Equal("P001", (string)JObject.Parse(card.MPService("2201", Input))["output"]["data"]["psn_no"]);
        Assert.Equal(Global.inf.centerURL + "2201", Global.curEvt.URL);

        // insu.log sits in the server's data folder, so its contents show that the call also saved
        // a center log through the middleware, with the plain input and InterfaceDr 1.
        string log = File.ReadAllText(Path.Combine(standIns.DataDir, "insu.log"));
        Assert.Contains("\"inParamPlain\":{\"infno\":\"1101\"", log);
        Assert.Contains("\"InterfaceDr\":1", log);
    }

    [Fact]
    public void CenterThatIsDownGivesAnErrorJson()
    {
        var card = new ReadYBCard();
        // Nothing listens on port 1, so the call fails and CenterService turns the failure into
        // infcode -1 with an err_msg beginning "invokeCenterService(1):".
        Global.inf.centerURL = "http://127.0.0.1:1/center/";
        JObject ret = JObject.Parse(card.CenterService("1101", Input));
        Assert.Equal(-1, (int)ret["infcode"]);
        Assert.StartsWith("invokeCenterService(1):", (string)ret["err_msg"]);
    }

    [Fact]
    public void DebugModeTakesTheReplyByHandAndCancelCallsTheCenter()
    {
        var card = new ReadYBCard();
        // With debug on, CenterService shows a CenterResult dialog. Drive's timer ticks while that
        // dialog is open, so the test can fill it in and click a button; disposing the timer stops
        // it before the next call.
        Global.curEvt.enabledDebug = true;
        using (StandIns.Drive(form =>
        {
            if (!(form is CenterResult)) return;
            // OK returns the typed text as the reply without calling the center.
            form.Controls.Find("txtResult", true)[0].Text = "{\"infcode\":0,\"output\":\"by hand\"}";
            StandIns.Click(form, "btnOK");
        }))
            Assert.Equal("by hand", (string)JObject.Parse(card.CenterService("1101", Input))["output"]);
        // Cancel goes on to the real center call, so the echoed psn_no comes back.
        using (StandIns.Drive(form => { if (form is CenterResult) StandIns.Click(form, "btnCancel"); }))
            Assert.Equal("P001", (string)JObject.Parse(card.CenterService("1101", Input))["output"]["data"]["psn_no"]);
    }

    [Fact]
    public void HisAndMiddlewareCallsAnswerAndAServerThatIsDownGivesAnErrorJson()
    {
        var card = new ReadYBCard();
        Assert.Equal("7", (string)JObject.Parse(card.HISService(HisInput, "查询"))["result"][0]["id"]);
        // After the HIS call, the process-wide SecurityProtocol must have neither the Ssl3 nor the
        // Tls bit set.
        Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls));
        Assert.Equal("7", (string)JObject.Parse(card.InsuService(HisInput, "中间件"))["result"][0]["id"]);
        // With the HIS address on a closed port, HISService answers with errorCode -1 and an
        // errorMessage that begins with the name passed as its second argument.
        Global.hisConfig.ip = "http://127.0.0.1:1";
        JObject down = JObject.Parse(card.HISService(HisInput, "查询"));
        Assert.Equal(-1, (int)down["errorCode"]);
        Assert.StartsWith("查询", (string)down["errorMessage"]);
    }

    [Fact]
    public void DownloadCenterFileSavesTheBytesAndRefusesNamesThatLeaveTheDownloadFolder()
    {
        var card = new ReadYBCard();
        JObject ret = JObject.Parse(card.DownloadCenterFile(Download("sample.txt")));
        Assert.Equal(0, (int)ret["errorCode"]);
        Assert.EndsWith("\\Download\\sample.txt", (string)ret["filePath"]);
        Assert.Equal(File.ReadAllBytes(Path.Combine(standIns.DataDir, "sample.txt")), File.ReadAllBytes((string)ret["filePath"]));
        // A name the server has no file for gives -100. So does a name that climbs out of Download
        // with ..\, and that second request must not leave escaped.txt in BinDir.
        Assert.Equal(-100, (int)JObject.Parse(card.DownloadCenterFile(Download("missing.txt")))["errorCode"]);
        Assert.Equal(-100, (int)JObject.Parse(card.DownloadCenterFile(Download("..\\escaped.txt")))["errorCode"]);
        Assert.False(File.Exists(Path.Combine(StandIns.BinDir, "escaped.txt")));
    }

    [Fact]
    public void DllInitNeedsAUrlAndDllDownloadSavesTheFile()
    {
        var card = new ReadYBCard();
        Assert.Equal(0, (int)JObject.Parse(card.Init())["errorCode"]);
        JObject ret = JObject.Parse(card.DownloadCenterFileByDll(Download("sample.txt")));
        Assert.Equal(0, (int)ret["errorCode"]);
        Assert.Equal(File.ReadAllText(Path.Combine(standIns.DataDir, "sample.txt")), File.ReadAllText((string)ret["filePath"]));

        // Init succeeds while centerURL is set; emptying it makes Init return -1 with a non-empty
        // message.
        Global.inf.centerURL = "";
        JObject failed = JObject.Parse(card.Init());
        Assert.Equal(-1, (int)failed["errorCode"]);
        Assert.NotEqual("", (string)failed["errorMessage"]);
    }

    [Fact]
    public void ECQueryFillsThePatientAndAFailingReplyLeavesItAsItWas()
    {
        var card = new ReadYBCard();
        Global.user = new Global.User { ID = "1", name = "操作员", officeID = "2", officeName = "门诊" };
        Global.businessType = "01101";
        // With code 0, ECQuery fills Global.pat from the server's person reply, and the electronic
        // token also becomes mdtrtcertNO. Code 2 fetches a different token.
        Assert.NotEqual("", card.ECQuery("0"));
        Assert.Equal("张三", Global.pat.name);
        Assert.Equal("110101199001011234", Global.pat.certNO);
        Assert.Equal(Global.pat.ecToken, Global.pat.mdtrtcertNO);
        string token = Global.pat.ecToken;
        Assert.NotEqual("", card.ECQuery("2"));
        Assert.NotEqual(token, Global.pat.ecToken);

        token = Global.pat.ecToken;
        string person = Path.Combine(standIns.DataDir, "person.json");
        // Moving person.json aside makes the server reply fail. Both codes then return an empty
        // string and keep the stored token, and the finally block puts the file back for later
        // tests.
        File.Move(person, person + ".away");
        try
        {
            Assert.Equal("", card.ECQuery("0"));
            Assert.Equal("", card.ECQuery("2"));
            Assert.Equal(token, Global.pat.ecToken);
        }
        finally
        {
            File.Move(person + ".away", person);
        }
    }

    [Fact]
    public void RestClientPostsWithArgumentsOrTheIniBesideTheHostAndGets()
    {
        var rest = new RestClient();
        // This passes the address, path and auth header explicitly; Get's reply carries errorCode
        // as the string "0".
        Assert.Equal("7", (string)JObject.Parse(rest.HISHTTPServices(HisInput, "http://127.0.0.1:18600", "his", "Basic x"))["result"][0]["id"]);
        Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls));
        Assert.Equal("0", (string)JObject.Parse(rest.Get("http://127.0.0.1:18600", "his"))["errorCode"]);

        // The parameterless overloads read INSUConfigure.ini from the startup folder. A copy from
        // BinDir is placed only when none exists and is deleted only if this test placed it, so an
        // existing file is left as it was.
        string ini = Application.StartupPath + "//INSUConfigure.ini";
        bool placed = !File.Exists(ini);
        if (placed) File.Copy(Path.Combine(StandIns.BinDir, "INSUConfigure.ini"), ini);
        try
        {
            Assert.Equal("7", (string)JObject.Parse(rest.HISHTTPServices(HisInput))["result"][0]["id"]);
            Assert.Equal("7", (string)JObject.Parse(rest.InsuPTHTTPServices("查询", HisInput))["result"][0]["id"]);
        }
        finally
        {
            if (placed) File.Delete(ini);
        }
    }
}
