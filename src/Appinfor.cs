/*
 * Install details for one add-in: the nested Addin fills the Excel Addins key, and the Display*,
 * Publisher, UninstallString and InstallLocation values fill the uninstall key.
 */
namespace InstallVs
{
    /// <summary>
    /// 插件安装信息，写入卸载注册表项
    /// </summary>
    public class Appinfor
    {
        /// <summary>
        /// Excel插件注册信息
        /// </summary>
        public Addin Addin { get; set; }

        public string DisplayVersion { get; set; }

        public string DisplayName { get; set; }

        public string DisplayIcon { get; set; }

        public string Publisher { get; set; }

        public string UninstallString { get; set; }

        public string InstallLocation { get; set; }
    }
}
