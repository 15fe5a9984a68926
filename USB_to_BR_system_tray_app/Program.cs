using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.LudnMonoLibUsb;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace USB_to_BR_system_tray_app
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string serial_number;

            // Exactly one argument is taken as the serial number. No argument, or more than one,
            // falls back to the default name, which this code treats as not started with a serial.
            if (args.Length == 1)
            {
                serial_number = args[0];
            }
            else
            {
                serial_number = "USB to BR converter";
            }

            // If the Serial number(Argument) is passed off by the main GUI app it will run the tray,
            // In tray you have to select master or slave to write to device

            if (serial_number != "USB to BR converter")
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // The form gets the serial number, so it works only on the converter with that
                // serial.
                Application.Run(new Forms_View_Devices(serial_number));
            }
            else
            {
                // If the Serial number(Argument)  if not passed from the main app and serial number is USB to Br converter , which is default then exit. 
                //Because the case could be that the main app is running

                if (serial_number == "USB to BR converter")
                {

                    // No message loop runs here, so Main just returns and the process exits with
                    // code 0.
                    Application.Exit();
                }
            }

        }




    }

}
