// Stands in for PowerShell's type conversion of a value whose type a types.ps1xml TypeConverter entry
// names: loads the converter by its assembly-qualified type name, wraps the value in a PSObject with
// its ASR bytes (read from a file, else made by the converter type's static GetSerializationData as a
// CodeProperty on the sending side would) and prints what ConvertFrom gives back.
// Usage: TypeConverterHost.exe <converter type, assembly> <value> [<ASR bytes file>]
using System;
using System.IO;
using System.Management.Automation;

namespace TypeConverterHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: TypeConverterHost.exe <converter type, assembly> <value> [<ASR bytes file>]");
                return 1;
            }

            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string path = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')), new System.Reflection.AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? System.Reflection.Assembly.LoadFrom(path) : null;
            };
            Type converterType = Type.GetType(args[0], true);
            var converter = (PSTypeConverter)Activator.CreateInstance(converterType);

            var value = new PSObject(args[1]);
            object asr = args.Length > 2
                ? File.ReadAllBytes(args[2])
                : converterType.GetMethod("GetSerializationData").Invoke(null, new object[] { value });
            value.Properties.Add(new PSNoteProperty("ASR", asr));

            if (!converter.CanConvertFrom(value, typeof(object)))
            {
                return 1;
            }
            Console.WriteLine(converter.ConvertFrom(value, typeof(object), null, true));
            return 0;
        }
    }
}
