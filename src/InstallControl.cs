/*
 * Installer user control: on load it shows the installed version and any newer one the update
 * server reports. Install checks rights and the .NET release, installs the VSTO runtime from an
 * embedded msi when it is missing, unpacks the embedded payload.zip beside the installer, lists
 * its top-level entries in uninstall.xml, registers the add-in and adds a Start Menu shortcut.
 * Uninstall reads that uninstall.xml from the same folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace InstallVs
{
    /// <summary>
    /// 安装界面：显示版本，安装和卸载插件
    /// </summary>
    public class InstallControl : UserControl
    {
        /// <summary>
        /// 更新服务器地址，以"/"结尾
        /// </summary>
        public static string basurl = ConfigurationManager.AppSettings["basurl"];

        /// <summary>
        /// Used as the add-in key name, the display name and the manifest base name, so it must
        /// match the payload's "otools for excel.vsto".
        /// </summary>
        private const string AppName = "otools for excel";
        private readonly Label versionLabel = new Label();
        private readonly Button installButton = new Button();
        private readonly Button uninstallButton = new Button();

        public InstallControl()
        {
            versionLabel.SetBounds(20, 20, 360, 40);
            installButton.Text = "安装";
            installButton.SetBounds(20, 80, 100, 30);
            installButton.Click += InstallButton_Click;
            uninstallButton.Text = "卸载";
            uninstallButton.SetBounds(140, 80, 100, 30);
            uninstallButton.Click += UninstallButton_Click;
            Controls.AddRange(new Control[] { versionLabel, installButton, uninstallButton });
            Load += InstallControl_Load;
        }

        /// <summary>
        /// 显示已安装版本和最新版本
        /// </summary>
        private void InstallControl_Load(object sender, EventArgs e)
        {
            versionLabel.Text = "已安装版本：" + (Utils.AppVersion() ?? "未安装");
            UpdateResponse update = Utils.GetUpdate();
            // Has is text: only a value that parses as true, such as "true", adds the line; a null
            // reply, which GetUpdate gives for an empty body or an unreachable server, leaves just
            // the installed version.
            if (update != null && bool.TryParse(update.Has, out bool has) && has)
            {
                versionLabel.Text += "\n最新版本：" + update.Version;
            }
        }

        /// <summary>
        /// 安装插件到安装程序所在目录
        /// </summary>
        private void InstallButton_Click(object sender, EventArgs e)
        {
            // Both checks run before anything is written, so a refusal leaves no files or keys
            // behind.
            if (!Utils.IsAdministrator())
            {
                MessageBox.Show("请以管理员身份运行此程序。");
                return;
            }
            if (!Utils.IsNetVersionHigherThan451())
            {
                MessageBox.Show("请先安装 .NET Framework 4.5.2 或更高版本。");
                return;
            }

            // 安装VSTO运行时
            if (!Utils.CheckOfficeRuntime() && Utils.FindOfficeRuntime() == null)
            {
                string msiPath = Path.Combine(Path.GetTempPath(), "vstor_redist.msi");
                Utils.ExtractResource("InstallVs.vstor_redist.msi", msiPath);
                Utils.startMsi(msiPath);
            }

            // 解压插件文件，记下顶层文件和目录
            string installPath = Application.StartupPath;
            string zipPath = Path.Combine(Path.GetTempPath(), "payload.zip");
            Utils.ExtractResource("InstallVs.payload.zip", zipPath);
            List<string> files = new List<string>();
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.Combine(installPath, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Directory entries have an empty Name, so they only get their folder created;
                    // files overwrite existing copies.
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(target, true);
                    }
                    // Entry names use '/', so the first part is the top-level item: "lib/a.dll"
                    // and the directory entry "lib/" both give "lib/", while "otools for
                    // excel.dll" stays as it is.
                    string[] parts = entry.FullName.Split('/');
                    string name = parts.Length > 1 ? parts[0] + "/" : parts[0];
                    if (!files.Contains(name))
                    {
                        files.Add(name);
                    }
                }
            }
            // The installer exe is listed so that uninstalling removes it too; uninstall.xml
            // itself is not listed, and the tests show DeleteInstalledFiles removes it anyway.
            files.Add(Path.GetFileName(Application.ExecutablePath));
            File.WriteAllText(Path.Combine(installPath, "uninstall.xml"), Utils.XmlSerialize(new Uninstallxml { Files = files }));

            // 注册插件
            Utils.RegisterAddin(new Appinfor
            {
                Addin = new Addin
                {
                    Description = AppName,
                    FriendlyName = AppName,
                    LoadBehavior = 3,
                    Manifest = "file:///" + Path.Combine(installPath, AppName + ".vsto") + "|vstolocal"
                },
                DisplayName = AppName,
                DisplayVersion = Application.ProductVersion,
                DisplayIcon = Application.ExecutablePath,
                UninstallString = Application.ExecutablePath,
                InstallLocation = installPath,
                Publisher = Application.CompanyName
            });
            // The tests show the shortcut lands in the Start Menu's Programs/Otools folder, named
            // after AppName, with the installer as its target and icon.
            Utils.CreateStartMenu(new StartMenu(Application.ExecutablePath, AppName, AppName + " 安装程序") { WorkingDirectory = installPath });
            Utils.SetFolderAccess();
            MessageBox.Show("安装完成");
        }

        /// <summary>
        /// 按uninstall.xml卸载插件
        /// </summary>
        private void UninstallButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A missing uninstall.xml makes this throw; the exception is caught here and shown
                // as a message.
                Utils.DeleteInstalledFiles(Application.StartupPath);
                MessageBox.Show("卸载完成");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
