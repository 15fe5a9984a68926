/*
 * Uninstalls the converter tool in two stages that Main runs in a fixed order. First it stops any
 * running config tool process and removes that tool's executable from the current user's Startup
 * folder. Then it deletes a fixed list of files from a hard-coded installation directory, and
 * finally the directory itself. Every step has its own try/catch, so one failure is logged and the
 * remaining steps still run. Errors go to write_error_in_log_file, which appends timestamped lines
 * to a log file under the roaming application data folder.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace uninstall_usb_br_converter
{
    class Program
    {
        static void Main(string[] args)
        {
            // The startup removal runs first so the running config tool is stopped before any
            // files are deleted.
            remove_tool_from_startup();
            delete_the_installation_folder();
        }

        public static void remove_tool_from_startup()
        {


            try
            {
                // GetProcessesByName matches the process name without ".exe". When nothing is
                // running it returns an empty array, so the loop does nothing.
                foreach (Process process in Process.GetProcessesByName("USB_to_BR_config_tool"))
                {
                    process.Kill();
                    // Waiting for exit makes sure the process has ended before the Delete below,
                    // so its file is no longer held open.
                    process.WaitForExit();
                }
                // File.Delete does not throw when the file is absent. Because one try covers both
                // the loop and this line, a failed Kill skips this delete.
                System.IO.File.Delete(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup) + "\\USB_to_BR_config_tool.exe");
            
            }
            catch (Exception ex)
            {
                // Concatenating ex calls its ToString, so the log gets the exception type, message
                // and stack trace.
                write_error_in_log_file("Uninstall: Couldnt remove the config file from windows startup --> " + ex);
            }
        }

        public static void delete_the_installation_folder()
        {
            // When the folder is missing, the method returns without deleting anything and writes
            // nothing to the log.
            if (Directory.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter"))
            {
                //delete USB_to_BR_system_tray_app.exe file conditionally
                try
                {
                    // Each file gets its own try block, so a locked or protected file does not
                    // stop the deletion of the files after it.
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_system_tray_app.exe"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_system_tray_app.exe");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the USB_to_BR_system_tray_app.exe from the installation folder --> " + ex);
                }

                //delete USB_to_BR_config_tool_relative.exe file conditionally
                try
                {
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_config_tool_relative.exe"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_to_BR_config_tool_relative.exe");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the USB_to_BR_config_tool_relative.exe from the installation folder --> " + ex);
                }

                //delete USB_2_BR_user_manual.pdf file conditionally
                try
                {
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_2_BR_user_manual.pdf"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\USB_2_BR_user_manual.pdf");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the USB_2_BR_user_manual.pdf from the installation folder --> " + ex);
                }

                //delete install-filter-win.exe file conditionally
                try
                {
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\install-filter-win.exe"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\install-filter-win.exe");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the install-filter-win.exe from the installation folder --> " + ex);
                }

                //delete uninstall_from_windows_startup.exe file conditionally
                try
                {
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\uninstall_from_windows_startup.exe"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\uninstall_from_windows_startup.exe");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the uninstall_from_windows_startup.exe from the installation folder --> " + ex);
                }

                //delete uninstall_usb_br_converter.exe file conditionally
                try
                {
                    // When this file is in use, Delete throws and the error is logged like the
                    // others.
                    if (System.IO.File.Exists("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\uninstall_usb_br_converter.exe"))
                    {
                        File.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter\\uninstall_usb_br_converter.exe");
                    }
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt remove the uninstall_usb_br_converter.exe from the installation folder --> " + ex);
                }

                //delete the installation folder
                try
                {
                    // Directory.Delete without the recursive flag throws when the folder is not
                    // empty. This happens if any delete above failed or if unlisted files remain.
                    // The folder is then left in place and the error is logged.
                    Directory.Delete("C:\\Program Files (x86)\\Dordalix Engineering\\USB to BR Converter");
                }
                catch (Exception ex)
                {
                    write_error_in_log_file("Uninstall: Couldnt delete the directory of the installation folder --> " + ex);
                }
                
            }
        }

        #region write_error_in_log_file method

        /// <summary>
        /// Writes one timestamped line per call. It has no try/catch, so an exception here reaches
        /// the caller's catch block unhandled.
        /// </summary>
        public static void write_error_in_log_file(string exception)
        {
            string app_Data_folder_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string log_sub_path = "\\USB_BR_Converter\\log.txt";
            string complete_file_path = app_Data_folder_path + log_sub_path;

            bool file_exist = System.IO.File.Exists(complete_file_path);
            // In "d/M/yyyy" the "/" is the current culture's date separator. In "h:mm:ss tt" the
            // time is 12-hour with the culture's AM/PM designator, for example "3:07:09 PM".
            String current_date = DateTime.Now.ToString("d/M/yyyy");
            String current_time = DateTime.Now.ToString("h:mm:ss tt");

            // Both branches append the same line. The else branch first creates the folder,
            // because AppendAllText creates a missing file but not a missing directory.
            if (file_exist)
            {
                // The line holds the date, a space, the time, a space, then the message, and ends
                // with the platform newline.
                System.IO.File.AppendAllText(complete_file_path, (current_date + " " + current_time + " " + exception) + Environment.NewLine);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(complete_file_path));
                System.IO.File.AppendAllText(complete_file_path, (current_date + " " + current_time + " " + exception) + Environment.NewLine);
            }
        }
        
        #endregion
    }
}
