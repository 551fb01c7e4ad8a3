using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.IO;

namespace Syvetix.Utils 
{
    public static class CommonCryptography
    {
        public enum Base64DecodeQueryStringResult
        {
            InputWasNull,
            InputWasntCorrectType,
            InputWasntBase64String,
            Success,
            InvalidMac,
        }

        /// <summary>
        /// Shared by hashing and comparing; changing it makes every stored hash stop matching.
        /// </summary>
        private const int iterations = 3000;

        /// <summary>
        /// Takes as input a salt and a pass and returns the Rfc2898DeriveBytes hash.
        /// </summary>
        /// <param name="password">The user's password as input.</param>
        /// <param name="salt">A base 64 encoded random salt.</param>
        /// <returns>A base 64 encoded hash of the password input.</returns>
        public static string SaltAndHashPassword(string password, string salt)
        {
            byte[] saltBytes = Convert.FromBase64String(salt);
            var rfc2898 = new Rfc2898DeriveBytes(password, saltBytes, iterations);
            // 32 bytes give a 44-character Base64 string.
            return Convert.ToBase64String(rfc2898.GetBytes(32));
        }

        /// <summary>
        /// Determines whether the specifid password matches the specified hash, when 
        /// salted with the specified salt - using the Rfc2898DeriveBytes method.
        /// </summary>
        /// <param name="password">The password the user has inputted as plaintext.</param>
        /// <param name="salt">The random salt that's associated with that user account.</param>
        /// <param name="hash">The hash previously used to verify a user's inputted password.</param>
        /// <returns>True if the password attempt hashed with the salt matches the hash.</returns>
        public static bool ComparePasswordToHash(string password, string salt, string hash)
        {
            if (password == null || salt == null || hash == null) 
            {
                throw new ArgumentNullException("password, salt, nor hash are allowed to be null.");
            }
            byte[] saltBytes = Convert.FromBase64String(salt);
            var rfc2898 = new Rfc2898DeriveBytes(password, saltBytes, iterations);
            string hashAttempt = Convert.ToBase64String(rfc2898.GetBytes(32));
            // Ordinal match against the stored Base64 text; the stored hash must come from
            // SaltAndHashPassword with the same salt.
            return hashAttempt.Equals(hash, StringComparison.Ordinal);
        }

        public static string GenerateRandomSalt()
        {
            byte[] salt = new byte[32];
            // No byte of the salt is ever zero.
            RandomNumberGenerator.Create().GetNonZeroBytes(salt);
            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// Parses integer values encoded in Base 64 strings.
        /// </summary>
        /// <param name="integer">The integer encoded as a Base 64 string.</param>
        /// <param name="result">If true, the value decoded and parsed from the Base 64 string.</param>
        /// <returns>A result status detailing what happened</returns>
        public static Base64DecodeQueryStringResult TryParseBase64EncodedInteger(string integer, out int result)
        {
            return TryParseBase64EncodedInteger(integer, out result, true);
        }

        /// <summary>
        /// Parses integer values encoded in Base 64 strings.
        /// </summary>
        /// <param name="integer">The integer encoded as a Base 64 string.</param>
        /// <param name="result">If true, the value decoded and parsed from the Base 64 string.</param>
        /// <param name="decodeUrlSafe">Whether or not the inputted string was previously URL Encoded.</param>
        /// <returns>A result status detailing what happened</returns>
        public static Base64DecodeQueryStringResult TryParseBase64EncodedInteger(string integer, out int result, bool decodeUrlSafe)
        {
            // -1 is what callers see on the null and non-Base64 paths.
            result = -1;
            if (integer == null)
            {
                return Base64DecodeQueryStringResult.InputWasNull;
            }
            byte[] base64Bytes = null;
            try
            {
                if (decodeUrlSafe)
                {
                    // The default encoder URL-encodes its output: 7 becomes "7", then "Nw==", then
                    // "Nw%3d%3d", so it has to be decoded before Base64 parsing.
                    base64Bytes = Convert.FromBase64String(HttpUtility.UrlDecode(integer));
                }
                else
                {
                    base64Bytes = Convert.FromBase64String(integer);
                }
            }
            catch (FormatException)
            {
                return Base64DecodeQueryStringResult.InputWasntBase64String;
            }

            // The payload is the number's decimal text, not its binary form. Non-numeric text or a
            // value outside int range gives InputWasntCorrectType, and TryParse then leaves result
            // at 0 rather than -1.
            if (!int.TryParse(Encoding.UTF8.GetString(base64Bytes), out result))
            {
                return Base64DecodeQueryStringResult.InputWasntCorrectType;
            }
            return Base64DecodeQueryStringResult.Success;
        }

        public static string EncodeIntegerAsBase64String(int i, bool encodeUrlSafe)
        {
            var bytes = UTF8Encoding.UTF8.GetBytes(i.ToString());

            if (encodeUrlSafe)
            {
                // None keeps the output on one line before URL encoding.
                return HttpUtility.UrlEncode(Convert.ToBase64String(bytes, Base64FormattingOptions.None));
            }
            else
            {
                return Convert.ToBase64String(bytes);
            }
        }
        public static string EncodeIntegerAsBase64String(int i)
        {
            return EncodeIntegerAsBase64String(i, true);
        }

        public static string EncodeIntegerAsBase64StringWithMAC(int i, string key)
        {
            var encodedString = EncodeIntegerAsBase64String(i);
            var mac = BuildMac(encodedString, key);
            return HttpUtility.UrlEncode(string.Format("{0}-{1}", encodedString, mac));
        }

        public static string EncodeIntegerAsBase64StringWithMAC(int i)
        {
            // The MAC key is the "SessionID" request item, or the user name when that is null, so
            // a token checks out only under the same key. HttpContext.Current must be set.
            var key = (string)System.Web.HttpContext.Current.Items["SessionID"] ?? System.Web.HttpContext.Current.User.Identity.Name;
            return EncodeIntegerAsBase64StringWithMAC(i, key);
        }

        public static string BuildMac(string message, string key)
        {
            var hasher = System.Security.Cryptography.HMAC.Create();
            hasher.Key = Encoding.UTF8.GetBytes(key);
            var hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(message));
            return Convert.ToBase64String(hash);
        }

        public static string BuildMac(string message)
        {
            var key = (string)System.Web.HttpContext.Current.Items["SessionID"] ?? System.Web.HttpContext.Current.User.Identity.Name;
            return BuildMac(message, key);
        }

        public static Base64DecodeQueryStringResult TryParseBase64EncodedIntegerWithMAC(string integer, 
                                                                                        string key, 
                                                                                        out int result)
        {
            result = -69;
            if (integer == null)
            {
                return Base64DecodeQueryStringResult.InputWasNull;
            }

            // '-' is not a Base64 character, so a well-formed token splits into exactly two parts;
            // any other count gives InputWasntCorrectType.
            var valueAndMac = integer.Split('-');
            if (valueAndMac.Length != 2)
            {
                return Base64DecodeQueryStringResult.InputWasntCorrectType;
            }

            // result is filled in before the MAC is checked, so on InvalidMac it still holds the
            // decoded number; callers must act only on Success.
            var parseResult = TryParseBase64EncodedInteger(valueAndMac[0], out result);
            if (parseResult != Base64DecodeQueryStringResult.Success)
            {
                return parseResult;
            }

            // The MAC is computed over the value text exactly as received, which matches
            // EncodeIntegerAsBase64StringWithMAC computing it over its URL-encoded string.
            var expectedMac = BuildMac(valueAndMac[0], key);

            if (expectedMac != valueAndMac[1])
            {
                return Base64DecodeQueryStringResult.InvalidMac;
            }

            return Base64DecodeQueryStringResult.Success;
        }

        public static Base64DecodeQueryStringResult TryParseBase64EncodedIntegerWithMAC(string integer, out int result)
        {
            var key = (string)System.Web.HttpContext.Current.Items["SessionID"] ?? System.Web.HttpContext.Current.User.Identity.Name;
            return TryParseBase64EncodedIntegerWithMAC(integer, key, out result);
        }
        
        public static string AesEncrypt(string text, string key, string iv)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(text);
            
            // Create an encrypted stream object...
            MemoryStream ms = new MemoryStream();

            // Create an Aes object..
            using (Aes aes = Aes.Create())
            {
                // Read in the given key and iv and set them 
                // for the Aes object..
                aes.Key = Encoding.Unicode.GetBytes(key.Substring(0, 16));
                // Each char becomes two UTF-16 bytes, so 8 chars give the 16-byte IV AES needs and
                // the 16 key chars above give a 32-byte key. A key shorter than 16 chars or an IV
                // shorter than 8 throws from Substring.
                aes.IV = Encoding.Unicode.GetBytes(iv.Substring(0, 8));

                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {

                    // Encrypt the message...
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    // Closing flushes the final padded block into ms before ToArray; without it
                    // the last block is lost. ToArray still works after the stream is closed.
                    cs.Close();
                }
            }

            return Convert.ToBase64String(ms.ToArray());
        }

        public static string SimpleStringXor(string data, int key)
        {
            StringBuilder result = new StringBuilder(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                // Only the low 16 bits of key matter after the cast. Applying the same key twice
                // restores the text: 'A' (0x41) ^ 1 gives '@' (0x40).
                c = (char) (c ^ key);
                result.Append(c);
            }
            return result.ToString();
        }

        public static string AesDecrypt(string text, string key, string iv)
        {
            MemoryStream ms = new MemoryStream();
            byte[] cipherBytes = Convert.FromBase64String(text);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.Unicode.GetBytes(key.Substring(0, 16));
                aes.IV = Encoding.Unicode.GetBytes(iv.Substring(0, 8));
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {

                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    // The padding is checked and removed at this flush, so a wrong key or IV
                    // usually throws CryptographicException here.
                    cs.Close();
                }
            }

            // Must match the UTF-16 encoding used by AesEncrypt.
            return Encoding.Unicode.GetString(ms.ToArray());
        }

        public static string GenerateMd5Checksum(byte[] b)
        {
            var md5 = System.Security.Cryptography.MD5.Create();
            // The 16-byte digest becomes a 24-character Base64 string.
            return Convert.ToBase64String(md5.ComputeHash(b, 0, b.Length));
        }

        /// <summary>
        /// Decrypts a Base64 encoded, triple DES encrypted message using the supplied password.
        /// </summary>
        /// <param name="message">The Base64 encoded triple DES encrypted message.</param>
        /// <param name="password">The encryption password used to encrypt the message.</param>
        /// <returns>Decrypted message.</returns>
        public static string DecryptMessage(string message, string password)
        {
            // Restores '+' characters that URL decoding turns into spaces, since Base64 has no
            // spaces.
            message = message.Replace(' ', '+');
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();

            byte[] tdesKey = hashMD5Provider.ComputeHash(utf8Encoding.GetBytes(password));
            byte[] keyTripleDes = new byte[24];

            // The 16-byte MD5 digest is stretched to the 24-byte key: bytes 0-15 and then bytes
            // 0-7 again, so d0..d15 becomes d0..d15 d0..d7. EncryptMessage must build the key the
            // same way.
            for (int i = 0; i < 16; i++)
            {
                keyTripleDes[i] = tdesKey[i];
            }
            for (int i = 0; i < 8; i++)
            {
                keyTripleDes[i + 16] = tdesKey[i];
            }

            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            tdesProvider.KeySize = 192;
            tdesProvider.Key = keyTripleDes;
            tdesProvider.Mode = CipherMode.ECB;
            tdesProvider.Padding = PaddingMode.PKCS7;

            byte[] itemBytes = Convert.FromBase64String(message);
            byte[] buff;
            try
            {
                ICryptoTransform decTransform = tdesProvider.CreateDecryptor();
                buff = decTransform.TransformFinalBlock(itemBytes, 0, itemBytes.Length);
            }
            finally
            {
                // Runs even when TransformFinalBlock throws, for example on bad padding.
                tdesProvider.Clear();
                hashMD5Provider.Clear();
            }

            return utf8Encoding.GetString(buff);
        }

        /// <summary>
        /// Encrypts and Base64 encodes a message using triple DES and the supplied password.
        /// </summary>
        /// <param name="message">The message to Base64 encode and encrypt using triple DES.</param>
        /// <param name="password">The password to use in encrypting the message.</param>
        /// <returns>Encrypted message.</returns>
        public static string EncryptMessage(string message, string password)
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();

            byte[] tdesKey = hashMD5Provider.ComputeHash(utf8Encoding.GetBytes(password));
            byte[] keyTripleDes = new byte[24];

            for (int i = 0; i < 16; i++)
            {
                keyTripleDes[i] = tdesKey[i];
            }
            for (int i = 0; i < 8; i++)
            {
                keyTripleDes[i + 16] = tdesKey[i];
            }

            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            tdesProvider.KeySize = 192;
            tdesProvider.Key = keyTripleDes;
            tdesProvider.Mode = CipherMode.ECB;
            tdesProvider.Padding = PaddingMode.PKCS7;

            byte[] itemBytes = utf8Encoding.GetBytes(message);
            byte[] buff;
            try
            {
                ICryptoTransform encTransform = tdesProvider.CreateEncryptor();
                buff = encTransform.TransformFinalBlock(itemBytes, 0, itemBytes.Length);
            }
            finally
            {
                tdesProvider.Clear();
                hashMD5Provider.Clear();
            }
            return (Convert.ToBase64String(buff));
        }

        public static string GetMd5Sum(string str)
        {
            Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
            // UTF-16 uses exactly two bytes per char, so this buffer is filled completely.
            byte[] unicodeText = new byte[str.Length * 2];
            enc.GetBytes(str.ToCharArray(), 0, str.Length, unicodeText, 0, true);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(unicodeText);
            StringBuilder hash = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so the 16-byte digest becomes 32
                // characters.
                hash.Append(result[i].ToString("X2"));
            }

            return hash.ToString();
        }
    }
}
