using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Ellavan.ADA.Common.Registry
{
    /// <summary>
    /// The registry node of the managed object a run works for: {product key}\{managed object},
    /// under HKLM; its values tune the run.
    /// </summary>
    public class RegistryKeysManager
    {
        public static RegistryKeysManager Instance
        {
            get { return Singleton<RegistryKeysManager>.Instance; }
        }

        public string ManagedObjectKeyPath { get; private set; }

        public void InitializeMORegistryNode(string managedObjectName)
        {
            ManagedObjectKeyPath = Shared_Methods.ProductRegistryKey + @"\" + managedObjectName;
            using (Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ManagedObjectKeyPath))
            {
            }
        }
    }

    /// <summary>Writes the values of the product's and the managed object's registry nodes to the trace.</summary>
    public static class RegistryTracer
    {
        public static void TraceRegistryNodes()
        {
            TraceNode(Shared_Methods.ProductRegistryKey);
            string managedObjectKey = RegistryKeysManager.Instance.ManagedObjectKeyPath;
            if (!string.IsNullOrEmpty(managedObjectKey))
            {
                TraceNode(managedObjectKey);
            }
        }

        private static void TraceNode(string path)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
            {
                if (key == null)
                {
                    Trace.TraceInformation("Registry node [{0}] is absent", path);
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    Trace.TraceInformation("[{0}] {1} = {2}", path, name, key.GetValue(name));
                }
            }
        }
    }
}
