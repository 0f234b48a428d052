using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
    /// <summary>
    /// Battery management solution based on API for c#
    /// </summary>
    public static class BatteryManagement
    {
        /// <summary>
        /// Every entry point below is resolved from this file at the first call, not at load. If
        /// the file is missing, the first public call throws DllNotFoundException instead of
        /// returning false.
        /// </summary>
        private const string DLL = @"ZalroRio.dll";

        /// <summary>Setup and initialization of the executable</summary>
        /// <returns>ture = success to setup and initialze of the executable.<br />false = failed to setup and initialze of the executable.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementStart", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementStart();

        /// <summary>Cleanup and closing of the executable</summary>
        /// <returns>ture = success to cleanup and closing of the executable.<br />false = failed to cleanup and closing of the executable.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementStop", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementStop();

        /// <summary>Get the BI-300 Firmware Alive Status</summary>
        /// <param name="alive">False if BI-300 Firmware is not Alive.<br />True if BI-300 Firmware is Alive.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementCheckDevice", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementCheckDevice([MarshalAs(UnmanagedType.I1)] out bool alive);

        /// <summary>Get the BI-300 Sleeping Status</summary>
        /// <param name="sleep">False if BI-300 is not in sleep.<br />True if BI-300 is in sleep.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementGetSleep", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementGetSleep([MarshalAs(UnmanagedType.I1)] out bool sleep);

        /// <summary>Get the BI-300 Information</summary>
        /// <param name="info">Get the information from the BI-300 Firmware.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementGetInformation", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementGetInformation(ref INFO info);

        /// <summary>Get the battery voltage status (RS-15)</summary>
        /// <param name="bat">The battery voltage status.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementGetBattery", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementGetBattery(ref BAT bat);

        /// <summary>Get the charger status</summary>
        /// <param name="chg">The charger status.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementGetCharger", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementGetCharger(ref CHG chg);

        /// <summary>Get the 4 function of the BI-300 Firmware</summary>
        /// <param name="func">The information of the 4 function in the BI-300 Firmware.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementGetFunction", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementGetFunction(ref FUNC func);

        /// <summary>Set the 4 function of the BI-300 Firmware</summary>
        /// <param name="func">The value to set the 4 function of the BI-300 Firmware.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementSetFunction", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementSetFunction(FUNC func);

        /// <summary>Set the shipping mode for RS-15</summary>
        /// <param name="battery">The battery count of shipping mode.
        /// Battery = 1, Run battery 1 shipping mode.
        /// Battery = 2, Run battery 2 shipping mode.
        /// Others, Run both battery 1 and 2 shipping mode.</param>
        /// <returns>True if can get the information from the BI-300 Firmware successful.<br />False if can't get the information from the BI-300 Firmware.</returns>
        [DllImport(DLL, EntryPoint = "BatteryManagementSetShippingMode", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool BatteryManagementSetShippingMode(int battery);


        /// <summary>
        /// Setup and initialization of the executable
        /// </summary>
        /// <returns>True if setup and initialize of the executable success. False if failed to setup and initialze of the executable.</returns>
        public static bool Start()
        {
            // Call this before any of the reads or writes below, and call Stop when finished.
            // Nothing in this class tracks whether the driver has been started.
            return BatteryManagementStart();
        }

        /// <summary>
        /// Cleanup and closing of the executable
        /// </summary>
        /// <returns>True if cleanup and closing of the executable success. False if failed to closing of the executable.</returns>
        public static bool Stop()
        {
            return BatteryManagementStop();
        }

        /// <summary>
        /// Get the BI-300 Firmware Alive Status
        /// </summary>
        public static DeviceStatus CheckDevice()
        {
            bool alive;

            // The out flag means something only when the call itself returns true. When the call
            // fails, the result is CommunicationFailed whatever alive was set to.
            if (BatteryManagementCheckDevice(out alive))
            {
                if (alive)
                {
                    return DeviceStatus.Online;
                }
                else
                {
                    return DeviceStatus.Offline;
                }
            }

            return DeviceStatus.CommunicationFailed;
        }

        /// <summary>
        /// Get the BI-300 Sleeping Status
        /// </summary>
        /// <returns>BI-300 is sleeping. BI-300 is awake. Failed to read from BI-300 Firmware.</returns>
        public static SleepStatus GetSleep()
        {
            bool sleeping;

            // Same pattern as CheckDevice: a failed call gives ReadFailed, and the sleeping flag
            // is not looked at.
            if (BatteryManagementGetSleep(out sleeping))
            {
                if (sleeping)
                {
                    return SleepStatus.Sleeping;
                }
                else
                {
                    return SleepStatus.Awake;
                }
            }

            return SleepStatus.ReadFailed;
        }

        /// <summary>
        /// Get the BI-300 Information
        /// </summary>
        public static Information GetInformation()
        {
            // Passed by ref so the native side fills in this zeroed struct in place.
            INFO info = new INFO();
            
            if (BatteryManagementGetInformation(ref info))
            {
                return new Information(info.Model, info.Version, info.Amount);
            }

            // On failure the caller gets "N/A" strings and an amount of 0, not an exception. The
            // only way to tell this apart from a real reading is to compare against Default.
            return Information.Default;
        }

        /// <summary>
        /// Get the battery voltage status （RS-15)
        /// </summary>
        public static Battery GetBattery()
        {
            BAT bat = new BAT();

            if (BatteryManagementGetBattery(ref bat))
            {
                return new Battery(
                    bat.Percent1,
                    bat.Percent2,
                    bat.Temperature1,
                    bat.Temperature2,
                    bat.Charging1,
                    bat.Charging2,
                    bat.Present1,
                    bat.Present2,
                    bat.PresentAC);
            }

            // A failed read gives all zeros and false, which looks the same as a real reading with
            // no battery present and no AC. Callers cannot tell the two apart from the values
            // alone.
            return Battery.Default;
        }

        /// <summary>
        /// Get the charger status
        /// </summary>
        public static Charger GetCharger()
        {
            CHG chg = new CHG();

            if (BatteryManagementGetCharger(ref chg))
            {
                return new Charger(
                    chg.AmbientTemperature1,
                    chg.AmbientTemperature2,
                    chg.OutputPower,
                    chg.OutputCurrent,
                    chg.OutputVoltage);
            }

            // On failure every charger value is 0, the same as a real idle reading.
            return Charger.Default;
        }

        /// <summary>
        /// Get the Function of BI-300 Firmware
        /// </summary>
        public static Function GetFunction()
        {
            FUNC func = new FUNC();

            if (BatteryManagementGetFunction(ref func))
            {
                return new Function(
                    func.Enabled1,
                    func.Enabled2,
                    func.Enabled3,
                    func.Enabled4,
                    func.Sec1,
                    func.Sec2,
                    func.Watt2,
                    func.Sec4);
            }

            // On failure all flags are off and all timers are 0. Passing this straight back into
            // SetFunction would write those values to the device.
            return Function.Default;
        }

        /// <summary>
        /// Set the Function of the BI-300 Firmware
        /// </summary>
        /// <param name="function">The Function to set</param>
        public static bool SetFunction(Function function)
        {
            // All eight fields are copied in one go. To change only one setting, read the current
            // values with GetFunction first, or the others get overwritten.
            FUNC func = new FUNC()
            {
                Enabled1 = function.Enabled1,
                Enabled2 = function.Enabled2,
                Enabled3 = function.Enabled3,
                Enabled4 = function.Enabled4,
                Sec1 = function.Sec1,
                Sec2 = function.Sec2,
                Watt2 = function.Watt2,
                Sec4 = function.Sec4
            };

            // The struct is passed by value here, unlike the ref used for the reads.
            return BatteryManagementSetFunction(func);
        }

        /// <summary>
        /// Set the shipping mode for RS-15
        /// </summary>
        /// <param name="battery">The battery count of shipping mode.<br />
        /// Battery = 1, Run battery 1 shipping mode.<br />
        /// Battery = 2, Run battery 2 shipping mode.<br />
        /// Others, Run both battery 1 and 2 shipping mode.</param>
        public static bool SetShippingMode(int battery)
        {
            // The value is passed through unchecked. Per the docs, 1 and 2 pick a single battery
            // and any other value, including 0 and negatives, puts both batteries into shipping
            // mode.
            return BatteryManagementSetShippingMode(battery);
        }

        /// <summary>
        /// Field order, the two fixed string lengths and Pack = 2 must stay as they are, because
        /// the native side writes into this block byte by byte. With CharSet.Unicode the two
        /// strings take 9 and 7 two-byte slots. A ByValTStr keeps one slot for the terminator, so
        /// at most 8 and 6 characters come back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 2)]
        private struct INFO
        {
            /// <summary>The BI-300 model name.</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string Model;
            /// <summary>The BI-300 firmware version.</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string Version;
            /// <summary>The Battery Plus Card amount in the BI-300.</summary>
            public int Amount;
        }

        /// <summary>
        /// This struct has no StructLayout attribute, so it falls back to sequential layout with
        /// default packing. Reordering fields or changing a double to float moves every later
        /// offset and gives wrong readings without any error.
        /// </summary>
        private struct BAT
        {
            /// <summary>The Battery Plus 1 battery move value.</summary>
            public int Percent1;
            /// <summary>The Battery Plus 2 battery move value.</summary>
            public int Percent2;
            /// <summary>The Battery Plus 1 temperature.</summary>
            public double Temperature1;
            /// <summary>The Battery Plus 2 temperature.</summary>
            public double Temperature2;
            /// <summary>The Battery Plus 1 status is charging or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Charging1;
            /// <summary>The Battery Plus 2 status is charging or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Charging2;
            /// <summary>The Battery Plus 1 present or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Present1;
            /// <summary>The Battery Plus 2 present or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Present2;
            /// <summary>The AC power status is present or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool PresentAC;
        }

        /// <summary>
        /// All five fields are doubles, read in declaration order. Inserting or reordering a field
        /// shifts every value after it.
        /// </summary>
        private struct CHG
        {
            /// <summary>The Battery Plus 1 ambient temperature.</summary>
            public double AmbientTemperature1;
            /// <summary>The Battery Plus 2 ambient temperature.</summary>
            public double AmbientTemperature2;
            /// <summary>The Battery Plus 2 output power.</summary>
            public double OutputPower;
            /// <summary>The Battery Plus 2 output current.</summary>
            public double OutputCurrent;
            /// <summary>The Battery Plus 2 output voltage.</summary>
            public double OutputVoltage;
        }

        /// <summary>
        /// Each bool is marshalled as one byte, so the four flags take four bytes and the ints
        /// follow them. This layout is used both for reading and for writing, so the native side
        /// expects the same shape either way.
        /// </summary>
        private struct FUNC
        {
            /// <summary>The Function 1 is enabled or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Enabled1;
            /// <summary>The Function 2 is enabled or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Enabled2;
            /// <summary>The Function 3 is enabled or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Enabled3;
            /// <summary>The Function 4 is enabled or not.</summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool Enabled4;
            /// <summary>The seconds after AC power loss to sleeping mode.</summary>
            public int Sec1;
            /// <summary>The seconds after Battery Plus to sleeping mode.</summary>
            public int Sec2;
            /// <summary>The threshold wattage for Battery Plus to sleeping mode.</summary>
            public int Watt2;
            /// <summary>The seconds after system sleeping to enter shipping mode.</summary>
            public int Sec4;
        }

        /// <summary>
        /// The information of BI-300 firmware
        /// </summary>
        public struct Information
        {
            /// <summary>The BI-300 model name.</summary>
            public readonly string Model;
            /// <summary>The BI-300 firmware version.</summary>
            public readonly string Version;
            /// <summary>The Battery Plus Card amount in the BI-300.</summary>
            public readonly int Amount;

            /// <summary>
            /// The unknown state of BI-300 firmware information.
            /// </summary>
            public static Information Default
            {
                // A new instance is built on every access. Default values compare equal field by
                // field but are not shared objects.
                get { return new Information("N/A", "N/A", 0); }
            }

            public Information(string model, string version, int amount)
            {
                this.Model = model;
                this.Version = version;
                this.Amount = amount;
            }
        }

        /// <summary>
        /// The information of battery voltage status (RS-15)
        /// </summary>
        public struct Battery
        {
            /// <summary>The Battery Plus 1 battery move value.</summary>
            public readonly int Percent1;
            /// <summary>The Battery Plus 2 battery move value.</summary>
            public readonly int Percent2;
            /// <summary>The Battery Plus 1 temperature.</summary>
            public readonly double Temperature1;
            /// <summary>The Battery Plus 2 temperature.</summary>
            public readonly double Temperature2;
            /// <summary>The Battery Plus 1 status is charging or not.</summary>
            public readonly bool Charging1;
            /// <summary>The Battery Plus 2 status is charging or not.</summary>
            public readonly bool Charging2;
            /// <summary>The Battery Plus 1 present or not.</summary>
            public readonly bool Present1;
            /// <summary>The Battery Plus 2 present or not.</summary>
            public readonly bool Present2;
            /// <summary>The AC power status is present or not.</summary>
            public readonly bool PresentAC;

            public static Battery Default
            {
                // The positional order must match the constructor signature. Percent and
                // temperature come first, then the five flags.
                get { return new Battery(0, 0, 0, 0, false, false, false, false, false); }
            }

            public Battery(int percent1, int percent2, double temperature1, double temperature2, bool charging1, bool charging2, bool present1, bool present2, bool presentac)
            {
                this.Percent1 = percent1;
                this.Percent2 = percent2;
                this.Temperature1 = temperature1;
                this.Temperature2 = temperature2;
                this.Charging1 = charging1;
                this.Charging2 = charging2;
                this.Present1 = present1;
                this.Present2 = present2;
                this.PresentAC = presentac;
            }
        }

        /// <summary>
        /// The information of charger status
        /// </summary>
        public struct Charger
        {
            /// <summary>The Battery Plus 1 ambient temperature.</summary>
            public readonly double AmbientTemperature1;
            /// <summary>The Battery Plus 2 ambient temperature.</summary>
            public readonly double AmbientTemperature2;
            /// <summary>The Battery Plus 2 output power.</summary>
            public readonly double OutputPower;
            /// <summary>The Battery Plus 2 output current.</summary>
            public readonly double OutputCurrent;
            /// <summary>The Battery Plus 2 output voltage.</summary>
            public readonly double OutputVoltage;

            public static Charger Default
            {
                // This is the same all-zero result that a failed GetCharger call returns.
                get { return new Charger(0, 0, 0, 0, 0); }
            }

            public Charger(double ambienttemperature1, double ambienttemperature2, double outputpower, double outputcurrent, double outputvoltage)
            {
                this.AmbientTemperature1 = ambienttemperature1;
                this.AmbientTemperature2 = ambienttemperature2;
                this.OutputPower = outputpower;
                this.OutputCurrent = outputcurrent;
                this.OutputVoltage = outputvoltage;
            }
        }

        /// <summary>
        /// The information of function
        /// </summary>
        public struct Function
        {
            /// <summary>The Function 1 is enabled or not.</summary>
            public readonly bool Enabled1;
            /// <summary>The Function 2 is enabled or not.</summary>
            public readonly bool Enabled2;
            /// <summary>The Function 3 is enabled or not.</summary>
            public readonly bool Enabled3;
            /// <summary>The Function 4 is enabled or not.</summary>
            public readonly bool Enabled4;
            /// <summary>The seconds after AC power loss to sleeping mode.</summary>
            public readonly int Sec1;
            /// <summary>The seconds after Battery Plus to sleeping mode.</summary>
            public readonly int Sec2;
            /// <summary>The threshold wattage for Battery Plus to sleeping mode.</summary>
            public readonly int Watt2;
            /// <summary>The seconds after system sleeping to enter shipping mode.</summary>
            public readonly int Sec4;

            public static Function Default
            {
                // This is also the value returned when a read fails, so sending it to SetFunction
                // turns every function off and sets every timer to 0.
                get { return new Function(false, false, false, false, 0, 0, 0, 0); }
            }

            public Function(bool enabled1, bool enabled2, bool enabled3, bool enabled4, int sec1, int sec2, int watt2, int sec4)
            {
                this.Enabled1 = enabled1;
                this.Enabled2 = enabled2;
                this.Enabled3 = enabled3;
                this.Enabled4 = enabled4;
                this.Sec1 = sec1;
                this.Sec2 = sec2;
                this.Watt2 = watt2;
                this.Sec4 = sec4;
            }
        }

        /// <summary>
        /// The status of checking BI-300 online status.
        /// </summary>
        public enum DeviceStatus
        {
            /// <summary>
            /// Offline is the first member, so it has the underlying value 0. An uninitialised
            /// DeviceStatus therefore reads as Offline, not CommunicationFailed.
            /// </summary>
            Offline,
            Online,
            CommunicationFailed
        }


        /// <summary>
        /// The status of checking BI-300 sleeping status.
        /// </summary>
        public enum SleepStatus
        {
            /// <summary>
            /// Sleeping is the first member, so it has the underlying value 0. A default
            /// SleepStatus therefore reads as Sleeping.
            /// </summary>
            Sleeping,
            Awake,
            ReadFailed
        }
    }
}
