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
            .SelectMany(assembly => assembly.GetTypes())
            .FirstOrDefault(candidate => candidate.FullName.IsEqual(typeName));

        // Throws rather than returning null, so callers never have to check the result.
        if (type == null)
            throw new ArgumentException("Type is not found: " + typeName);

        return type;
    }
}
