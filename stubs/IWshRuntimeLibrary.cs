// 替身：Windows Script Host 的 COM 库（IWshRuntimeLibrary），此机器上没有。
// 快捷方式保存为文本文件，每行一个字段：目标、工作目录、描述、图标。
using System.IO;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// 快捷方式
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    /// <summary>
    /// Shell对象，创建快捷方式
    /// </summary>
    public class WshShell
    {
        /// <summary>
        /// Any path is accepted here, while the Windows Script Host's CreateShortcut rejects a path
        /// that does not end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut { FullName = pathLink };
        }
    }

    /// <summary>
    /// 保存为文本的快捷方式
    /// </summary>
    class WshShortcut : IWshShortcut
    {
        public string FullName { get; set; }
        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            // 路径是Windows路径，换成"/"并建好目录
            string path = FullName.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { TargetPath, WorkingDirectory, Description, IconLocation });
        }
    }
}
