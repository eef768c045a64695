namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Why a check-in of a posted catalog failed (CheckInDefinition.ErrorCode; 0 is no error).
    /// </summary>
    public enum PostCheckingErrors
    {
        ERROR_FAILED_TO_MERGE_CATALOG = 1,
        ERROR_PATH_TOO_LONG,
        ERROR_OTHER
    }
}
