namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// The out form of AppStringTableReader.FindLocalizedString; locString is null when nothing is
    /// found.
    /// </summary>
    public static class AppStringTableReaderExtensions
    {
        public static bool FindLocalizedString(this AppStringTableReader reader, AppStringTableReader.StringTableType type,
            string enKeyString, string enSubKeyString, out string locString)
        {
            locString = null;
            return reader.FindLocalizedString(type, enKeyString, enSubKeyString, ref locString);
        }
    }
}
