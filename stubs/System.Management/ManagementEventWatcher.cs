// Stand-in for WMI's System.Management, which throws NotImplementedException under Mono: only what the config tool calls.
// A Win32_DeviceChangeEvent query watches the USB_BUS folder (see stubs/LibUsbDotNet): a device file that
// appears raises EventArrived for EventType = 2, one that disappears for EventType = 3.
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; }
    }

    public class ManagementEventWatcher
    {
        private FileSystemWatcher mBusWatcher;

        public event EventArrivedEventHandler EventArrived;

        public WqlEventQuery Query { get; set; }

        public void Start()
        {
            string bus = Environment.GetEnvironmentVariable("USB_BUS");
            Match event_type = Regex.Match(Query.QueryString, @"Win32_DeviceChangeEvent\s+WHERE\s+EventType\s*=\s*([23])\b", RegexOptions.IgnoreCase);
            if (bus == null || !Directory.Exists(bus) || !event_type.Success)
            {
                return;
            }

            mBusWatcher = new FileSystemWatcher(bus);
            // one event at a time, as WMI delivers them to a watcher
            FileSystemEventHandler raise = (sender, e) =>
            {
                lock (mBusWatcher)
                {
                    EventArrived?.Invoke(this, new EventArrivedEventArgs());
                }
            };
            if (event_type.Groups[1].Value == "2")
            {
                mBusWatcher.Created += raise;
            }
            else
            {
                mBusWatcher.Deleted += raise;
            }
            mBusWatcher.EnableRaisingEvents = true;
        }
    }
}
