using System;

using RSACryptography;

namespace RSAKeys
{
    /// <summary>
    /// Prints an RSA key pair for the key size in bits given on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                RSAKeysTypes keys = new RSACryptographyKeyGenerator().GenerateKeys((RSAKeySize)int.Parse(args[0]));
                Console.WriteLine("Public key: " + keys.PublicKey);
                Console.WriteLine("Private key: " + keys.PrivateKey);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
