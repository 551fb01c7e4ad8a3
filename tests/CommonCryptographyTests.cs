/*
 * xUnit tests pin the observable behaviour of CommonCryptography: salted password hashing, Base64
 * integer encoding and its result codes, and MAC-signed integers keyed either explicitly or from
 * the current HTTP request. They also cover AES and Triple DES round trips, XOR and MD5 output.
 * Each test builds its own inputs. The one test that sets the static HttpContext.Current resets it
 * to null in a finally block. The Result alias names the parse result enum, so asserts read as
 * result codes.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using Xunit;
using Result = Syvetix.Utils.CommonCryptography.Base64DecodeQueryStringResult;

namespace Syvetix.Utils.Tests
{
    public class CommonCryptographyTests
    {
        [Fact]
        public void PasswordHashComparesTrueOnlyForTheRightPassword()
        {
            var salt = CommonCryptography.GenerateRandomSalt();
            var hash = CommonCryptography.SaltAndHashPassword("s3cret", salt);

            Assert.True(CommonCryptography.ComparePasswordToHash("s3cret", salt, hash));
            Assert.False(CommonCryptography.ComparePasswordToHash("s3creT", salt, hash));
            // A fresh salt must change the hash of the same password, so the salt really takes
            // part in hashing.
            Assert.NotEqual(hash, CommonCryptography.SaltAndHashPassword("s3cret", CommonCryptography.GenerateRandomSalt()));
            // A null password throws instead of returning false.
            Assert.Throws<ArgumentNullException>(() => CommonCryptography.ComparePasswordToHash(null, salt, hash));
        }

        [Fact]
        public void IntegerRoundTripsThroughUrlSafeAndPlainBase64()
        {
            int result;
            var urlSafe = CommonCryptography.EncodeIntegerAsBase64String(10);
            // The default form is URL-escaped, with the padding '=' written as %3d, and the
            // default parse accepts that escaped text directly.
            Assert.Equal("MTA%3d", urlSafe);
            Assert.Equal(Result.Success, CommonCryptography.TryParseBase64EncodedInteger(urlSafe, out result));
            Assert.Equal(10, result);

            // Passing false gives plain Base64 with a literal '='. The parse below passes the same
            // flag.
            var plain = CommonCryptography.EncodeIntegerAsBase64String(-1234, false);
            Assert.Equal("LTEyMzQ=", plain);
            Assert.Equal(Result.Success, CommonCryptography.TryParseBase64EncodedInteger(plain, out result, false));
            Assert.Equal(-1234, result);
        }

        [Fact]
        public void IntegerParseReportsWhatWasWrongWithTheInput()
        {
            int result;
            Assert.Equal(Result.InputWasNull, CommonCryptography.TryParseBase64EncodedInteger(null, out result));
            // Characters outside the Base64 alphabet are reported separately from valid Base64
            // that holds no integer.
            Assert.Equal(Result.InputWasntBase64String, CommonCryptography.TryParseBase64EncodedInteger("not base64!", out result));
            // This is valid Base64 whose bytes are not integer text, so it fails on type, not on
            // format.
            Assert.Equal(Result.InputWasntCorrectType, CommonCryptography.TryParseBase64EncodedInteger("YWJj", out result, false));
        }

        [Fact]
        public void MacSignedIntegerParsesOnlyWithTheSameKey()
        {
            int result;
            var token = CommonCryptography.EncodeIntegerAsBase64StringWithMAC(42, "key one");
            var received = HttpUtility.UrlDecode(token);
            var value = CommonCryptography.EncodeIntegerAsBase64String(42);
            // After URL-decoding, a token is the encoded id, a hyphen, then BuildMac of that
            // encoded id. The MAC therefore covers the encoded text, not the raw integer.
            Assert.Equal(value + "-" + CommonCryptography.BuildMac(value, "key one"), received);

            Assert.Equal(Result.Success, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(received, "key one", out result));
            Assert.Equal(42, result);
            // A different key gives InvalidMac instead of a wrong value.
            Assert.Equal(Result.InvalidMac, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(received, "key two", out result));
            // An id with no hyphen and MAC part is rejected as the wrong type.
            Assert.Equal(Result.InputWasntCorrectType, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(value, "key one", out result));
            Assert.Equal(Result.InputWasNull, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(null, "key one", out result));
        }

        [Fact]
        public void MacIsKeyedBySessionIdElseByUserName()
        {
            try
            {
                // The key-less overloads read the current request, so a minimal context with a
                // session item and a user is built here.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
                HttpContext.Current.Items["SessionID"] = "session-1";
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("alice"), null);

                int result;
                var received = HttpUtility.UrlDecode(CommonCryptography.EncodeIntegerAsBase64StringWithMAC(7));
                Assert.Equal(Result.Success, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(received, out result));
                Assert.Equal(7, result);
                Assert.Equal(Result.Success, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(received, "session-1", out result));
                // While SessionID is set, the key-less BuildMac equals BuildMac keyed by the
                // session id. That is why the explicit "session-1" key also verified the token
                // above.
                Assert.Equal(CommonCryptography.BuildMac("m", "session-1"), CommonCryptography.BuildMac("m"));

                HttpContext.Current.Items.Remove("SessionID");
                // With SessionID removed, the key falls back to the user name. The token signed
                // under the session then fails as InvalidMac.
                Assert.Equal(CommonCryptography.BuildMac("m", "alice"), CommonCryptography.BuildMac("m"));
                Assert.Equal(Result.InvalidMac, CommonCryptography.TryParseBase64EncodedIntegerWithMAC(received, out result));
            }
            finally
            {
                // HttpContext.Current is static, so leaving it set would carry this session and
                // user into other tests.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AesDecryptGivesBackWhatAesEncryptTook()
        {
            // The loop covers 200 texts with non-ASCII characters, using key and IV strings of
            // uneven lengths, so the round trip is checked over many inputs.
            for (int k = 0; k < 200; k++)
            {
                var text = "msg " + k + " \u00e9\u4e2d";
                var cipher = CommonCryptography.AesEncrypt(text, "0123456789abcdefXYZ", "ivivivivZZ");
                Assert.Equal(text, CommonCryptography.AesDecrypt(cipher, "0123456789abcdefXYZ", "ivivivivZZ"));
            }
        }

        [Fact]
        public void TripleDesMessageSurvivesUrlDecodedPlusSigns()
        {
            var sawPlus = false;
            for (int k = 0; k < 50; k++)
            {
                var text = "message " + k;
                var cipher = CommonCryptography.EncryptMessage(text, "pass word");
                sawPlus |= cipher.Contains("+");
                // Query-string decoding turns '+' into a space, so every cipher is decrypted after
                // that same replacement to show DecryptMessage copes with it.
                Assert.Equal(text, CommonCryptography.DecryptMessage(cipher.Replace('+', ' '), "pass word"));
            }
            // This checks that at least one of the 50 ciphers held a '+'. Without one, the
            // replacement above would test nothing.
            Assert.True(sawPlus);
        }

        [Fact]
        public void XorTwiceWithOneKeyGivesTheTextBack()
        {
            var once = CommonCryptography.SimpleStringXor("Hello, world", 0x5A);
            // One pass must actually change the text.
            Assert.NotEqual("Hello, world", once);
            Assert.Equal("Hello, world", CommonCryptography.SimpleStringXor(once, 0x5A));
        }

        [Fact]
        public void Md5SumsAreUpperHexAndTellBytesApart()
        {
            // These are fixed expected values. GetMd5Sum gives 32 uppercase hex characters, and
            // GenerateMd5Checksum gives the 16-byte digest as Base64.
            Assert.Equal("CE1473CF80C6B3FDA8E3DFC006ADC315", CommonCryptography.GetMd5Sum("abc"));
            Assert.Equal(CommonCryptography.GenerateMd5Checksum(new byte[] { 1, 2, 3 }), CommonCryptography.GenerateMd5Checksum(new byte[] { 1, 2, 3 }));
            // Changing a single byte must change the checksum.
            Assert.NotEqual(CommonCryptography.GenerateMd5Checksum(new byte[] { 1, 2, 3 }), CommonCryptography.GenerateMd5Checksum(new byte[] { 1, 2, 4 }));
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", CommonCryptography.GenerateMd5Checksum(Encoding.ASCII.GetBytes("abc")));
        }
    }
}
