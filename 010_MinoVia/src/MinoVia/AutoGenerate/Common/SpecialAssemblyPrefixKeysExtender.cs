/*
 * Turns a special assembly prefix key into the one-character prefix string it stands for, with an
 * empty string as fallback.
 */
namespace MinoVia.AutoGenerate.Common
{
    internal static class SpecialAssemblyPrefixKeysExtender
    {
        /// <summary>
        /// Each listed member maps to a distinct character, so prefixes can be told apart by their
        /// first character.
        /// </summary>
        public static string AsPrefix(this SpecialAssemblyPrefixKeys fType) {
            string prefix;
            switch (fType) {
                case SpecialAssemblyPrefixKeys.DerivedSubtractAll:
                    prefix = "-";
                    break;
                case SpecialAssemblyPrefixKeys.DerivedExcludeAll:
                    prefix = "!";
                    break;
                case SpecialAssemblyPrefixKeys.DerivedIntersect:
                    prefix = "^";
                    break;
                case SpecialAssemblyPrefixKeys.DerivedBoundingBox:
                    prefix = "#";
                    break;
                case SpecialAssemblyPrefixKeys.DerivedIndividualDefined:
                    prefix = "~";
                    break;
                case SpecialAssemblyPrefixKeys.DerivedIncludeAll:
                    prefix = "+";
                    break;
                default:
                    // Any other value, including an integer cast to the enum outside its members,
                    // yields an empty prefix instead of an exception.
                    prefix = string.Empty;
                    break;
            }
            return prefix;
        }
    }
}
