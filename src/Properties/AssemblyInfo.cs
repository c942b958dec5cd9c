using System.Reflection;
using System.Runtime.CompilerServices;
using NationalInstruments.Internal;

[assembly: AssemblyVersion(NIAssemblyInfo.Version)]
[assembly: AssemblyFileVersion(NIAssemblyInfo.FileVersion)]
[assembly: AssemblyInformationalVersion(NIAssemblyInfo.ReadableFileVersion)]
[assembly: InternalsVisibleTo("NilmCore.NilmCompatibility.Tests")]
