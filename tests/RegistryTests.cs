/*
 * Tests that write real registry keys through Utils and read them back; they all sit in one class,
 * so xUnit runs them one after another rather than in parallel.
 */
using System.Diagnostics;
using System.IO;
using InstallVs;
using Microsoft.Win32;
using Xunit;

namespace InstallVs.Tests
{
    /// <summary>
    /// 注册表相关的测试，放在一个类里，不同时运行
    /// </summary>
    public class RegistryTests
    {
        /// <summary>
        /// Fixed add-in data; only the install location varies between tests.
        /// </summary>
        private static void Register(string installLocation)
        {
            Utils.RegisterAddin(new Appinfor
            {
                Addin = new Addin { Description = "d", FriendlyName = "f", LoadBehavior = 3, Manifest = "file:///x.vsto|vstolocal" },
                DisplayName = "otools for excel",
                DisplayVersion = "1.0.0",
                DisplayIcon = "InstallVs.exe",
                Publisher = "InstallVs",
                UninstallString = "InstallVs.exe",
                InstallLocation = installLocation
            });
        }

        [Fact]
        public void RegisterAddin_WritesExcelWpsAndUninstallKeys()
        {
            Register("/opt/otools");

            // The key is named after DisplayName, not after the Addin's FriendlyName "f".
            using (RegistryKey excel = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\Excel\Addins\otools for excel"))
            {
                // LoadBehavior must be stored as a DWORD holding 3, not as a string.
                Assert.Equal(RegistryValueKind.DWord, excel.GetValueKind("LoadBehavior"));
                Assert.Equal(3, excel.GetValue("LoadBehavior"));
                Assert.Equal("file:///x.vsto|vstolocal", excel.GetValue("Manifest"));
            }
            using (RegistryKey wps = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\kingsoft\Office\ET\AddinsWL"))
            {
                // WPS gets a value named after the add-in inside its AddinsWL key, not a subkey.
                Assert.Contains("otools for excel", wps.GetValueNames());
            }
            using (RegistryKey uninstall = Utils.GetUninstallKey())
            {
                Assert.Equal("/opt/otools", uninstall.GetValue("InstallLocation"));
            }
        }

        [Fact]
        public void AppVersion_ReadsDllVersion_NullWhenMissing()
        {
            // A fresh random folder serves as the install location, so AppVersion can only find
            // the dll copied below.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Register(dir);
            string dll = Path.Combine(dir, "otools for excel.dll");
            // The test assembly is copied as "otools for excel.dll" so there is a real file
            // version to read.
            File.Copy(typeof(Utils).Assembly.Location, dll);

            Assert.Equal(FileVersionInfo.GetVersionInfo(dll).FileVersion, Utils.AppVersion());
            File.Delete(dll);
            // Once the dll is gone, AppVersion gives null, which the control shows as 未安装.
            Assert.Null(Utils.AppVersion());
        }

        [Fact]
        public void IsNetVersionHigherThan451_OnlyAbove378758()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                // Boundary check: Release 378758 fails and 378759 passes, so the comparison is
                // strictly greater.
                key.SetValue("Release", 378758);
                Assert.False(Utils.IsNetVersionHigherThan451());
                key.SetValue("Release", 378759);
                Assert.True(Utils.IsNetVersionHigherThan451());
            }
        }

        [Fact]
        public void CheckOfficeRuntime_NeedsVersion10_0_31129()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4"))
            {
                // Version 10.0.31128 fails and 10.0.31129 passes, so the latter is the lowest
                // runtime version accepted.
                key.SetValue("Version", "10.0.31128");
                Assert.False(Utils.CheckOfficeRuntime());
                key.SetValue("Version", "10.0.31129");
                Assert.True(Utils.CheckOfficeRuntime());
            }
        }
    }
}
