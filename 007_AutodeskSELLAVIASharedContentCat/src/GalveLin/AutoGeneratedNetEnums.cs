namespace GalveLin
{
    /// <summary>
    /// These values must match the native integers, and zero is not a valid member.
    /// </summary>
    public enum eEngineStatus
    {
        Unknown = 1, // Generic, invalid
        Installed = 2,
        NotInstalled = 3,
    }

    /// <summary>
    /// Values cross the native boundary as integers, so renumbering a member breaks interop.
    /// </summary>
    public enum eEngineType
    {
        Unknown = 1, // Uninitialized, invalid type is encountered
        InventorServer = 2,
        RevitCoreEngine = 3,
        RealDWG = 4,
    }
}
