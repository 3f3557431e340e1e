/*
 * Checks GenerateKeys. Each key is Base64 of UTF-8 text made of the size in bits, an exclamation
 * mark and the RSAKeyValue XML, and only the private key carries the D element.
 */
using System;
using System.Text;

using RSACryptography;
using Xunit;

namespace RdpSecurityManager.Tests
{
    public class RSACryptographyTests
    {
        private static string Decode(string key)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(key));
        }

        [Fact]
        public void GenerateKeysGivesPublicAndPrivateKeyWithTheirSize()
        {
            RSAKeysTypes keys = new RSACryptographyKeyGenerator().GenerateKeys(RSAKeySize.Key1024);

            Assert.StartsWith("1024!<RSAKeyValue>", Decode(keys.PublicKey));
            Assert.DoesNotContain("<D>", Decode(keys.PublicKey));
            Assert.StartsWith("1024!<RSAKeyValue>", Decode(keys.PrivateKey));
            Assert.Contains("<D>", Decode(keys.PrivateKey));
        }

        [Theory]
        [InlineData(500)]
        [InlineData(1025)]
        public void GenerateKeysRefusesSizesUnder512OrOdd(int bits)
        {
            // Assert.Throws matches the exact type, so the generator must throw a plain Exception,
            // not a subclass.
            Exception refused = Assert.Throws<Exception>(() => new RSACryptographyKeyGenerator().GenerateKeys((RSAKeySize)bits));
            Assert.Contains("multiple of two", refused.Message);
        }
    }
}
