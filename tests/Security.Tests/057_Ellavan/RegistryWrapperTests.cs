using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using Microsoft.Win32;
using WinAPIRegistry;
using WinAPIRegistry.RegistryKey;
using Xunit;

namespace Security.Tests.EllavanRegistry
{
    public class RegistryWrapperTests : IDisposable
    {
        private readonly string root = "Software\\SecurityTests\\" + Guid.NewGuid().ToString("N");
        private readonly Microsoft.Win32.RegistryKey rootKey;

        public RegistryWrapperTests()
        {
            rootKey = Registry.CurrentUser.CreateSubKey(root);
            using (var machine = rootKey.CreateSubKey("Machine\\Uninstall\\App1")) machine.SetValue("Version", 7);
            using (var user = rootKey.CreateSubKey("User\\Uninstall\\App2")) user.SetValue("Version", 9);
        }

        public void Dispose()
        {
            rootKey.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(root);
        }

        private class Lines : TraceListener
        {
            public readonly List<string> All = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (All) All.Add(message); }
        }

        [Fact]
        public void TracingWrapperTracesEachCallAndWrapsOpenedSubkeys()
        {
            var lines = new Lines();
            Trace.Listeners.Add(lines);
            try
            {
                var key = new RegistryKeyTracingWrapper(new MonoHandleKey(rootKey.OpenSubKey("Machine")));

                Assert.Equal(0, key.OpenSubkey("Uninstall\\App1", REGSAM.KEY_READ, out IRegistryKey app));
                Assert.IsType<RegistryKeyTracingWrapper>(app);
                var data = new byte[4];
                Assert.Equal(0, app.GetValue("Version", out RegistryValueKind kind, data, out int size));
                Assert.Equal(7, BitConverter.ToInt32(data, 0));
                Assert.Equal(RegistryValueKind.DWord, kind);

                Assert.Equal(2, key.OpenSubkey("Missing", REGSAM.KEY_READ, out IRegistryKey missing));
                Assert.Null(missing);
                Assert.Throws<UnauthorizedAccessException>(() => app.DeleteValue("Version"));
                app.Dispose();
            }
            finally
            {
                Trace.Listeners.Remove(lines);
            }

            string type = typeof(MonoHandleKey).FullName;
            string[] mine = lines.All.Where(l => l != null && (l.Contains(type) || l.Contains("Opening subkey"))).ToArray();
            Assert.Contains(mine, l => l.Contains("Opening subkey 'Uninstall\\App1'."));
            Assert.Contains(mine, l => l.Contains($"Operation OpenSubkey of object {type} finished successfully in"));
            Assert.Contains(mine, l => l.Contains($"Operation GetValue of object {type} finished successfully in"));
            Assert.Contains(mine, l => l.Contains($"Operation OpenSubkey of object {type} failed in") && l.Contains("with code 2."));
            Assert.Contains(mine, l => l.Contains($"Operation DeleteValue of object {type} failed in") && l.Contains("UnauthorizedAccessException"));
            Assert.Contains(mine, l => l.Contains($"Operation Dispose of object {type} finished successfully in"));
        }

        [Fact]
        public void FixedSubkeysPresentSeveralKeysAsOneTreeAndKeepThemOpen()
        {
            var machine = new MonoKey(rootKey.OpenSubKey("Machine"));
            var user = new MonoKey(rootKey.OpenSubKey("User"));
            var tree = new WinAPIRegistryKeyFixedSubkeysWrapper_New(new Dictionary<string, WinAPIRegistryKeyBase> { { "HKLM", machine }, { "HKU", user } });

            Assert.True(tree.SubKeyExist("HKU"));
            Assert.False(tree.SubKeyExist("HKCR"));
            using (WinAPIRegistryKeyBase hklm = tree.OpenSubKeyBase("HKLM"))
            using (WinAPIRegistryKeyBase app = hklm.OpenSubKeyBase("Uninstall").OpenSubKeyBase("App1"))
                Assert.Equal(7, app.GetValue("Version"));
            Assert.False(machine.Disposed);
            Assert.Equal(new[] { "App2" }, tree.OpenSubKeyBase("HKU", REGSAM.KEY_READ).OpenSubKeyBase("Uninstall").GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
            Assert.Throws<InvalidOperationException>(() => tree.OpenSubKeyBase("HKCR"));
            Assert.Throws<NotSupportedException>(() => tree.GetSubKeyNames());
            tree.Dispose();
            Assert.False(user.Disposed);
        }

        private class Satellite : IDisposable
        {
            public int Disposed;
            public Exception Fail;
            public void Dispose() { Disposed++; if (Fail != null) throw Fail; }
        }

        [Fact]
        public void SatelliteWrapperDisposesKeyThenEverySatelliteAndRethrowsTheLastFailure()
        {
            var key = new MonoKey(rootKey.OpenSubKey("Machine"));
            var first = new Satellite { Fail = new InvalidOperationException("first") };
            var last = new Satellite { Fail = new InvalidOperationException("last") };
            var ok = new Satellite();
            var wrapper = new WinAPIRegistryKeySatteliteDisposablesWrapper(key, new IDisposable[] { first, ok, last });

            // Mono keeps key names in lower case.
            Assert.Equal(new[] { "Uninstall" }, wrapper.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
            var e = Assert.Throws<InvalidOperationException>(() => wrapper.Dispose());

            Assert.Equal("last", e.Message);
            Assert.True(key.Disposed);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { first.Disposed, ok.Disposed, last.Disposed });
        }
    }
}
