/*
 * Round-trips one entry through ALPersistentCache. A value added under a tenant, "1" and a key is
 * read back unchanged, and once it is removed, the same lookup gives null.
 */
using Xunit;

namespace Welbeza.Tests
{
    public class ALPersistentCacheTests
    {
        [Fact]
        public void AddGetAndRemoveAKey()
        {
            // Welbeza.Tests.dll.config sets PersistentCacheEnabled to true.
            ALPersistentCache.Add("SampleTenant", "1", "TestKey", "<DATA>cached</DATA>");
            Assert.Equal("<DATA>cached</DATA>", ALPersistentCache.Get("SampleTenant", "1", "TestKey"));

            ALPersistentCache.Remove("SampleTenant", "1", "TestKey");
            Assert.Null(ALPersistentCache.Get("SampleTenant", "1", "TestKey"));
        }
    }
}
