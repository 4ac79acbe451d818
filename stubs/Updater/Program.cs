// Stand-in for Update\Updater.exe. ObsaRix (MainWindow.CheckUpdate) starts it with
//   "<program folder>" "<program folder>\ObsaRix.exe" "<current version>"
// and exits. It installs no files: it waits for the program to exit, records the version of
// Update\PendingUpdateNotice.json as the Version setting of the program's config file (standing for the
// installed new version), and starts the program again. Start:
//   dotnet run --project stubs/Updater -- "<folder>" "<folder>/ObsaRix.exe" 3.09
using System.Diagnostics;
using System.Text.Json;
using System.Xml.Linq;

if (args.Length < 2)
{
    Console.WriteLine("用法: Updater \"<程序目录>\" \"<程序路径>\" [当前版本]");
    return 1;
}
string folder = args[0];
string appPath = args[1];
Console.WriteLine($"等待程序退出: {appPath}（版本 {(args.Length > 2 ? args[2] : "")}）");
var deadline = DateTime.Now.AddSeconds(60);
while (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPath)).Length > 0 && DateTime.Now < deadline)
{
    Thread.Sleep(500);
}
string noticePath = Path.Combine(folder, "Update", "PendingUpdateNotice.json");
string configPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(appPath) + ".dll.config");
if (File.Exists(noticePath) && File.Exists(configPath))
{
    string version = JsonDocument.Parse(File.ReadAllText(noticePath)).RootElement.GetProperty("Version").GetString() ?? "";
    var config = XDocument.Load(configPath);
    config.Root!.Element("appSettings")!.Elements("add").First(a => (string?)a.Attribute("key") == "Version").SetAttributeValue("value", version);
    config.Save(configPath);
    Console.WriteLine($"程序版本记为 {version}");
}
Console.WriteLine("替身更新程序不安装任何文件，重新启动程序");
Process.Start(new ProcessStartInfo(appPath) { WorkingDirectory = folder, UseShellExecute = true });
return 0;
