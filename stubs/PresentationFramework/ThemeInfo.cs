// Stands in for WPF's ThemeInfoAttribute (System.Windows), which Mono lacks: part 007 names its theme
// dictionary with it, and Mono resolves every assembly attribute when code reads any of them (its
// ResourceManager asks for the neutral language), so the attribute's type must load in the tests.
namespace System.Windows
{
    public enum ResourceDictionaryLocation { None = 0, SourceAssembly = 1 }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation) { }
    }
}
