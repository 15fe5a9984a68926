/*
 * Ties one converter, picked by serial number, to a window and a tray icon that switch it between
 * Master and Slave. The constructor reads AppData\USB_BR_Converter\config.txt, where each line is
 * "<serial> <Master|Slave>", and applies the stored mode, or Master when the serial is unlisted or
 * the file is missing. Buttons and tray items call configure_tray_to_master or
 * configure_tray_to_slave, which update the UI, run the matching register-write sequence and
 * pause, and then call the matching set_device_config_to_* method to update the file. Each
 * register write opens the device into the shared static MyUsbDevice, sends one vendor control
 * transfer and closes it again. Failures are appended to log.txt in the same folder.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.LudnMonoLibUsb;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LibUsbDotNet.Info;
using System.Diagnostics;
using System.Diagnostics.Eventing;

namespace USB_to_BR_system_tray_app
{
    public partial class Forms_View_Devices : Form
    {

        /// <summary>
        /// Shared handle that write_register reassigns on every call and closes after its transfer,
        /// so it holds an open device only for the length of one write.
        /// </summary>
        public static UsbDevice MyUsbDevice;

        /// <summary>
        /// Key for lines in config.txt and the serial that write_register looks for on the bus.
        /// </summary>
        public string serial_number = "";

        /// <summary>
        /// The stored mode is applied inside the constructor, so the register writes and the
        /// 2-second pause in configure_tray_to_* finish before Application.Run shows the form.
        /// </summary>
        public Forms_View_Devices(string serial_number)
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Minimized;
            this.Hide();
            // Visible is set back to true after Hide, so the form ends up shown in its minimized
            // state rather than hidden.
            this.Visible = true;
            this.Text = "USB-BR SN  " + serial_number;
            notifyIcon1.Text = "USB-BR SN " + serial_number;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.BackColor = System.Drawing.Color.White;
            this.serial_number = serial_number;


            //Comming from config file
            bool master = true;
            // The path is built by plain concatenation, e.g. the AppData folder followed by
            // \USB_BR_Converter\config.txt.
            string app_data_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string sub_path = @"\USB_BR_Converter\config.txt";
            string config_file_path = app_data_path + sub_path;

            bool file_exist = File.Exists(config_file_path);
            // Separates "serial not listed", where a default Master line is appended, from
            // "listed", where the stored mode is used.
            bool device_found = false;

            if (file_exist)
            {
                using (StreamReader sr = File.OpenText(config_file_path))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The first space-separated token is the serial. The second token is read
                        // only when the first is non-empty, so a blank line yields device_sn ""
                        // and skips index 1.
                        string device_sn = line.Split(' ')[0];
                        string device_config = "";

                        if (device_sn != "") {
                             device_config = line.Split(' ')[1];
                        }
                       
 
                        // The comparison is exact and case-sensitive. The break means the first
                        // matching line wins, and later duplicates are ignored.
                        if (this.serial_number== device_sn) {
                            device_found = true;

                            // Only the exact text "Slave" selects slave mode. Any other second
                            // token, such as "slave" or "Master", leaves master true.
                            if (device_config == "Slave") {

                                 master = false;

                            }

                            break;
                        }
                    }
                    sr.Close();
                }


                // Runs after the using block has released the reader, so the append does not
                // compete with an open read handle on the same file.
                if (!device_found)
                {
                    //Add the progrm data entry 
                    File.AppendAllText(config_file_path, this.serial_number + " Master" + System.Environment.NewLine);

                    // Configuration of the tray will be set by default as master if not found in file

                    configure_tray_to_master();

                }
                else
                {


                    if (!master)   // if its slave then configure tray to slave otherwise set it to USB default master
                    {
                        configure_tray_to_slave();
                    }
                    else
                    {
                        configure_tray_to_master();
                    }
                }

            }
            else
            {
                // No configuration file so set defaults as per master , will need to create config file

                configure_tray_to_master(); // Default config master

                // File.Create does not create missing folders. If USB_BR_Converter does not exist
                // yet this throws and the catch logs it, and write_error_in_log_file creates that
                // folder.
                try
                {
                    // Create the file
                    File.Create(config_file_path).Dispose();

                    File.AppendAllText(config_file_path, this.serial_number + " Master" + System.Environment.NewLine);
                } catch (Exception e)
                {
                    write_error_in_log_file("System tray: Didn't find the config file and was not able to create it afterwards --> " + e);
                }
            }
        }

        /// <summary>
        /// The device is reconfigured first and the file updated second. configure_tray_to_master
        /// blocks the UI thread for about 2 seconds before set_device_config_to_master runs.
        /// </summary>
        private void master_button_Click(object sender, EventArgs e)
        {
            configure_tray_to_master();
            set_device_config_to_master();
        }


        /// <summary>
        /// Only the window is hidden. The tray icon stays, and double-clicking it calls Show again.
        /// </summary>
        private void Hide_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
        }

        private void Forms_View_Devices_Load(object sender, EventArgs e)
        {

        }

        private void slave_button_Click(object sender, EventArgs e)
        {
            configure_tray_to_slave();
            set_device_config_to_slave();
        }

        private void toolTip2_Popup(object sender, PopupEventArgs e)
        {

        }

        /// <summary>
        /// The tray menu item runs the same two steps as the Master button.
        /// </summary>
        private void set_to_master_Click(object sender, EventArgs e)
        {
            configure_tray_to_master();
            set_device_config_to_master();

        }
       
        /// <summary>
        /// The tray menu item runs the same two steps as the Slave button.
        /// </summary>
        private void set_to_slave_Click(object sender, EventArgs e)
        {
            configure_tray_to_slave();
            set_device_config_to_slave();

        }

        /// <summary>
        /// After Application.Exit returns, the tray icon is hidden and its Icon cleared so it
        /// leaves the notification area. Any exception is only written to the console.
        /// </summary>
        private void quit_on_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Application.Exit();
                notifyIcon1.Visible = false;
                notifyIcon1.Icon = null;
                this.Hide();
            } catch (Exception r)
            {
                Console.WriteLine(r.Message);
            }


        }

        /// <summary>
        /// The manual's path is handed to Process.Start. Any failure falls into the catch, which
        /// shows a folder path in a message box and logs the exception.
        /// </summary>
        private void help_Click(object sender, EventArgs e)
        {
            //Starts the PDF reader and opens the user manual from the AppData folder

            string app_data_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string sub_path = @"\USB_BR_Converter\USB_2_BR_user_manual.pdf";
            string manual_file_path = app_data_path + sub_path;

            try
            {
                Process.Start(manual_file_path);
            }
            catch (Exception r)
            {
                string filepath = @"C:\Program Files (x86)\Technica Engineering\USB to BR Converter";
                MessageBox.Show(filepath, "Access denied please browse your folder");
                write_error_in_log_file("System tray: Couldnt open the the user manual from the help button --> "+r);
            }
        }

        /// <summary>
        /// Finds the device, copies bytes into unmanaged memory and sends one vendor OUT control
        /// request whose wIndex is the register, then closes the device. It returns
        /// ControlTransfer's result. If no device matches, MyUsbDevice is still null at the
        /// transfer, and the exception that follows reaches the caller's catch.
        /// </summary>
        private static bool write_register(Int16 register, byte[] bytes,string my_serial_number)
        {


            // With the default serial string, the finder is given only the vendor and product IDs,
            // so the first device with that ID pair is taken.
            if (my_serial_number == "USB to BR converter")
            {
                // New devices defaults to USB to BR converter in firmware so we need to check for that 
                UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x0424, 0x9e00);
                // OpenUsbDevice returns null when nothing matches the finder, which triggers the
                // scan of all registered devices below.
                MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);
                if (MyUsbDevice == null)
                {
                    UsbRegDeviceList all_devices = UsbDevice.AllDevices;

                    foreach (UsbRegistry MyUsbregistry in all_devices)
                    {

                        // Every device that opens but has a different serial is closed and reset
                        // to null, so MyUsbDevice is non-null after the loop only when a serial
                        // matched.
                        if (MyUsbregistry.Open(out MyUsbDevice))
                        {
                            if (MyUsbDevice.Info.SerialString == my_serial_number)
                            {
                                Console.WriteLine("device found with matching serial number ");
                                break;
                            }
                            Console.WriteLine(MyUsbDevice.Info.SerialString);
                            Console.WriteLine(MyUsbDevice.Info.ToString());
                            MyUsbDevice.Close();
                            MyUsbDevice = null;
                        }
                    }
                }
            }
            else
            {
                if(my_serial_number != "USB to BR converter")
                
                {

                    // Here the finder also requires the serial, so only that particular converter
                    // matches.
                    UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x0424, 0x9e00, my_serial_number);

                    MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);

                    if (MyUsbDevice == null)
                    {
                        UsbRegDeviceList all_devices = UsbDevice.AllDevices;

                        foreach (UsbRegistry MyUsbregistry in all_devices)
                        {

                            if (MyUsbregistry.Open(out MyUsbDevice))
                            {
                                if (MyUsbDevice.Info.SerialString == my_serial_number)
                                {
                                    Console.WriteLine("device found with matching serial number ");
                                    break;
                                }
                                Console.WriteLine(MyUsbDevice.Info.SerialString);
                                Console.WriteLine(MyUsbDevice.Info.ToString());
                                MyUsbDevice.Close();
                                MyUsbDevice = null;
                            }
                        }
                    }
                }
             
            }

            bool success = false;

            // ControlTransfer

            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
            // The ControlTransfer overload used below takes an IntPtr, so the managed bytes are
            // copied into the block allocated above.
            Marshal.Copy(bytes, 0, buffer, bytes.Length);


            // send raide command packet

            UsbSetupPacket setup_packet = new UsbSetupPacket((int)(UsbCtrlFlags.RequestType_Vendor | UsbCtrlFlags.Direction_Out), 0xA0, 0, register, 0x04);


            int length_transferred;

            // length_transferred is not examined. Only the bool result is logged and returned.
            success = MyUsbDevice.ControlTransfer(ref setup_packet, buffer, bytes.Length, out length_transferred);
            // The device is closed after every write, so each of the ten writes in set_master or
            // set_slave searches for and reopens it.
            MyUsbDevice.Close();


            Console.WriteLine("Writing register " + register + ", control transfer worked? " + success.ToString() + "\n");

            return success;

        }

        private void toolTip1_Popup(object sender, PopupEventArgs e)
        {

        }
        private void progressBar1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends five pairs of writes, each a value to register 0x118 followed by a value to
        /// register 0x114, in the order shown. Return values of write_register are ignored, so only
        /// an exception stops the sequence partway.
        /// </summary>
        void set_master()
        {
            try
            {

                // One 4-byte buffer is reused for every write. Only bytes 0 and 1 change, and
                // bytes 2 and 3 stay zero.
                byte[] buffer = new byte[4];

                buffer[0] = 0x2F; // Link Driver Modes
                buffer[1] = 0x00;
                write_register(0x118, buffer,serial_number);

                buffer[0] = 0x83; // Link Driver Modes
                buffer[1] = 0x0F;
                write_register(0x114, buffer,serial_number);

                buffer[0] = 0x67; // Link Driver Drive Levels
                buffer[1] = 0xF1;
                write_register(0x118, buffer,serial_number);

                buffer[0] = 0xC3; // Link Driver Drive Levels Serial Read-back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                buffer[0] = 0x45; // Link Driver Pre-emphasis Settings
                buffer[1] = 0x00;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0x83; // Link Driver Pre-emphasis Serial Read-back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                buffer[0] = 0x00; // 100B_TEST mode (Conformance Testing) Master pulse on/off, Slave 100B_TEST disabled
                buffer[1] = 0x00;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0xC3; // 100B_TEST mode register serial read back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                // This byte is the only difference from set_slave, which writes 0x00 here.
                buffer[0] = 0x08; // Link master/slave configuration (Set as MASTER)
                buffer[1] = 0x02;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0x03; // Link master/slave config register serial read back
                buffer[1] = 0x08;
                write_register(0x114, buffer, serial_number);
            }
            catch (Exception e)
            {

                // Any exception reaches this catch, including the one from a device that was not
                // found. Writes after the failing one are skipped.
                MessageBox.Show("USB to Broadreach converter device not found !!!");
                write_error_in_log_file("System tray: USB to Br conveter device not found in set_master method --> " + e);
            }

        }

        /// <summary>
        /// Same ten writes as set_master, except buffer[0] of the master/slave configuration write.
        /// </summary>
        void set_slave()
        {
            try
            {
                byte[] buffer = new byte[4];

                // Set link mode to slave
                buffer[0] = 0x2F; // Link Driver Modes
                buffer[1] = 0x00;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0x83; // Link Driver Modes
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                buffer[0] = 0x67; // Link Driver Drive Levels
                buffer[1] = 0xF1;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0xC3; // Link Driver Drive Levels Serial Read-back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                buffer[0] = 0x45; // Link Driver Pre-emphasis Settings
                buffer[1] = 0x00;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0x83; // Link Driver Pre-emphasis Serial Read-back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                buffer[0] = 0x00; // 100B_TEST mode (Conformance Testing) Master pulse on/off, Slave 100B_TEST disabled
                buffer[1] = 0x00;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0xC3; // 100B_TEST mode register serial read back
                buffer[1] = 0x0F;
                write_register(0x114, buffer, serial_number);

                // 0x00 here versus 0x08 in set_master.
                buffer[0] = 0x00; // Link master/slave configuration (Set as slave)
                buffer[1] = 0x02;
                write_register(0x118, buffer, serial_number);

                buffer[0] = 0x03; // Link master/slave config register serial read back
                buffer[1] = 0x08;
                write_register(0x114, buffer, serial_number);
            }
            catch (Exception e)
            {

                MessageBox.Show("USB to Broadreach converter device not found !!!");
                write_error_in_log_file("System tray: USB to Br conveter device not found in set_slave method --> " + e);

            }

        }

        /// <summary>
        /// Rewrites the file only when this serial's line currently says Slave. If the serial is
        /// not listed nothing is written, and if the file is missing only an empty file is created.
        /// </summary>
        private void set_device_config_to_master()
        {


            string app_data_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string sub_path = @"\USB_BR_Converter\config.txt";
            string config_file_path = app_data_path + sub_path;

            bool file_exist = File.Exists(config_file_path);

            if (file_exist)
            {
                using (StreamReader sr = File.OpenText(config_file_path))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        string device_sn = line.Split(' ')[0];
                        string device_config = "";

                        if (device_sn != "")
                        {
                            device_config = line.Split(' ')[1];
                        }


                        if (this.serial_number == device_sn)
                        {
                            if(device_config == "Slave") // Change need as it was set to slave
                            {
                                // The reader is closed first so that File.WriteAllText can open
                                // the same file for writing. The later Close on the already closed
                                // reader has no further effect.
                                sr.Close();
                                string textToSearch = this.serial_number + " Slave";
                                string textToReplace = this.serial_number + " Master";

                                // Regex.Replace treats the text as a pattern and replaces every
                                // match in the whole file, e.g. "A1 Slave" becomes "A1 Master".
                                // Characters in the serial with regex meaning act as pattern
                                // syntax.
                                File.WriteAllText(config_file_path, Regex.Replace(File.ReadAllText(config_file_path), textToSearch, textToReplace));
                            }

                            break;
                        }
                    }
                    sr.Close();
                }

            }
            else
            {
                // Only an empty file is created, and no line for this serial is added. The
                // constructor's append runs only at startup.
                try
                {
                // Create the file
                   
                    File.Create(config_file_path).Dispose();
                   

                }
                catch (Exception r)
                {
                    Console.WriteLine("{0} Exception caught,Couldnt create config file");
                    write_error_in_log_file("System tray: Couldnt create the config file in set_device_config_to_master method --> " + r);
                }
            }
        }
        /// <summary>
        /// Mirror of set_device_config_to_master: it rewrites "&lt;serial&gt; Master" to
        /// "&lt;serial&gt; Slave" only when the matching line says Master.
        /// </summary>
        private void set_device_config_to_slave()
        {

            string app_data_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string sub_path = @"\USB_BR_Converter\config.txt";
            string config_file_path = app_data_path + sub_path;

            bool file_exist = File.Exists(config_file_path);

            if (file_exist)
            {
                using (StreamReader sr = File.OpenText(config_file_path))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        string device_sn = line.Split(' ')[0];
                        string device_config = "";

                        if (device_sn != "")
                        {
                            device_config = line.Split(' ')[1];
                        }


                        if (this.serial_number == device_sn)
                        {
                            if (device_config == "Master") // Need change as its set to master
                            {
                                // The reader is closed before rewriting the file, for the same
                                // reason as in set_device_config_to_master.
                                sr.Close();
                                string textToSearch = this.serial_number + " Master";
                                string textToReplace = this.serial_number + " Slave";

                                File.WriteAllText(config_file_path, Regex.Replace(File.ReadAllText(config_file_path), textToSearch, textToReplace));
                            }
                            break;
                        }
                    }
                    sr.Close();
                }

            }
            else
            {
                try
                {
                    // Create the file
                    File.Create(config_file_path).Dispose();


                }
                catch (Exception r)
                {
                    Console.WriteLine("{0} Exception caught,Couldnt create config file");
                    write_error_in_log_file("System tray: Couldnt create the config file in set_device_config_to_slave method --> " + r);
                }
            }
        }
        /// <summary>
        /// Appends one line, "&lt;date&gt; &lt;time&gt; &lt;message&gt;", to log.txt and creates
        /// the folder first when the file is missing. Exceptions thrown here are not caught and go
        /// back to the caller.
        /// </summary>
        public static void write_error_in_log_file(string exception)
        {

            string app_data_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string sub_path = @"\USB_BR_Converter\log.txt";
            string log_file_path = app_data_path + sub_path;


            bool file_exist = File.Exists(log_file_path);

            // In custom format strings, "/" and "tt" come from the current culture, so the date
            // separator and the AM/PM text depend on system settings.
            string currentDate = System.DateTime.Now.ToString("d/M/yyyy");
            string currentTime = System.DateTime.Now.ToString("h:mm:ss tt");


            if (file_exist)
            {

                File.AppendAllText(log_file_path, currentDate + " " + currentTime + " " + exception + System.Environment.NewLine);
            }
            else
            {
                // Create log file
                Directory.CreateDirectory(Path.GetDirectoryName(log_file_path));
                File.AppendAllText(log_file_path, currentDate + " " + currentTime + " " + exception + System.Environment.NewLine);

            }


        }

        /// <summary>
        /// Both buttons are disabled, the Master button and menu item are highlighted, and
        /// set_master writes the registers. The thread then sleeps 2000 ms, pumps queued messages
        /// with DoEvents while the buttons are still disabled, and re-enables them. The sleep
        /// blocks the UI thread.
        /// </summary>
        public void configure_tray_to_master()
        {
            this.master_button.Enabled = false;
            this.slave_button.Enabled = false;

            this.master_button.BackColor = Color.LightBlue;
            this.slave_button.BackColor = default(Color);

            set_to_master.BackColor = System.Drawing.Color.Gray;
            set_to_master.Checked = true;
            set_to_slave.BackColor = default(Color);
            set_to_slave.Checked = false;

            set_master();

            System.Threading.Thread.Sleep(2000);
            System.Windows.Forms.Application.DoEvents();

            this.master_button.Enabled = true;
            this.slave_button.Enabled = true;

        }

        /// <summary>
        /// Same steps as configure_tray_to_master with the roles swapped, but the menu items are
        /// updated before the buttons and no DoEvents call follows the sleep.
        /// </summary>
        public void configure_tray_to_slave()
        {
           
            set_to_slave.BackColor = System.Drawing.Color.Gray;
            set_to_slave.Checked = true;
            set_to_master.BackColor = default(Color);
            set_to_master.Checked = false;

            this.master_button.BackColor = default(Color);
            this.slave_button.BackColor = Color.LightBlue;

            this.master_button.Enabled = false;
            this.slave_button.Enabled = false;

            set_slave();

            System.Threading.Thread.Sleep(2000);

            this.master_button.Enabled = true;
            this.slave_button.Enabled = true;
        
        }




    }
}
