/*
 * Keeps one lazily created instance that reads config.json from the program directory on first
 * access. Settings is then changed in memory and written back only when Save is called.
 */
using Newtonsoft.Json;

namespace ObsaRix.Utils
{
    /// <summary>
    /// 本机用户设置（程序目录下的 config.json）
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor once, even if several
        /// threads reach Instance at the same time.
        /// </summary>
        private static readonly Lazy<ConfigManager> mInstance = new Lazy<ConfigManager>(() => new ConfigManager());
        private readonly string mConfigPath = Path.Combine(AppContext.BaseDirectory, "config.json");

        /// <summary>
        /// 单例
        /// </summary>
        public static ConfigManager Instance => mInstance.Value;

        /// <summary>
        /// 当前设置
        /// </summary>
        public ConfigSettings Settings { get; }

        private ConfigManager()
        {
            // A missing file or a file containing JSON null gives default settings; malformed JSON
            // throws from the first Instance access.
            Settings = File.Exists(mConfigPath)
                ? JsonConvert.DeserializeObject<ConfigSettings>(File.ReadAllText(mConfigPath)) ?? new ConfigSettings()
                : new ConfigSettings();
        }

        /// <summary>
        /// 保存设置到文件
        /// </summary>
        public void Save()
        {
            // Rewrites the whole file with indented JSON of the current settings.
            File.WriteAllText(mConfigPath, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }

    /// <summary>
    /// 设置项
    /// </summary>
    public class ConfigSettings
    {
        /// <summary>
        /// 是否创建桌面快捷方式：空=未询问，"1"=创建，"0"=不创建
        /// </summary>
        public string CreateDeskIcon { get; set; } = "";
    }
}
