/*
 * Tests an uninstaller run as a separate process inside a sandbox folder. Each test lays out an
 * installation tree, starts the uninstaller and waits for it to exit, then checks which entries
 * remain and what was written to the log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace USB_to_BR_converter.Tests
{
    public class UninstallerTests
    {
        const string Installation_folder = "C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter";

        /// <summary>
        /// The six files the uninstaller is expected to delete, the uninstaller itself among them.
        /// </summary>
        static readonly string[] Installed_files = { "USB_to_BR_system_tray_app.exe", "USB_to_BR_config_tool_relative.exe", "USB_2_BR_user_manual.pdf",
            "install-filter-win.exe", "uninstall_from_windows_startup.exe", "uninstall_usb_br_converter.exe" };

        [Fact]
        public void Uninstall_ends_the_config_tool_and_deletes_its_startup_entry_each_installed_file_and_the_installation_folder()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Directory.CreateDirectory(sandbox.Here(Installation_folder));
                foreach (string file in Installed_files)
                {
                    sandbox.Write(Installation_folder + "\\" + file);
                }
                sandbox.Write("\\USB_to_BR_config_tool.exe");
                sandbox.Write("other.txt");
                // Started before uninstalling so the test can check that the uninstaller ends the
                // running config tool.
                Process config_tool = sandbox.Start("USB_to_BR_config_tool");

                // WaitForExit returns false after 30 seconds, which fails the test if the
                // uninstaller hangs.
                Assert.True(sandbox.Start("uninstall_usb_br_converter").WaitForExit(30000));

                Assert.True(config_tool.WaitForExit(10000));
                // Sorted so the comparison does not depend on the order the file system lists
                // entries; only these three entries may survive.
                Assert.Equal(new[] { sandbox.Here("app"), sandbox.Here("bus"), sandbox.Here("other.txt") }, Directory.GetFileSystemEntries(sandbox.Folder).OrderBy(entry => entry));
                // An empty log means the successful run reported no errors.
                Assert.Equal("", sandbox.Log);
            }
        }

        [Theory]
        [InlineData("app")]
        [InlineData("first_run/app")] // AppData\USB_BR_Converter does not exist yet
        public void An_installation_folder_that_cannot_be_deleted_is_logged_with_date_and_time(string app_data)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Set before the uninstaller starts, so its log is expected under this sandbox
                // path.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sandbox.Here(app_data));
                sandbox.Write(Installation_folder + "/left_by_the_user.txt");
                sandbox.Write(Installation_folder + "\\USB_2_BR_user_manual.pdf");

                Assert.True(sandbox.Start("uninstall_usb_br_converter").WaitForExit(30000));

                Assert.False(File.Exists(sandbox.Here(Installation_folder + "\\USB_2_BR_user_manual.pdf")));
                // The user's file is not in the installed list, so it keeps the folder in place.
                Assert.True(Directory.Exists(sandbox.Here(Installation_folder)));
                // Expects a 12-hour timestamp with AM or PM, followed by the message and the
                // exception type.
                Assert.Matches(@"^\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d\d:\d\d [AP]M Uninstall: Couldnt delete the directory of the installation folder --> System.IO.IOException",
                    Sandbox.ReadOrEmpty(sandbox.Here(app_data) + "\\USB_BR_Converter\\log.txt"));
            }
        }
    }
}
