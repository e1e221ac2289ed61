/*
 * One round trip: Encrypt must change the text, and Decrypt must give back exactly the same text.
 */
using Xunit;

namespace Welbeza.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string strCipher = Encryption.Encrypt("Server=localhost;User Id=welbeza");
            Assert.NotEqual("Server=localhost;User Id=welbeza", strCipher);
            Assert.Equal("Server=localhost;User Id=welbeza", Encryption.Decrypt(strCipher));
        }
    }
}
