// Stand-in for the COM interop assembly of the "Windows Script Host Object Model" (wshom.ocx,
// namespace IWshRuntimeLibrary: WshShell, IWshShortcut), which `dotnet build` cannot generate
// (no COMReference support). It hands every call on to Windows' own "WScript.Shell" object,
// found by its ProgID and called late bound through dynamic; it works only on Windows.
using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// 快捷方式（只含程序调用的成员）
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    /// <summary>
    /// WScript.Shell 对象
    /// </summary>
    public class WshShell
    {
        private readonly dynamic mShell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;

        /// <summary>
        /// 创建（或打开）快捷方式，Save 后写入磁盘
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(mShell.CreateShortcut(pathLink));
        }
    }

    /// <summary>
    /// 转交给 COM 快捷方式对象
    /// </summary>
    internal class WshShortcut : IWshShortcut
    {
        private readonly dynamic mShortcut;

        public WshShortcut(dynamic shortcut)
        {
            mShortcut = shortcut;
        }

        public string TargetPath { get => mShortcut.TargetPath; set => mShortcut.TargetPath = value; }
        public string WorkingDirectory { get => mShortcut.WorkingDirectory; set => mShortcut.WorkingDirectory = value; }
        public string IconLocation { get => mShortcut.IconLocation; set => mShortcut.IconLocation = value; }

        public void Save()
        {
            mShortcut.Save();
        }
    }
}
