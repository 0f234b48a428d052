/*
 * Watches a window's device-change messages and reports the arrival or removal of one device,
 * identified by VID and PID. The constructor subclasses an existing window handle and registers
 * that handle for device-interface notifications of one class GUID. WndProc keeps a
 * WM_DEVICECHANGE message only if its event code, record type, class GUID and parsed IDs all
 * match. It then posts DeviceArrived or DeviceRemoved to the supplied SynchronizationContext.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace WindowProcedure {
    internal class HID : NativeWindow {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;         // デバイスが接続された
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;  // デバイスが取り外された
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// Event data: VID and PID are four uppercase hex digits, and Path is the uppercased
        /// interface path.
        /// </summary>
        public class DeviceChanged : EventArgs {
            public bool Connected { get; set; }
            public string VID { get; set; }
            public string PID { get; set; }
            public string Path { get; set; }
        }

        public event EventHandler<DeviceChanged> DeviceArrived;
        public event EventHandler<DeviceChanged> DeviceRemoved;

        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", SetLastError = true)]
        private static extern nint RegisterDeviceNotification(nint hRecipient, nint NotificationFilter, Int32 Flags);

        private void RegisterHidNotification(IntPtr handle) {
            DEV_BROADCAST_DEVICEINTERFACE data = new DEV_BROADCAST_DEVICEINTERFACE();

            // The size covers the whole struct, including the 256-character name buffer, so it
            // matches the marshaled layout written into the buffer.
            data.dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
            data.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            data.dbcc_classguid = GUID;

            IntPtr buffer = Marshal.AllocHGlobal(data.dbcc_size);
            Marshal.StructureToPtr(data, buffer, false);

            // A flag value of 0 marks handle as a window, so notifications arrive as
            // WM_DEVICECHANGE messages handled by WndProc.
            RegisterDeviceNotification(handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// Reads the four characters after the first VID_ and the first PID_ as hex, so
        /// VID_1234&amp;PID_ABCD yields 0x1234 and 0xABCD. PID_ must appear after VID_. A short or
        /// non-hex field throws inside the try and returns false.
        /// </summary>
        private bool TryParse(string path, out ushort vid, out ushort pid) {
            vid = 0;
            pid = 0;
            try {
                string p = path.ToUpper();
                int idx_V = p.IndexOf("VID_");
                int idx_P = p.IndexOf("PID_");

                if (idx_V >= 0 && idx_P > idx_V) {
                    vid = Convert.ToUInt16(p.Substring(idx_V + 4, 4), 16);
                    pid = Convert.ToUInt16(p.Substring(idx_P + 4, 4), 16);
                    return true;
                }
            } catch {
                /* 無視 */
            }
            return false;
        }

        private readonly Guid GUID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        private readonly SynchronizationContext Context;

        private readonly ushort TargetVID;
        private readonly ushort TargetPID;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string dbcc_name;
        }

        public HID(IntPtr handle, SynchronizationContext context, ushort vid, ushort pid) {
            // Subclassing routes this window's messages through the WndProc override below.
            AssignHandle(handle);
            RegisterHidNotification(handle);
            Context = context;
            TargetVID = vid;
            TargetPID = pid;
        }

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_DEVICECHANGE) {
                int code = m.WParam.ToInt32();
                if ((code == DBT_DEVICEARRIVAL) || (code == DBT_DEVICEREMOVECOMPLETE)) {
                    // Only a record whose type is the device-interface type and whose class GUID
                    // matches the registered one goes on to ID parsing.
                    DEV_BROADCAST_DEVICEINTERFACE device = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                    if ((device.dbcc_devicetype == DBT_DEVTYP_DEVICEINTERFACE) && (device.dbcc_classguid == GUID)) {
                        string path = device.dbcc_name.ToUpper();
                        if (TryParse(path, out ushort vid, out ushort pid)) {
                            if ((vid == TargetVID) && (pid == TargetPID)) {
                                bool attached = (code == DBT_DEVICEARRIVAL);

                                DeviceChanged args = new DeviceChanged() { 
                                    Connected = attached,
                                    VID = String.Format("{0:X4}", vid),
                                    PID = String.Format("{0:X4}", pid),
                                    Path = path
                                };

                                // Post queues the work asynchronously, so subscribers run on the
                                // captured context rather than inside the window procedure. The
                                // event is chosen from Connected, and nothing happens if it has no
                                // subscribers.
                                Context.Post(_ => {
                                    EventHandler<DeviceChanged> callback = args.Connected ? DeviceArrived : DeviceRemoved;
                                    callback?.Invoke(this, args);
                                }, null);
                            }
                        }
                    }
                }
            }
            // Every message, matched or not, still reaches the window's default handling.
            base.WndProc(ref m);
        }
    }
}
