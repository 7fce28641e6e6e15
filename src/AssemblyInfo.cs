using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: AssemblyTitle("ZUniversalFFCPJMGT")]
[assembly: AssemblyDescription("F-seriesProjectorManagementSoftware")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Pelledor International,Inc.")]
[assembly: AssemblyProduct("ZUniversalFFCPJMGT")]
[assembly: AssemblyCopyright("Copyright © Pelledor International,Inc. 2020")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// The ThemeInfo attribute describes where any theme specific and generic resource dictionaries can be found.
// 1st parameter: where theme specific resource dictionaries are located
// (used if a resource is not found in the page,
// or application resource dictionaries)
// 2nd parameter: where the generic resource dictionary is located
// (used if a resource is not found in the page,
// app, or any theme specific resource dictionaries)

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]


[assembly: AssemblyVersion("1.1.0.5")]
[assembly: AssemblyFileVersion("1.1.0.5")]
