/*
 * Drives MainForm end to end against a Board file: the shown readings, a failed start, the timer
 * refresh, both buttons, device arrival and removal, and the startup shortcut. Open sets up what
 * Application.Run would. SendDeviceChange builds a device-change broadcast in unmanaged memory and
 * delivers it to the form through Mono's XplatUI.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BatteryMonitor;
using Xunit;

namespace Tests {
    public class MainFormTests {
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        // Opens the window as Program does, with the window thread's synchronization context that
        // Application.Run would install.
        private static MainForm Open() {
            // The context must be set before Show, since OnShown reads
            // SynchronizationContext.Current when it creates the HID watcher.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MainForm form = new MainForm();
            form.Show();
            // DoEvents pumps the queued messages, so the form's load and shown handlers have run
            // before the test reads the controls.
            Application.DoEvents();
            return form;
        }

        // Nothing on Linux sends WM_DEVICECHANGE: Mono's XplatUI delivers it to the window, as
        // Windows would, with a device-interface broadcast of the HID class for this path.
        private static void SendDeviceChange(MainForm form, int code, string path) {
            // The character width picks both the encoding and the buffer size. With 2-byte
            // characters the block is 28 + 256 × 2 = 540 bytes, leaving room for 256 characters
            // after the 28-byte header.
            int width = Marshal.SystemDefaultCharSize;
            int size = 28 + 256 * width;
            byte[] block = new byte[size];
            // The block's size goes at offset 0, a type field at 4 and the class GUID at 12. A
            // path longer than 256 characters would not fit, and CopyTo would throw.
            BitConverter.GetBytes(size).CopyTo(block, 0);
            BitConverter.GetBytes(5).CopyTo(block, 4);
            new Guid("4D1E55B2-F16F-11CF-88CB-001111000030").ToByteArray().CopyTo(block, 12);
            (width == 1 ? Encoding.ASCII : Encoding.Unicode).GetBytes(path).CopyTo(block, 28);

            // The message carries a pointer, so the block is copied to unmanaged memory, which
            // stays allocated until the send and the following DoEvents are done.
            IntPtr broadcast = Marshal.AllocHGlobal(size);
            try {
                Marshal.Copy(block, 0, broadcast, size);
                Assembly forms = typeof(Form).Assembly;
                Type msg = forms.GetType("System.Windows.Forms.Msg");
                // SendMessage on the Windows Forms assembly's XplatUI is found by reflection, by
                // its name and its four parameter types.
                MethodInfo send = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
                // The event code goes in wParam and the block's address in lParam.
                send.Invoke(null, new object[] { form.Handle, Enum.ToObject(msg, 0x0219), (IntPtr)code, broadcast });
                Application.DoEvents();
            } finally {
                Marshal.FreeHGlobal(broadcast);
            }
        }

        [Fact]
        public void ShowsTheBoardsReadings() {
            using (new Board()) {
                MainForm form = Open();
                Assert.Equal("Device: Online    Sleep: Awake", form.DeviceLabel.Text);
                Assert.Equal("Model: BI-300    Version: 1.02    Battery Plus cards: 2", form.InformationLabel.Text);
                Assert.Contains("Battery 2: 64%  29.8 °C  charging: False  present: True", form.BatteryLabel.Text);
                Assert.Contains("Output: 18.6 W  1.55 A  12 V", form.ChargerLabel.Text);
                Assert.True(form.FunctionEnabled[2].Checked);
                Assert.Equal(600, form.Sec4.Value);
                form.Close();
            }
        }

        [Fact]
        public void ShowsAFailedStartAndFailedReads() {
            // A path with no file behind it makes Start fail, and no Board is made here, so
            // nothing has to be deleted.
            Environment.SetEnvironmentVariable("ZALRORIO_DEVICE", Path.Combine(Path.GetTempPath(), "no-such-board.txt"));
            MainForm form = Open();
            Assert.Equal("The BI-300 driver failed to start.", form.MessageLabel.Text);
            Assert.Equal("Device: CommunicationFailed    Sleep: ReadFailed", form.DeviceLabel.Text);
            Assert.Equal("Model: N/A    Version: N/A    Battery Plus cards: 0", form.InformationLabel.Text);
            form.Close();
        }

        [Fact]
        public void FollowsTheBoardOnTheTimer() {
            using (Board board = new Board()) {
                MainForm form = Open();
                board["Percent1"] = "12";
                // The one-second timer only ticks through the message loop, so the test pumps
                // messages for up to 3 seconds until a tick shows the new Percent1.
                DateTime end = DateTime.Now.AddSeconds(3);
                while (!form.BatteryLabel.Text.StartsWith("Battery 1: 12%") && DateTime.Now < end) {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.StartsWith("Battery 1: 12%", form.BatteryLabel.Text);
                form.Close();
            }
        }

        [Fact]
        public void ApplyWritesTheFunctions() {
            using (Board board = new Board()) {
                MainForm form = Open();
                form.FunctionEnabled[0].Checked = false;
                form.Watt2.Value = 9;
                form.ApplyButton.PerformClick();
                Assert.Equal("Functions applied.", form.MessageLabel.Text);
                Assert.Equal("0", board["Enabled1"]);
                Assert.Equal("9", board["Watt2"]);
                // Sec2 was never touched, yet Apply writes every field, so the sample's 60 is
                // written back.
                Assert.Equal("60", board["Sec2"]);
                form.Close();
            }
        }

        [Fact]
        public void ShippingModeReachesTheBoard() {
            using (Board board = new Board()) {
                MainForm form = Open();
                // Index 1 is Battery 2, which SetShippingMode sends as 2.
                form.ShippingBattery.SelectedIndex = 1;
                form.ShippingButton.PerformClick();
                Assert.Equal("2", board["ShippingMode"]);
                Assert.Equal("Shipping mode set: Battery 2.", form.MessageLabel.Text);
                form.Close();
            }
        }

        [Fact]
        public void FollowsTheBoardsArrivalAndRemoval() {
            using (Board board = new Board()) {
                MainForm form = Open();
                board["Sec1"] = "45";

                // PID_0301 does not match the form's PID 0x0300, so the arrival handler does not
                // run: Sec1 keeps 30 and the message stays empty, though the board now holds 45.
                SendDeviceChange(form, DBT_DEVICEARRIVAL, @"\\?\HID#VID_04D8&PID_0301#7&1A2B3C4D&0&0000#{4D1E55B2-F16F-11CF-88CB-001111000030}");
                Assert.Equal(30, form.Sec1.Value);
                Assert.Equal("", form.MessageLabel.Text);

                // With the matching PID, the arrival handler rereads the functions, so Sec1
                // becomes 45.
                SendDeviceChange(form, DBT_DEVICEARRIVAL, @"\\?\HID#VID_04D8&PID_0300#7&1A2B3C4D&0&0000#{4D1E55B2-F16F-11CF-88CB-001111000030}");
                Assert.Equal(45, form.Sec1.Value);
                Assert.StartsWith("BI-300 arrived", form.MessageLabel.Text);

                SendDeviceChange(form, DBT_DEVICEREMOVECOMPLETE, @"\\?\HID#VID_04D8&PID_0300#7&1A2B3C4D&0&0000#{4D1E55B2-F16F-11CF-88CB-001111000030}");
                Assert.StartsWith("BI-300 removed", form.MessageLabel.Text);
                form.Close();
            }
        }

        [Fact]
        public void SavesAStartupShortcutToTheProgram() {
            using (new Board()) {
                MainForm form = Open();
                form.ShortcutButton.PerformClick();
                // The shortcut's path is whatever follows the fixed prefix in the form's message.
                string path = form.MessageLabel.Text.Substring("Startup shortcut saved: ".Length);
                try {
                    Assert.Contains("TargetPath=" + typeof(MainForm).Assembly.Location, File.ReadAllLines(path));
                } finally {
                    File.Delete(path);
                }
                form.Close();
            }
        }
    }
}
