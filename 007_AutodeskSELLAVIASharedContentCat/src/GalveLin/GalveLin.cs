/*
 * A managed layer over the native engine library. The static Wrapper handles library-wide calls,
 * and the C-prefixed classes wrap per-handle calls on engine managers, engine-information objects
 * and their collections. A typical path gets a manager from GetEngineManager, queries or
 * constructs engine information through it, and reads type, version, status and location from the
 * result. Every native status goes through CheckError before any out value is used; in Wrapper a
 * nonzero status becomes an exception. Strings go out as NUL-terminated UTF-8 byte arrays and come
 * back through a two-call size-then-fill buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Text;
using GalveLin.Internal;

namespace GalveLin
{
    internal class Wrapper
    {
        /// <summary>
        /// Zero is the only success status. Any other code goes to ThrowError with a null handle,
        /// so the exception carries the code and the generic message but no library error text.
        /// </summary>
        static private void CheckError(int errorCode)
        {
            if (errorCode != 0x00000000)
                GalveLinWrapper.ThrowError(System.IntPtr.Zero, errorCode);
        }

        static public void GetVersion(out uint AMajor, out uint AMinor, out uint AMicro)
        {
            CheckError(GalveLinWrapper.GetVersion(out AMajor, out AMinor, out AMicro));
        }

        /// <summary>
        /// Reads the last error for an instance, or with a null handle when AInstance is null, and
        /// returns whether an error is recorded.
        /// </summary>
        static public bool GetLastError(CBase AInstance, out string AErrorMessage)
        {
            IntPtr instanceHandle = IntPtr.Zero;

            if (AInstance != null)
                instanceHandle = AInstance.GetHandle();

            byte hasError = 0;

            // The first call passes size 0 and no buffer only to learn the needed byte count,
            // which then sizes the real buffer.
            uint sizeErrorMessage = 0;
            uint neededErrorMessage = 0;
            CheckError(
                GalveLinWrapper.GetLastError(instanceHandle, sizeErrorMessage,
                    out neededErrorMessage, IntPtr.Zero, out hasError));

            sizeErrorMessage = neededErrorMessage;
            byte[] dataErrorMessage = new byte[sizeErrorMessage];
            // Pinning stops the garbage collector from moving the array while native code writes
            // into it.
            var pinnedDataErrorMessage = GCHandle.Alloc(dataErrorMessage, GCHandleType.Pinned);
            CheckError(
                GalveLinWrapper.GetLastError(instanceHandle, sizeErrorMessage,
                    out neededErrorMessage, pinnedDataErrorMessage.AddrOfPinnedObject(), out hasError));

            pinnedDataErrorMessage.Free();

            // Trailing NULs are trimmed, so a terminator counted in the needed size never reaches
            // the message; a needed size of 0 yields an empty string.
            AErrorMessage = UTF8Encoding.UTF8.GetString(dataErrorMessage).TrimEnd(new char[] {'\0'});

            return hasError != 0x00;
        }

        /// <summary>
        /// Acquire and release pass the instance's handle, or a null handle when the instance is
        /// null, straight to the library.
        /// </summary>
        static public void AcquireInstance(CBase AInstance)
        {
            IntPtr instanceHandle = IntPtr.Zero;

            if (AInstance != null)
                instanceHandle = AInstance.GetHandle();     

            CheckError(GalveLinWrapper.AcquireInstance(instanceHandle));
        }

        static public void ReleaseInstance(CBase AInstance)
        {
            IntPtr instanceHandle = IntPtr.Zero;

            if (AInstance != null)
                instanceHandle = AInstance.GetHandle();     

            CheckError(GalveLinWrapper.ReleaseInstance(instanceHandle));
        }

        /// <summary>
        /// Each string is UTF-8 encoded with a NUL appended so native code can read it as a C
        /// string; "R1" becomes 3 bytes. A null string concatenates to just the terminator, which
        /// is an empty C string.
        /// </summary>
        static public CEngineManager GetEngineManager(string AProductLineCode, string ARelease, string ALanguage)
        {
            byte[] dataProductLineCode = UTF8Encoding.UTF8.GetBytes(AProductLineCode+"\0");
            byte[] dataRelease = UTF8Encoding.UTF8.GetBytes(ARelease+"\0");
            byte[] dataLanguage = UTF8Encoding.UTF8.GetBytes(ALanguage+"\0");
            IntPtr resultHandle = IntPtr.Zero;
            CheckError(GalveLinWrapper.GetEngineManager(dataProductLineCode, dataRelease, dataLanguage,
                out resultHandle));
            return new CEngineManager(resultHandle);
        }
    }

    public class CEngineInformation : CBase
    {
        public CEngineInformation(IntPtr NewHandle) : base(NewHandle)
        {

        }

        /// <summary>
        /// The integer is cast straight to eEngineType; a code with no named member still casts
        /// without error.
        /// </summary>
        public eEngineType QueryType()
        {
            int resultType = 0x00000000;
            CheckError(GalveLinWrapper.EngineInformation_QueryType(Handle,
                out resultType));
            return (eEngineType)resultType;
        }

        public uint QueryVersion()
        {
            uint resultVersion = 0;
            CheckError(GalveLinWrapper.EngineInformation_QueryVersion(Handle,
                out resultVersion));
            return resultVersion;
        }

        public uint QueryMinorVersion()
        {
            uint resultMinorVersion = 0;
            CheckError(GalveLinWrapper.EngineInformation_QueryMinorVersion(Handle,
                out resultMinorVersion));
            return resultMinorVersion;
        }

        public eEngineStatus QueryStatus()
        {
            int resultStatus = 0x00000000;
            CheckError(GalveLinWrapper.EngineInformation_QueryStatus(Handle,
                out resultStatus));
            return (eEngineStatus)resultStatus;
        }

        /// <summary>
        /// This uses the same size-then-fill steps as GetLastError: a size-0 call returns the
        /// needed count, then a pinned buffer of that size receives the UTF-8 path, and trailing
        /// NULs are trimmed.
        /// </summary>
        public string QueryLocation()
        {
            uint sizeLocation = 0;
            uint neededLocation = 0;
            CheckError(
                GalveLinWrapper.EngineInformation_QueryLocation(Handle, sizeLocation,
                    out neededLocation, IntPtr.Zero));

            sizeLocation = neededLocation;
            byte[] dataLocation = new byte[sizeLocation];
            var pinnedDataLocation = GCHandle.Alloc(dataLocation, GCHandleType.Pinned);
            CheckError(
                GalveLinWrapper.EngineInformation_QueryLocation(Handle, sizeLocation,
                    out neededLocation, pinnedDataLocation.AddrOfPinnedObject()));

            pinnedDataLocation.Free();
            return UTF8Encoding.UTF8.GetString(dataLocation).TrimEnd(new char[] { '\0' });
        }

    };

    /// <summary>
    /// Each At call wraps the returned handle in a new CEngineInformation, so two calls for one
    /// index give two separate wrappers.
    /// </summary>
    public class CEngineInformationCollection : CBase
    {
        public CEngineInformationCollection(IntPtr NewHandle) : base(NewHandle)
        {

        }

        public uint Count()
        {
            uint resultCount = 0;
            CheckError(GalveLinWrapper.EngineInformationCollection_Count(Handle,
                out resultCount));
            return resultCount;
        }

        public CEngineInformation At(uint AIndex)
        {
            IntPtr resultEngineHandle = IntPtr.Zero;
            CheckError(GalveLinWrapper.EngineInformationCollection_At(Handle, AIndex,
                out resultEngineHandle));
            return new CEngineInformation(resultEngineHandle);
        }
    };

    public class CEngineManager : CBase
    {
        public CEngineManager(IntPtr NewHandle) : base(NewHandle)
        {

        }

        /// <summary>
        /// The path goes out as NUL-terminated UTF-8, and the resulting engine handle is wrapped in
        /// CEngineInformation.
        /// </summary>
        public CEngineInformation QueryRequiredEngine(string AFilePath)
        {
            byte[] dataFilePath = UTF8Encoding.UTF8.GetBytes(AFilePath + "\0");
            IntPtr resultEngine = IntPtr.Zero;
            CheckError(GalveLinWrapper.EngineManager_QueryRequiredEngine(Handle,
                dataFilePath, out resultEngine));
            return new CEngineInformation(resultEngine);
        }

        /// <summary>
        /// The enum is passed as its integer value; for example, RealDWG is sent as 4.
        /// ConstructRequiredEngine2 below also sends a minor version.
        /// </summary>
        public CEngineInformation ConstructRequiredEngine(eEngineType AType, uint AMajorVersion)
        {
            int dataType = (int)AType;
            IntPtr resultEngine = IntPtr.Zero;
            CheckError(GalveLinWrapper.EngineManager_ConstructRequiredEngine(Handle,
                dataType, AMajorVersion, out resultEngine));
            return new CEngineInformation(resultEngine);
        }

        public CEngineInformation ConstructRequiredEngine2(eEngineType AType, uint AMajorVersion, uint AMinorVersion)
        {
            int dataType = (int)AType;
            IntPtr resultEngine = IntPtr.Zero;
            CheckError(GalveLinWrapper.EngineManager_ConstructRequiredEngine2(Handle,
                dataType, AMajorVersion, AMinorVersion, out resultEngine));
            return new CEngineInformation(resultEngine);
        }
        /// <summary>
        /// A null engine is sent as a null handle.
        /// </summary>
        public void InstallEngine(CEngineInformation AEngine, string ACommandName)
        {
            IntPtr dataEngineHandle = IntPtr.Zero;

            if (AEngine != null)
                dataEngineHandle = AEngine.GetHandle();

            byte[] dataCommandName = UTF8Encoding.UTF8.GetBytes(ACommandName + "\0");
            CheckError(GalveLinWrapper.EngineManager_InstallEngine(Handle, dataEngineHandle,
                dataCommandName));
        }

        public CEngineInformationCollection QueryEngines(eEngineType AType)
        {
            int dataType = (int)AType;
            IntPtr resultEngines = IntPtr.Zero;
            CheckError(GalveLinWrapper.EngineManager_QueryEngines(Handle,
                dataType, out resultEngines));
            return new CEngineInformationCollection(resultEngines);
        }

        /// <summary>
        /// Convert.ToByte maps true to 1 and false to 0 for the native byte flag.
        /// </summary>
        public void SetProductOEMFlag(bool AIsOEMProduct)
        {
            CheckError(GalveLinWrapper.EngineManager_SetProductOEMFlag(Handle,
                Convert.ToByte(AIsOEMProduct)));
        }
    };
}
