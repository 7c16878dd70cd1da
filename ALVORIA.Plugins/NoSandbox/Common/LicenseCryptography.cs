/*
 * Encrypts strings to Base64 and decrypts them back with AES. The key and IV come from a password
 * through Rfc2898DeriveBytes with a salt that is the same on both sides. For a given password, the
 * derived key and IV are therefore always the same, so the same text always encrypts to the same
 * output. EncryptData and DecryptData wrap this with the class's built-in password and turn null
 * input or any exception into null. Encrypt and Decrypt must keep the same salt and the same order
 * of derived bytes, or earlier output can no longer be read.
 */
namespace ALVORIA.Plugins.NoSandbox.Common
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public sealed class LicenseCryptography
    {
        /// The key the config tool encrypts the plug-in's password with
        static string copyrightText = "ALVORIA.Plugins.NoSandbox.Common";

        /// <summary>
        /// An empty string also ends as null, because the private Encrypt throws for zero-length
        /// text and the catch swallows it.
        /// </summary>
        internal static string EncryptData(string val)
        {
            try
            {
                if (val != null)
                {
                    return LicenseCryptography.Encrypt(val, copyrightText);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Bad Base64, a wrong password or corrupt data all raise exceptions, which are caught here
        /// and turned into null.
        /// </summary>
        internal static string DecryptData(string val)
        {
            try
            {
                if (val != null)
                {
                    return LicenseCryptography.Decrypt(val, copyrightText);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        public static string Encrypt(string clearText, string Password)
        {
            // With this constructor, Rfc2898DeriveBytes runs PBKDF2 with SHA-1 at its default of
            // 1000 iterations; the salt must match the one in Decrypt byte for byte.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            // The first GetBytes call gives the 32-byte AES-256 key and the next gives the 16-byte
            // IV from the same stream, so swapping the calls would change both.
            byte[] encryptedData = LicenseCryptography.Encrypt(clearText, pdb.GetBytes(32), pdb.GetBytes(16));

            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Throws for null or empty arguments before any stream is opened.
        /// </summary>
        private static byte[] Encrypt(string plainText, byte[] Key, byte[] IV)
        {

            // Check arguments. 
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            StreamWriter streamWriter = null;
            AesManaged aesAlg = null;

            // AesManaged uses CBC mode with PKCS7 padding by default, so the output is always a
            // whole number of 16-byte blocks.
            try
            {
                // Create an AesManaged object 
                // with the specified key and IV.   
                aesAlg = new AesManaged();

                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.   
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption. 
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream,
                    encryptor,
                    CryptoStreamMode.Write);

                // By default the writer encodes UTF-8 without a byte order mark, which the
                // StreamReader in Decrypt reads back.
                streamWriter = new StreamWriter(cryptoStream);

                //Write all data to the stream. 
                streamWriter.Write(plainText);
            }
            finally
            {
                // Clean things up. 

                // Close the streams. 
                if (streamWriter != null)
                {
                    // The writer is closed first, so it flushes into the crypto stream, and the
                    // crypto stream then writes the final padded block before the bytes are read;
                    // reading before this would lose the last block.
                    streamWriter.Close();
                }

                if (cryptoStream != null)
                {
                    cryptoStream.Close();
                }

                if (memoryStream != null)
                {
                    memoryStream.Close();
                }

                // Clear the AesManaged object. 
                if (aesAlg != null)
                {
                    aesAlg.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream. 
            return memoryStream.ToArray();

        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException for text that is not valid Base64,
        /// before any key is derived.
        /// </summary>
        public static string Decrypt(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });

            return LicenseCryptography.Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// Needs the key and IV derived in the same way and order as the public Encrypt.
        /// </summary>
        internal static string Decrypt(byte[] cipherBytes, byte[] Key, byte[] IV)
        {
            // Check arguments. 
            if (cipherBytes == null || cipherBytes.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            // Declare the streams used 
            // to decrypt to an in memory 
            // decrypted string. 
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            StreamReader streamReader = null;

            // Declare the Aes object  
            // used to decrypt the data. 
            AesManaged aesAlg = null;

            // Declare the string used to hold 
            // the decrypted text. 
            string plaintext = null;

            try
            {
                // Create a AesManaged object 
                // With the specified key and IV. 
                aesAlg = new AesManaged();

                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform. 
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                memoryStream = new MemoryStream(cipherBytes);
                // In read mode the data is decrypted as it is read, so a wrong key or damaged data
                // shows up in ReadToEnd as a CryptographicException when the padding check fails.
                cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                streamReader = new StreamReader(cryptoStream);

                // Read the decrypted bytes from the decrypting stream and place them in a string.
                plaintext = streamReader.ReadToEnd();
            }
            finally
            {
                // Clean things up. 

                // Close the streams. 
                if (streamReader != null)
                {
                    streamReader.Close();
                }

                if (cryptoStream != null)
                {
                    cryptoStream.Close();
                }

                if (memoryStream != null)
                {
                    memoryStream.Close();
                }

                // Clear the AesManaged object. 
                if (aesAlg != null)
                {
                    aesAlg.Clear();
                }
            }

            // If the try block throws, the exception propagates, so any value returned here is the
            // decrypted text.
            return plaintext;

        }
    }
}
