/*
 * Raw P/Invoke bindings to the native engine library, plus the helper that turns a failing status
 * into an exception. Each binding uses Cdecl and returns an int status, where zero means success,
 * and delivers results through out parameters. Handles travel as IntPtr, strings go in as
 * caller-built NUL-terminated UTF-8 byte arrays, and strings come out through a size, needed and
 * buffer triple. ThrowError reads the last error text for a handle when it can, and it always ends
 * by throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Text;

namespace GalveLin.Internal
{
    public class GalveLinWrapper
    {
        /// <summary>
        /// Each engine-information query takes the object's handle and writes one value; type and
        /// status come back as ints, which the managed side casts to its enums.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformation_querytype", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformation_QueryType(IntPtr Handle,
            out int AType);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformation_queryversion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformation_QueryVersion(IntPtr Handle,
            out UInt32 AVersion);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformation_queryminorversion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformation_QueryMinorVersion(IntPtr Handle,
            out UInt32 AMinorVersion);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformation_querystatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformation_QueryStatus(IntPtr Handle,
            out int AStatus);

        /// <summary>
        /// Callers use this twice: first with size 0 and a null buffer to obtain neededLocation,
        /// then with a pinned buffer of that size to receive the bytes.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformation_querylocation", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformation_QueryLocation(IntPtr Handle,
            UInt32 sizeLocation, out UInt32 neededLocation, IntPtr dataLocation);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformationcollection_count", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformationCollection_Count(IntPtr Handle,
            out UInt32 ACount);

        /// <summary>
        /// The element at AIndex comes back as its own handle through AEngine.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_engineinformationcollection_at", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineInformationCollection_At(IntPtr Handle,
            UInt32 AIndex, out IntPtr AEngine);

        /// <summary>
        /// A byte[] is marshaled as a pointer to its first element, so the native side reads the
        /// caller's NUL-terminated UTF-8 bytes.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_queryrequiredengine", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_QueryRequiredEngine(IntPtr Handle,
            byte[] AFilePath, out IntPtr AEngine);

        /// <summary>
        /// AType is the integer value of an eEngineType member; the variant with 2 in its name also
        /// takes a minor version.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_constructrequiredengine", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_ConstructRequiredEngine(IntPtr Handle,
            int AType, UInt32 AMajorVersion, out IntPtr AEngine);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_constructrequiredengine2", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_ConstructRequiredEngine2(IntPtr Handle,
            int AType, UInt32 AMajorVersion, UInt32 AMinorVersion, out IntPtr AEngine);

        /// <summary>
        /// AEngine is a null handle when the caller passes no engine object.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_installengine", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_InstallEngine(IntPtr Handle,
            IntPtr AEngine, byte[] ACommandName);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_queryengines", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_QueryEngines(IntPtr Handle,
            int AType, out IntPtr AEngines);

        /// <summary>
        /// The flag is one byte, 1 or 0.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_enginemanager_setproductoemflag", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EngineManager_SetProductOEMFlag(IntPtr Handle,
            byte AIsOEMProduct);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_getversion", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetVersion(out UInt32 AMajor, out UInt32 AMinor, out UInt32 AMicro);

        /// <summary>
        /// This uses the same size-then-fill triple as the location query; AHasError is nonzero
        /// when an error is recorded.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_getlasterror", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastError(IntPtr AInstance, UInt32 sizeErrorMessage, out UInt32 neededErrorMessage, IntPtr dataErrorMessage, out byte AHasError);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_acquireinstance", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AcquireInstance(IntPtr AInstance);

        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_releaseinstance", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReleaseInstance(IntPtr AInstance);

        /// <summary>
        /// The three inputs are marshaled as single-byte arrays matching the caller's UTF-8
        /// buffers, and the new manager handle comes back through AInstance.
        /// </summary>
        [DllImportAttribute("galvelin.dll", EntryPoint = "galvelin_getenginemanager", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEngineManager(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] AProductLineCode,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] ARelease,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] ALanguage,
            out IntPtr AInstance);

        /// <summary>
        /// Builds and throws an ExternalException carrying errorCode, so a call to it never returns
        /// normally.
        /// </summary>
        public static void ThrowError(IntPtr Handle, int errorCode)
        {
            string message = "GalveLin Error";

            // With a null handle no lookup is made and the message stays the generic prefix;
            // Wrapper.CheckError always takes this path.
            if (Handle != IntPtr.Zero) {
                UInt32 sizeErrorMessage = 0;
                UInt32 neededErrorMessage = 0;
                byte hasError = 0x00;
                // A failure inside this lookup is not thrown; it only leaves the generic message,
                // so error reporting cannot recurse.
                int result = GetLastError(Handle, sizeErrorMessage, out neededErrorMessage, IntPtr.Zero, out hasError);
                if ((result == 0x00) && (hasError != 0x00)) {
                    sizeErrorMessage = neededErrorMessage;
                    byte[] dataErrorMessage = new byte[sizeErrorMessage];
                    var pinnedDataErrorMessage = GCHandle.Alloc(dataErrorMessage, GCHandleType.Pinned);
                    result = GetLastError(Handle, sizeErrorMessage, out neededErrorMessage,
                        pinnedDataErrorMessage.AddrOfPinnedObject(), out hasError);
                    pinnedDataErrorMessage.Free();

                    // Text is appended only when both calls succeed and the flag is still set,
                    // giving "GalveLin Error: " followed by the trimmed text.
                    if ((result == 0x00) && (hasError != 0x00))
                        message = message + ": " + UTF8Encoding.UTF8.GetString(dataErrorMessage).TrimEnd(new char[] { '\0' });
                }
            };

            throw new ExternalException(message, errorCode);
        }

    }
}
