namespace System.Windows
{
    // src/AssemblyInfo.cs names WPF's ThemeInfo, which .NET 10 on Linux lacks; the tests only need
    // that file's other attributes.
    internal enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }
}
