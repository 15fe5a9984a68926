// Stand-in for LibUsbDotNet 2.2, which NuGet does not serve: only the members the config tool and the tray app call.
// The USB bus is the folder named by the environment variable USB_BUS: a file "VVVV-PPPP-SERIAL" in it
// (hex vendor id, hex product id, serial number) is a plugged-in device. No USB_BUS: no devices.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class UsbDevice
    {
        private readonly UsbRegistry mUsbRegistry;
        private bool mOpen = true;

        internal UsbDevice(UsbRegistry usbRegistry)
        {
            mUsbRegistry = usbRegistry;
        }

        public static UsbRegDeviceList AllDevices
        {
            get
            {
                UsbRegDeviceList devices = new UsbRegDeviceList();
                string bus = Environment.GetEnvironmentVariable("USB_BUS");
                if (bus != null && Directory.Exists(bus))
                {
                    foreach (string path in Directory.GetFiles(bus))
                    {
                        string[] ids = Path.GetFileName(path).Split(new[] { '-' }, 3);
                        devices.Add(new UsbRegistry(path, Convert.ToInt32(ids[0], 16), Convert.ToInt32(ids[1], 16), ids[2]));
                    }
                }
                return devices;
            }
        }

        public UsbDeviceInfo Info
        {
            get { return new UsbDeviceInfo(mUsbRegistry.SerialNumber); }
        }

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder usbDeviceFinder)
        {
            UsbRegistry usbRegistry = AllDevices.Find(usbDeviceFinder);
            UsbDevice usbDevice = null;
            if (usbRegistry != null)
            {
                usbRegistry.Open(out usbDevice);
            }
            return usbDevice;
        }

        // A closed device answers no more requests.
        public bool Close()
        {
            bool was_open = mOpen;
            mOpen = false;
            return was_open;
        }

        // String descriptor 3 is the serial number.
        public bool GetString(out string stringData, short langId, byte stringIndex)
        {
            // This stub ignores langId and gives null for every index but 3. LibUsbDotNet reads
            // whichever string descriptor the device holds.
            stringData = mOpen && stringIndex == 3 ? mUsbRegistry.SerialNumber : null;
            return stringData != null;
        }

        // A vendor write (0xA0) appends "write RRRR B0 B1 B2 B3" to the device's file;
        // a vendor read (0xA1) returns the bytes last written to that register.
        public bool ControlTransfer(ref UsbSetupPacket setupPacket, IntPtr buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            string path = mUsbRegistry.DevicePath;
            if (!mOpen || !File.Exists(path))
            {
                return false;
            }

            string register = "write " + setupPacket.Index.ToString("X4") + " ";
            byte[] data = new byte[bufferLength];
            if (setupPacket.Request == 0xA0)
            {
                Marshal.Copy(buffer, data, 0, bufferLength);
                File.AppendAllText(path, register + BitConverter.ToString(data).Replace('-', ' ') + Environment.NewLine);
            }
            else if (setupPacket.Request == 0xA1)
            {
                string last_write = File.ReadAllLines(path).LastOrDefault(line => line.StartsWith(register));
                if (last_write != null)
                {
                    data = Array.ConvertAll(last_write.Substring(register.Length).Split(' '), b => Convert.ToByte(b, 16));
                }
                Marshal.Copy(data, 0, buffer, Math.Min(data.Length, bufferLength));
            }
            else
            {
                // Every request other than 0xA0 or 0xA1 fails in this stub. LibUsbDotNet passes
                // any request on to the device.
                return false;
            }

            lengthTransferred = bufferLength;
            return true;
        }
    }
}

namespace LibUsbDotNet.Info
{
    public class UsbDeviceInfo
    {
        internal UsbDeviceInfo(string serialString)
        {
            SerialString = serialString;
        }

        public string SerialString { get; }
    }
}

namespace LibUsbDotNet.DeviceNotify
{
}

namespace LibUsbDotNet.LudnMonoLibUsb
{
}
