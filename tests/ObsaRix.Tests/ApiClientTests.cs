using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ObsaRix.Service;
using ObsaRix.Utils;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using Xunit;

namespace ObsaRix.Tests;

/// <summary>
/// ApiConfig.HostUrl reads OBSARIX_API_HOST once, so the stand-in's address is chosen before any test runs.
/// </summary>
internal static class ApiHostSetup
{
    [ModuleInitializer]
    internal static void PickApiHost()
    {
        if (Environment.GetEnvironmentVariable("OBSARIX_API_HOST") == null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("OBSARIX_API_HOST", $"http://127.0.0.1:{port}");
        }
    }
}

/// <summary>
/// Starts the ServiceApi stand-in (stubs/ServiceApi) on OBSARIX_API_HOST, newest version 3.10, and keeps its console lines.
/// </summary>
public sealed class ServiceApiFixture : IDisposable
{
    public const string NewestVersion = "3.10";
    private readonly Process mProcess;
    private readonly ConcurrentQueue<string> mLines = new();

    public ServiceApiFixture()
    {
        string host = Environment.GetEnvironmentVariable("OBSARIX_API_HOST")!;
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test's bin folder until it reaches the folder holding ObsaRix.sln, the
        // root that the stubs path below is built from.
        while (!File.Exists(Path.Combine(root.FullName, "ObsaRix.sln")))
        {
            root = root.Parent!;
        }
        string dll = Directory.GetFiles(Path.Combine(root.FullName, "stubs", "ServiceApi", "bin"), "ServiceApi.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var arg in new[] { dll, "--urls", host, "--version", NewestVersion })
        {
            startInfo.ArgumentList.Add(arg);
        }
        mProcess = Process.Start(startInfo)!;
        // Standard output and standard error go into one queue, so WaitForLine sees lines from
        // either stream.
        mProcess.OutputDataReceived += (_, e) => { if (e.Data != null) mLines.Enqueue(e.Data); };
        mProcess.ErrorDataReceived += (_, e) => { if (e.Data != null) mLines.Enqueue(e.Data); };
        mProcess.BeginOutputReadLine();
        mProcess.BeginErrorReadLine();
        var uri = new Uri(host);
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // Retries a TCP connect every 200 ms; the exception filter stops catching once 30 seconds
        // pass or the process has exited, so the SocketException then escapes and the fixture
        // fails instead of waiting forever.
        while (true)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(uri.Host, uri.Port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !mProcess.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    /// <summary>
    /// Waits for a console line of the stand-in that matches the pattern and returns the match.
    /// </summary>
    public Match WaitForLine(string pattern)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < deadline)
        {
            // Every pass scans the whole queue, so a line printed before the call also matches,
            // and the earliest matching line wins; enumerating a ConcurrentQueue works on a
            // snapshot, so lines added meanwhile are seen on the next pass.
            foreach (var line in mLines)
            {
                var match = Regex.Match(line, pattern);
                if (match.Success)
                {
                    return match;
                }
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException("ServiceApi printed no line matching " + pattern + ":\n" + string.Join("\n", mLines));
    }

    public void Dispose()
    {
        // Kill then a wait of at most 5 seconds for the process to exit before its handle is
        // released.
        mProcess.Kill();
        mProcess.WaitForExit(5000);
        mProcess.Dispose();
    }
}

/// <summary>
/// Test classes that talk to the ServiceApi stand-in join this collection and share one running stand-in.
/// </summary>
[CollectionDefinition(Name)]
public class ServiceApiCollection : ICollectionFixture<ServiceApiFixture>
{
    public const string Name = "ServiceApi";
}

/// <summary>
/// Joining the collection gives this class the one shared fixture instance, and xUnit runs the
/// collection's classes one after another rather than in parallel.
/// </summary>
[Collection(ServiceApiCollection.Name)]
public class ApiClientTests
{
    private readonly ServiceApiFixture mService;
    private readonly ApiHelper mApiHelper = new();

    public ApiClientTests(ServiceApiFixture service)
    {
        mService = service;
    }

    /// <summary>
    /// Reads a response the way MainWindow's heartbeat (MainWindow.Lifecycle.cs) does: a JSON string holding JsonDetailResponse JSON.
    /// </summary>
    private static JsonDetailResponse<T> Read<T>(string responseJson)
    {
        var jsonString = JsonConvert.DeserializeObject<string>(responseJson)!;
        return JsonConvert.DeserializeObject<JsonDetailResponse<T>>(jsonString)!;
    }

    private static string HeartbeatJson(string token)
    {
        return JsonConvert.SerializeObject(new RegComputerRequest { Act = "GetMacAddrInfo", Token = token, wpf_version = "3.09", mac_addr = "00-11-22-33-44-55" });
    }

    [Fact]
    public async Task RegComputer_after_sms_login_returns_the_membership_times_and_server_time()
    {
        const string phone = "13800000001";
        await mApiHelper.PostStringAsync("SendSmsCode", JsonConvert.SerializeObject(new { phone }));
        string code = mService.WaitForLine(phone + @": (\d{6})").Groups[1].Value;
        var login = Read<Dictionary<string, string>>(await mApiHelper.PostStringAsync("Login", JsonConvert.SerializeObject(new { phone, code })));
        Assert.Equal(ApiStatusCode.Status_Success, login.Status);

        var heartbeat = Read<RegComputerModel>(await mApiHelper.PostStringAsync("RegComputer", HeartbeatJson(login.obj!["token"])));

        Assert.Equal(ApiStatusCode.Status_Success, heartbeat.Status);
        // SysDate must use the same "yyyyMMddHHmmssfff" pattern that Reply writes.
        Assert.True(DateTime.TryParseExact(heartbeat.SysDate, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
        Assert.True(DateTime.TryParse(heartbeat.obj!.rc_end_time, out _));
    }

    [Fact]
    public async Task CheckForUpdate_with_the_newest_version_needs_no_update()
    {
        // 3.10 equals the fixture's newest version, so no update is needed and the reported
        // version is still returned.
        var (needsUpdate, _, info) = await new AutoUpdater().CheckForUpdate(3.10);

        Assert.False(needsUpdate);
        Assert.Equal(ServiceApiFixture.NewestVersion, info!.Version);
    }

    [Fact]
    public async Task CheckForUpdate_with_an_older_version_returns_the_newer_one()
    {
        var (needsUpdate, _, info) = await new AutoUpdater().CheckForUpdate(3.09);

        Assert.True(needsUpdate);
        Assert.Equal(ServiceApiFixture.NewestVersion, info!.Version);
    }

    [Fact]
    public async Task SubmitWinformReportAsync_reaches_the_service()
    {
        string title = "打开更新程序失败 " + Guid.NewGuid().ToString("N");

        await ApiUtil.SubmitWinformReportAsync(title, "System.Exception: test");

        mService.WaitForLine(Regex.Escape("Report: " + title));
    }
}
