namespace InstallVs
{
    /// <summary>
    /// Carries the values for one start-menu shortcut. IconLocation is stored but CreateStartMenu
    /// never reads it; the icon is always taken from AppInstaller.
    /// </summary>
    internal class StartMenu
    {
        // 构造函数
        public StartMenu(string appInstaller, string appName, string description)
        {
            this.appInstaller = appInstaller;
            this.appName = appName;
            this.description = description;
        }

        // 属性
        public string AppInstaller { get => appInstaller; set => appInstaller = value; }
        public string AppName { get => appName; set => appName = value; }
        public string Description { get => description; set => description = value; }
        public string IconLocation { get => iconLocation; set => iconLocation = value; }
        /// <summary>
        /// Passed straight to the shortcut's working directory, so a null here leaves the shortcut
        /// without one.
        /// </summary>
        public string WorkingDirectory { get => workingDirectory; set => workingDirectory = value; }

        // 字段
        private string appInstaller;
        private string appName;
        private string description;
        private string iconLocation;
        private string workingDirectory;
    }
}
