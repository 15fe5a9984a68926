using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USB_to_BR_converter.Tests
{
    // A folder for one test: the programs run in it, AppData is its app/ and the USB bus its bus/.
    // Windows paths are names in the current folder under Mono, so AppData\USB_BR_Converter\log.txt is the file "app\USB_BR_Converter\log.txt".
    public sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, a new folder for each Sandbox.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "usb_br_" + Guid.NewGuid().ToString("N"));

        public Sandbox()
        {
            Directory.CreateDirectory(AppData);
            Directory.CreateDirectory(Bus);
            // Mono takes ApplicationData from XDG_CONFIG_HOME, and started programs inherit these
            // variables. Both variables are process-wide, which is why the assembly disables
            // parallel tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("USB_BUS", Bus);
        }

        public string AppData => Path.Combine(Folder, "app");

        public string Bus => Path.Combine(Folder, "bus");

        public string Log => ReadOrEmpty(InAppData("log.txt"));

        public string InAppData(string name) => AppData + "\\USB_BR_Converter\\" + name;

        public string Here(string name) => Path.Combine(Folder, name);

        public static string ReadOrEmpty(string path) => File.Exists(path) ? File.ReadAllText(path) : "";

        // Writes a file; a script is made executable, so Process.Start runs it.
        public string Write(string name, string text = "")
        {
            string path = Here(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (text.StartsWith("#!"))
            {
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
            return path;
        }

        // Starts a program of the suite, in this folder, as its users start it. Mono names a process after the runtime's file,
        // so the runtime is a copy named after the program: then Process.GetProcessesByName finds it by its own name.
        public Process Start(string program, string arguments = "")
        {
            string runtime = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime", program);
            if (!File.Exists(runtime))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(runtime));
                // The runtime copy is made once for each program and kept for later tests.
                File.Copy("/usr/bin/mono-sgen", runtime);
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe");
            // UseShellExecute is false, so the runtime copy starts directly in the sandbox folder.
            return Process.Start(new ProcessStartInfo(runtime, "\"" + exe + "\" " + arguments) { WorkingDirectory = Folder, UseShellExecute = false });
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Checks every 100 ms until the deadline. One last check after it counts a condition
            // met just at the end.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                if (condition())
                {
                    return true;
                }
            }
            return condition();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
