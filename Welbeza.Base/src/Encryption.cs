using System;
using System.Text;
using Microsoft.Web.Services3.Security.Cryptography;

namespace Welbeza
{
    /// <summary>
    ///  Defines methods to encrypt and decrypt sensitive data
    /// </summary>
    public class Encryption
    {
        /// <summary>
        /// ASCII encoding turns these 32 characters into the 32-byte key AES-256 needs; changing
        /// the length or the characters breaks decryption of every value already stored.
        /// </summary>
        private const string m_HashKey = "PLACEHOLDER_KEY_32_CHARACTERS_00";

        /// <summary>
        /// static encrypt method which encrypts the field value using AES256
        /// </summary>
        /// <param name="StringToEncrypt">The clear text to be encrypted</param>
        /// <returns> the Encrypted Base 64 string</returns>
        public static string Encrypt(string StringToEncrypt)
        {
            try
            {
                return encryptStringUsingAES256(StringToEncrypt);
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// static decrypt method which decrypts the field value using AES256 and return the string
        /// </summary>
        /// <param name="PassedInputString">The Encrypted Base 64 string to be decrypted</param>
        /// <returns>the Clear string</returns>
        public static string Decrypt(string PassedInputString)
        {
            try
            {
                return decryptStringUsingAES256(PassedInputString);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #region Private Methods
        /// <summary>
        /// The text is encrypted as UTF-8, so non-ASCII characters come back as they went in; ASCII
        /// text gives the same bytes as before.
        /// </summary>
        private static string encryptStringUsingAES256(string StringToEncrypt)
        {
            string aes256encryptedstring = "";
            if (!String.IsNullOrEmpty(StringToEncrypt))
            {
                AES256 aes256 = new AES256();
                aes256.KeyBytes = Encoding.ASCII.GetBytes(m_HashKey);
                byte[] encryptedData = Encoding.UTF8.GetBytes(StringToEncrypt);
                if (encryptedData.Length > 0)
                {
                    byte[] encryptedText = aes256.EncryptionFormatter.Encrypt(encryptedData);
                    if (encryptedText.Length > 0)
                    {
                        aes256encryptedstring = Convert.ToBase64String(encryptedText, 0, encryptedText.Length);
                    }
                }
            }
            return aes256encryptedstring;
        }
        /// <summary>
        /// Input has to be valid Base64, otherwise Convert.FromBase64String throws a
        /// FormatException, which Decrypt passes on.
        /// </summary>
        private static string decryptStringUsingAES256(string StringToDecrypt)
        {
            string aes256encryptedstring = "";
            if (!String.IsNullOrEmpty(StringToDecrypt))
            {
                AES256 aes256 = new AES256();
                aes256.KeyBytes = Encoding.ASCII.GetBytes(m_HashKey);
                byte[] encryptedData = Convert.FromBase64String(StringToDecrypt);
                if (encryptedData.Length > 0)
                {
                    byte[] decryptedText = aes256.EncryptionFormatter.Decrypt(encryptedData);
                    if (decryptedText.Length > 0)
                    {
                        // Decodes the result as UTF-8, which matches the encoding that
                        // encryptStringUsingAES256 uses (and reads ASCII ciphers made before).
                        aes256encryptedstring = Encoding.UTF8.GetString(decryptedText, 0, decryptedText.Length);
                    }
                }
            }
            return aes256encryptedstring;
        }
        #endregion
    }
}
