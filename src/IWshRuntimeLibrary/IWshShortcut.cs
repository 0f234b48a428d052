using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// ComImport together with TypeIdentifier makes this a local type-equivalent copy of the WSH
    /// shortcut interface. The GUID, the dispatch ids and the order of the members must match the
    /// COM definition exactly, or the calls bind to the wrong members. It is a dual interface, so
    /// each call goes through its slot in the COM vtable: a _VtblGap method keeps the slots of a
    /// member that this copy leaves out (_VtblGapN_M skips M slots).
    /// </summary>
    [ComImport]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    public interface IWshShortcut
    {
        // Properties
        [DispId(0)]
        string FullName
        {
            // DispId 0 together with DefaultMember makes FullName the default property. It is
            // read-only, so it has no setter.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Each property carries the dispatch id of its COM member, by which late-bound (IDispatch)
        /// calls reach it. Changing an id silently points those calls at a different COM member.
        /// </summary>
        [DispId(0x3e8)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3e8)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            [DispId(0x3e8)]
            set;
        }

        [DispId(0x3e9)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3e9)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3e9)]
            set;
        }

        // Hotkey (0x3ea): get and set.
        void _VtblGap1_2();

        [DispId(0x3eb)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3eb)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3eb)]
            set;
        }

        // RelativePath (0x3ec): set only.
        void _VtblGap2_1();

        [DispId(0x3ed)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ed)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ed)]
            set;
        }

        /// <summary>
        /// WindowStyle is the only property here passed as a plain int rather than a BStr string.
        /// </summary>
        [DispId(0x3ee)]
        int WindowStyle
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ee)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [DispId(0x3ee)]
            set;
        }

        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0x3ef)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter's attribute order differs from the others, but that has no effect. Only
            // the DispId and the marshalling attributes matter.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(0x3ef)]
            set;
        }

        // Methods
        // Load (0x7d0).
        void _VtblGap3_1();

        [DispId(0x7d1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
