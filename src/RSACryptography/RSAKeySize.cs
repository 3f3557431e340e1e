namespace RSACryptography
{
	/// <summary>
	/// RSA key sizes, each valued at its length in bits.
	/// </summary>
	public enum RSAKeySize
	{
		Key512 = 512,
		Key1024 = 1024,
		Key2048 = 2048,
		Key4096 = 4096
	}
}
