using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Storage;
using Ellavan.Vma.Common.Configurations.Host;

namespace Ellavan.Spa.Sit.StatusStorage
{
    /// <summary>
    /// The host's view of the state-in-time levels of its containers (001): one status file per
    /// container in the host's configuration folder (Sit/{container}.status) holds the container's
    /// last level ("Level"), the level last mailed ("MailLevel") and each item's level
    /// ("Item|{id}|{value}").
    /// </summary>
    public static partial class Factory
    {
        private const string MailLevelName = "MailLevel";
        private const string ItemPrefix = "Item|";

        public static IContextProvider<string, LogEventLevel> GetContainerEventLevelProvider(IProductInfo productInfo)
        {
            return new ContainerLevelProvider(productInfo);
        }

        public static IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> GetContainerItemsEventLevelsProvider(IProductInfo productInfo)
        {
            return new ContainerItemsLevelsProvider(productInfo);
        }

        public static IContextStorage<string, LogEventLevel> GetContainerSitMailEventLevelStorage(IProductInfo productInfo)
        {
            return new ContainerMailLevelStorage(productInfo);
        }

        private static StatusFile GetContainerStatusFile(IProductInfo productInfo, string containerId)
        {
            return new StatusFile(Path.Combine(ProductConfigurationHelper.GetManagedObjectsConfigurationPath(productInfo), "Sit", containerId + ".status"));
        }

        private static LogEventLevel ParseLevel(string value)
        {
            LogEventLevel level;
            return value != null && Enum.TryParse(value, out level) ? level : LogEventLevel.None;
        }

        private sealed class ContainerLevelProvider : IContextProvider<string, LogEventLevel>
        {
            private readonly IProductInfo _productInfo;

            public ContainerLevelProvider(IProductInfo productInfo)
            {
                _productInfo = productInfo;
            }

            public LogEventLevel Get(string context)
            {
                return ParseLevel(GetContainerStatusFile(_productInfo, context).Read(LevelName));
            }
        }

        private sealed class ContainerItemsLevelsProvider : IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>>
        {
            private readonly IProductInfo _productInfo;

            public ContainerItemsLevelsProvider(IProductInfo productInfo)
            {
                _productInfo = productInfo;
            }

            public Dictionary<HostItemKey, LogEventLevel> Get(string context)
            {
                var result = new Dictionary<HostItemKey, LogEventLevel>();
                foreach (KeyValuePair<string, string> value in GetContainerStatusFile(_productInfo, context).ReadAll().Where(v => v.Key.StartsWith(ItemPrefix, StringComparison.Ordinal)))
                {
                    string[] parts = value.Key.Split(new[] { '|' }, 3);
                    if (parts.Length == 3)
                    {
                        result[new HostItemKey { ContainerId = context, ItemId = parts[1], ItemValue = parts[2] }] = ParseLevel(value.Value);
                    }
                }
                return result;
            }
        }

        private sealed class ContainerMailLevelStorage : IContextStorage<string, LogEventLevel>
        {
            private readonly IProductInfo _productInfo;

            public ContainerMailLevelStorage(IProductInfo productInfo)
            {
                _productInfo = productInfo;
            }

            public LogEventLevel Load(string context)
            {
                return ParseLevel(GetContainerStatusFile(_productInfo, context).Read(MailLevelName));
            }

            public void Save(LogEventLevel instance, string context)
            {
                GetContainerStatusFile(_productInfo, context).Write(MailLevelName, instance.ToString());
            }
        }
    }
}
