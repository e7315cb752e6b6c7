/*
 * Gives the list of installed entry names that DeleteInstalledFiles reads from uninstall.xml.
 */
using System.Collections.Generic;

namespace InstallVs
{
    public class Uninstallxml
    {

        private List<string> files;


        public List<string> Files { get => files; set => files = value; }
    }
}
