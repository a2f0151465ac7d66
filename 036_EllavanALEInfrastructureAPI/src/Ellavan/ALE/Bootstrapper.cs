/*
 * Builds and owns a Castle Windsor container for the application. The constructor first proves the
 * application folder is writable. It then registers the typed-factory facility, a collection
 * sub-resolver, the container itself and the directory object. Bootstrap must be called next: it
 * runs installers from Ellavan.ALE.* assemblies in the loading folders, adds every resolved
 * ILogAppender to Logger, and logs the location. Dispose releases the container.
 */
namespace Ellavan.ALE
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using Castle.Facilities.TypedFactory;
  using Castle.Windsor;
  using Castle.Windsor.Installer;
  using Ellavan.ALE.Infrastructure.API;
  using Ellavan.ALE.Infrastructure.API.Application;
  using Ellavan.ALE.Infrastructure.API.Extensions;
  using Ellavan.ALE.Infrastructure.API.Logging;

  public class Bootstrapper : IDisposable
  {
    protected readonly IApplicationDirectory _applicationDirectory;
    private readonly IWindsorContainer _container;

    public Bootstrapper(IApplicationDirectory applicationDirectory)
    {
      // This check runs before any container exists, so an unwritable application folder stops
      // startup with an AleException.
      if (!VerifyRightsOnCurrentFolder(applicationDirectory))
      {
        throw new AleException(
          "Please add permission to create files in the directory. "
          + "Go to Properties, select Security tab and add those for for current user.");
      }

      _container = new WindsorContainer();
      Container.AddFacility<TypedFactoryFacility>();
      // The CollectionResolver lets components take arrays or lists of all registered
      // implementations of a service. The true argument allows those collections to be empty.
      Container.Kernel.Resolver.AddSubResolver(new Castle.MicroKernel.Resolvers.SpecializedResolvers.CollectionResolver(Container.Kernel, true));
      Container.Register(Castle.MicroKernel.Registration.Component.For<IWindsorContainer>().Instance(this.Container));
      Container.Register(Castle.MicroKernel.Registration.Component.For<IApplicationDirectory>().Instance(applicationDirectory));
      this._applicationDirectory = applicationDirectory;
    }

    public IWindsorContainer Container
    {
      get
      {
        return this._container;
      }
    }

    public void Dispose()
    {
      this.Container.Dispose();
    }

    public void Bootstrap()
    {
      var loadingDirectories = this.GetLoadingDirectories();
      // Creates one installer per folder, scanning only assemblies whose names match
      // Ellavan.ALE.*.
      var installers = loadingDirectories.Select(x => FromAssembly.InDirectory(new Castle.MicroKernel.Registration.AssemblyFilter(x, "Ellavan.ALE.*")))
        .ToArray();

      this.Container.Install(installers);
      this.Container.ResolveAll<ILogAppender>()
        .ForEach(x => Logger.AddAppender(x));
      this.LogEnvironment();
    }

    /// <summary>
    /// Overridable. Distinct drops repeated paths, for example when two folder properties resolve
    /// to the same location, so no folder is scanned twice.
    /// </summary>
    protected virtual List<string> GetLoadingDirectories()
    {
      var directories = new List<string>();
      directories.Add(this._applicationDirectory.ApplicationFolder);
      directories.Add(this._applicationDirectory.ExaminersFolder);
      directories.Add(this._applicationDirectory.LibrariesFolder);

      return directories.Distinct().ToList();
    }

    protected virtual void LogEnvironment()
    {
      Logger.Debug("Application location: " + this._applicationDirectory.ApplicationFolder);
    }

    private static bool VerifyRightsOnCurrentFolder(IApplicationDirectory applicationDirectory)
    {
      var applicationFolder = applicationDirectory.ApplicationFolder;
      try
      {
        // The file has a random name and is deleted on close, so the probe leaves nothing behind.
        // Any exception counts as missing rights.
        using (File.Create(Path.Combine(applicationFolder, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
        {
        }

        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
