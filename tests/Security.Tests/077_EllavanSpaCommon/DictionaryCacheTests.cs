using System;
using System.Threading;
using Ellavan.Spa.Common;
using Xunit;

namespace Security.Tests.SpaCommon
{
    public class DictionaryCacheTests
    {
        [Fact]
        public void AbsoluteExpirationReturnsTheCachedValueThenLetsItBeReloaded()
        {
            int loads = 0;
            var cache = new DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>>(
                new AbsoluteExpirationPolicyFactory(TimeSpan.FromMilliseconds(300)), true);

            string Get(string key)
            {
                if (!cache.TryGetValue(key, out string value))
                {
                    value = key + "#" + (++loads);
                    cache.AddOrUpdate(key, value);
                }

                return value;
            }

            Assert.Equal("site#1", Get("site"));
            Assert.Equal("site#1", Get("site"));
            Assert.True(cache.ContainsKey("site"));

            Thread.Sleep(450);

            Assert.False(cache.ContainsKey("site"));
            Assert.Equal("site#2", Get("site"));
            Assert.Equal(1, cache.Count);
        }

        [Fact]
        public void WithoutAutoRemovalExpiredItemsStayUntilRemovedExplicitly()
        {
            var cache = new DictionaryCache<int, string, SingleThreadedModel>(new DefaultExpirationPolicyFactory(false), false);
            cache.AddOrUpdate(1, "kept");
            cache.AddOrUpdate(2, "gone", new AlwaysExpirationPolicy());

            Assert.Equal(2, cache.Count);
            cache.RemoveExpiredItems();

            Assert.Equal(1, cache.Count);
            Assert.True(cache.TryGetValue(1, out string value));
            Assert.Equal("kept", value);
        }
    }
}
