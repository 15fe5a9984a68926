// Stand-in for LibUsbDotNet 2.2's LibUsbDotNet.Main types that the programs call (see UsbDevice.cs).
// UsbRegDeviceList is not here: each program compiles its own copy.
using System;

namespace LibUsbDotNet.Main
{
    public class UsbRegistry
    {
        internal UsbRegistry(string devicePath, int vid, int pid, string serialNumber)
        {
            DevicePath = devicePath;
            Vid = vid;
            Pid = pid;
            SerialNumber = serialNumber;
        }

        internal string DevicePath { get; }

        internal string SerialNumber { get; }

        public int Vid { get; }

        public int Pid { get; }

        /// <summary>
        /// In this stub, Open always returns true with a new UsbDevice built from this registry; in
        /// LibUsbDotNet, Open returns false when the device cannot be opened.
        /// </summary>
        public bool Open(out UsbDevice usbDevice)
        {
            usbDevice = new UsbDevice(this);
            return true;
        }
    }

    public class UsbDeviceFinder
    {
        private readonly int mVid;
        private readonly int mPid;
        private readonly string mSerialNumber;

        public UsbDeviceFinder(int vid, int pid) : this(vid, pid, null)
        {
        }

        public UsbDeviceFinder(int vid, int pid, string serialNumber)
        {
            mVid = vid;
            mPid = pid;
            mSerialNumber = serialNumber;
        }

        public bool Check(UsbRegistry usbRegistry)
        {
            return usbRegistry.Vid == mVid && usbRegistry.Pid == mPid
                && (mSerialNumber == null || usbRegistry.SerialNumber == mSerialNumber);
        }
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(int requestType, int request, int value, int index, int length)
        {
            RequestType = (byte)requestType;
            Request = (byte)request;
            Value = (short)value;
            Index = (short)index;
            Length = (short)length;
        }
    }

    [Flags]
    public enum UsbCtrlFlags : byte
    {
        Direction_Out = 0x00,
        RequestType_Vendor = 0x40,
        Direction_In = 0x80
    }
}
