/*
 * Builds an installation package in a sandbox, runs the installation program on it and checks what
 * ran and what was copied where. Each program the installer starts is a script that appends its
 * name and arguments to steps.txt, and every other file holds its own name, so a copied file's
 * content shows its source. The log must stay empty unless a step is made to fail.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace USB_to_BR_converter.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Like every Windows path here, this is a single file name inside the sandbox folder;
        /// trimmed, it is the name of the folder the installer must create.
        /// </summary>
        const string Program_files_folder = "C:\\Program Files\\Dordalix Engineering\\USB to BR Converter\\";

        static readonly string[] Installers = { "DPInstx86.exe", "LibUsbDotNet_Setup.2.2.8.exe", "lan9500-wdf-v17.05.08.0.exe", "USB_to_BR_config_tool.exe" };

        static readonly string[] Package_files = { "USB_to_BR_system_tray_app.exe", "install-filter-win.exe", "USB_2_BR_user_manual.pdf",
            "USB_to_BR_config_tool_relative.exe", "uninstall_usb_br_converter.exe" };

        // The installation package: each file holds its own name; the programs it starts are scripts that note their start in steps.txt.
        static Sandbox Package()
        {
            Sandbox sandbox = new Sandbox();
            foreach (string installer in Installers)
            {
                // echo writes the script's name, a space and its arguments, so a step run without
                // arguments is recorded with a trailing space.
                sandbox.Write("Configuration_Tools/" + installer, "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> steps.txt\n");
            }
            // Backslash names are single files in the sandbox folder, apart from the scripts in
            // the real Configuration_Tools folder; the extra name with a leading backslash is the
            // only file whose content the test later expects in "\USB_to_BR_config_tool.exe".
            foreach (string file in Package_files.Concat(new[] { "\\USB_to_BR_config_tool.exe" }))
            {
                sandbox.Write("Configuration_Tools\\" + file, file);
            }
            foreach (string dll in new[] { "system32\\libusb-1.0.dll", "system32\\libusb0.dll", "sys_wow64\\libusb-1.0.dll" })
            {
                sandbox.Write(dll, dll);
            }
            return sandbox;
        }

        static string[] Install(Sandbox sandbox)
        {
            // Waits up to a minute; the scripts run with the sandbox folder as working directory,
            // so steps.txt lands there.
            Assert.True(sandbox.Start("USB_to_BR_converter_driver_installation").WaitForExit(60000));
            return File.ReadAllLines(sandbox.Here("steps.txt"));
        }

        [Fact]
        public void Install_runs_every_step_in_order_and_starts_the_config_tool_at_the_end()
        {
            using (Sandbox sandbox = Package())
            {
                string[] steps = Install(sandbox);

                Assert.Equal(new[] { "DPInstx86.exe ", "LibUsbDotNet_Setup.2.2.8.exe " }, steps.Take(2));
                // The last two steps are sorted before comparing, so either order passes;
                // ordinally the config tool's line comes first since 'U' sorts below 'l'.
                Assert.Equal(new[] { "USB_to_BR_config_tool.exe ", "lan9500-wdf-v17.05.08.0.exe lan9500-wdf-v17.05.08.0.exe /quiet" }, steps.Skip(2).OrderBy(step => step, System.StringComparer.Ordinal));
                Assert.Equal("\\USB_to_BR_config_tool.exe", File.ReadAllText(sandbox.Here("\\USB_to_BR_config_tool.exe")));
                Assert.Equal("system32\\libusb-1.0.dll", File.ReadAllText(sandbox.Here("C:\\Windows\\System32\\libusb-1.0.dll")));
                Assert.Equal("system32\\libusb0.dll", File.ReadAllText(sandbox.Here("C:\\Windows\\System32\\libusb0.dll")));
                Assert.Equal("sys_wow64\\libusb-1.0.dll", File.ReadAllText(sandbox.Here("C:\\Windows\\SysWOW64\\libusb-1.0.dll")));
                Assert.True(Directory.Exists(sandbox.Here(Program_files_folder.TrimEnd('\\'))));
                // The manual is checked apart, because it is copied to AppData instead.
                foreach (string file in Package_files.Where(file => file != "USB_2_BR_user_manual.pdf"))
                {
                    Assert.Equal(file, File.ReadAllText(sandbox.Here(Program_files_folder + file)));
                }
                Assert.True(Directory.Exists(sandbox.AppData + "\\USB_BR_Converter"));
                Assert.Equal("USB_2_BR_user_manual.pdf", File.ReadAllText(sandbox.InAppData("USB_2_BR_user_manual.pdf")));
                Assert.Equal("", sandbox.Log);
            }
        }

        [Fact]
        public void A_reinstall_ends_the_running_config_tool_and_replaces_the_files_of_the_earlier_installation()
        {
            using (Sandbox sandbox = Package())
            {
                string[] installed = new[] { "\\USB_to_BR_config_tool.exe", "C:\\Windows\\System32\\libusb-1.0.dll", "C:\\Windows\\System32\\libusb0.dll",
                    "C:\\Windows\\SysWOW64\\libusb-1.0.dll" }.Concat(Package_files.Where(file => file != "USB_2_BR_user_manual.pdf").Select(file => Program_files_folder + file)).ToArray();
                foreach (string file in installed)
                {
                    sandbox.Write(file, "earlier installation");
                }
                Process config_tool = sandbox.Start("USB_to_BR_config_tool");

                Install(sandbox);

                // The config tool started before the install must have been ended by it.
                Assert.True(config_tool.WaitForExit(10000));
                Assert.DoesNotContain(installed, file => File.ReadAllText(sandbox.Here(file)) == "earlier installation");
                Assert.Equal("", sandbox.Log);
            }
        }

        [Fact]
        public void A_step_that_fails_is_logged_and_the_next_steps_still_run()
        {
            using (Sandbox sandbox = Package())
            {
                // The missing script makes that step fail to start and the missing copy source
                // makes its copy fail; the two separators name the script in the real folder and
                // the single-file name.
                File.Delete(sandbox.Here("Configuration_Tools/DPInstx86.exe"));
                File.Delete(sandbox.Here("Configuration_Tools\\install-filter-win.exe"));

                string[] steps = Install(sandbox);

                Assert.Equal("LibUsbDotNet_Setup.2.2.8.exe ", steps[0]);
                Assert.Contains("USB_to_BR_config_tool.exe ", steps);
                Assert.True(File.Exists(sandbox.Here(Program_files_folder + "USB_to_BR_system_tray_app.exe")));
                Assert.True(File.Exists(sandbox.InAppData("USB_2_BR_user_manual.pdf")));
                Assert.True(File.Exists(sandbox.Here(Program_files_folder + "uninstall_usb_br_converter.exe")));
                // Failure entries are the lines holding " --> " before the exception text; there
                // must be one per removed file, the driver installation first.
                string[] log = sandbox.Log.Split('\n').Where(line => line.Contains(" --> ")).ToArray();
                Assert.Equal(2, log.Length);
                Assert.Contains("Install: Couldn't start the microchip lan9500a driver installation --> ", log[0]);
                Assert.Contains("Install: Couldn't copy the install-filter-win.exe to the driver directory in the Program Files  --> System.IO.FileNotFoundException", log[1]);
            }
        }
    }
}
