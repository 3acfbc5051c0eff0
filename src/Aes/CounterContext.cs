/*
 * Produces AES counter-mode keystream. The key is loaded into AES in ECB mode with no padding, so
 * each TransformBlock call encrypts exactly one 16-byte counter block. GenerateKeystream fills the
 * output block by block and advances the caller's counter after each block. After Clear,
 * GenerateKeystream returns false.
 */
using System;
using System.Linq;
using System.Text;

namespace VALMEBEX.LiveSwitch.Aes {
    internal class CounterContext {
        private System.Security.Cryptography.SymmetricAlgorithm Aes;
        private System.Security.Cryptography.ICryptoTransform Encryptor;
        public CounterContext(DataBuffer key) {
            this.Aes = Crypto.Aes();
            this.Aes.BlockSize = 128;
            this.Aes.Key = key.ToArray();
            this.Aes.Mode = System.Security.Cryptography.CipherMode.ECB;
            this.Aes.Padding = System.Security.Cryptography.PaddingMode.None;
            byte[] initialValue = new byte[this.Aes.BlockSize / 8];
            var rngCsp = System.Security.Cryptography.RandomNumberGenerator.Create();
            try
            {
                rngCsp.GetBytes(initialValue);
            }
            finally
            {
                rngCsp.Dispose();
            }
            this.Aes.IV = initialValue;
            this.Encryptor = this.Aes.CreateEncryptor();
        }
        public void Clear() {
            if (this.Encryptor != null) {
                this.Encryptor.Dispose();
                this.Encryptor = null;
            }
            if (this.Aes != null) {
                this.Aes.Clear();
                this.Aes.Dispose();
                this.Aes = null;
            }
        }
        /// <summary>
        /// Each pass writes a full 16-byte block, so output needs room for length rounded up to 16.
        /// For example, length 40 runs at 0, 16 and 32, writes 48 bytes and advances the counter by
        /// 3. Any exception yields false.
        /// </summary>
        public bool GenerateKeystream(DataBuffer output, int length, byte[] counter) {
            try {
                for (var i = 0; i < length; i += 16) {
                    this.Encryptor.TransformBlock(counter, 0, 16, output.Data, output.Index + i);
                    IncrementCounter(counter);
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Increments only the last two bytes as a big-endian 16-bit value, leaving bytes 0 to 13
        /// untouched: 0x00FF becomes 0x0100, and 0xFFFF wraps to 0x0000.
        /// </summary>
        private static void IncrementCounter(byte[] counter) {
            var low = BitAssistant.CastInteger(counter[15]);
            if (low == 255) {
                counter[15] = 0;
                var high = BitAssistant.CastInteger(counter[14]);
                if (high == 255) {
                    counter[14] = 0;
                } else {
                    counter[14] = (byte)(high + 1);
                }
            } else {
                counter[15] = (byte)(low + 1);
            }
        }
    }
}
