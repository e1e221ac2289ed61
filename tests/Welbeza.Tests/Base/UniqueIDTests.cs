/*
 * Two Read calls must each return null and give different ids, both below 2^48, so within 48 bits.
 */
using Xunit;

namespace Welbeza.Tests
{
    public class UniqueIDTests
    {
        [Fact]
        public void ReadGivesDistinct48BitIds()
        {
            ulong ulFirst = 0, ulSecond = 0;
            Assert.Null(UniqueID.Read(ref ulFirst));
            Assert.Null(UniqueID.Read(ref ulSecond));
            Assert.NotEqual(ulFirst, ulSecond);
            Assert.True(ulFirst < (1UL << 48) && ulSecond < (1UL << 48));
        }
    }
}
