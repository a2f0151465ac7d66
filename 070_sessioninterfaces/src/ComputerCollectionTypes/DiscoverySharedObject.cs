using System;
using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// A kind of system shared objects are audited on; Windows computers have the ID 4.
    /// </summary>
    [Serializable]
    public class Platform
    {
        public const int Windows = 4;

        private int id;
        private string name = string.Empty;

        public Platform()
        {
        }

        public Platform(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public override string ToString()
        {
            return name;
        }

        public override bool Equals(object obj)
        {
            Platform other = obj as Platform;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }
    }

    /// <summary>
    /// The platforms known by default, by ID.
    /// </summary>
    public static class PlatformCollection
    {
        public static readonly Dictionary<int, Platform> DefaulCollection = new Dictionary<int, Platform>
        {
            { Platform.Windows, new Platform(Platform.Windows, "Windows") }
        };
    }

    /// <summary>
    /// An entry of a discovery scope: a source of shared objects on a platform.
    /// </summary>
    [Serializable]
    public class DiscoverySharedObject
    {
        private Platform platform;
        private SharedObjectSource source;

        public DiscoverySharedObject()
        {
        }

        public Platform Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        public SharedObjectSource Source
        {
            get { return source; }
            set { source = value; }
        }

        public static DiscoverySharedObject CreateDiscoverySharedObject(Platform platform, SharedObjectSource source)
        {
            DiscoverySharedObject result = new DiscoverySharedObject();
            result.platform = platform;
            result.source = source;
            return result;
        }

        public override string ToString()
        {
            return source == null ? string.Empty : source.ToString();
        }

        public override bool Equals(object obj)
        {
            DiscoverySharedObject other = obj as DiscoverySharedObject;
            return other != null && Equals(other.platform, platform) && Equals(other.source, source);
        }

        public override int GetHashCode()
        {
            return (platform == null ? 0 : platform.GetHashCode()) ^ (source == null ? 0 : source.GetHashCode());
        }
    }

    /// <summary>
    /// Keeps the entries whose platform is one of the given platforms.
    /// </summary>
    public class SharedObjectFilter
    {
        private List<Platform> platforms;

        public SharedObjectFilter(List<Platform> platforms)
        {
            this.platforms = platforms;
        }

        public List<DiscoverySharedObject> FilterSupportedSharedObjects(List<DiscoverySharedObject> objects)
        {
            return objects.FindAll(item => platforms.Contains(item.Platform));
        }
    }
}
