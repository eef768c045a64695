using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Entry points into the native shared component library, which must be found by name at load time.
/// </summary>
public static class AscSdkWrapper
{
	private const string DllName = "JalranixSharedComponent";

	// ASC Status
	public enum AscStatus
	{
		/// <summary>
		/// Any value other than ASC_SUCCESS means the call failed. The numbers must match the
		/// native library, which is why 1 to 3 are absent.
		/// </summary>
		ASC_SUCCESS = 0,
		ASC_UNABLE_TO_SET_INSTALL_PATH = 4,
		ASC_BAD_ARGS = 5,
		ASC_REG_FAILED = 6,
		ASC_FUNCTION_CALL_FAILED = 7,
		ASC_INITIALIZE_FAILED = 8,
		ASC_ODIS_SDK_INITIALIZE_FAILED = 9,
		ASC_ODIS_SDK_LOCK_FAILED = 10,
		ASC_ODIS_SDK_UNLOCK_FAILED = 11,
		ASC_INCORRECT_REG_PATH = 12,
		ASC_EMPTY_REG_VERSION = 13,
		ASC_INITIALIZE_BYPASSED = 14,
		ASC_FAILED = 100
	};

	/// <summary>
	/// The native side keeps this callback, so the delegate passed in must be held alive for as
	/// long as logging can happen.
	/// </summary>
	public delegate void LoggerCallback(string loggerLevel, string loggerData);

	/// <summary>
	/// Initializes installed path for the release & also internally calls odis initialize
	/// </summary>
	/// <param name="release">release for which SharedComponents is required</param>
	/// <returns>Status</returns>
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern AscStatus Initialize(string release);

	/// <summary>
	/// Sets logger callback
	/// </summary>
	/// <param name="funcPtr">logger callback</param>
	/// <returns>Status</returns>
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern AscStatus SetLogger(LoggerCallback funcPtr);

	/// <summary>
	/// Uninitializes internally used odis. Should be called during exit.
	/// </summary>
	/// <returns>Status</returns>
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern AscStatus Uninitialize();

	/// <summary>
	/// Get's installed path for the release initialized in Initialize call
	/// </summary>
	/// <param name="ascPath">Might be IntPtr or StringBuilder https://stackoverflow.com/questions/6848778/passing-std-string-from-c-sharp-to-c-dll-function</param>
	/// <param name="bufferSize">length of the buffer</param>
	/// <returns>Status</returns>
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern AscStatus GetInstalledPath([MarshalAs(UnmanagedType.LPStr)]StringBuilder ascPath, uint bufferSize);
}
