using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

[assembly: System.Reflection.AssemblyFileVersionAttribute("10.6.12299.0")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("10.6.12299.0")]
[assembly: System.Reflection.AssemblyProductAttribute("Ellavan.FSA.ShadowHelper")]
[assembly: System.Reflection.AssemblyTitleAttribute("Ellavan.FSA.ShadowHelper")]
[assembly: System.Reflection.AssemblyVersionAttribute("10.6.12299.0")]
[assembly: global::System.Runtime.Versioning.TargetFrameworkAttribute(".NETFramework,Version=v4.8", FrameworkDisplayName="")]
