using System;
using System.Linq;
using Ellavan.ALE.Infrastructure.API.Extensions;


internal static class AssemblyTypeLocator
{
    internal static Type ResolveTypeByName(string typeName)
    {
        // Dynamic assemblies are skipped because GetTypes cannot enumerate them; only already
        // loaded assemblies are searched, so a type in an assembly not yet loaded is not found.
        Type type = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic)
            .SelectMany(GetLoadableTypes)
            .FirstOrDefault(candidate => candidate.FullName.IsEqual(typeName));

        // Throws rather than returning null, so callers never have to check the result.
        if (type == null)
            throw new ArgumentException("Type is not found: " + typeName);

        return type;
    }

    /// <summary>
    /// The types of an assembly that load here: the bootstrapper also loads the desktop program
    /// (Ellavan.ALE.exe), whose views need WPF, which Mono has not.
    /// </summary>
    private static Type[] GetLoadableTypes(System.Reflection.Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (System.Reflection.ReflectionTypeLoadException exception)
        {
            return exception.Types.Where(candidate => candidate != null).ToArray();
        }
    }
}
