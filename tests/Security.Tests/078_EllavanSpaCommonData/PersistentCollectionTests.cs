using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Xunit;

namespace Security.Tests.SpaCommonData
{
    public class PersistentCollectionTests
    {
        private static PersistentDictionary<string, int> Open(string file)
        {
            var accessor = new DataSetAccessorFactory(new Version(1, 0), DataSetTests.Utf8)
                .GetDataSet<SerializableKeyValuePair<string, int>>(file, false);
            var dictionary = new PersistentDictionary<string, int>(new NoLockPolicy(), accessor, false, StringComparer.OrdinalIgnoreCase);
            dictionary.Load();
            return dictionary;
        }

        [Fact]
        public void DictionaryReloadsEqualAfterARestart()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("cache", "tokens.dat");
                using (var dictionary = Open(file))
                {
                    Assert.False(dictionary.IsExists());
                    dictionary.Add("a", 1);
                    dictionary.Add("b", 2);
                    dictionary.Add("A", 3);
                    dictionary.Save();
                }

                using (var reloaded = Open(file))
                {
                    Assert.True(reloaded.IsExists());
                    Assert.Equal(new[] { "a=3", "b=2" }, reloaded.Select(x => x.Key + "=" + x.Value).OrderBy(x => x).ToArray());
                    Assert.True(reloaded.TryGetValue("B", out int b) && b == 2);
                }
            }
        }

        [Fact]
        public void RemoveAndClearAreWrittenAtOnceWhileAddWaitsForSave()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("tokens.dat");
                using (var dictionary = Open(file))
                {
                    dictionary.Add("a", 1);
                    dictionary.Add("b", 2);
                    dictionary.Save();
                    dictionary.Add("c", 3);
                    Assert.True(dictionary.Remove(new SerializableKeyValuePair<string, int>("a", 1)));
                    Assert.False(dictionary.Remove(new SerializableKeyValuePair<string, int>("b", 9)));
                }

                using (var reloaded = Open(file))
                {
                    // Remove saved the whole content, the unsaved "c" included.
                    Assert.Equal(new[] { "b", "c" }, reloaded.Keys.OrderBy(x => x).ToArray());
                    reloaded.Clear();
                }

                using (var reloaded = Open(file))
                    Assert.Empty(reloaded);
            }
        }

        [Fact]
        public void KeyedValueCollectionKeepsValuesUnderTheirKeysAcrossARestart()
        {
            using (var temp = new TempFolder())
            {
                string file = temp.Combine("events.dat");
                IPersistentKeyedValueCollection<string, string, string> Create()
                {
                    var accessor = new DataSetAccessorFactory(new Version(1, 0), DataSetTests.Utf8)
                        .GetDataSet<SerializableKeyValuePair<string, ICollection<string>>>(file, false);
                    var collection = new PersistentKeyedValueCollection<string, string, string>(new NoLockPolicy(), accessor, x => x.Split(':')[0], 100);
                    collection.Load();
                    return collection;
                }

                using (var collection = Create())
                {
                    collection.AddOrUpdate("site1", "id1:old");
                    collection.AddOrUpdate("site1", "id1:new");
                    collection.AddOrUpdate("site2", "id2:x");
                    collection.Flush();
                }

                using (var reloaded = Create())
                {
                    Assert.True(reloaded.TryGetValue("site1", "id1", out string value));
                    Assert.Equal("id1:new", value);
                    Assert.True(reloaded.Contains("site2", "id2"));
                    Assert.False(reloaded.Contains("site2", "id1"));
                }
            }
        }
    }
}
