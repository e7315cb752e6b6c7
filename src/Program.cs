/*
 * Entry point: hosts an InstallControl that fills a 400×140 window and runs the Windows Forms
 * message loop on an STA thread, which Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace InstallVs
{
    /// <summary>
    /// 程序入口
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 打开安装窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form form = new Form { Text = "otools for excel 安装程序", ClientSize = new System.Drawing.Size(400, 140) };
            form.Controls.Add(new InstallControl { Dock = DockStyle.Fill });
            Application.Run(form);
        }
    }
}
