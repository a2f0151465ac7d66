using System.Reflection;

[assembly: AssemblyVersion("5.2.217.0")]
[assembly: AssemblyFileVersion("5.2.217.0")]
