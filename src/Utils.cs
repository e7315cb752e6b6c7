/*
 * Static helpers for installing and removing an Excel add-in. They check prerequisites (the .NET
 * release value, the VSTO runtime version, administrator rights), fetch update data and JSON over
 * HTTP, register the add-in and its uninstall entry in the registry, unpack embedded resources,
 * make a start-menu shortcut, and delete the files listed in uninstall.xml. UninstallKeyPath is
 * the one source of the uninstall key: GetUninstallKey and RegisterAddin both use it, and
 * AppVersion later reads back the InstallLocation that RegisterAddin wrote there. The only shared
 * mutable state is the static request field, which GetUpdate and Get each overwrite.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms;

using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
namespace InstallVs
{
    class Utils
    {
        public static string regeditstr = null;
        /// <summary>
        /// Holds the request created most recently by GetUpdate or Get; each call replaces it.
        /// </summary>
        public static HttpWebRequest request;
        public static HttpWebResponse response;
        public static string basUrl = "";

        /// <summary>
        /// 获取注册表是否有excel的插件详情
        /// </summary>
        /// <returns></returns>
        public static RegistryKey GetUninstallKey()
        {
            // The path depends on the OS bitness; see UninstallKeyPath.
            var keyPath = UninstallKeyPath();
            if (keyPath != null)
            {
                // The key is opened read-only from LocalMachine and the caller must close it, as
                // AppVersion does.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, false);
                if (key != null)
                {
                    return key;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        public static bool IsNetVersionHigherThan451()
        {
            // This is read through the 32-bit registry view. On a 64-bit OS it therefore sees the
            // WOW64 copy of the key, whatever the bitness of this process.
            const string version40ReleaseKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

            // 获取.NET Framework 4.0及以上版本的Release值
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(version40ReleaseKeyPath))
            {
                if (key != null)
                {
                    object releaseValue = key.GetValue("Release");
                    if (releaseValue != null)
                    {
                        // The comparison is strict: a Release value equal to 378758 gives false,
                        // and 378759 or more gives true. A value that Convert cannot turn into an
                        // int throws, and nothing here catches it.
                        return Convert.ToInt32(releaseValue) > 378758;
                    }
                }
            }

            return false; // 如果没有找到注册表项或者Release值不满足要求，则返回false
        }
        /// <summary>
        /// 从服务器获取插件的更新信息
        /// </summary>
        /// <returns>更新信息，失败时返回null</returns>
        public static UpdateResponse GetUpdate()
        {
            // The path is appended to the base with no separator, so the base must already end
            // with a slash.
            request = (HttpWebRequest)WebRequest.Create(InstallControl.basurl + "public/updateversionhas");
            request.Method = "GET";
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            var jsonResult = reader.ReadToEnd();
                            // An empty body gives null, the same result as a failed request.
                            if (string.IsNullOrEmpty(jsonResult)) { return null; }
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // Any failure, whether network, HTTP status or malformed JSON, falls
                            // to the catch below and also returns null, so callers cannot tell
                            // these cases apart.
                            return serializer.Deserialize<UpdateResponse>(jsonResult);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

        }
        public static RegistryKey FindOfficeRuntime()
        {
            var uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallKey))
            {
                if (key != null)
                {
                    string[] subKeyNames = key.GetSubKeyNames();

                    foreach (var subKeyName in subKeyNames)
                    {
                        // This is a substring test against each subkey name under Uninstall, not
                        // an exact match.
                        if (subKeyName.Contains("Microsoft Visual Studio 2010 Tools for Office Runtime"))
                        {
                            // The Uninstall parent key is returned, not the matching subkey. Null
                            // means the Uninstall key is missing or no subkey name contains the
                            // text.
                            return key;
                        }
                    }
                    return null;
                }
                return null;
            }

        }



        /// <summary>
        /// 以管理员权限运行MSI文件
        /// </summary>
        /// <param name="msiFilePath">MSI文件的路径</param>
        public static void startMsi(string msiFilePath)
        {
            // /passive shows only a progress bar with no prompts. Shell execute is off and no verb
            // is set, so msiexec runs with this process's own rights.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/i \"{msiFilePath}\" /passive",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (Process process = new Process { StartInfo = startInfo })
            {
                try
                {
                    process.Start();
                    // ReadToEnd blocks until msiexec closes its output. Both streams go only to
                    // the console, and the method returns nothing to the caller.
                    Console.WriteLine(process.StandardOutput.ReadToEnd());
                    string errors = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(errors))
                    {
                        Console.WriteLine("Error: " + errors);
                    }
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    // A failure to start msiexec is logged and swallowed, never rethrown.
                    Console.WriteLine("An error occurred: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 检测是否以管理员权限启动
        /// </summary>
        /// <returns></returns>
        public static bool IsAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // This tests the role membership of the current process token. Any exception
                // during the check counts as not being an administrator.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }





        /// <summary>
        /// 检查Office运行时环境是否已安装。
        /// </summary>
        /// <returns>如果Office运行时环境已安装则返回true，否则返回false。</returns>
        public static bool CheckOfficeRuntime()
        {
            bool is64BitOperatingSystem = Environment.Is64BitOperatingSystem;

            // The minimum version is fixed here. The OS bitness only picks which registry paths
            // CheckVSTOVersion reads.
            if (CheckVSTOVersion("10.0.31129", is64BitOperatingSystem))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查VSTO安装程序的版本是否符合要求。
        /// </summary>
        /// <param name="requiredVersion">需要检查的版本。</param>
        /// <param name="is64BitOperatingSystem">当前操作系统是否是64位系统。</param>
        /// <returns>如果版本符合要求则返回true，否则返回false。</returns>
        private static bool CheckVSTOVersion(string requiredVersion, bool is64BitOperatingSystem)
        {
            string[] vstoKeyPaths;
            if (is64BitOperatingSystem)
            {
                // On a 64-bit OS the WOW6432Node paths are named explicitly, so the 32-bit entries
                // are read.
                vstoKeyPaths = new string[]
                {
            @"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4",
            @"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4R"
                };
            }
            else
            {
                vstoKeyPaths = new string[]
                {
            @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4",
            @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R"
                };
            }

            var requiredVstoVersion = new Version(requiredVersion);

            // The keys are tried in order, v4 then v4R, and the first one that holds a high enough
            // Version returns true.
            foreach (var keyPath in vstoKeyPaths)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object versionValue = key.GetValue("Version");
                        // System.Version compares part by part. Registry "10.0.50903" against
                        // 10.0.31129 is true; "10.0.30319" is false because 30319 < 31129. A
                        // Version string that cannot be parsed throws out of this method.
                        if (versionValue != null && new Version(versionValue.ToString()) >= requiredVstoVersion)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 将设置形成插件注册加载到excel里
        /// </summary>
        /// <param name="appinfor"></param>
        /// <exception cref="Exception"></exception>
        public static void RegisterAddin(Appinfor appinfor)
        {
            // The uninstall path is worked out up front. It is used only in the last block, which
            // writes to LocalMachine.
            var keyPath = UninstallKeyPath();
            // 打开/创建特定的注册表键
            string subKey = @"SOFTWARE\kingsoft\Office\ET\AddinsWL";
            // An existing key is opened for writing, or else created. Only the value name is set,
            // with an empty string as its value.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true) ?? Registry.CurrentUser.CreateSubKey(subKey);
            key.SetValue("otools for excel", string.Empty);

            key.Close();

            // 设置Excel插件
            string excelSubKeyPath = @"SOFTWARE\Microsoft\Office\Excel\Addins\otools for excel";
            // Description, FriendlyName, LoadBehavior and Manifest all come from appinfor.Addin.
            // SetValue picks the registry value type from each value's runtime type.
            RegistryKey excelKey = Registry.CurrentUser.OpenSubKey(excelSubKeyPath, true) ?? Registry.CurrentUser.CreateSubKey(excelSubKeyPath);

            excelKey.SetValue("Description", appinfor.Addin.Description);
            excelKey.SetValue("FriendlyName", appinfor.Addin.FriendlyName);
            excelKey.SetValue("LoadBehavior", appinfor.Addin.LoadBehavior);
            excelKey.SetValue("Manifest", appinfor.Addin.Manifest);

            excelKey.Close();

            // 设置Windows系统软件
            RegistryKey win = Registry.LocalMachine.OpenSubKey(keyPath, true) ?? Registry.LocalMachine.CreateSubKey(keyPath);

            win.SetValue("DisplayVersion", appinfor.DisplayVersion);
            win.SetValue("DisplayName", appinfor.DisplayName);
            win.SetValue("DisplayIcon", appinfor.DisplayIcon);
            win.SetValue("Publisher", appinfor.Publisher);
            win.SetValue("UninstallString", appinfor.UninstallString);
            win.SetValue("InstallLocation", appinfor.InstallLocation);

            win.Close();
        }
        public static string UninstallKeyPath()
        {

            // The choice follows the OS bitness, not the process bitness.
            if (Is64())
            {
                return @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\otools for excel";
            }
            else
            {
                return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\otools for excel";
            }

        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="srcPath"></param>
        public static void DeleteInstalledFiles(string srcPath)
        {
            try
            {

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                // Only the top-level entries of srcPath are looked at. Nested files are removed
                // only when their whole folder is deleted.
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();

                // If uninstall.xml is missing or invalid, files is null or the read throws. Either
                // way the outer catch hands the error on to the caller.
                var files = XmlDeserialize<Uninstallxml>(File.ReadAllText(srcPath + "\\uninstall.xml")).Files;
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)
                    {
                        // A folder is deleted recursively only when the list holds its name
                        // followed by "/". Given ["bin/", "a.dll"], the folder bin and all its
                        // contents are deleted, and so is a.dll.
                        if (files.Contains(i.Name + "/"))
                        {
                            DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                            subdir.Delete(true);
                        }
                    }
                    else
                    {

                        // Files need an exact, case-sensitive name match with no trailing slash.
                        if (files.Contains(i.Name))
                        {
                            // A file whose name matches the running executable is kept even if it
                            // is listed.
                            if (!i.Name.Equals(Path.GetFileName(Application.ExecutablePath)))
                            {
                                File.Delete(i.FullName);
                            }

                        }
                    }
                }
                string uninstallXmlPath = Path.Combine(srcPath, "uninstall.xml");
                // uninstall.xml may already have gone in the loop if it was listed, so it is
                // deleted here only if it still exists.
                if (File.Exists(uninstallXmlPath))
                {
                    File.Delete(uninstallXmlPath);
                }
            }
            catch (Exception ex)
            {
                // Every error, including a missing or unreadable uninstall.xml, is rethrown
                // wrapped, with the original kept as the inner exception.
                throw new Exception("删除文件异常: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// 提取资源到压缩文件
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="outputFilePath"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void ExtractResource(string resourceName, string outputFilePath)
        {
            // The name must match the assembly's manifest resource name exactly.
            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resourceStream == null)
                    throw new ArgumentException("Resource '" + resourceName + "' not found.");

                // FileMode.Create replaces any existing file at outputFilePath. A missing resource
                // throws before any file is made.
                using (FileStream fileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }
        }
        /// <summary>
        /// xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public static T XmlDeserialize<T>(string strXML) where T : class
        {
            try
            {
                using (StringReader sr = new StringReader(strXML))
                {
                    // DTD processing is prohibited and no resolver is set. A document with a
                    // DOCTYPE therefore fails and, like any other parse error, returns null.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(sr, settings))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        // "as T" gives null if the root deserializes to another type, so null
                        // covers both failure and type mismatch.
                        return serializer.Deserialize(reader) as T;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 是否是64位系统
        /// </summary>
        /// <returns></returns>
        public static bool Is64()
        {
            // This reports the bitness of the operating system, not of the running process.
            return Environment.Is64BitOperatingSystem;
        }
        /// <summary>
        /// 将实体对象序列化为XML字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal static string XmlSerialize<T>(T obj)
        {
            try
            {
                using (var stringWriter = new StringWriter())
                {

                    // The serializer is built from obj's runtime type rather than T. A null obj
                    // throws inside the try and comes out wrapped in the outer exception.
                    XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                    xmlSerializer.Serialize(stringWriter, obj);
                    stringWriter.Close();
                    // Closing a StringWriter leaves its buffer readable, so ToString still returns
                    // the text it wrote.
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("将实体对象转换成XML异常", ex);
            }
        }
        /// <summary>
        /// 创建开始菜单快捷方式
        /// </summary>
        /// <param name="app"></param>
        public static void CreateStartMenu(StartMenu app)
        {
            // 创建Shell对象
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();

            // 指定快捷方式将被创建的目录
            string startMenuShortcutPath = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Otools";

            // 确保目录存在
            if (!Directory.Exists(startMenuShortcutPath))
            {
                // CreateDirectory also creates any missing parent folders. It needs write access
                // under ProgramData, so it can throw without elevation.
                Directory.CreateDirectory(startMenuShortcutPath);
            }

            // 设置快捷方式的完整路径
            string shortcutFullPath = Path.Combine(startMenuShortcutPath, app.AppName + ".lnk");

            // 创建快捷方式对象
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFullPath);

            // 设置快捷方式的目标路径（即应用程序的完整路径）
            shortcut.TargetPath = app.AppInstaller;
            // This value comes only from the property, which the constructor leaves unset.
            shortcut.WorkingDirectory = app.WorkingDirectory;

            // 设置快捷方式的描述
            shortcut.Description = app.Description;

            // 设置快捷方式的图标，可以是应用程序的可执行文件或者图标文件
            shortcut.IconLocation = app.AppInstaller + ", 0"; // 使用应用程序的第一个图标

            // 保存快捷方式
            shortcut.Save();
        }
        /// <summary>
        /// /设置软件访问权限
        /// </summary>
        public static void SetFolderAccess()
        {
            // The path is fixed and is not chosen by OS bitness.
            string folderPath = @"C:\Program Files (x86)\Common Files\Microsoft Shared";

            try
            {
                // 检查程序是否以管理员身份运行
                if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    System.Console.WriteLine("请以管理员身份运行此程序。");
                    // For a non-administrator the method only prints to the console and returns,
                    // changing nothing.
                    return;
                }

                // 获取文件夹的访问控制列表
                DirectoryInfo folderInfo = new DirectoryInfo(folderPath);
                DirectorySecurity folderSecurity = folderInfo.GetAccessControl();

                // 创建一个访问控制规则
                FileSystemAccessRule rule = new FileSystemAccessRule(
                    "Administrators",
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                // 将该规则添加到文件夹的访问控制列表中
                folderSecurity.AddAccessRule(rule);
                // AddAccessRule merges an Allow FullControl entry for Administrators into the
                // existing ACL. The inheritance flags carry it to subfolders and files, and
                // nothing takes effect until SetAccessControl writes it back.
                folderInfo.SetAccessControl(folderSecurity);

            }
            catch (Exception ex)
            {
                // Any error, such as a missing folder, is shown in a message box and not rethrown.
                System.Windows.Forms.MessageBox.Show("发生错误: " + ex.Message);
            }
        }

        /// <summary>
        /// 检测注册表路径的地址，获取插件的版本
        /// </summary>
        /// <returns></returns>
        public static string AppVersion()
        {
            // GetUninstallKey returns null when the uninstall key is missing, and then the result
            // here is null too.
            var key = GetUninstallKey();
            if (key != null)
            {
                // A null InstallLocation still yields a relative path. The key is closed once the
                // path is read.
                var basePath = (string)key.GetValue("InstallLocation") + @"\otools for excel.dll";
                key.Close();
                if (File.Exists(basePath))
                {
                    // FileVersion comes from the DLL's version resource and can be null if the
                    // file has none.
                    return FileVersionInfo.GetVersionInfo(basePath).FileVersion;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
        public static JObject Get(string url)
        {
            // Unlike GetUpdate, this takes a full URL and shares the static request field with it.
            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            try
            { 
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            var jsonResult = reader.ReadToEnd();
                            if (string.IsNullOrEmpty(jsonResult)) { return null; }
                            // JObject.Parse needs a JSON object. An array or invalid text throws,
                            // and that exception is not a WebException, so it reaches the caller.
                            return JObject.Parse(jsonResult);
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // Only network and HTTP errors are caught here. They are shown to the user and
                // then give null.
                MessageBox.Show(webEx.ToString());
                return null;
             }

        }

    }
}
