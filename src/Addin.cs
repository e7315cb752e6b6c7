namespace InstallVs
{
    /// <summary>
    /// Excel插件注册信息，写入Excel的Addins注册表项
    /// </summary>
    public class Addin
    {
        public string Description { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// 加载方式，int写入为REG_DWORD，3为启动时加载
        /// </summary>
        public int LoadBehavior { get; set; }

        /// <summary>
        /// vsto清单地址
        /// </summary>
        public string Manifest { get; set; }
    }
}
