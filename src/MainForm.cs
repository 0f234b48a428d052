/*
 * Shows a window that reads the BI-300 board through the static BatteryManagement API and lets the
 * user change its functions, set shipping mode and add a startup shortcut. OnLoad starts the
 * driver, fills every label and the function controls, and starts a one-second timer that
 * refreshes only the status labels. OnShown then attaches an HID watcher to the finished window
 * handle. Its arrival event rereads status and functions, and its removal event rereads status.
 * The buttons write the controls back to the board, and closing stops the timer before the driver.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Microsoft.VisualBasic;
using WindowProcedure;
using ZalroRio;

namespace BatteryMonitor {
    internal class MainForm : Form {
        // The BI-300's USB ids, which HID matches in each device broadcast.
        internal const ushort VID = 0x04D8;
        internal const ushort PID = 0x0300;

        internal readonly Label DeviceLabel = new Label() { AutoSize = true };
        internal readonly Label InformationLabel = new Label() { AutoSize = true };
        internal readonly Label BatteryLabel = new Label() { AutoSize = true };
        internal readonly Label ChargerLabel = new Label() { AutoSize = true };
        internal readonly Label MessageLabel = new Label() { AutoSize = true };

        /// <summary>
        /// Index i holds the box for Function i + 1, which ReadFunction and Apply pair with
        /// Enabled1 to Enabled4.
        /// </summary>
        internal readonly CheckBox[] FunctionEnabled = new CheckBox[4];
        /// <summary>
        /// Each spinner spans the whole int range, so any value the board returns fits when
        /// ReadFunction sets Value, and the (int) casts in Apply cannot overflow.
        /// </summary>
        internal readonly NumericUpDown Sec1 = Number();
        internal readonly NumericUpDown Sec2 = Number();
        internal readonly NumericUpDown Watt2 = Number();
        internal readonly NumericUpDown Sec4 = Number();
        internal readonly Button ApplyButton = new Button() { Text = "Apply", AutoSize = true };

        /// <summary>
        /// DropDownList allows only the three items, so SelectedIndex + 1 in SetShippingMode is 1,
        /// 2 or 3.
        /// </summary>
        internal readonly ComboBox ShippingBattery = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly Button ShippingButton = new Button() { Text = "Set shipping mode", AutoSize = true };
        internal readonly Button ShortcutButton = new Button() { Text = "Start at logon", AutoSize = true };

        // Reads the board again every second, so that the window follows it.
        private readonly System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer() { Interval = 1000 };

        private HID Device;

        public MainForm() {
            Text = "BI-300 Battery Monitor";
            ClientSize = new Size(640, 330);

            // The boxes must exist before Row(FunctionEnabled) below adds them to the layout.
            for (int i = 0; i < FunctionEnabled.Length; i++) {
                FunctionEnabled[i] = new CheckBox() { Text = "Function " + (i + 1), AutoSize = true };
            }
            // Battery 1 is 1 and battery 2 is 2; any other number puts both into shipping mode.
            ShippingBattery.Items.AddRange(new object[] { "Battery 1", "Battery 2", "Both batteries" });
            // Selecting the first item keeps SetShippingMode from computing -1 + 1 = 0 when
            // nothing is chosen.
            ShippingBattery.SelectedIndex = 0;

            // Rows stack top to bottom without wrapping, and AutoScroll adds a scroll bar when
            // they outgrow the window.
            FlowLayoutPanel panel = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, AutoScroll = true, WrapContents = false };
            panel.Controls.AddRange(new Control[] {
                DeviceLabel, InformationLabel, BatteryLabel, ChargerLabel,
                Row(FunctionEnabled),
                Row(Caption("Sec1"), Sec1, Caption("Sec2"), Sec2, Caption("Watt2"), Watt2, Caption("Sec4"), Sec4, ApplyButton),
                Row(ShippingBattery, ShippingButton, ShortcutButton),
                MessageLabel
            });
            Controls.Add(panel);

            ApplyButton.Click += Apply;
            ShippingButton.Click += SetShippingMode;
            ShortcutButton.Click += CreateShortcut;
            // Ticks refresh only the status labels and not the function controls, so edits that
            // have not been applied yet are left alone.
            Timer.Tick += (sender, e) => ReadStatus();
        }

        private static NumericUpDown Number() {
            return new NumericUpDown() { Minimum = int.MinValue, Maximum = int.MaxValue, Width = 80 };
        }

        private static Label Caption(string text) {
            return new Label() { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        private static FlowLayoutPanel Row(params Control[] controls) {
            FlowLayoutPanel row = new FlowLayoutPanel() { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            return row;
        }

        /// <summary>
        /// Start comes first, but the reads run even when it fails; they then show the library's
        /// failure values, such as Device: CommunicationFailed and Model: N/A.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            if (!BatteryManagement.Start()) {
                MessageLabel.Text = "The BI-300 driver failed to start.";
            }
            ReadStatus();
            ReadFunction();
            Timer.Start();
        }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            // HID subclasses the window, so its handle must be complete: not yet in OnLoad.
            Device = new HID(Handle, SynchronizationContext.Current, VID, PID);
            // An arrival also reloads the function controls from the board, replacing any
            // unapplied edits with the board's stored values.
            Device.DeviceArrived += (sender, args) => {
                MessageLabel.Text = "BI-300 arrived: " + args.Path;
                ReadStatus();
                ReadFunction();
            };
            // After a removal only the status is reread, and the function controls keep their last
            // values.
            Device.DeviceRemoved += (sender, args) => {
                MessageLabel.Text = "BI-300 removed: " + args.Path;
                ReadStatus();
            };
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            // The timer stops first, so that no tick reads the board after the driver is stopped.
            Timer.Stop();
            BatteryManagement.Stop();
            base.OnFormClosed(e);
        }

        private void ReadStatus() {
            DeviceLabel.Text = String.Format("Device: {0}    Sleep: {1}", BatteryManagement.CheckDevice(), BatteryManagement.GetSleep());

            BatteryManagement.Information information = BatteryManagement.GetInformation();
            InformationLabel.Text = String.Format("Model: {0}    Version: {1}    Battery Plus cards: {2}", information.Model, information.Version, information.Amount);

            BatteryManagement.Battery battery = BatteryManagement.GetBattery();
            // The arguments alternate between the batteries: {0}, {2}, {4} and {6} fill the first
            // line, and {1}, {3}, {5} and {7} fill the second. With Percent2 64 and Temperature2
            // 29.8, the second line starts Battery 2: 64%  29.8 °C.
            BatteryLabel.Text = String.Format(
                "Battery 1: {0}%  {2} °C  charging: {4}  present: {6}\nBattery 2: {1}%  {3} °C  charging: {5}  present: {7}\nAC present: {8}",
                battery.Percent1, battery.Percent2, battery.Temperature1, battery.Temperature2,
                battery.Charging1, battery.Charging2, battery.Present1, battery.Present2, battery.PresentAC);

            BatteryManagement.Charger charger = BatteryManagement.GetCharger();
            ChargerLabel.Text = String.Format(
                "Ambient temperature 1: {0} °C    Ambient temperature 2: {1} °C\nOutput: {2} W  {3} A  {4} V",
                charger.AmbientTemperature1, charger.AmbientTemperature2, charger.OutputPower, charger.OutputCurrent, charger.OutputVoltage);
        }

        private void ReadFunction() {
            BatteryManagement.Function function = BatteryManagement.GetFunction();
            FunctionEnabled[0].Checked = function.Enabled1;
            FunctionEnabled[1].Checked = function.Enabled2;
            FunctionEnabled[2].Checked = function.Enabled3;
            FunctionEnabled[3].Checked = function.Enabled4;
            // Setting Value outside Minimum and Maximum would throw, which the int-wide range from
            // Number rules out.
            Sec1.Value = function.Sec1;
            Sec2.Value = function.Sec2;
            Watt2.Value = function.Watt2;
            Sec4.Value = function.Sec4;
        }

        private void Apply(object sender, EventArgs e) {
            // The constructor takes the four flags, then Sec1, Sec2, Watt2 and Sec4, so every
            // field is written, including those the user left unchanged.
            BatteryManagement.Function function = new BatteryManagement.Function(
                FunctionEnabled[0].Checked, FunctionEnabled[1].Checked, FunctionEnabled[2].Checked, FunctionEnabled[3].Checked,
                (int)Sec1.Value, (int)Sec2.Value, (int)Watt2.Value, (int)Sec4.Value);
            MessageLabel.Text = BatteryManagement.SetFunction(function) ? "Functions applied." : "Failed to apply the functions.";
        }

        private void SetShippingMode(object sender, EventArgs e) {
            // Index 0, 1 or 2 becomes battery 1, 2 or 3, so picking Both batteries sends 3.
            int battery = ShippingBattery.SelectedIndex + 1;
            MessageLabel.Text = BatteryManagement.SetShippingMode(battery)
                ? "Shipping mode set: " + ShippingBattery.Text + "."
                : "Failed to set shipping mode.";
        }

        // Saves a shortcut to the program in the user's Startup folder, so that it starts at logon.
        private void CreateShortcut(object sender, EventArgs e) {
            string program = Assembly.GetExecutingAssembly().Location;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "BatteryMonitor.lnk");

            object shell = Interaction.CreateObject("WScript.Shell");
            // CreateObject returns a plain object, so CreateShortcut is called by late binding and
            // its result is cast to IWshShortcut.
            IWshShortcut shortcut = (IWshShortcut)shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
            shortcut.TargetPath = program;
            shortcut.WorkingDirectory = Path.GetDirectoryName(program);
            // The ",0" suffix picks the first icon in the program file.
            shortcut.IconLocation = program + ",0";
            shortcut.Description = Text;
            shortcut.WindowStyle = 1;
            shortcut.Save();
            // FullName gives the full path of the saved shortcut, and MainFormTests reads that
            // path back from this message.
            MessageLabel.Text = "Startup shortcut saved: " + shortcut.FullName;
        }
    }
}
