/*
 * Installs the USB to BR converter support software by running a fixed sequence of steps from
 * Main. The steps create the AppData folder, place the config tool in the user's Startup folder,
 * run the driver and libusb installers, copy libusb DLLs into the Windows system folders, copy
 * helper programs into a Program Files folder and the manual into AppData, start a quiet driver
 * package, and finally run the config tool. Each step catches its own exceptions and records them
 * through write_error_in_log_file, so a failing step is logged and the sequence goes on. Source
 * paths are relative, so they resolve against the working directory holding Configuration_Tools,
 * system32 and sys_wow64.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace USB_to_BR_converter_driver_installation
{
    class Program
    {
        static void Main(string[] args)
        {
            // Must run first, because write_error_in_log_file appends to a log inside this folder
            // and copy_config_files_to_c copies the manual into it.
            create_directory_app_data();

            move_tool_to_windows_startup();
            
            // Each installer step blocks until its process exits, so the DLL copies below start
            // only after both installers have finished.
            start_driver_installation();

            start_lib_usb_dot_net_installation();

            copy_lib_usb_dlls_to_system_32();

            copy_lib_usb_dlls_to_syswow64();

            // Creates the Program Files target folder before copy_config_files_to_c writes into
            // it, since File.Copy does not create missing directories.
            create_directory_config_files_c();

            copy_config_files_to_c();

            // This step is not waited for, so the config tool below may start while the quiet
            // driver package is still running.
            start_new_driver_Release();

           

            // Last step: it waits for the tool to close and then kills this process.
            start_config_tool();
        }

        public static void start_driver_installation()
        {
            try
            {
                Process driver = new Process();
                driver.StartInfo.FileName = "Configuration_Tools\\DPInstx86.exe";
                driver.Start();
                driver.WaitForExit();
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't start the microchip lan9500a driver installation --> " + e);
            }

            
        }
        public static void move_tool_to_windows_startup()
        {
            try
            {
                // An existing copy in the per-user Startup folder may belong to a running instance
                // that holds the file open.
                Boolean exists = System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\USB_to_BR_config_tool.exe");
                if (exists)
                {
                    // delete it first, because a new file will be installed
                    Process[] processes = Process.GetProcessesByName("USB_to_BR_config_tool");
                    foreach (Process p in processes)
                    {
                        // Kill followed by WaitForExit makes sure the process has fully ended
                        // before the Delete below, which would fail on a file still in use.
                        p.Kill();
                        p.WaitForExit();
                    }
                    System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\USB_to_BR_config_tool.exe");
                }
                // Copy without the overwrite flag throws if the target exists, which is why any
                // old copy is deleted first.
                System.IO.File.Copy("Configuration_Tools\\" + "\\USB_to_BR_config_tool.exe", Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\USB_to_BR_config_tool.exe");
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the config tool to the windows startup --> " + e);
            }
        }
        public static void copy_lib_usb_dlls_to_syswow64()
        {
            try
            {
                // Overwrite is true, so a reinstall replaces an existing DLL; writing into the
                // Windows folder needs administrator rights, and a failure is only logged.
                System.IO.File.Copy("sys_wow64\\libusb-1.0.dll", "C:\\Windows\\SysWOW64\\libusb-1.0.dll", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the the libusb dlls to the windows SysWOW64 folder  --> " + e);
            }
        }

        public static void copy_lib_usb_dlls_to_system_32()
        {
            try
            {
                System.IO.File.Copy("system32\\libusb-1.0.dll", "C:\\Windows\\System32\\libusb-1.0.dll", true);
                // Both copies share one try, so if the first copy throws, this second DLL is not
                // copied.
                System.IO.File.Copy("system32\\libusb0.dll", "C:\\Windows\\System32\\libusb0.dll", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the the libusb dlls to the windows System32 folder  --> " + e);
            }
        }
        public static void start_lib_usb_dot_net_installation()
        {
            try
            {
                Process lib_usb_driver = new Process();
                lib_usb_driver.StartInfo.FileName = "Configuration_Tools\\LibUsbDotNet_Setup.2.2.8.exe";
                lib_usb_driver.Start();
                lib_usb_driver.WaitForExit();
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't start the LibusbDotNet installer --> " + e);
            }
        }
        /// <summary>
        /// Runs the filter installer and blocks until it exits; any exception is discarded without
        /// a log entry.
        /// </summary>
        public static void start_libusb_filter()
        {
            try
            {
                Process libusb_filter = new Process();
                libusb_filter.StartInfo.FileName = "Configuration_Tools\\install-filter-win.exe";
                libusb_filter.Start();
                libusb_filter.WaitForExit();
            }
            catch
            {
            }
        }

        public static void create_directory_config_files_c()
        {
            try
            {
                // CreateDirectory succeeds when the folder already exists, so a reinstall does not
                // log an error here.
                System.IO.Directory.CreateDirectory("C:\\Program Files\\Dordalix Engineering");
                System.IO.Directory.CreateDirectory("C:\\Program Files\\Dordalix Engineering\\USB to BR Converter");
            }
            catch (Exception e)
            {

                write_error_in_log_file("Install: Couldn't create the driver directory in the Program Files folder  --> " + e);
            }
        }


        public static void copy_config_files_to_c()
        {

            // Same AppData subfolder that create_directory_app_data created; if that step failed,
            // the manual copy below throws and is logged.
            string AppData_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string Converter_folder = AppData_folder + "\\USB_BR_Converter";

            // Each file has its own try, so one failed copy does not stop the remaining copies.
            try
            {
                System.IO.File.Copy("Configuration_Tools\\USB_to_BR_system_tray_app.exe", "C:\\Program Files\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_system_tray_app.exe", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the USB_to_BR_system_tray_app.exe to the driver directory in the Program Files  --> " + e);
            }

            try
            {
                System.IO.File.Copy("Configuration_Tools\\install-filter-win.exe", "C:\\Program Files\\Dordalix Engineering\\USB to BR Converter\\install-filter-win.exe", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the install-filter-win.exe to the driver directory in the Program Files  --> " + e);
            }



            try
            {
                // The old manual is deleted first because the Copy below has no overwrite flag and
                // would throw on an existing file.
                if (System.IO.File.Exists(Converter_folder + "\\USB_2_BR_user_manual.pdf"))
                {
                    System.IO.File.Delete(Converter_folder + "\\USB_2_BR_user_manual.pdf");
                }

                System.IO.File.Copy("Configuration_Tools\\USB_2_BR_user_manual.pdf", Converter_folder + "\\USB_2_BR_user_manual.pdf");
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the USB_2_BR_user_manual.pdf to the driver directory in AppData  --> " + e);
            }

            try
            {
                System.IO.File.Copy("Configuration_Tools\\USB_to_BR_config_tool_relative.exe", "C:\\Program Files\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_config_tool_relative.exe", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the USB_to_BR_config_tool_relative.exe to the driver directory in Program Files  --> " + e);
            }

            try
            {
                System.IO.File.Copy("Configuration_Tools\\uninstall_usb_br_converter.exe", "C:\\Program Files\\Dordalix Engineering\\USB to BR Converter\\uninstall_usb_br_converter.exe", true);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't copy the uninstall_usb_br_converter.exe to the driver directory in Program Files  --> " + e);
            }
        }

        public static void start_config_tool()
        {
            try
            {
                Process config_tool = new Process();
                config_tool.StartInfo.FileName = "Configuration_Tools\\USB_to_BR_config_tool.exe";
                config_tool.Start();
                config_tool.WaitForExit();
                // Ends the installer right after the config tool closes; if the tool cannot start,
                // the catch logs the error and Main simply returns.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't start the config tool directly after the installation  --> " + e);
            }
        }

        public static void create_directory_app_data()
        {
            try
            {
                //
                // AppData/ Roaming /USB_BR_Converter / config.txt
                //
                string AppData_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // CreateDirectory returns without error when the folder is already there.
                string Converter_folder = AppData_folder + "\\USB_BR_Converter";
                System.IO.Directory.CreateDirectory(Converter_folder);
            }
            catch (Exception e)
            {

                write_error_in_log_file("Install: Couldn't create the driver directory in the AppData folder  --> " + e);
            }
        }

        public static void start_new_driver_Release()
        {
            try
            {
                // The command line handed to the package is its own file name followed by /quiet.
                string arguments = "lan9500-wdf-v17.05.08.0.exe" + " /quiet";
                // Process.Start returns at once without waiting for the package to finish.
                Process.Start("Configuration_Tools\\lan9500-wdf-v17.05.08.0.exe", arguments);
            }
            catch (Exception e)
            {
                write_error_in_log_file("Install: Couldn't start the new Lan9500a microchip driver --> " + e);
            }
        }

        /// <summary>
        /// Has no try of its own: if the AppData folder is missing or the log can't be written, the
        /// exception leaves the caller's catch block and ends the program.
        /// </summary>
        public static void write_error_in_log_file(string exception)
        {
            string AppData_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string log_sub_path = "\\" + "USB_BR_Converter" + "\\" + "log.txt";
            string log_file_path = AppData_folder + log_sub_path;
            bool file_exists = System.IO.File.Exists(log_file_path);

            // Day comes before month with no leading zeros; the date separator and the AM/PM
            // designator follow the current culture.
            string date = DateTime.Now.ToString("d/M/yyyy");
            string time = DateTime.Now.ToString("h:mm:ss tt");

            // Both branches append the same line, and AppendAllText creates the log file when it
            // does not exist yet.
            if (file_exists == false)
            {
                System.IO.File.AppendAllText(log_file_path, date + " " + time + " " + exception + Environment.NewLine);
            }
            else
            {
                System.IO.File.AppendAllText(log_file_path, date + " " + time + " " + exception + Environment.NewLine);
            }
        }
    }
}
