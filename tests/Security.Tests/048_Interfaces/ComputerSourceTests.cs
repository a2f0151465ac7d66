using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ComputerCollectionManagement.Interfaces;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;

namespace Security.Tests.ComputerCollectionInterfaces
{
    public class ComputerSourceTests
    {
        // The sources are internal and no factory in the code base makes them, so they are made
        // by name from their assembly, as a factory there would.
        static IComputerSource Make(string typeName, SharedObjectSource source)
        {
            Type type = typeof(IComputerSource).Assembly.GetType(typeName, true);
            DiscoverySharedObject shared = DiscoverySharedObject.CreateDiscoverySharedObject(
                PlatformCollection.DefaulCollection[Platform.Windows], source);
            try
            {
                return (IComputerSource)Activator.CreateInstance(type, shared);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        [Fact]
        public void DiscoveryComputerSourceGivesItsOneComputer()
        {
            IComputerSource source = Make("DiscoveryComputerSource", new ComputerNameSource("web01.corp.test"));

            Assert.Equal(ComputerSourceType.ComputerName, source.Type);
            Assert.Equal("web01.corp.test", ((ComputerNameSource)source.DiscoveryObject.Source).Name);
            Assert.Equal(new[] { "web01.corp.test" }, source.Select(c => c.Name));
            Assert.Equal(new[] { "web01.corp.test" }, source.Select(c => c.ToString()));
        }

        [Fact]
        public void EachSourceTakesOnlyItsOwnKindOfSharedObject()
        {
            Assert.Throws<InvalidCastException>(() => Make("DiscoveryComputerSource", new ADContainerSource()));
            Assert.Throws<InvalidCastException>(() => Make("AdComputerSource", new ComputerNameSource("web01")));
        }

        [Fact]
        public void AdComputerSourceQueriesTheContainerOnlyWhenWalked()
        {
            ADContainerSource container = new ADContainerSource { CanonicalName = "corp.test/Servers" };
            IComputerSource source = Make("AdComputerSource", container);
            Assert.Equal(ComputerSourceType.AD, source.Type);
            Assert.Same(container, source.DiscoveryObject.Source);

            using (IEnumerator<IComputerItem> walk = source.GetEnumerator())
            {
                // The first step calls ADContainerSource.GetComputers (an LDAP search below the
                // container). Mono's System.DirectoryServices has no DirectorySearcher.Asynchronous,
                // so here the walk stops as that method is compiled.
                MissingMethodException stop = Assert.Throws<MissingMethodException>(() => walk.MoveNext());
                Assert.Contains("DirectorySearcher", stop.Message);
            }
        }
    }
}
