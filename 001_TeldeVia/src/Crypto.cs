/*
 * Turns strings into Base64 ciphertext and back with RC2, using one key and one IV held as Base64
 * constants in the class. Text is encoded as UTF-16 (Encoding.Unicode) before encryption and
 * decoded the same way after decryption, so only text encrypted by this class gives back the
 * original string. The boolean DecryptText reports failure instead of throwing, and the
 * two-argument overload turns that failure into a caller-supplied default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TeldeVia
{
    class Crypto
    {
        /// <summary>
        /// Both constants are decoded on every call and serve for encryption and decryption alike;
        /// changing either one makes text encrypted earlier unreadable.
        /// </summary>
        const string _encryptionKey = "KEYPLACEHOLDERxxxxxxxA==";
        const string _encryptionVector = "IVPLACEHOLDERxxxxxxxxA==";


        /// <summary>
        /// Encrypts the Text Unicode Encoded
        /// </summary>
        public string EncryptText(string decryptedText)
        {
            RC2CryptoServiceProvider crypto = new RC2CryptoServiceProvider();
            ICryptoTransform ct = crypto.CreateEncryptor(Convert.FromBase64String(_encryptionKey),
                                                         Convert.FromBase64String(_encryptionVector));
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.Unicode.GetBytes(decryptedText);
                    cs.Write(bytes, 0, bytes.Length);
                    // Writes the final padded block into ms; reading ms before this step would
                    // miss the last block.
                    cs.FlushFinalBlock();
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Decypts the Unicode encoded text
        /// </summary>
        /// <param name="defaultValue">value to return if decryption fails </param>
        public string DecryptText(string encryptedText, string defaultValue)
        {
            string value;
            // A false result, from empty input or any decryption error, yields defaultValue and
            // never a partial result.
            if (!DecryptText(encryptedText, out value))
                value = defaultValue;
            return value;
        }

        /// <summary>
        /// Decypts the Unicode encoded text
        /// </summary>
        public bool DecryptText(string encryptedText, out string decryptedText)
        {
            // Set first so the out value is empty on every false return.
            decryptedText = "";
            if (string.IsNullOrEmpty(encryptedText))
                return false;
            // Bad Base64 input and padding errors from corrupt or differently keyed ciphertext
            // raise exceptions, which the catch turns into false.
            try
            {
                RC2CryptoServiceProvider crypto = new RC2CryptoServiceProvider();
                ICryptoTransform ct = crypto.CreateDecryptor(Convert.FromBase64String(_encryptionKey),
                                                         Convert.FromBase64String(_encryptionVector));

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedText)))
                {
                    using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Read))
                    {

                        List<byte> lBytes = new List<byte>();

                        int b;
                        
                        // Reads one byte at a time until ReadByte returns -1, so the plaintext
                        // length need not be known in advance.
                        do
                        {
                            b = cs.ReadByte();
                            if (b != -1)
                            {
                                lBytes.Add(Convert.ToByte(b));
                            }
                        }
                        while (b != -1);

                        decryptedText = Encoding.Unicode.GetString(lBytes.ToArray());
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
