namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Factory for the platform's ciphers.
	/// </summary>
	public static class Crypto {
		/// <summary>
		/// A new AES cipher; the caller sets key, mode and padding and disposes it.
		/// </summary>
		public static System.Security.Cryptography.SymmetricAlgorithm Aes() {
			return System.Security.Cryptography.Aes.Create();
		}
	}
}
