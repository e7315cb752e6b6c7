/*
 * Tests for uninstall deletion, the uninstall.xml round trip, embedded resources, the msiexec call
 * and Start Menu shortcuts; each test uses its own random temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using InstallVs;
using Xunit;

namespace InstallVs.Tests
{
    /// <summary>
    /// 卸载、资源、安装包和快捷方式的测试
    /// </summary>
    public class UtilsTests
    {
        private static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void DeleteInstalledFiles_DeletesListedEntriesAndUninstallXml()
        {
            string dir = NewDir();
            // "keep" and "b.txt" are not listed, so they must survive the uninstall.
            Directory.CreateDirectory(Path.Combine(dir, "lib"));
            Directory.CreateDirectory(Path.Combine(dir, "keep"));
            File.WriteAllText(Path.Combine(dir, "a.dll"), "");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "");
            // A trailing '/' marks a listed directory, just as InstallButton_Click records them.
            File.WriteAllText(Path.Combine(dir, "uninstall.xml"), Utils.XmlSerialize(new Uninstallxml { Files = new List<string> { "lib/", "a.dll" } }));

            Utils.DeleteInstalledFiles(dir);

            // lib, a.dll and uninstall.xml are gone; only the unlisted entries remain, sorted by
            // name.
            Assert.Equal(new[] { "b.txt", "keep" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void DeleteInstalledFiles_WithoutUninstallXmlThrowsAndDeletesNothing()
        {
            string dir = NewDir();
            File.WriteAllText(Path.Combine(dir, "a.dll"), "");

            // Assert.Throws needs exactly Exception, not a subtype, and a.dll must still exist
            // afterwards.
            Assert.Throws<Exception>(() => Utils.DeleteInstalledFiles(dir));

            Assert.True(File.Exists(Path.Combine(dir, "a.dll")));
        }

        [Fact]
        public void UninstallXml_RoundTrips_MalformedGivesNull()
        {
            string xml = Utils.XmlSerialize(new Uninstallxml { Files = new List<string> { "lib/", "a.dll" } });

            Assert.Equal(new[] { "lib/", "a.dll" }, Utils.XmlDeserialize<Uninstallxml>(xml).Files);
            // Truncated XML gives null instead of an exception.
            Assert.Null(Utils.XmlDeserialize<Uninstallxml>("<Uninstallxml><Files>"));
        }

        [Fact]
        public void ExtractResource_WritesPayloadZip_UnknownNameThrows()
        {
            string zip = Path.Combine(NewDir(), "payload.zip");

            // Resource names are namespace-qualified, as InstallButton_Click uses them; the zip
            // must hold both the dll and the .vsto manifest.
            Utils.ExtractResource("InstallVs.payload.zip", zip);

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.Contains("otools for excel.dll", archive.Entries.Select(e => e.FullName));
                Assert.Contains("otools for excel.vsto", archive.Entries.Select(e => e.FullName));
            }
            Assert.Throws<ArgumentException>(() => Utils.ExtractResource("InstallVs.none", zip));
        }

        [Fact]
        public void StartMsi_RunsMsiexecWithPackage()
        {
            // The stubs folder, four levels above the test output directory, goes first on PATH,
            // so a program started by name is found there first.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Console output is captured and then restored in finally, so a failing call doesn't
            // leave later tests writing into this StringWriter.
            Console.SetOut(output);
            try
            {
                Utils.startMsi("/tmp/vstor_redist.msi");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("/i /tmp/vstor_redist.msi /passive", output.ToString());
        }

        [Fact]
        public void CreateStartMenu_SavesShortcut()
        {
            Utils.CreateStartMenu(new StartMenu("/opt/otools/InstallVs.exe", "otools test", "描述") { WorkingDirectory = "/opt/otools" });

            // The shortcut path uses forward slashes: Programs/Otools plus the StartMenu name and
            // .lnk.
            string[] lines = File.ReadAllLines("C:/ProgramData/Microsoft/Windows/Start Menu/Programs/Otools/otools test.lnk");
            // Four lines in order: the target, the working directory, the description, and the
            // icon given as the target plus ", 0".
            Assert.Equal(new[] { "/opt/otools/InstallVs.exe", "/opt/otools", "描述", "/opt/otools/InstallVs.exe, 0" }, lines);
        }
    }
}
