/*
 * Finds an installed Inventor Server through the GalveLin native library and loads it so an
 * assembly can be generated. Main.Run parses the release year into a major version number. It asks
 * Wrapper.GetEngineManager for a manager and builds the required engine with it, then checks that
 * the engine is installed. It passes the engine's location to
 * InventorUtilities.LoadInventorServer, which loads InventorServerLoader.dll and gets a COM
 * object. The GalveLin classes wrap native handles that CBase owns and releases. Every native call
 * returns an int status, and any nonzero status becomes an ExternalException through
 * GalveLinWrapper.ThrowError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Autodesk.InventorInterop.SDK
{
    /// <summary>
    /// Loads Inventor Server through InventorServerLoader.dll.
    /// </summary>
    public static class InventorUtilities
    {
        /// <summary>
        /// Loads Inventor Server into an InventorServerObject and returns that.
        /// </summary>
        /// <param name="strProductName">Product name.</param>
        /// <param name="strInventorServerFolder">Path to Inventor Server folder.</param>
        /// <param name="nLangId">RegionalSettings.nLangId (set to 0x0409 for ENU).</param>
        /// <returns>InventorServerObject.</returns>
        public static Inventor.InventorServerObject LoadInventorServer( string strProductName, string strInventorServerFolder, LangEnum nLangId )
        {
            // To prevent DLL hijacking.
            NativeMethods.SetDllDirectoryW( "" );

            // Both BSTR pointers start at zero so the finally block frees only the strings that
            // were actually allocated, even if an exception is thrown before or between the
            // allocations.
            IntPtr pszProductName = (IntPtr)0;
            IntPtr pszInventorServerFolder = (IntPtr)0;
            // The last-error value is reset before any work, so a failure before the loader call
            // reports this value instead of the result left by an earlier call.
            m_lastError = 0x8000FFFF;
            try
            {
                // The loader path is built from the server folder given by the caller, and it is
                // also the key in the module-handle cache.
                string path2dll = _BuildPathToLoader( strInventorServerFolder );

                // Each distinct path string is loaded at most once per process; later calls with
                // the same path reuse the cached module handle instead of calling LoadLibraryExW
                // again.
                if ( !s_dicModuleHandle.TryGetValue( path2dll, out var hModule ) )
                {
                    hModule = NativeMethods.LoadLibraryExW( path2dll, IntPtr.Zero, 0 );
                    s_dicModuleHandle.Add( path2dll, hModule );
                }

                // Looks up the exported LoadInventorServer function and wraps it in a delegate
                // whose signature must match delegate_Loader exactly for the call to marshal
                // correctly.
                IntPtr procAddress = NativeMethods.GetProcAddress( hModule, @"LoadInventorServer" );
                delegate_Loader Loader = (delegate_Loader)Marshal.GetDelegateForFunctionPointer( procAddress, typeof( delegate_Loader ) );

                // The native loader takes BSTR pointers, so both managed strings are converted to
                // BSTRs here and freed in the finally block.
                pszProductName = Marshal.StringToBSTR( strProductName );
                pszInventorServerFolder = Marshal.StringToBSTR( strInventorServerFolder );

                IntPtr pIDispatch = IntPtr.Zero;
                // The loader's return code becomes the value GetLastError reports, and pIDispatch
                // receives the COM interface pointer of the server object.
                m_lastError = Loader( pszProductName, pszInventorServerFolder, nLangId, out pIDispatch );

                // Wraps the raw COM pointer in a runtime callable wrapper typed as
                // InventorServerObject.
                object InventorServerObject = Marshal.GetTypedObjectForIUnknown( pIDispatch, typeof( Inventor.InventorServerObject ) );
                return (Inventor.InventorServerObject)InventorServerObject;
            }
            catch ( Exception )
            {
                // Any exception makes the method return null. m_lastError keeps its last
                // assignment, which is the reset value if the loader was never reached.
                return null;
            }
            finally
            {
                // Runs on both the success and the failure path, so the BSTRs are released
                // whatever happens after they are allocated.
                if ( pszInventorServerFolder != (IntPtr)0 )
                {
                    Marshal.FreeBSTR( pszInventorServerFolder );
                }
                if ( pszProductName != (IntPtr)0 )
                {
                    Marshal.FreeBSTR( pszProductName );
                }
            }
        }

        /// <summary>
        /// Gets HRESULT of last InventorUtilities method executed.
        /// </summary>
        /// <returns>Returns HRESULT of last executed method.</returns>
        /// <remarks> Set to 0x8000FFFF when loading starts, then to the loader's result. </remarks>
        public static uint GetLastError()
        {
            // Only LoadInventorServer writes this value; before the first load it is 0.
            return m_lastError;
        }

        /// <summary>
        /// Looks for the loader DLL in the folder itself and otherwise in its Bin subfolder. For
        /// folder "X", "X\InventorServerLoader.dll" is used if it exists; otherwise the result is
        /// "X\Bin\InventorServerLoader.dll" without checking that this file exists.
        /// </summary>
        private static string _BuildPathToLoader( string strInventorServerFolder )
        {
            string path2dll = Path.Combine( strInventorServerFolder, "InventorServerLoader.dll" );
            if ( !File.Exists( path2dll ) )
                path2dll = Path.Combine( strInventorServerFolder, "Bin", "InventorServerLoader.dll" );
            return path2dll;
        }

        /// <summary>
        /// Static cache from loader path to module handle, shared by all calls. The default
        /// comparer is ordinal and case-sensitive, so paths that differ only in case are cached
        /// separately.
        /// </summary>
        private static Dictionary<string, IntPtr> s_dicModuleHandle = new Dictionary<string, IntPtr>();

        /// <summary>
        /// HRESULT-style status of the most recent LoadInventorServer call, read through
        /// GetLastError.
        /// </summary>
        private static uint m_lastError = 0;

        // unmanged method delegate
        private delegate uint delegate_Loader( IntPtr strProductName, IntPtr strInventorServerFolder, LangEnum wLangId, out IntPtr pDispatch );
    }
}

namespace GalveLin
{
    /// <summary>
    /// Base class for GalveLin.
    /// </summary>
    public class CBase : System.IDisposable
    {
        /// <summary>
        /// Reference pointer.
        /// </summary>
        protected IntPtr Handle;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="NewHandle"></param>
        public CBase(IntPtr NewHandle)
        {
            // The object takes ownership of the native handle; Dispose or the finalizer will
            // release it through GalveLinWrapper.ReleaseInstance.
            Handle = NewHandle;
        }

        /// <summary>
        /// Releases the native instance once and then zeroes the handle, so repeated Dispose calls
        /// and a later finalizer run do nothing. The disposing flag does not change the behavior.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Handle != IntPtr.Zero)
            {
                Internal.GalveLinWrapper.ReleaseInstance(Handle);
                Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Public entry for deterministic release of the native handle.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose( bool disposing ) above.
            Dispose(true);
            // The handle is already released at this point, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the native handle if the object was collected without Dispose being called.
        /// </summary>
        ~CBase()
        {
            // Do not change this code. Put cleanup code in Dispose( bool disposing ) above.
            Dispose(false);
        }

        /// <summary>
        /// Helper for DLL errors.
        /// </summary>
        /// <param name="errorCode"></param>
        protected void CheckError(int errorCode)
        {
            // Zero means success. Any other code goes to ThrowError, which always throws, so the
            // calling method never returns its result after a failed native call.
            if (errorCode != 0)
            {
                Internal.GalveLinWrapper.ThrowError(Handle, errorCode);
            }
        }

        /// <summary>
        /// Handle.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetHandle()
        {
            // Returns the raw handle, which stays owned by this object; after Dispose it is
            // IntPtr.Zero.
            return Handle;
        }
    }

    /// <summary>
    /// Represents an Autodesk Engine.
    /// </summary>
    public class CEngineInformation : CBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="NewHandle"></param>
        public CEngineInformation(IntPtr NewHandle) : base(NewHandle)
        {
        }

        /// <summary>
        /// Query the type of the engine.
        /// </summary>
        /// <returns></returns>
        public eEngineType QueryType()
        {
            // The native integer is cast straight to eEngineType, with no check that it matches a
            // defined member.
            int AType = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryType(Handle, out AType));
            return (eEngineType)AType;
        }
        /// <summary>
        /// Query the version of the engine.
        /// </summary>
        /// <returns></returns>
        public UInt32 QueryVersion()
        {
            // The major version as reported by the native engine information.
            uint AVersion = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryVersion(Handle, out AVersion));
            return AVersion;
        }

        /// <summary>
        /// Query the minor version of the engine.
        /// </summary>
        /// <returns></returns>
        public UInt32 QueryMinorVersion()
        {
            // Together with QueryVersion this gives the full engine version.
            uint AMinorVersion = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryMinorVersion(Handle, out AMinorVersion));
            return AMinorVersion;
        }

        /// <summary>
        /// Query the status of the engine.
        /// </summary>
        /// <returns></returns>
        public eEngineStatus QueryStatus()
        {
            // Main.Run compares this result with eEngineStatus.Installed before it loads the
            // server.
            int AStatus = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryStatus(Handle, out AStatus));
            return (eEngineStatus)AStatus;
        }

        /// <summary>
        /// Query the location of the engine.
        /// </summary>
        /// <returns></returns>
        public System.String QueryLocation()
        {
            // Two-call buffer pattern: the first call passes size 0 and a null buffer only to
            // learn the needed byte count, and the second call fills a buffer of that size. For a
            // needed count of 12, a 12-byte array is filled, decoded as UTF-8, and trailing NULs
            // are trimmed.
            UInt32 sizeLocation = 0;
            UInt32 neededLocation = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryLocation(Handle, sizeLocation, out neededLocation, (IntPtr)0));
            sizeLocation = neededLocation;
            byte[] dataLocation = new byte[sizeLocation];
            // The array is pinned so the garbage collector cannot move it while native code writes
            // into it through the raw address.
            GCHandle pdataLocation = GCHandle.Alloc(dataLocation, GCHandleType.Pinned);
            CheckError(Internal.GalveLinWrapper.EngineInformation_QueryLocation(Handle, sizeLocation, out neededLocation, pdataLocation.AddrOfPinnedObject()));
            // Unpins the buffer once the native call has filled it.
            pdataLocation.Free();
            return System.Text.Encoding.UTF8.GetString(dataLocation).TrimEnd('\0');
        }
    };

    /// <summary>
    /// Represents a collection of Autodesk Engines.
    /// </summary>
    public class CEngineInformationCollection : CBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="NewHandle"></param>
        public CEngineInformationCollection(IntPtr NewHandle) : base(NewHandle)
        {
        }

        /// <summary>
        /// Query the amount of entries in the collection.
        /// </summary>
        /// <returns></returns>
        public UInt32 Count()
        {
            // Number of engines the native collection holds; valid indices for At run from 0 to
            // Count() - 1.
            uint ACount = 0;
            CheckError(Internal.GalveLinWrapper.EngineInformationCollection_Count(Handle, out ACount));
            return ACount;
        }

        /// <summary>
        /// Get engine at specific index.
        /// </summary>
        /// <param name="AIndex"></param>
        /// <returns></returns>
        public CEngineInformation At(UInt32 AIndex)
        {
            // The index goes to the native call unchanged; an invalid one surfaces as an
            // ExternalException from CheckError.
            IntPtr AEngine = (IntPtr)0;
            CheckError(Internal.GalveLinWrapper.EngineInformationCollection_At(Handle, AIndex, out AEngine));
            // Each call returns a new wrapper that owns the returned handle, so each result needs
            // its own disposal.
            return new CEngineInformation(AEngine);
        }
    }

    /// <summary>
    /// Central class to find and install Autodesk Engines.
    /// </summary>
    public class CEngineManager : CBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="NewHandle"></param>
        public CEngineManager(IntPtr NewHandle) : base(NewHandle)
        {
        }

        /// <summary>
        /// Query the required Autodesk Engine version of a file.
        /// </summary>
        /// <param name="AFilePath"></param>
        /// <returns></returns>
        public CEngineInformation QueryRequiredEngine(System.String AFilePath)
        {
            // Native calls take NUL-terminated UTF-8 byte strings, so a terminator is appended
            // before encoding. For example "a.iam" becomes 6 bytes, the last one 0.
            byte[] AFilePath_Bytes = System.Text.Encoding.UTF8.GetBytes(AFilePath + "\0");
            IntPtr AEngine = (IntPtr)0;
            CheckError(Internal.GalveLinWrapper.EngineManager_QueryRequiredEngine(Handle, AFilePath_Bytes, out AEngine));
            // The returned CEngineInformation owns the new native handle.
            return new CEngineInformation(AEngine);
        }

        /// <summary>
        /// Create Autodesk Engine.
        /// </summary>
        /// <param name="AType"></param>
        /// <param name="AMajorVersion"></param>
        /// <returns></returns>
        public CEngineInformation ConstructRequiredEngine(eEngineType AType, UInt32 AMajorVersion)
        {
            // The enum is passed as its underlying integer value.
            int AType_Number = (int)AType;
            IntPtr AEngine = (IntPtr)0;
            // Main.Run uses this overload, passing a major version derived from the release year.
            CheckError(Internal.GalveLinWrapper.EngineManager_ConstructRequiredEngine(Handle, AType_Number, AMajorVersion, out AEngine));
            return new CEngineInformation(AEngine);
        }

        /// <summary>
        /// Create Autodesk Engine using major and minor version.
        /// </summary>
        /// <param name="AType"></param>
        /// <param name="AMajorVersion"></param>
        /// <param name="AMinorVersion"></param>
        /// <returns></returns>
        public CEngineInformation ConstructRequiredEngine2(eEngineType AType, UInt32 AMajorVersion, UInt32 AMinorVersion)
        {
            int AType_Number = (int)AType;
            IntPtr AEngine = (IntPtr)0;
            // Same as ConstructRequiredEngine but also passes the minor version to the native
            // call.
            CheckError(Internal.GalveLinWrapper.EngineManager_ConstructRequiredEngine2(Handle, AType_Number, AMajorVersion, AMinorVersion, out AEngine));
            return new CEngineInformation(AEngine);
        }

        /// <summary>
        /// Install an Autodesk Engine.
        /// </summary>
        /// <param name="AEngine"></param>
        /// <param name="ACommandName"></param>
        public void InstallEngine(CEngineInformation AEngine, System.String ACommandName)
        {
            // A null engine is sent to the native side as a zero handle rather than causing a
            // managed exception.
            IntPtr AEngine_Handle = (IntPtr)0;
            if (AEngine != null)
            {
                AEngine_Handle = AEngine.GetHandle();
            }
            // Same NUL-terminated UTF-8 encoding as the other string arguments.
            byte[] ACommandName_Bytes = System.Text.Encoding.UTF8.GetBytes(ACommandName + "\0");
            CheckError(Internal.GalveLinWrapper.EngineManager_InstallEngine(Handle, AEngine_Handle, ACommandName_Bytes));
        }

        /// <summary>
        /// Query the available Autodesk Engines.
        /// </summary>
        /// <param name="AType"></param>
        /// <returns></returns>
        public CEngineInformationCollection QueryEngines(eEngineType AType)
        {
            int AType_Number = (int)AType;
            IntPtr AEngines = (IntPtr)0;
            // The returned collection owns its native handle; engines taken from it with At are
            // wrapped separately.
            CheckError(Internal.GalveLinWrapper.EngineManager_QueryEngines(Handle, AType_Number, out AEngines));
            return new CEngineInformationCollection(AEngines);
        }

        /// <summary>
        /// Set the OEM state of this product.
        /// </summary>
        /// <param name="AIsOEMProduct"></param>
        public void SetProductOEMFlag(bool AIsOEMProduct)
        {
            // The bool is sent as a single byte, 1 for true and 0 for false.
            CheckError(Internal.GalveLinWrapper.EngineManager_SetProductOEMFlag(Handle, (AIsOEMProduct == true) ? ((byte)(1)) : ((byte)(0))));
        }
    };

    /// <summary>
    /// This class holds the static methods to operate on engines.
    /// </summary>
    internal class Wrapper
    {
        /// <summary>
        /// Static variant of CBase.CheckError. It passes a zero handle, so ThrowError throws with
        /// only the generic message and no native error text.
        /// </summary>
        private static void CheckError( int errorCode )
        {
            if ( errorCode != 0 )
            {
                Internal.GalveLinWrapper.ThrowError( IntPtr.Zero, errorCode );
            }
        }

        /// <summary>
        /// Returns the library version of the DLL.
        /// </summary>
        /// <param name="AMajor"></param>
        /// <param name="AMinor"></param>
        /// <param name="AMicro"></param>
        public static void GetVersion( out uint AMajor, out uint AMinor, out uint AMicro )
        {
            // Reports the version of the native library itself, not of any engine.
            CheckError( Internal.GalveLinWrapper.GetVersion( out AMajor, out AMinor, out AMicro ) );
        }

        /// <summary>
        /// Returns the last error and a flag to check if there is an error to get.
        /// </summary>
        /// <param name="AInstance"></param>
        /// <param name="AErrorMessage"></param>
        /// <returns></returns>
        public static bool GetLastError( CBase AInstance, out string AErrorMessage )
        {
            // A null instance is sent to the native side as a zero handle.
            IntPtr Handle = IntPtr.Zero;
            if ( AInstance != null )
            {
                Handle = AInstance.GetHandle();
            }

            // Set by the native call; any nonzero value means an error message is available.
            byte has_error = 0;

            uint sizeErrorMessage = 0u;
            uint neededErrorMessage = 0u;
            // First call with size 0 and no buffer only to learn how many bytes the message needs.
            CheckError( Internal.GalveLinWrapper.GetLastError( Handle, sizeErrorMessage, out neededErrorMessage, IntPtr.Zero, out has_error ) );
            sizeErrorMessage = neededErrorMessage;
            byte[] dataErrorMessage = new byte[ sizeErrorMessage ];
            // Pinned so the native side can write into the array at a fixed address.
            GCHandle pdataErrorMessage = GCHandle.Alloc( dataErrorMessage, GCHandleType.Pinned );

            // Second call fills the buffer and also refreshes has_error, which decides the return
            // value.
            CheckError( Internal.GalveLinWrapper.GetLastError( Handle, sizeErrorMessage, out neededErrorMessage, pdataErrorMessage.AddrOfPinnedObject(), out has_error ) );
            pdataErrorMessage.Free();

            // The message is decoded as UTF-8 with trailing NULs removed, and it is set even when
            // no error is flagged.
            AErrorMessage = System.Text.Encoding.UTF8.GetString( dataErrorMessage ).TrimEnd( '\0' );

            // Returns whether an error is pending, as reported by the second native call.
            return has_error != 0;
        }

        /// <summary>
        /// Acquires an instance by incrementing its reference count.
        /// </summary>
        /// <param name="AInstance"></param>
        public static void AcquireInstance( CBase AInstance )
        {
            // Increments the native reference count of the wrapped handle; a null instance sends a
            // zero handle.
            IntPtr Handle = IntPtr.Zero;
            if ( AInstance != null )
            {
                Handle = AInstance.GetHandle();
            }

            CheckError( Internal.GalveLinWrapper.AcquireInstance( Handle ) );
        }

        /// <summary>
        /// Releases an acquired instance.
        /// </summary>
        /// <param name="AInstance"></param>
        public static void ReleaseInstance( CBase AInstance )
        {
            // Decrements the native reference count. CBase.Dispose performs one release of its
            // own, so explicit releases should balance explicit acquisitions.
            IntPtr Handle = IntPtr.Zero;
            if ( AInstance != null )
            {
                Handle = AInstance.GetHandle();
            }

            CheckError( Internal.GalveLinWrapper.ReleaseInstance( Handle ) );
        }

        /// <summary>
        /// Get the Engine Manager for a specify product.
        /// </summary>
        /// <param name="AProductLineCode"></param>
        /// <param name="ARelease"></param>
        /// <param name="ALanguage"></param>
        /// <returns></returns>
        public static CEngineManager GetEngineManager( System.String AProductLineCode, System.String ARelease, System.String ALanguage )
        {
            // All three strings are encoded as NUL-terminated UTF-8 before the call.
            byte[] AProductLineCode_Bytes = System.Text.Encoding.UTF8.GetBytes( AProductLineCode + "\0" );
            byte[] ARelease_Bytes = System.Text.Encoding.UTF8.GetBytes( ARelease + "\0" );
            byte[] ALanguage_Bytes = System.Text.Encoding.UTF8.GetBytes( ALanguage + "\0" );
            IntPtr AInstance = (IntPtr)0;
            CheckError( Internal.GalveLinWrapper.GetEngineManager( AProductLineCode_Bytes, ARelease_Bytes, ALanguage_Bytes, out AInstance ) );
            // The caller owns the returned manager and its native handle.
            return new CEngineManager( AInstance );
        }
    }
}


namespace GalveLin.Internal
{
    /// <summary>
    /// Native entry points of galvelin.dll.
    /// </summary>
    public class GalveLinWrapper
    {
        /// <summary>
        /// Each entry point below uses the Cdecl convention and returns an int status in which 0
        /// means success, which is the rule CheckError applies.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformation_querytype", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformation_QueryType( IntPtr Handle, out int AType );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformation_queryversion", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformation_QueryVersion( IntPtr Handle, out uint AVersion );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformation_queryminorversion", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformation_QueryMinorVersion( IntPtr Handle, out uint AMinorVersion );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformation_querystatus", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformation_QueryStatus( IntPtr Handle, out int AStatus );

        /// <summary>
        /// Buffer-style query: a zero size with a null pointer reports the needed length in
        /// neededLocation.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformation_querylocation", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformation_QueryLocation( IntPtr Handle, uint sizeLocation, out uint neededLocation, IntPtr dataLocation );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformationcollection_count", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformationCollection_Count( IntPtr Handle, out uint ACount );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_engineinformationcollection_at", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineInformationCollection_At( IntPtr Handle, uint AIndex, out IntPtr AEngine );

        /// <summary>
        /// A byte array is marshaled as a pointer to its first element, so callers must append the
        /// NUL terminator themselves.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_queryrequiredengine", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_QueryRequiredEngine( IntPtr Handle, byte[] AFilePath, out IntPtr AEngine );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_constructrequiredengine", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_ConstructRequiredEngine( IntPtr Handle, int AType, uint AMajorVersion, out IntPtr AEngine );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_constructrequiredengine2", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_ConstructRequiredEngine2( IntPtr Handle, int AType, uint AMajorVersion, uint AMinorVersion, out IntPtr AEngine );

        /// <summary>
        /// AEngine is the raw handle of an engine wrapper, or zero when no engine is given.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_installengine", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_InstallEngine( IntPtr Handle, IntPtr AEngine, byte[] ACommandName );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_queryengines", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_QueryEngines( IntPtr Handle, int AType, out IntPtr AEngines );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_enginemanager_setproductoemflag", CallingConvention = CallingConvention.Cdecl )]
        public static extern int EngineManager_SetProductOEMFlag( IntPtr Handle, byte AIsOEMProduct );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_getversion", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        public static extern int GetVersion( out uint AMajor, out uint AMinor, out uint AMicro );

        /// <summary>
        /// Same two-call buffer pattern as the location query, plus a byte flag that reports
        /// whether an error is pending.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_getlasterror", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        public static extern int GetLastError( IntPtr AInstance, uint sizeErrorMessage, out uint neededErrorMessage, IntPtr dataErrorMessage, out byte AHasError );

        [DllImport( "galvelin.dll", EntryPoint = "galvelin_acquireinstance", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        public static extern int AcquireInstance( IntPtr AInstance );

        /// <summary>
        /// CBase.Dispose calls this directly with its own handle.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_releaseinstance", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        public static extern int ReleaseInstance( IntPtr AInstance );

        /// <summary>
        /// Returns the manager handle through AInstance, which CEngineManager then owns.
        /// </summary>
        [DllImport( "galvelin.dll", EntryPoint = "galvelin_getenginemanager", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        public static extern int GetEngineManager( byte[] AProductLineCode, byte[] ARelease, byte[] ALanguage, out IntPtr AInstance );

        /// <summary>
        /// Error throw supplement on call galveLinWrapper.
        /// </summary>
        /// <param name="Handle"></param>
        /// <param name="errorCode"></param>
        /// <exception cref="System.Runtime.InteropServices.ExternalException"></exception>
        public static void ThrowError(IntPtr Handle, int errorCode)
        {
            // Used when no native details can be fetched, including every call that passes a zero
            // handle.
            string errorMessage = "GalveLin Error";
            if (Handle != IntPtr.Zero)
            {
                uint sizeErrorMessage = 0u;
                uint neededErrorMessage = 0u;
                byte has_error = 0;
                // The error text is fetched only for a real handle. A zero handle keeps the bare
                // "GalveLin Error" message.
                int res = GetLastError(Handle, sizeErrorMessage, out neededErrorMessage, IntPtr.Zero, out has_error);
                // The message is fetched only if the sizing call succeeded and reports an error;
                // otherwise the generic text stays.
                if (res == 0 && has_error != 0)
                {
                    sizeErrorMessage = neededErrorMessage;
                    byte[] dataErrorMessage = new byte[sizeErrorMessage];
                    GCHandle pdataErrorMessage = GCHandle.Alloc(dataErrorMessage, GCHandleType.Pinned);
                    res = GetLastError(Handle, sizeErrorMessage, out neededErrorMessage, pdataErrorMessage.AddrOfPinnedObject(), out has_error);
                    pdataErrorMessage.Free();
                    // The second call must also succeed and still report an error before its text
                    // is appended, e.g. "GalveLin Error: <message>".
                    if (res == 0 && has_error != 0)
                    {
                        errorMessage += ": " + System.Text.Encoding.UTF8.GetString(dataErrorMessage).TrimEnd('\0');
                    }
                }
            }
            // Always throws; the native status code is carried in ErrorCode, which Main.Run
            // prints.
            throw new System.Runtime.InteropServices.ExternalException(errorMessage, errorCode);
        }
    }
}

namespace MinoVia.AutoGenerate
{
    /// <summary>
    /// Main 클래스
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Language tag passed to GetEngineManager whenever Run loads a server.
        /// </summary>
        private static string sLanguage = "en-US";

        /// <summary>
        /// Loads Inventor Server only when no application is set yet, then generates the assembly
        /// from iamDef into dstDir. It returns false on any loading failure and otherwise returns
        /// the generator's result.
        /// </summary>
        public static bool Run( string iamDef, string dstDir, bool copyOc, string productLineCode, string productName, string releaseYear )
        {
            // When an application is already present, the whole loading block is skipped and
            // generation uses that instance.
            if ( SyneLor.Globals.CaAddInGlobals.Application == null )
            {
                try
                {
                    // A release year that is not a valid unsigned integer ends the run before any
                    // native call.
                    if ( !uint.TryParse( releaseYear, out uint nReleaseYear ) )
                    {
                        return false;
                    }

                    // Converts a release year to a major version by subtracting 1996, e.g. 2024
                    // gives 28. Values at or below 1996 pass through unchanged.
                    uint CalculateInventorVersionFromYear( uint inputYear )
                    {
                        if ( inputYear <= 1996 )
                        {
                            return inputYear;
                        }

                        return inputYear - 1996;
                    }


                    uint nVersion = CalculateInventorVersionFromYear( nReleaseYear );
                    // The raw release year string goes to the manager, while the derived number
                    // becomes the engine's major version.
                    GalveLin.CEngineManager EngineManager = GalveLin.Wrapper.GetEngineManager( productLineCode, releaseYear, sLanguage );
                    GalveLin.CEngineInformation InstalledEngine = EngineManager.ConstructRequiredEngine( GalveLin.eEngineType.InventorServer, nVersion );

                    // Anything other than Installed counts as not finding Inventor Server.
                    if ( InstalledEngine.QueryStatus() != GalveLin.eEngineStatus.Installed )
                    {
                        // Inventor Server를 찾지 못함
                        return false;
                    }

                    // The engine's reported location is used as the server folder, in which the
                    // loader DLL is looked up directly or under Bin.
                    Inventor.InventorServerObject inventorServerObj = Autodesk.InventorInterop.SDK.InventorUtilities.LoadInventorServer( productName, InstalledEngine.QueryLocation(), Autodesk.InventorInterop.SDK.LangEnum.ENU );

                    // LoadInventorServer returns null on any exception during loading.
                    if ( inventorServerObj == null )
                    {
                        return false;
                    }

                    // The loaded server becomes the shared application used by the rest of the
                    // program, and the flag records that a real server was loaded.
                    SyneLor.Globals.CaAddInGlobals.Application = inventorServerObj as Inventor.InventorServer;
                    SyneLor.Globals.CaAddInGlobals.IsRealInventorServer = true;
                }
                catch ( System.Runtime.InteropServices.ExternalException ex )
                {
                    // ExternalException comes from the GalveLin CheckError path and carries the
                    // native status code.
                    System.Console.WriteLine( "Code: " + ex.ErrorCode + ", Message: " + ex.Message );
                    return false;
                }
                catch ( System.Exception ex )
                {
                    // Any other exception during loading is printed and also ends the run with
                    // false.
                    System.Console.WriteLine( "Exception: \"" + ex.Message + "\"" );
                    return false;
                }
            }

            // Generation runs with whatever application is now set, either the one just loaded or
            // one set earlier.
            var generator = new CaAssemblyAutoGenerate( iamDef, dstDir, copyOc );
            bool success = generator.GenerateNow();
            if ( success )
            {
                // Saves only after successful generation, passing null to Save.
                generator.Save( null );
            }


            // The result reflects generation only; a failed save would surface as an exception,
            // not as false.
            return success;
        }
    }
}

namespace MinoVia.AutoGenerate
{
    /// <summary>
    /// Static access point for the shared transaction manager.
    /// </summary>
    public static class CaAddInServerGlobals
    {
        /// <summary>
        /// Each read returns the current CaTransactionManager.Instance, with no cached copy kept
        /// here.
        /// </summary>
        public static Processor.CaTransactionManager CaTransactionManager { get => Processor.CaTransactionManager.Instance; }
    }
}
