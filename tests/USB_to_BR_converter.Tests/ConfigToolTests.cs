/*
 * Starts the built config tool as its own process on the sandbox's bus folder and checks from
 * outside which tray apps it runs and what they write to the converters. Running tray apps are
 * found by reading process command lines under /proc, so each check polls with Sandbox.WaitFor.
 * Every run ends by killing the config tool and all tray apps, before the sandbox folder is
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using USB_to_BR_config_tool;
using Xunit;

namespace USB_to_BR_converter.Tests
{
    // The config tool runs as its users run it; it starts the tray app through the launcher that stubs/install_tray_app_launcher.sh
    // puts where the code starts it, here the tray app built beside the tests.
    public class ConfigToolTests
    {
        public ConfigToolTests()
        {
            // Climbs to the first ancestor holding a stubs folder; trimming the slash makes even
            // the first step go up, from "/r/tests/bin/" to "/r/tests", where GetDirectoryName
            // alone would only drop the slash.
            string repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repository, "stubs")))
            {
                repository = Path.GetDirectoryName(repository.TrimEnd('/'));
            }
            // xUnit builds a new instance for each test, so the launcher is put in place, and the
            // script has finished, before every test starts the config tool.
            Process.Start("sh", "\"" + repository + "/stubs/install_tray_app_launcher.sh\" \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USB_to_BR_system_tray_app.exe") + "\"").WaitForExit();
        }

        // The running tray apps and their serial numbers, from their command lines: mono, the tray app, the serial number.
        static Dictionary<int, string> Tray_apps()
        {
            Dictionary<int, string> tray_apps = new Dictionary<int, string>();
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    // The arguments are separated by NUL characters, so a serial with a space,
                    // like "SN 1", stays one element; index 1 is the program and index 2 the
                    // serial, keyed below by the process id.
                    string[] command_line = File.ReadAllText(process + "/cmdline").Split('\0');
                    if (command_line.Length > 2 && command_line[1].EndsWith("USB_to_BR_system_tray_app.exe"))
                    {
                        tray_apps[int.Parse(Path.GetFileName(process))] = command_line[2];
                    }
                }
                catch (Exception)
                {
                    // not a process, or one that has ended
                }
            }
            return tray_apps;
        }

        static bool Tray_apps_are(params string[] serials)
        {
            // Serials are compared in ordinal order, so callers list them that way: "SN 1" comes
            // before "SN2" because a space sorts below '2'. A serial run by two tray apps appears
            // twice and fails the match.
            return Tray_apps().Values.OrderBy(serial => serial, StringComparer.Ordinal).SequenceEqual(serials);
        }

        // Runs the config tool in the sandbox, then ends it and the tray apps.
        static void With_config_tool(Sandbox sandbox, Action run)
        {
            Process config_tool = sandbox.Start("USB_to_BR_config_tool");
            try
            {
                run();
            }
            finally
            {
                // Runs even when an assertion throws, so no process outlives the test; it kills
                // every tray app seen in /proc, not only those of this sandbox.
                config_tool.Kill();
                foreach (int tray_app in Tray_apps().Keys)
                {
                    Process.GetProcessById(tray_app).Kill();
                }
            }
        }

        static void Assert_configured(string converter)
        {
            // Ten lines is the length of the write sequence, so the comparison waits until all of
            // it is written.
            Assert.True(Sandbox.WaitFor(() => File.ReadAllLines(converter).Length == 10));
            Assert.Equal(SystemTrayAppTests.Sequence("Master"), File.ReadAllLines(converter));
        }

        [Fact]
        public void At_start_each_converter_plugged_in_gets_a_tray_app_with_its_serial_number()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string first = sandbox.Write("bus/0424-9E00-SN 1");
                string second = sandbox.Write("bus/0424-9E00-SN2");
                string not_a_converter = sandbox.Write("bus/046D-C077-SN3");

                With_config_tool(sandbox, () =>
                {
                    Assert.True(Sandbox.WaitFor(() => Tray_apps_are("SN 1", "SN2")));
                    Assert_configured(first);
                    Assert_configured(second);
                });

                // Read after the tray apps are killed: a device with another vendor id must get no
                // writes at all.
                Assert.Equal("", File.ReadAllText(not_a_converter));
            }
        }

        [Fact]
        public void A_converter_plugged_in_while_it_runs_gets_its_tray_app_and_another_device_gets_none()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string first = sandbox.Write("bus/0424-9E00-SN1");

                With_config_tool(sandbox, () =>
                {
                    Assert_configured(first);
                    // Creating a device file is a plug-in; the other device comes first, so a tray
                    // app started for it would break the set expected below.
                    sandbox.Write("bus/046D-C077-SN3");
                    string second = sandbox.Write("bus/0424-9E00-SN2");

                    Assert.True(Sandbox.WaitFor(() => Tray_apps_are("SN1", "SN2")));
                    Assert_configured(second);
                });
            }
        }

        [Fact]
        public void A_converter_unplugged_has_its_tray_app_ended_and_the_others_go_on()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string first = sandbox.Write("bus/0424-9E00-SN1");
                string second = sandbox.Write("bus/0424-9E00-SN2");

                With_config_tool(sandbox, () =>
                {
                    Assert_configured(first);
                    Assert_configured(second);

                    // Deleting a device file is an unplug; the tray app for SN2 must keep running.
                    File.Delete(first);
                    Assert.True(Sandbox.WaitFor(() => Tray_apps_are("SN2")));

                    File.Delete(second);
                    Assert.True(Sandbox.WaitFor(() => Tray_apps_are()));
                });
            }
        }

        [Fact]
        public void The_serial_just_plugged_in_is_the_first_one_not_plugged_in_before()
        {
            // The result is the first serial of the current list missing from the earlier one; in
            // the second case SN2 and SN1 are skipped whatever their order.
            Assert.Equal("SN1", EventWatcherAsync.device_just_plugged_in_now(new List<string>(), new List<string> { "SN1" }));
            Assert.Equal("SN3", EventWatcherAsync.device_just_plugged_in_now(new List<string> { "SN1", "SN2" }, new List<string> { "SN2", "SN1", "SN3" }));
        }
    }
}
