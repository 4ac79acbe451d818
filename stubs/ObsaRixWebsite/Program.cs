// Stand-in for the local web site that ObsaRix starts (Website\ObsaRixWebsite.exe). It listens on
// Kestrel:Endpoints:Http:Url of the appsettings.json beside it (the port WebsiteProcessManager
// rewrites), hands out desktop login tickets to the admin of the ObsaRix.db beside it, answers the
// pages the program opens with plain pages and serves wwwroot. Start:
//   dotnet run --project stubs/ObsaRixWebsite
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
// 只输出警告及以上的日志，控制台保持安静
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
string dbPath = Path.Combine(AppContext.BaseDirectory, "ObsaRix.db");

app.UseStaticFiles();

app.MapPost("/Api/DesktopLogin/Ticket", (HttpRequest request) =>
{
    string auth = request.Headers.Authorization.ToString();
    string token = auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";
    if (token == "" || !File.Exists(dbPath))
    {
        return Results.Unauthorized();
    }
    using var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbPath, Mode = SqliteOpenMode.ReadOnly }.ToString());
    conn.Open();
    using var cmd = conn.CreateCommand();
    cmd.CommandText = "SELECT COUNT(*) FROM UserInfo WHERE ui_permission_id = 1 AND ui_token = $token";
    cmd.Parameters.AddWithValue("$token", token);
    if (Convert.ToInt64(cmd.ExecuteScalar()) == 0)
    {
        return Results.Unauthorized();
    }
    return Results.Json(new { ticket = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)) });
});

foreach (var (path, title) in new[] { ("/DesktopLogin", "桌面登录"), ("/Tracker", "追踪记录"), ("/UserManage", "用户管理"), ("/guide_page.html", "使用指南") })
{
    app.MapGet(path, () => Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1><p>ObsaRix 本地网站替身</p></body></html>", "text/html; charset=utf-8"));
}
app.MapGet("/", () => Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>ObsaRix</title></head><body><h1>ObsaRix</h1></body></html>", "text/html; charset=utf-8"));

app.Run();
