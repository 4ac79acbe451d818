/*
 * Reads machine details for display or reports: OS, memory and CPU through single-property WMI
 * queries in QueryWmi, and the MAC address from the first network interface that is up and not
 * loopback.
 */
using System.Management;
using System.Net.NetworkInformation;

namespace ObsaRix.Utils
{
    /// <summary>
    /// 读取本机系统信息（WMI / 网卡）
    /// </summary>
    public static class SystemInfoUtil
    {
        /// <summary>操作系统名称与版本</summary>
        public static string GetOsInfo() => QueryWmi("Win32_OperatingSystem", "Caption") + " " + Environment.OSVersion.Version;

        /// <summary>物理内存（GB）</summary>
        public static string GetMemoryInfo()
        {
            var bytes = Convert.ToDouble(QueryWmi("Win32_ComputerSystem", "TotalPhysicalMemory"));
            // Bytes are divided by 1024 three times and rounded to one decimal, so 17179869184
            // bytes gives "16GB".
            return Math.Round(bytes / 1024 / 1024 / 1024, 1) + "GB";
        }

        /// <summary>CPU 名称</summary>
        public static string GetCpuInfo() => QueryWmi("Win32_Processor", "Name").Trim();

        /// <summary>第一块已启用的非回环网卡的 MAC 地址；没有时返回空字符串</summary>
        public static string GetMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // Each address byte becomes two uppercase hex digits joined by dashes, for example
            // bytes 0x0A and 0xFF give "0A-FF".
            return nic == null ? "" : string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        private static string QueryWmi(string wmiClass, string property)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
            // Returns the first instance's value; no instances, or a null property value, gives an
            // empty string.
            foreach (ManagementObject item in searcher.Get())
            {
                return item[property]?.ToString() ?? "";
            }
            return "";
        }
    }
}
