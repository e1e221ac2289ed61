// Stand-in for Microsoft.Web.Services3.Security.Cryptography.AES256 of Web Services Enhancements 3.0,
// which no registry serves. Only the members that 019's Encryption calls: KeyBytes and
// EncryptionFormatter.Encrypt/Decrypt. System.Security.Cryptography does the work: AES-256 in CBC mode
// with PKCS7 padding, a fresh IV written in front of the cipher text.
using System;
using System.Security.Cryptography;

namespace Microsoft.Web.Services3.Security.Cryptography
{
    public class AES256
    {
        private readonly Formatter m_Formatter;

        public AES256()
        {
            m_Formatter = new Formatter(this);
        }

        public byte[] KeyBytes { get; set; }

        public Formatter EncryptionFormatter
        {
            get { return m_Formatter; }
        }

        public class Formatter
        {
            private readonly AES256 m_Owner;

            internal Formatter(AES256 owner)
            {
                m_Owner = owner;
            }

            private Aes CreateAes()
            {
                Aes aes = Aes.Create();
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = m_Owner.KeyBytes;
                return aes;
            }

            public byte[] Encrypt(byte[] plainText)
            {
                using (Aes aes = CreateAes())
                {
                    aes.GenerateIV();
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
                        byte[] result = new byte[aes.IV.Length + cipher.Length];
                        Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                        Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                        return result;
                    }
                }
            }

            public byte[] Decrypt(byte[] cipherText)
            {
                using (Aes aes = CreateAes())
                {
                    int ivLength = aes.BlockSize / 8;
                    if (cipherText.Length <= ivLength)
                        throw new CryptographicException("The cipher text is too short.");
                    byte[] iv = new byte[ivLength];
                    Buffer.BlockCopy(cipherText, 0, iv, 0, ivLength);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        return decryptor.TransformFinalBlock(cipherText, ivLength, cipherText.Length - ivLength);
                    }
                }
            }
        }
    }
}
