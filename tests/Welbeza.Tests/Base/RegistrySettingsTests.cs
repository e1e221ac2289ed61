using System.Linq;
using Xunit;

namespace Welbeza.Tests
{
    public class RegistrySettingsTests
    {
        /// <summary>
        /// Threads of one service reading the installation folder at once (Installation/register.sh wrote it) all get it.
        /// </summary>
        [Fact]
        public void ReadsFromManyThreadsAtOnceAllGetTheValue()
        {
            string[] arrValues = Enumerable.Range(0, 4000).AsParallel().WithDegreeOfParallelism(8)
                .Select(i => RegistrySettings.ReadValue(@"SOFTWARE\WELBEZA", "Installed Path")).ToArray();

            Assert.All(arrValues, strValue => Assert.EndsWith("Installation/", strValue));
        }
    }
}
