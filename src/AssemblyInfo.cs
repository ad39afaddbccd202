using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("TestLibrary")]
[assembly: AssemblyVersion(RevisionClass.FullVersion)]
[assembly: AssemblyFileVersion(RevisionClass.FullVersion)]
[assembly: InternalsVisibleTo("TestLibrary.Tests")]
