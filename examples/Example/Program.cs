/*
 * Runs each CommonCryptography helper once and prints its output beside the result of the matching
 * reverse or check call: salted password hashing, Base64 integer ids with and without a MAC, AES,
 * Triple DES, XOR and MD5. The steps share only the value and token variables. The key-less MAC
 * calls read the current HTTP request, so the block that sets HttpContext.Current must run before
 * them.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Syvetix.Utils;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var salt = CommonCryptography.GenerateRandomSalt();
            var hash = CommonCryptography.SaltAndHashPassword("s3cret", salt);
            Console.WriteLine("password matches: {0}, wrong one: {1}",
                CommonCryptography.ComparePasswordToHash("s3cret", salt, hash),
                CommonCryptography.ComparePasswordToHash("guess", salt, hash));

            // value is the out target of every parse below, so each line prints the integer from
            // the latest parse.
            int value;
            var id = CommonCryptography.EncodeIntegerAsBase64String(10);
            Console.WriteLine("id {0} -> {1} {2}", id, CommonCryptography.TryParseBase64EncodedInteger(id, out value), value);

            var token = CommonCryptography.EncodeIntegerAsBase64StringWithMAC(42, "a key");
            // The token is URL-escaped, so it is URL-decoded before parsing, as a query string
            // would be.
            Console.WriteLine("signed id {0} -> {1} {2}", token,
                CommonCryptography.TryParseBase64EncodedIntegerWithMAC(HttpUtility.UrlDecode(token), "a key", out value), value);

            // The host's part: ASP.NET sets the current request.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // The key-less MAC overloads below take their key from this SessionID item.
            HttpContext.Current.Items["SessionID"] = "session-1";
            token = CommonCryptography.EncodeIntegerAsBase64StringWithMAC(7);
            Console.WriteLine("session id {0} -> {1} {2}", token,
                CommonCryptography.TryParseBase64EncodedIntegerWithMAC(HttpUtility.UrlDecode(token), out value), value);

            var aes = CommonCryptography.AesEncrypt("hello aes", "0123456789abcdef", "iviviviv");
            Console.WriteLine("aes {0} -> {1}", aes, CommonCryptography.AesDecrypt(aes, "0123456789abcdef", "iviviviv"));

            var des = CommonCryptography.EncryptMessage("hello 3des", "pass word");
            Console.WriteLine("3des {0} -> {1}", des, CommonCryptography.DecryptMessage(des, "pass word"));

            // XOR with one key undoes itself, so the second pass prints the original text.
            var xor = CommonCryptography.SimpleStringXor("hello xor", 0x5A);
            Console.WriteLine("xor twice -> {0}", CommonCryptography.SimpleStringXor(xor, 0x5A));

            Console.WriteLine("md5 of abc: {0}", CommonCryptography.GetMd5Sum("abc"));
            // Two checksums of equal bytes compare equal, so this prints True.
            Console.WriteLine("md5 checksums of equal bytes equal: {0}",
                CommonCryptography.GenerateMd5Checksum(Encoding.UTF8.GetBytes("x")) == CommonCryptography.GenerateMd5Checksum(Encoding.UTF8.GetBytes("x")));
        }
    }
}
