/*
 * Declares shared enumerations with fixed integer values and a parameterless internal delegate
 * type; nothing here holds state or logic.
 */
using System;
using System.ComponentModel;

namespace Autodesk.ZenlaTro.Common
{
    public enum LockType : int
    {
        Undefined = 0,
        Shared = 1,
        Exclusive = 2
    }

    public enum QuotaStatus : int
    {
        BeginWith = 0,
        EndWith = 1,
        NA = 2
    }

    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [Flags]
    public enum ShareType : int
    {
        Disk = 0x00000000,
        Printer = 0x00000001,
        Device = 0x00000002,
        IPC = 0x00000003,
        /// <summary>
        /// 0x80000000 is above int.MaxValue, so the unchecked cast is needed; it stores
        /// int.MinValue, which sets only the sign bit.
        /// </summary>
        Special = unchecked((int)0x80000000)
    }

    internal delegate void ObjectChecker();
}
