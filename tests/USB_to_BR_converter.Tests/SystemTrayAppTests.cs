/*
 * Tests the tray app both as a separate process started with a serial number and as a
 * Forms_View_Devices form built inside the test process, whose constructor already sets the
 * converter from config.txt. Results are read from the bus's device files, which record every
 * register write, and from config.txt and log.txt in AppData. Private controls are reached by
 * reflection and clicked with PerformClick, and a Windows Forms timer closes message boxes so no
 * test waits on a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using USB_to_BR_system_tray_app;
using Xunit;

namespace USB_to_BR_converter.Tests
{
    // The tray app runs here in the test's own process (Forms_View_Devices as Program joins it), or as users run it (mono, a serial number).
    public class SystemTrayAppTests
    {
        // The register writes of set_master and set_slave: they differ in the link master/slave configuration.
        public static string[] Sequence(string mode)
        {
            // Ten writes alternating between registers 0118 and 0114, in the form the device file
            // records them; only the ninth depends on the mode.
            return new[] { "write 0118 2F 00 00 00", "write 0114 83 0F 00 00", "write 0118 67 F1 00 00", "write 0114 C3 0F 00 00",
                "write 0118 45 00 00 00", "write 0114 83 0F 00 00", "write 0118 00 00 00 00", "write 0114 C3 0F 00 00",
                mode == "Master" ? "write 0118 08 02 00 00" : "write 0118 00 02 00 00", "write 0114 03 08 00 00" };
        }

        static Sandbox With_config(params string[] lines)
        {
            Sandbox sandbox = new Sandbox();
            // InAppData names a file directly inside app/, so no USB_BR_Converter folder needs to
            // exist.
            File.WriteAllLines(sandbox.InAppData("config.txt"), lines);
            return sandbox;
        }

        static T Field<T>(Forms_View_Devices form, string name)
        {
            // Reads a private instance field by name; for a name that is no field, GetField
            // returns null and the call throws.
            return (T)typeof(Forms_View_Devices).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Click(Forms_View_Devices form, string control)
        {
            object item = Field<object>(form, control);
            // PerformClick is looked up on the item's runtime type, so buttons and tray menu items
            // share this helper.
            item.GetType().GetMethod("PerformClick").Invoke(item, null);
        }

        // Runs an action while a timer on this thread closes each message box it shows; returns their captions.
        static List<string> Closing_message_boxes(Action action)
        {
            List<string> captions = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which a shown message box
            // keeps pumping, so a tick can close the box and let the action go on.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Every open form but the app's own is taken for a message box; the list is
                    // copied first because closing a form removes it from OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => !(form is Forms_View_Devices)).ToList())
                    {
                        captions.Add(box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        [Fact]
        public void Start_with_a_new_serial_records_it_as_Master_and_sets_that_converter_to_Master()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string converter = sandbox.Write("bus/0424-9E00-SN1");
                string other_converter = sandbox.Write("bus/0424-9E00-SN2");
                string not_a_converter = sandbox.Write("bus/046D-C077-SN1");

                Process tray_app = sandbox.Start("USB_to_BR_system_tray_app", "SN1");
                try
                {
                    // The app is killed once config.txt has content; the converter file is checked
                    // afterwards, so its ten writes must be finished by then.
                    Assert.True(Sandbox.WaitFor(() => Sandbox.ReadOrEmpty(sandbox.InAppData("config.txt")) != ""));
                }
                finally
                {
                    tray_app.Kill();
                }

                Assert.Equal(Sequence("Master"), File.ReadAllLines(converter));
                Assert.Equal(new[] { "SN1 Master" }, File.ReadAllLines(sandbox.InAppData("config.txt")));
                // The other device shares the serial SN1, so matching on serial alone would fail
                // here.
                Assert.Equal("", File.ReadAllText(other_converter) + File.ReadAllText(not_a_converter));
            }
        }

        [Fact]
        public void Start_without_a_serial_number_exits_at_once()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string converter = sandbox.Write("bus/0424-9E00-USB to BR converter");

                Process tray_app = sandbox.Start("USB_to_BR_system_tray_app");

                Assert.True(tray_app.WaitForExit(15000));
                // Without a serial the app must end by itself, with exit code 0, and touch neither
                // device nor config.
                Assert.Equal(0, tray_app.ExitCode);
                Assert.Equal("", File.ReadAllText(converter));
                Assert.False(File.Exists(sandbox.InAppData("config.txt")));
            }
        }

        [Fact]
        public void Start_with_a_serial_stored_as_Slave_sets_the_converter_to_Slave_and_names_window_and_tray_icon()
        {
            using (Sandbox sandbox = With_config("SN0 Master", "SN1 Slave", "SN2 Master"))
            {
                string converter = sandbox.Write("bus/0424-9E00-SN1");

                using (Forms_View_Devices form = new Forms_View_Devices("SN1"))
                {
                    // The window title has two spaces before the serial, the tray icon's text one.
                    Assert.Equal("USB-BR SN  SN1", form.Text);
                    Assert.Equal("USB-BR SN SN1", Field<NotifyIcon>(form, "notifyIcon1").Text);
                    Assert.True(Field<ToolStripMenuItem>(form, "set_to_slave").Checked);
                }

                // Only the constructor ran, so these are the Slave writes it applied from the
                // stored line; config.txt keeps its three lines unchanged.
                Assert.Equal(Sequence("Slave"), File.ReadAllLines(converter));
                Assert.Equal(new[] { "SN0 Master", "SN1 Slave", "SN2 Master" }, File.ReadAllLines(sandbox.InAppData("config.txt")));
            }
        }

        [Fact]
        public void A_new_serial_is_added_to_config_txt_after_the_serials_already_there()
        {
            using (Sandbox sandbox = With_config("SN0 Slave", "SN2 Slave"))
            {
                string converter = sandbox.Write("bus/0424-9E00-SN1");

                using (new Forms_View_Devices("SN1"))
                {
                }

                Assert.Equal(Sequence("Master"), File.ReadAllLines(converter));
                // The new serial goes after the existing lines as Master, not sorted in.
                Assert.Equal(new[] { "SN0 Slave", "SN2 Slave", "SN1 Master" }, File.ReadAllLines(sandbox.InAppData("config.txt")));
            }
        }

        [Fact]
        public void On_first_run_without_the_AppData_folder_the_converter_is_set_to_Master_and_the_failure_is_logged()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string converter = sandbox.Write("bus/0424-9E00-SN1");
                // Under Mono AppData follows XDG_CONFIG_HOME, so pointing it at a folder that does
                // not exist makes creating config.txt fail; the next Sandbox sets the variable
                // back.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sandbox.Here("first_run/app"));

                using (new Forms_View_Devices("SN1"))
                {
                }

                // The failed config write must not keep the converter from being set.
                Assert.Equal(Sequence("Master"), File.ReadAllLines(converter));
                Assert.Contains("System tray: Didn't find the config file and was not able to create it afterwards --> System.IO.DirectoryNotFoundException",
                    Sandbox.ReadOrEmpty(sandbox.Here("first_run/app\\USB_BR_Converter\\log.txt")));
            }
        }

        [Theory]
        [InlineData("master_button", "Slave", "Master")]
        [InlineData("set_to_master", "Slave", "Master")]
        [InlineData("slave_button", "Master", "Slave")]
        [InlineData("set_to_slave", "Master", "Slave")]
        public void Master_and_Slave_by_button_or_tray_menu_set_the_converter_and_its_line_in_config_txt(string control, string mode_before, string mode)
        {
            using (Sandbox sandbox = With_config("SN0 " + mode_before, "SN1 " + mode_before, "SN2 " + mode_before))
            {
                string converter = sandbox.Write("bus/0424-9E00-SN1");
                string other_converter = sandbox.Write("bus/0424-9E00-SN2");

                using (Forms_View_Devices form = new Forms_View_Devices("SN1"))
                {
                    // Clears the writes the constructor made, so only those of the click are
                    // compared.
                    File.WriteAllText(converter, "");
                    Click(form, control);
                }

                Assert.Equal(Sequence(mode), File.ReadAllLines(converter));
                Assert.Equal("", File.ReadAllText(other_converter));
                // Only SN1's line changes, and it keeps its place in the file.
                Assert.Equal(new[] { "SN0 " + mode_before, "SN1 " + mode, "SN2 " + mode_before }, File.ReadAllLines(sandbox.InAppData("config.txt")));
            }
        }

        [Fact]
        public void A_converter_that_is_not_on_the_bus_gives_a_message_and_a_log_line_and_no_other_device_is_written()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string other_converter = sandbox.Write("bus/0424-9E00-SN1");
                string not_a_converter = sandbox.Write("bus/046D-C077-SN2");

                // Built and disposed inside the action, so the box shown while the constructor
                // runs is closed by the timer; SN3 has no device file on the bus.
                List<string> message_boxes = Closing_message_boxes(() => new Forms_View_Devices("SN3").Dispose());

                Assert.Single(message_boxes);
                Assert.Contains("System tray: USB to Br conveter device not found in set_master method --> System.NullReferenceException", sandbox.Log);
                Assert.Equal("", File.ReadAllText(other_converter) + File.ReadAllText(not_a_converter));
            }
        }

        [Fact]
        public void Help_opens_the_user_manual_from_AppData_else_gives_a_message_and_a_log_line()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("bus/0424-9E00-SN1");
                // Process.Start maps AppData\USB_BR_Converter\USB_2_BR_user_manual.pdf to this path; a script there stands in for the PDF reader.
                string manual = sandbox.Write("app/USB_BR_Converter/USB_2_BR_user_manual.pdf", "#!/bin/sh\ntouch \"$0.opened\"\n");

                using (Forms_View_Devices form = new Forms_View_Devices("SN1"))
                {
                    Click(form, "help");
                    // The script runs as its own process, so its marker file is polled for.
                    Assert.True(Sandbox.WaitFor(() => File.Exists(manual + ".opened")));
                    Assert.Equal("", sandbox.Log);

                    File.Delete(manual);
                    // With the manual gone, the click must show exactly one box with this caption
                    // and log the failure.
                    Assert.Equal(new[] { "Access denied please browse your folder" }, Closing_message_boxes(() => Click(form, "help")));
                    Assert.Contains("System tray: Couldnt open the the user manual from the help button --> ", sandbox.Log);
                }
            }
        }

        [Fact]
        public void Send_to_System_Tray_hides_the_window_a_double_click_on_the_tray_icon_shows_it_and_Quit_ends_the_app()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("bus/0424-9E00-SN1");
                List<bool> visible = new List<bool>();
                NotifyIcon tray_icon = null;
                // Stays -1 until Quit is clicked, then counts ticks still arriving; the final
                // assert needs 0, so Quit must end the message loop before the next tick.
                int ticks_after_quit = -1;
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        if (!Application.MessageLoop)
                        {
                            return; // the constructor's DoEvents: Program has not run the form yet
                        }
                        if (ticks_after_quit >= 0)
                        {
                            if (++ticks_after_quit == 50)
                            {
                                Application.ExitThread(); // Quit did not end the app: end the test
                            }
                            return;
                        }
                        Forms_View_Devices form = Application.OpenForms.OfType<Forms_View_Devices>().Single();
                        tray_icon = Field<NotifyIcon>(form, "notifyIcon1");
                        visible.Add(form.Visible);
                        Click(form, "send_to_system_tray");
                        visible.Add(form.Visible);
                        // Invokes the icon's protected OnMouseDoubleClick with a two-click
                        // left-button event, as a user's double click would raise it.
                        typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(tray_icon, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                        visible.Add(form.Visible);
                        Click(form, "application_quit");
                        ticks_after_quit = 0;
                    };
                    timer.Start();

                    // Runs the app's own entry point with serial SN1 on this thread; it returns
                    // when its message loop ends, by Quit or by the ExitThread fallback after 50
                    // ticks.
                    typeof(Forms_View_Devices).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "SN1" } });
                }

                Assert.Equal(0, ticks_after_quit);
                Assert.Equal(new[] { true, false, true }, visible);
                // Quit must also hide the tray icon.
                Assert.False(tray_icon.Visible);
            }
        }
    }
}
