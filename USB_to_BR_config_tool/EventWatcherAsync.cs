/*
 * Keeps one tray-application process running for each attached USB device with vendor 0x0424 and
 * product 0x9E00, keyed by the serial string read from the device. The constructor first scans the
 * devices already attached and launches a process for each one. It then starts two WMI watchers.
 * On an arrival event the present serials are compared with the dictionary's keys to find the new
 * device. On a removal event the comparison runs the other way, and the missing device's process
 * is killed and dropped. Separate static helpers send 4-byte vendor control transfers through the
 * shared MyUsbDevice, and configure_device opens that handle by serial and writes a fixed register
 * sequence.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Timers;
using MonoLibUsb;
using MonoLibUsb.Transfer;
using LibUsbDotNet.Main;
using LibUsbDotNet;
using System.Diagnostics;
using System.Management;
using System.IO;

namespace USB_to_BR_config_tool
{
    /// <summary>
    /// Instance state is the serial-to-process dictionary. The register helpers, the
    /// device-matching predicate and MyUsbDevice are static and shared by all instances.
    /// </summary>
    public class EventWatcherAsync
    {
        #region Private Members
        private static MonoLibUsb.MonoUsbTransferDelegate controlTransferDelegate;
        private static MonoUsbSessionHandle sessionHandle;
        #region configing related 

        /// <summary>
        /// The shared device handle that write_register and read_register use for every control
        /// transfer. configure_device assigns it, so it must be set before either helper is called.
        /// </summary>
        public static UsbDevice MyUsbDevice;
        #endregion

        #endregion
        public List<string> usb_bus_ids_plugged = new List<string>();
        /// <summary>
        /// Starts true, so the constructor runs the initial scan.
        /// </summary>
        public bool first_time = true;

        Dictionary<byte, Process> usb_devices_plugged_initially = new Dictionary<byte, Process>();
        /// <summary>
        /// Maps each tracked device's serial string to the tray-application process started for it.
        /// The arrival and removal handlers compare its keys with a fresh enumeration to decide
        /// which device changed. An entry must therefore be added exactly when a process is started
        /// and removed when that process is stopped.
        /// </summary>
        Dictionary<string, Process> usb_devices_plugged_in = new Dictionary<string, Process>();

        public EventWatcherAsync()
        {
            // The scan runs before the watchers start, so devices that are already attached get a
            // process and a dictionary entry. Without this baseline, the first arrival event would
            // compare the present devices against an empty dictionary.
            if (first_time)
            {
                start_initial_scan_devices();
                
            }

            // Two separate watchers are used so that each query's events reach their own handler.
            ManagementEventWatcher insert_watcher = new ManagementEventWatcher();
            ManagementEventWatcher remove_watcher = new ManagementEventWatcher();

            insert_watcher.EventArrived += new EventArrivedEventHandler(HandleEvent_arrival);
            remove_watcher.EventArrived += new EventArrivedEventHandler(HandleEvent_removal);

            // EventType 2 selects device-arrival events and 3 selects removal events of
            // Win32_DeviceChangeEvent. These events fire for any device class, which is why the
            // handlers re-enumerate the matching USB devices rather than reading the event's data.
            string query_inserted = "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2  ";
            string query_removed = "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3 ";

            WqlEventQuery arrival_query = new WqlEventQuery(query_inserted);
            WqlEventQuery removal_query = new WqlEventQuery(query_removed);

            insert_watcher.Query = arrival_query;
            remove_watcher.Query = removal_query;


            // Start returns at once. From then on, each matching event invokes the handler
            // registered above.
            insert_watcher.Start();
            remove_watcher.Start();
        }




        // when a device is plugged in
        private void HandleEvent_arrival(object sender, EventArrivedEventArgs e)
        {
            // Decides whether this event added one of the matching devices by comparing the
            // dictionary's keys with the serials present now.
            Console.WriteLine("Event arrived !");

            // Copies the keys so the list is a snapshot that does not change if the dictionary
            // changes later.
            List<string> initial_devices = new List<string>(usb_devices_plugged_in.Keys);
            List<string> devices_plugged_now = devices_plugged_in_now();

            // Proceeds only when at least one matching device is present and the present count
            // differs from the tracked count. An arrival of an unrelated device leaves both counts
            // equal and does nothing. Example: tracked {A} and present [A, B] gives 1 != 2, so the
            // new serial B is looked up.
            if (devices_plugged_now.Count!= 0 & ( devices_plugged_now.Count != initial_devices.Count))
            {
                // If every present serial is already in the snapshot, the helper returns the
                // string "none", and that string is passed on like a serial.
                string device_just_plugged_in = device_just_plugged_in_now(initial_devices, devices_plugged_now);

                try
                {
                    // Launches the tray application with the serial as its single quoted argument.
                    // Process.Start throws if the executable cannot be started, and that exception
                    // lands in the catch below.
                    Process p = Process.Start(@"C:\Program Files (x86)\Technica Engineering\USB to BR Converter\USB_to_BR_system_tray_app.exe", quote_argument(device_just_plugged_in));
                    // Dictionary.Add throws if the serial is already a key, so that case is also
                    // caught and logged.
                    usb_devices_plugged_in.Add(device_just_plugged_in, p);
                }
                catch (Exception ex)
                {
                    // Failures are written to the application-data log instead of being rethrown,
                    // so one failed launch does not stop later events from being handled.
                    write_error_in_log_file("Config Tool: Couldnt start the System tray app at the HandleEvent_arrival method --> " + ex);

                }
                


            }

        }


        /// <summary>
        /// Returns the first serial in devices_plugged_now that is not in
        /// devices_was_plugged_before_event, or "none" if every present serial was already known.
        /// </summary>
        public static string device_just_plugged_in_now(List<string> devices_was_plugged_before_event, List<string> devices_plugged_now)
        {
            string device_just_plugged_in = "none";

            // When nothing was tracked, the first present serial is taken directly. The arrival
            // handler only calls this with a non-empty devices_plugged_now, so the index is valid
            // from there.
            if(devices_was_plugged_before_event.Count== 0)
            {
                device_just_plugged_in = devices_plugged_now[0];
                
            }
            else if(devices_was_plugged_before_event.Count!= 0)
            {
                // Scans in enumeration order and stops at the first unknown serial, so if two
                // devices appear between events only one is returned. Example: before [A] and now
                // [A, B, C] returns B.
                foreach (string device_serial_number in devices_plugged_now)
                {
                    if(devices_was_plugged_before_event.Contains(device_serial_number))
                    {
                        // skip
                    }
                    else
                    {
                        device_just_plugged_in = device_serial_number;
                        break;

                    }
                }
            }

            return device_just_plugged_in;

        }

        // when a device is removed
        private void HandleEvent_removal(object sender, EventArrivedEventArgs e)
        {

            // All removal work is done in device_is_unplugged. The event's own data is not
            // examined.
            device_is_unplugged();



            Console.WriteLine("Event arrived-----------------> device removed!");

            

        }

        /// <summary>
        /// Finds which tracked device disappeared and stops its tray process, branching on how many
        /// devices are currently tracked.
        /// </summary>
        private void device_is_unplugged()
        {           


            // With nothing tracked there is no process to stop, so only a message is printed.
            if (usb_devices_plugged_in.Count == 0)
            {
                Console.WriteLine("nothing was plugged in ");
            }
            else if (usb_devices_plugged_in.Count == 1)
            {
                Console.WriteLine("one was plugged in ");

                // A single tracked device counts as removed only when no matching device is
                // present at all. If one matching device is still present, nothing is changed.
                if(devices_plugged_in_now().Count== 0)
                {
                    List<string> initial_devices = new List<string>(usb_devices_plugged_in.Keys);
                    // HasExited decides between simply dropping the entry and killing the process
                    // first. Either way the entry is removed, so the dictionary keeps matching the
                    // processes that were started.
                    bool process_status = usb_devices_plugged_in[initial_devices[0]].HasExited;

                    if(process_status)
                    {
                        usb_devices_plugged_in.Remove(initial_devices[0]);
                    }
                    else if((process_status==false))
                    {
                        usb_devices_plugged_in[initial_devices[0]].Kill();
                        usb_devices_plugged_in.Remove(initial_devices[0]);

                    }


                }
                else if (devices_plugged_in_now().Count == 1)
                {
                    //Do nothing
                }
            }
            else if (usb_devices_plugged_in.Count != 0 & ( usb_devices_plugged_in.Count != 1))
            {
                // With two or more devices tracked, the counts are compared first. Equal counts
                // mean the removal event was for some other device.
                List<string> devices_plugged_now = devices_plugged_in_now();

                if(devices_plugged_now.Count == usb_devices_plugged_in.Count)
                {
                    
                }
                else
                {
                    List<string> devices_was_plugged = new List<string>(usb_devices_plugged_in.Keys);

                    // Returns the first tracked serial that is no longer present. Example: tracked
                    // {A, B, C} and present [A, C] gives B.
                    string device_to_remove_serial_number = device_removed( devices_was_plugged,  devices_plugged_now);

                    // "none" means every tracked serial is still present, so nothing is stopped.
                    if (device_to_remove_serial_number != "none")
                    { 
                        bool process_status = usb_devices_plugged_in[device_to_remove_serial_number].HasExited;

                        if (process_status)
                        {
                            usb_devices_plugged_in.Remove(device_to_remove_serial_number);
                        }
                        else if ((process_status == false))
                        {
                            // Kill ends the still-running tray process before its entry is
                            // removed.
                            usb_devices_plugged_in[device_to_remove_serial_number].Kill();
                            usb_devices_plugged_in.Remove(device_to_remove_serial_number);

                        }
                    }
                }
                
               
            }

        }
        /// <summary>
        /// Enumerates devices matching vendor 0x0424 and product 0x9E00 and returns their serial
        /// strings. A device that cannot be opened, or whose string read fails, is left out, so the
        /// list can be shorter than the number of matching devices. It is empty when no device
        /// matches.
        /// </summary>
        private static List<string> devices_plugged_in_now()
        {
            List<string> serial_numbers = new List<string>();

            // The filtered list is built again for the loop below. This Count check only skips the
            // loop when nothing matches.
            if (UsbDevice.AllDevices.FindAll(new UsbDeviceFinder(0x0424, 0x9E00)).Count != 0 )
            {
                foreach (UsbRegistry regDev in UsbDevice.AllDevices.FindAll(new UsbDeviceFinder(0x0424, 0x9E00)))
                {

                    UsbDevice myUsbDevice;
                    // A device that fails to open is skipped without a message.
                    if (!regDev.Open(out myUsbDevice))
                    {
                        continue;
                    }
                    string result;

                    // Reads string descriptor index 3 with language ID 0x0409. The result is
                    // treated as the device's serial and becomes the dictionary key elsewhere.
                    if (myUsbDevice.GetString(out result, 0x0409, 3))
                    {
                        serial_numbers.Add(result);
                    }
                    else
                    {
                        Console.WriteLine("Failed retrieving device' serial number");
                    }
                    // Each device is closed right after its string is read, so no handle stays
                    // open between events.
                    myUsbDevice.Close();


                }
            }


            return serial_numbers;


        }


        /// <summary>
        /// Mirror of device_just_plugged_in_now: returns the first serial in devices_was_plugged
        /// that is missing from devices_plugged_now, or "none" if there is no such serial.
        /// </summary>
        private static string device_removed(List<string> devices_was_plugged, List<string> devices_plugged_now)
        {
            string device_removed = "none";

            foreach (string device_serial_number in devices_was_plugged)
            {
                if (devices_plugged_now.Contains(device_serial_number))
                {
                    //remain plugged in
                    // skip

                }
                else
                {
                    // removed
                    device_removed = device_serial_number;
                    // Stops at the first missing serial, so at most one device is reported per
                    // removal event.
                    break;
                }
            }

            return device_removed;

        }


        /// <summary>
        /// Wraps the argument in double quotes after doubling each backslash and putting a
        /// backslash before each double quote, so a serial containing spaces reaches the tray app
        /// as one argument. Example: a\b becomes "a\\b" and ab"c becomes "ab\"c". A null argument
        /// is returned unchanged.
        /// </summary>
        private static string quote_argument(string argument)
        {
            if (argument == null)
            {
                return argument;
            }

            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }


        #region The device locator and control transfer callbacks
        /// <summary>
        /// Matches a MonoLibUsb profile whose descriptor has vendor 0x0424 and product 0x9E00.
        /// </summary>
        private static bool MyVidPidPredicate(MonoLibUsb.Profile.MonoUsbProfile profile)
        {
            bool foundIt;

            // ProductID is a short, and 0x9E00 (40448) exceeds short.MaxValue. The unchecked cast
            // therefore turns it into -25088, which is the value the comparison uses.
            if (profile.DeviceDescriptor.VendorID == 0x0424 && profile.DeviceDescriptor.ProductID == unchecked ((short)0x9E00))
            {
                foundIt = true;
            }
            else
            {
                foundIt = false;
            }

            return foundIt;
        }

        /// <summary>
        /// Completion callback for an asynchronous MonoLibUsb transfer. It wakes whichever thread
        /// is waiting on the event whose GCHandle was stored as the transfer's user data.
        /// </summary>
        private static void ControlTransferCB(MonoUsbTransfer transfer)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(transfer.PtrUserData);
            // The user data must be a GCHandle to a ManualResetEvent. Any other target makes
            // doneEvent null, and the Set call then throws.
            ManualResetEvent doneEvent = gcHandle.Target as ManualResetEvent;
            doneEvent.Set();
        }
        #endregion


        /**
         * This function writes to specific registers 
         **/
        private static bool  write_register(short register, byte[] bytes, UsbDevice device_to_configure)
        {
            // Sends bytes to register as a vendor OUT control transfer (request 0xA0, value 0,
            // index set to register) on the static MyUsbDevice. It returns whether ControlTransfer
            // reported success.
            bool write_register = false;

            int index_for_transfer_buffer = 0;

            // This ControlTransfer overload takes an IntPtr buffer, so the payload is first copied
            // into unmanaged memory sized to bytes.Length.
            IntPtr transferBuffer = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, transferBuffer, bytes.Length);

            // The setup packet's length field is fixed at 4, so callers pass 4-byte payloads, as
            // every call in configure_device does.
            UsbSetupPacket setupPacket = new UsbSetupPacket(
                                                                                       (int)(UsbCtrlFlags.RequestType_Vendor | UsbCtrlFlags.Direction_Out),

                                                                                       0xA0,
                                                                                       0,
                                                                                       register,
                                                                                       4);

            int transferredLength;
            // The bool from ControlTransfer becomes the method's result.
            write_register = MyUsbDevice.ControlTransfer(ref setupPacket, transferBuffer, bytes.Length, out transferredLength);

            Console.WriteLine("Writing register " + register + ", control transfer worked? " + (MonoUsbError)index_for_transfer_buffer + "\n");

            return write_register;



        }


        /**
         * This function reads from specific registers 
         **/
        private static byte[] read_register(short register)
        {

            // Reads 4 bytes from register with a vendor IN control transfer (request 0xA1, value
            // 0, index set to register) on the static MyUsbDevice, and returns them.
            byte[] data = new byte[4];
            IntPtr transferBuffer = Marshal.AllocHGlobal(data.Length);
            bool read_register = false;


            UsbSetupPacket setupPacket = new UsbSetupPacket(
                                                                                        (int)(UsbCtrlFlags.RequestType_Vendor | UsbCtrlFlags.Direction_In),
                                                                                        0xA1,
                                                                                        0,
                                                                                        register,
                                                                                        4);

            int transferredLength;


            // transferredLength receives the number of bytes actually returned, and the copy below
            // depends on it.
            read_register = MyUsbDevice.ControlTransfer(ref setupPacket, transferBuffer, data.Length, out transferredLength);

            Console.WriteLine("Reading register " + register + ", control transfer worked? " + (read_register).ToString() + "\n");

            // Only transferredLength bytes are copied back, so after a short read the tail of data
            // keeps its initial zeros.
            Marshal.Copy(transferBuffer, data, 0, transferredLength);
            int real_data_length = 0;

            // Counts the leading non-zero bytes, for the log only. Example: received 12 34 00 56
            // with transferredLength 4 gives real_data_length 2.
            for (; real_data_length < transferredLength && data[real_data_length] != 0; ++real_data_length) ;
            Console.WriteLine("Got " + transferredLength + " bytes (" + real_data_length + ") for first read from BR chip, " + "DATA OUT: " + BitConverter.ToString(data));

            // The full 4-byte array is returned, whatever real_data_length is.
            return data;
        }

        /// <summary>
        /// Startup pass over the matching devices. For each device that opens and yields a serial,
        /// it starts a tray process unless that serial is already tracked. It follows the same
        /// open, read and close steps as devices_plugged_in_now.
        /// </summary>
        void start_initial_scan_devices()
        {
            if (UsbDevice.AllDevices.FindAll(new UsbDeviceFinder(0x0424, 0x9E00)).Count != 0)
            {
                foreach (UsbRegistry regDev in UsbDevice.AllDevices.FindAll(new UsbDeviceFinder(0x0424, 0x9E00)))
                {

                    UsbDevice myUsbDevice;
                    if (!regDev.Open(out myUsbDevice))
                    {
                        continue;
                    }
                    string result;

                    if (myUsbDevice.GetString(out result, 0x0409, 3))
                    {
                        Console.WriteLine(" e e e e e e e e e: "+ result);
                        // The ContainsKey check keeps Dictionary.Add below from throwing when two
                        // enumerated devices report the same serial.
                        bool key_exists = usb_devices_plugged_in.ContainsKey(result);

                        if (key_exists)
                        {
                            Console.WriteLine("key found");
                        }
                        else
                        {
                            Console.WriteLine("configuring device");

                            try
                            {
                                // Same launch as in HandleEvent_arrival. A failure is logged and
                                // the loop moves on to the next device.
                                Process p = Process.Start(@"C:\Program Files (x86)\Technica Engineering\USB to BR Converter\USB_to_BR_system_tray_app.exe", quote_argument(result));
                                Console.WriteLine("configuring device");
                                usb_devices_plugged_in.Add(result, p);

                            }
                            catch (Exception ex)
                            {
                                write_error_in_log_file("Config Tool: Couldnt start the System tray app at the start_initial_scan_devices method --> " + ex);

                            }

                           
                        }

                        
                    }
                    else
                    {
                        Console.WriteLine("Failed");
                    }
                    // The device is closed whether or not the string read succeeded.
                    myUsbDevice.Close();


                }
            }
            else
            {
                Console.WriteLine("nothing was pluggged in initially");
            }


        }


        /// <summary>
        /// Appends one line to log.txt in a USB_BR_Converter folder under the user's roaming
        /// application-data folder. Each line holds the date, then the time, then the message.
        /// </summary>
        public static void write_error_in_log_file(string  exception)
        {
            string appData_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // The sub-path starts with a backslash, so plain concatenation yields a path inside
            // the application-data folder.
            string sub_path = @"\USB_BR_Converter\log.txt";
            string log_file_path = appData_path + sub_path;

            bool file_exists = File.Exists(log_file_path);
            // Date and time use culture-sensitive custom formats: day and month without leading
            // zeros, and a 12-hour clock with an AM/PM designator.
            string current_date = DateTime.Now.ToString("d/M/yyyy");
            string current_time = DateTime.Now.ToString("h:mm:ss tt");

            if(file_exists)
            {
                File.AppendAllText(log_file_path, current_date +" " + current_time + " "+ exception + Environment.NewLine);
            }
            
            else
            {
                // The folder may not exist on first use. CreateDirectory builds it, and does
                // nothing if it already exists, before AppendAllText creates the file.
                Directory.CreateDirectory(Path.GetDirectoryName(log_file_path));
                File.AppendAllText(log_file_path, current_date + " " + current_time + " " + exception + Environment.NewLine);
            }

        }

        /// <summary>
        /// Opens the device with the given serial into the static MyUsbDevice, then writes a fixed
        /// sequence of 4-byte values to registers 0x114 and 0x118, in the order listed.
        /// </summary>
        private void configure_device(string device_serial_number)
        {
            // The finder matches on vendor, product and serial, so OpenUsbDevice returns null when
            // no attached device has that serial.
            UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x0424, 0x9E00, device_serial_number);

            MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);
            if (MyUsbDevice == null)
            {
                // Fallback search over every registered device, ignoring vendor and product and
                // comparing Info.SerialString. The loop breaks on the first match and leaves
                // MyUsbDevice as that device. If nothing matches, MyUsbDevice holds whatever the
                // last Open call assigned.
                UsbRegDeviceList allLibUsbDevices = UsbDevice.AllDevices;


                foreach (UsbRegistry regDev in allLibUsbDevices)
                {
                    if (regDev.Open(out MyUsbDevice))
                    {
                        if (MyUsbDevice.Info.SerialString == device_serial_number)
                        {
                            Console.WriteLine("device found with matching serial number ");
                            break;
                        }

                        Console.WriteLine(MyUsbDevice.Info.SerialString);
                        Console.WriteLine(MyUsbDevice.Info.ToString());
                    }

                }

            }


            // One 4-byte buffer is reused for every write. Each group of assignments overwrites
            // all four bytes before the next write_register call, so each write sends exactly the
            // values set just above it.
            byte[] bytes = new byte[4];

            Console.WriteLine("\n Trying to read Broadcom LRE PHY Identifier \n");
            bytes = new byte[4];
            bytes[0] = 0x81;
            bytes[1] = 0x08;
            bytes[2] = 0x00;
            bytes[3] = 0x00;

            Console.WriteLine("\n Trying to read Broadcom LRE PHY Identifier \n");
            bytes = new byte[4];
            bytes[0] = 0x81;
            bytes[1] = 0x08;
            bytes[2] = 0x00;
            bytes[3] = 0x00;

            // From here the writes follow a repeating pattern: two writes to 0x114, then one write
            // to 0x118 whose fourth byte is 0x9E. A single 0x114 write comes at the very start and
            // another at the very end.
            write_register(0x114, bytes, MyUsbDevice);
            bytes[0] = 0x28;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x0E;
            // This is the only 0x114 write whose fourth byte is non-zero (0x0E). Every later 0x114
            // write ends in 0x00.
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x00;
            bytes[1] = 0x0C;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0xC3;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            // The 0x114 pairs alternate between one starting with 0x83 then 0x81 and one whose
            // first bytes are in the 0xC_ range. Every pair write has 0x0F as its second byte.
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x12;
            bytes[1] = 0x03;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0x83;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81;
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x0B;
            bytes[1] = 0x03;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x0A;
            bytes[1] = 0x03;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC0;
            bytes[1] = 0x34;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x66;
            bytes[1] = 0x01;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x20;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            // This pair starts with 0xC2 rather than 0xC3. The values are sent exactly as written.
            bytes[0] = 0xC2; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x2D;
            bytes[1] = 0x01;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x52;
            bytes[1] = 0x9B;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            // Here the second write of the pair uses 0xC2 where most pairs use 0xC1.
            bytes[0] = 0xC2; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x2E;
            bytes[1] = 0x01;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);


            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x4D;
            bytes[1] = 0xA0;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC2; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x11;
            bytes[1] = 0x08;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            // The first two bytes of this 0x118 payload are zero, leaving only the trailing 0x9E.
            // The same payload appears again further down.
            bytes[0] = 0x00;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xD3;
            bytes[1] = 0x01;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x00;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1;
            bytes[1] = 0x01;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xF7;
            bytes[1] = 0xA5;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x1D;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x11;
            bytes[1] = 0x34;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x20;
            bytes[1] = 0x08;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x01;
            bytes[1] = 0x04;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x2F;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x67;
            bytes[1] = 0xF1;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x45;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x83; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x81; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x00;
            bytes[1] = 0x00;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0xC3; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0xC1; // set bit 7 and set bits 2 for reading
            bytes[1] = 0x0F;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            write_register(0x114, bytes, MyUsbDevice);

            bytes[0] = 0x08;
            bytes[1] = 0x02;
            bytes[2] = 0x00;
            bytes[3] = 0x9E;
            write_register(0x118, bytes, MyUsbDevice);

            bytes[0] = 0x03;
            bytes[1] = 0x08;
            bytes[2] = 0x00;
            bytes[3] = 0x00;
            // The sequence ends with a lone 0x114 write that is not followed by a 0x118 write.
            write_register(0x114, bytes, MyUsbDevice);

        }
    }


    /// <summary>
    /// Holds the process entry point, which keeps the watcher alive.
    /// </summary>
    class Program : ServiceBase
    {
        static void Main(string[] args)
        {

            // running is never set to true, so the loop below only ends when the process is
            // terminated.
            bool running = false;



            // Construction does the initial scan and starts both WMI watchers. After it returns,
            // all further work happens in the event handlers.
            EventWatcherAsync event_watcher = new EventWatcherAsync();




            while (!running)
            {
                // Sleeping keeps the main thread alive at almost no CPU cost while the watcher
                // events are handled on other threads.
                Thread.Sleep(1000);

            }

        }
    }
}
