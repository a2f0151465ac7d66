using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Ellavan.ALE.Examiners")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Ellavan, Inc.")]
[assembly: AssemblyProduct("Ellavan.ALE.Examiners")]
[assembly: AssemblyCopyright("Copyright ©  2021")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: Guid("61eac3f5-0525-4d26-aa9e-275a822c9a4d")]

[assembly: InternalsVisibleTo("Ellavan.ALE.Examiners.Tests")]
[assembly: NeutralResourcesLanguage("en-US")]
