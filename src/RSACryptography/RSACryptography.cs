using System;
using System.Security.Cryptography;
using System.Text;

namespace RSACryptography
{
	/// <summary>
	/// Both keys are stored in the Base64 "bits!xml" form built by IncludeKeyInEncryptionString,
	/// not as raw XML.
	/// </summary>
	public class RSAKeysTypes
	{
		/// <summary>
		/// Gets or sets the public key.
		/// </summary>
		/// <value>The public key.</value>
		public string PublicKey { get; set; }
		/// <summary>
		/// Gets or sets the private key.
		/// </summary>
		/// <value>The private key.</value>
		public string PrivateKey { get; set; }
	}

	/// <summary>
	/// Represents a class for Rsa cryptography key generator.
	/// </summary>
	public class RSACryptographyKeyGenerator
	{
		/// <summary>
		/// Generates the keys.
		/// </summary>
		/// <param name="rsaKeySize">Size of the rsa key.</param>
		/// <returns>Returns the RSA keys types object.</returns>
		public RSAKeysTypes GenerateKeys(RSAKeySize rsaKeySize)
		{
			// The enum value is used directly as the key length in bits, so each RSAKeySize member
			// must equal a bit count.
			int lengthInBits = (int)rsaKeySize;
			// Odd lengths and lengths under 512 bits are rejected here, before the provider is
			// created.
			if (lengthInBits % 2 != 0 || lengthInBits < 512)
			{
				throw new System.Exception("Key should be multiple of two and greater than 512.");
			}
			RSAKeysTypes rsa = new RSAKeysTypes();
			// Both keys are exported inside the using block, because the provider is disposed when
			// it ends.
			using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(lengthInBits))
			{

				// This variable saves the public key 
				string PublicKey = RSA.ToXmlString(false);
				// This variable saves the private key.
				// This key can be used to sign and decrypt 
				string PrivateKey = RSA.ToXmlString(true);
				string fullPublicKey = IncludeKeyInEncryptionString(PublicKey, lengthInBits);
				string fullPrivateKey = IncludeKeyInEncryptionString(PrivateKey, lengthInBits);
				rsa.PublicKey = fullPublicKey;
				rsa.PrivateKey = fullPrivateKey;
			}
			return rsa;
		}

		/// <summary>
		/// Includes the key in encryption string.
		/// </summary>
		/// <param name="key">The public or private key.</param>
		/// <param name="keySize">Size of the key.</param>
		/// <returns>Returns the encrypted key.</returns>
		private string IncludeKeyInEncryptionString(string key, int keySize)
		{
			// The bit length is put in front of the XML with a '!' separator, and the whole text
			// is UTF-8 encoded and then Base64 encoded. For example, 2048 becomes
			// "2048!<RSAKeyValue>…" before encoding. A reader must decode the Base64 and split at
			// the first '!'.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(keySize.ToString() + "!" + key));
		}
	}
}
