// Stand-in for the vendor's service that ObsaRix talks to (ApiConfig.HostUrl, the voice address of
// AutomationCommentSpeech). All state is kept in memory. Start:
//   dotnet run --project stubs/ServiceApi -- --urls "http://127.0.0.1:5180;https://127.0.0.1:5181"
// --version is the newest version CheckUpdate reports (default 3.09, the program's own; 3.10 only to try an update). The https address (ASP.NET Core development
// certificate) is needed only for the voice download; the voice is read aloud by Windows' own speech
// synthesizer (System.Speech), so it works on Windows only.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

string newestVersion = app.Configuration["version"] ?? "3.09";
var smsCodes = new ConcurrentDictionary<string, string>();
var tokens = new ConcurrentDictionary<string, string>();
var paidOrders = new ConcurrentDictionary<string, bool>();
var voices = new ConcurrentDictionary<string, byte[]>();

app.MapPost("/Api/IndexApi/getVoiceSources", async (HttpRequest request, IServer server) =>
{
    string token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
    if (!tokens.ContainsKey(token))
    {
        return Results.Json(new { status_code = "401", message = "token 无效" }, statusCode: 401);
    }
    string? https = server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault(a => a.StartsWith("https://"));
    if (https == null)
    {
        return Results.Json(new { status_code = "500", message = "未配置 https 地址" }, statusCode: 500);
    }
    byte[] wav;
    try
    {
        wav = Speak(Str(await ReadBody(request), "text"));
    }
    catch (PlatformNotSupportedException)
    {
        return Results.Json(new { status_code = "500", message = "语音合成只能在 Windows 上运行" }, statusCode: 500);
    }
    string file = Guid.NewGuid().ToString("N") + ".wav";
    voices[file] = wav;
    return Results.Json(new
    {
        status_code = "200",
        data = new { source_url = https + "/voice/" + file, complementary_size = wav.Length.ToString(), complementary_sha256 = Convert.ToHexString(SHA256.HashData(wav)) }
    });
});
app.MapGet("/voice/{file}", (string file) => voices.TryGetValue(file, out var wav) ? Results.Bytes(wav, "audio/wav") : Results.NotFound());

app.MapPost("/Api/{action}", async (string action, HttpRequest request) =>
{
    var body = await ReadBody(request);
    string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    switch (action)
    {
        case "SendSmsCode":
            string phone = Str(body, "phone");
            if (phone.Length != 11 || !phone.All(char.IsDigit))
            {
                return Reply("500", "手机号格式不正确", null);
            }
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            smsCodes[phone] = code;
            // The code is printed instead of sent; ApiClientTests reads it back from this exact
            // "SMS code for <phone>: <code>" line.
            Console.WriteLine($"SMS code for {phone}: {code}");
            return Reply("200", "验证码已发送", null);
        case "Login":
            if (!smsCodes.TryGetValue(Str(body, "phone"), out var sent) || sent != Str(body, "code"))
            {
                return Reply("500", "验证码错误", null);
            }
            smsCodes.TryRemove(Str(body, "phone"), out _);
            string newToken = Guid.NewGuid().ToString("N");
            tokens[newToken] = now;
            // 未购买会员：开始时间与结束时间相同
            return Reply("200", "登录成功", new JsonObject { ["token"] = newToken, ["phone"] = Str(body, "phone"), ["stime"] = now, ["etime"] = now });
        case "RegComputer":
            if (!tokens.TryGetValue(Str(body, "Token"), out var loginTime))
            {
                return Reply("401", "登录已失效", null);
            }
            return Reply("200", "成功", new JsonObject { ["rc_start_time"] = loginTime, ["rc_end_time"] = loginTime });
        case "CheckUpdate":
            return Reply("200", "成功", new JsonObject { ["Version"] = newestVersion, ["ReleaseNotes"] = "版本 " + newestVersion });
        case "SubmitWinformReport":
            Console.WriteLine($"Report: {Str(body, "title")}");
            return Reply("200", "已提交", null);
        case "FilmInfo":
        case "CloudOcr":
            return Reply("404", "未找到", null);
        case "SupportContact":
        case "BuyWPFVip":
        case "TransactionDetailManage":
            if (!tokens.ContainsKey(Str(body, "Token")))
            {
                return Reply("401", "登录已失效", null);
            }
            if (action == "SupportContact")
            {
                return Reply("200", "成功", new JsonObject { ["contact"] = "客服（本机替身服务）" });
            }
            if (action == "BuyWPFVip")
            {
                string orderNo = DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandomNumberGenerator.GetInt32(1000, 10000);
                paidOrders[orderNo] = false;
                int months = int.TryParse(Str(body, "months"), out var m) ? m : 1;
                return Reply("200", "订单已创建", new JsonObject { ["order_no"] = orderNo, ["amount"] = (months * 30).ToString(), ["pay_url"] = $"{request.Scheme}://{request.Host}/pay/{orderNo}" });
            }
            string no = Str(body, "order_no");
            if (!paidOrders.TryGetValue(no, out var paid))
            {
                return Reply("404", "订单不存在", null);
            }
            return Reply("200", paid ? "已支付" : "未支付", new JsonObject { ["order_no"] = no, ["paid"] = paid });
        default:
            return Reply("404", "未知接口", null);
    }
});
app.MapGet("/pay/{orderNo}", (string orderNo) => Results.Text("替身服务不收款，订单保持未支付：" + orderNo, "text/plain; charset=utf-8"));

app.Run();

/// <summary>
/// 响应体：JsonDetailResponse 的 JSON 再编码成 JSON 字符串
/// </summary>
static IResult Reply(string status, string msg, JsonNode? obj)
{
    var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    var inner = new JsonObject { ["Status"] = status, ["Msg"] = msg, ["SysDate"] = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture), ["obj"] = obj };
    return Results.Text(JsonSerializer.Serialize(inner.ToJsonString(options), options), "application/json");
}

static async Task<JsonObject> ReadBody(HttpRequest request)
{
    try
    {
        return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
    }
    catch (JsonException)
    {
        return new JsonObject();
    }
}

static string Str(JsonObject body, string name) => body[name]?.ToString() ?? "";

/// <summary>
/// 用 Windows 自带的语音合成把文本读成 WAV（其他系统抛 PlatformNotSupportedException）
/// </summary>
static byte[] Speak(string text)
{
    using var synthesizer = new System.Speech.Synthesis.SpeechSynthesizer();
    using var ms = new MemoryStream();
    synthesizer.SetOutputToWaveStream(ms);
    synthesizer.Speak(text);
    synthesizer.SetOutputToNull();
    return ms.ToArray();
}
