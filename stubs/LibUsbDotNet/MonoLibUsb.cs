// Stand-in for the MonoLibUsb names of LibUsbDotNet 2.2 that the config tool declares (see UsbDevice.cs).
using System;

namespace MonoLibUsb
{
    public delegate void MonoUsbTransferDelegate(Transfer.MonoUsbTransfer transfer);

    public class MonoUsbSessionHandle
    {
    }

    public enum MonoUsbError
    {
        Success = 0
    }
}

namespace MonoLibUsb.Transfer
{
    public struct MonoUsbTransfer
    {
        public IntPtr PtrUserData;
    }
}

namespace MonoLibUsb.Profile
{
    public class MonoUsbDeviceDescriptor
    {
        public short VendorID;
        public short ProductID;
    }

    public class MonoUsbProfile
    {
        public MonoUsbDeviceDescriptor DeviceDescriptor;
    }
}
